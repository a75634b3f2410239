/*
 * List row for one opposing player. The generic base finds its widgets and draws the name, level,
 * head and an HP bar with a thirds label, and the concrete ClanFightPlayerItem adds a fight button
 * that starts a clan battle against the row's tpid. The concrete row reads the remaining attack
 * count and the battle state from the enclosing ClanFightOpponentList.
 */
using UnityEngine;
using SimpleJson;

public class ClanFightPlayerItem<T> : ListItem<T> where T : ClanFightPlayerModel
{
    private UILabel name;
    private UILabel level;
    private GeneralHead head;
    private UIProgressBar bar;
    private UILabel pgLabel;
    private UIButton fightBtn;
    private UIButton searchBtn;

    // Use this for initialization
    protected void Start()
    {
        Transform t = transform;
        name = Util.Find<UILabel>(t, "name");
        level = Util.Find<UILabel>(t, "guoli_label/num");
        head = Util.Find<GeneralHead>(t, "GeneralHead");
        bar = Util.Find<UIProgressBar>(t, "hp/Sprite");
        pgLabel = Util.Find<UILabel>(t, "hp/Sprite/Label");
        fightBtn = Util.Find<UIButton>(t, "FightBtn");
        searchBtn = Util.Find<UIButton>(t, "SearchBtn");
    }

    public override void UpdateContent()
    {
        name.text = model.name;
        level.text = model.level.ToString();
        head.playerModel = model;
        // Float math keeps the ratio fractional; for example, hp 40 of maxHp 100 gives 0.4.
        bar.value = (model.hp * 1.0f) / (model.maxHp * 1.0f);
        pgLabel.text = values_pg(bar.value);
    }

    /// <summary>
    /// Rounds the HP ratio up to thirds: 0.4 gives ceil(1.2) = 2, shown as 2/3, and only exactly 0
    /// gives 0/3.
    /// </summary>
    private string values_pg(float val)
    {
        string value = string.Empty;
        value = Mathf.Ceil(val * 3) + "/3";
        return value;
    }
}

public class ClanFightPlayerItem : ClanFightPlayerItem<ClanFightPlayerModel>
{
    UIButton btnFight;

    ClanFightOpponentList listView;
    void Start()
    {
        // Finds its own button first; base.Start must then run before UpdateContent, because
        // UpdateContent uses the widgets it caches.
        btnFight = Util.Find<UIButton>(transform, "btnFight");
        base.Start();
        UpdateContent();

        listView = NGUITools.FindInParents<ClanFightOpponentList>(transform);
        btnFight.gameObject.SetActive(true);
        // The button is hidden when no attacks are left. CountLeft is read only here, so a later
        // change does not update rows that already exist.
        if(listView.CountLeft==0)
        {
            btnFight.gameObject.SetActive(false);
        }
        EventDelegate.Add(btnFight.onClick, OnFightClick);
    }

    void OnFightClick()
    {
        // State 3 blocks the attack with a message instead of sending a request.
        if(listView.clanFightState ==3)
        {
            MessageBox.alert("您刚加入军团，不能参与此轮战斗，请等候下一期！");
            return;
        }
        // Sends the player's clan id and this row's target tpid.
        var req = NetworkManager.instance.Request("player.cwarHandler.cwStart", new JsonObject() { { "clan_id", Player.instance().clan_id }, { "tpid", model.tpid } }, delegate(PomeloResponse resp)
        {
            // Any failed response returns early; the two known errors show a message first.
            if(!resp.IsOk)
            {
                // The daily limit case is recognized by the exact error text from the server.
                if (resp.getErr() == "Reach the max")
                {
                    MessageBox.alert("今日攻打次数已达上限");
                    return;
                }
                else if (resp.getCode() == 500)
                {
                    MessageBox.alert(resp.getErr());
                    return;
                }
                return;
            }

            GameApplication.instance.StartBattle(Defines.BattleType.Battle_Type_Clan, resp.getData());
        });
    }
}
