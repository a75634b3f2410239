/*
 * Defeat dialog. OK closes it, and a team button, shown only in PvP battles, opens a team
 * comparison. A guide block with an icon, title and text appears when loseGuideType has an entry
 * in Defines.FailGuides.
 */
using UnityEngine;

public class BattleLose : View {
  UIButton btnOk;
  UIButton btnTeam;

  public ActionData.ActionType loseGuideType = ActionData.ActionType.Unknow;
  public bool needGuide = false;

  public UISprite icon;
  public UILabel title;
  public UILabel content;
  public GameObject btnGuide;

  TeamCompare teamCompare = null;
  void Start() {
    btnOk = Find<UIButton>("buttons/btnOk");
    btnTeam = Find<UIButton>("buttons/btnTeam");
    var goTeam = btnTeam.gameObject;
    var battleMain = BattleMain.instance;
    // Visibility is set before the click is wired, so the team handler is added only in PvP, and
    // the later grid Reposition leaves no gap for the hidden button.
    goTeam.SetActive(battleMain.isPvPBattle());
    EventDelegate.Add(btnOk.onClick, () => { 
      Close();
    },true);

    if (goTeam.activeSelf) {
      EventDelegate.Add(btnTeam.onClick, OnTeamClick);
    }

    Find<UIGrid>("buttons").Reposition();

    ShowGuideInfo();
  }

  private void ShowGuideInfo()
  {
    Defines.BattleFailGuideConfig config = null;
    // With no matching entry the guide widgets stay as the prefab set them.
    if (Defines.FailGuides.TryGetValue((int)loseGuideType, out config))
    {
      icon.spriteName = config.spriteName;
      title.text = config.title;
      content.text = config.content;

      icon.gameObject.SetActive(true);
      title.gameObject.SetActive(true);
      content.gameObject.SetActive(true);

      btnGuide.SetActive(true);
    }
  }

  public void SetNeedGuide()
  {
    // The flag is set before closing, so code that reacts to the close can read it.
    needGuide = true;
    Close();
  }

  void OnTeamClick() {
    // The panel is created once and reused, and its PvP data is copied only at creation.
    if (teamCompare == null) {
      var battleMain = BattleMain.instance;
      var goTeam = NGUITools.AddChild(battleMain.panelTop.gameObject, Resources.Load<GameObject>("prefab2/common/TeamCompare_Panel"));
      teamCompare = goTeam.GetComponent<TeamCompare>();
      teamCompare.myList = battleMain.pvp_data.team;
      teamCompare.enemyList = battleMain.pvp_data.enemies;
      teamCompare.enemyName = battleMain.pvp_data.enemyName;
    }
    teamCompare.Show();
  }
}
