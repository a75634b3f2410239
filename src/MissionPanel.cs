/*
 * Popup for the player's main mission. Start looks up the widgets, wires three buttons, reads
 * player.mainMission and subscribes to player changes, so a new mainMission value redraws the
 * panel two seconds later. RefreshMission chooses between the go-to button and the prize button
 * from the mission type and its completion flag. GoToClick sends the player to a dungeon or
 * selects a building to construct or upgrade, and FetchPrize requests the reward and plays a
 * sprite animation on success. The static isInProgress check is shared with GoToClick and
 * ShowBtnState.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class MissionPanel : PopupView {  

    Player player;
    UILabel lbTitle;
    UILabel lbContent;
    UIButton btn;
    UIButton btnGet;
    UIButton btnClose;
    PrizeList prizeList;

    MissionModel model;
    public static MissionPanel instance;

    MoveSpritePanel spPanel;

    private GameObject getDown;

    /// <summary>
    /// Awake runs before Start, so instance is set and city views are closed as soon as the panel
    /// is instantiated; an open UnlockPanel is dismissed through its own button handler.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        instance = this;
        CityView.CloseAll();
        if (UnlockPanel.instance != null) UnlockPanel.instance.OnBtnClick();
    }
    
	// Use this for initialization
	void Start () {
        base.Start();
        player = Player.instance();
        lbTitle = FindLabel("Container/title");
        lbContent = FindLabel("Container/content");
        btn = Find  <UIButton>("Container/btn");
        btnGet = Find<UIButton>("Container/btnPrize");
        getDown = Find("Container/getDown").gameObject;
        btnClose = Find<UIButton>("Container/btnClose");
        prizeList = Find<PrizeList>("Container/PrizeList");
        prizeList.missBool = true;
        EventDelegate.Add(btnClose.onClick, () =>
        {
            Close(View.AnimatorType.None);
        });

        EventDelegate.Add(btnGet.onClick, () => {
            FetchPrize();
        });

        EventDelegate.Add(btn.onClick, () => {
            GoToClick();
        });
        // model must be set before RefreshMission and ShowBtnState, because both read it.
        model = player.mainMission;
        RefreshMission();
        // OnDestroy removes this subscription; without that, player changes would keep calling
        // into a destroyed panel.
        player.onChange += OnPlayerChange;

        ShowBtnState();
	}

    /// <summary>
    /// Keys other than mainMission are ignored. model is replaced at once, but the labels change
    /// only when the delayed RefreshMission runs. Invoke looks the method up by its name string, so
    /// renaming RefreshMission would stop the redraw without a compile error.
    /// </summary>
    private void OnPlayerChange(string key, object val)
    {
        if (key != "mainMission")
            return;
        MissionModel _model = (MissionModel)val;
        model = _model;
        Invoke("RefreshMission", 2.0f);
    }

    /// <summary>
    /// An End-type mission hides both buttons. Otherwise exactly one of btn (go to) and btnGet
    /// (collect) is shown, depending on isCompleted. getDown is hidden on every refresh and is only
    /// passed to MoveSpritePanel.GetDown after a successful fetch.
    /// </summary>
    private void RefreshMission()
    {
        this.lbTitle.text = model.name;
        this.lbContent.text = model.desc;
        this.prizeList.list = model.prizes;
        this.getDown.SetActive(false);

        if (model.type == MissionModel.Type.End)
        {
            btn.gameObject.SetActive(false);
            this.btnGet.gameObject.SetActive(false);
        }
        else
        {
            if (!model.isCompleted)
            {
                btn.gameObject.SetActive(true);
                btnGet.gameObject.SetActive(false);
            }
            else
            {
                btn.gameObject.SetActive(false);
                btnGet.gameObject.SetActive(true);
                // Re-enabled here because FetchPrize disables btnGet while its request is pending.
                btnGet.isEnabled = true;
                btnGet.transform.FindChild("Label").GetComponent<UILabel>().text = "领  取";
            }
        }
    }

    private void GoToClick() {

        GameApplication app = GameApplication.instance;
        var ext = model.ext;
        if (model.type == MissionModel.Type.Fb)
        {
            // The panel closes before any routing, so the in-progress alert and the early returns
            // below all happen with the panel already closed.
            Close();
            app.GoTo("fb",ext);     
        }
        else if (model.type == MissionModel.Type.Build || model.type == MissionModel.Type.Upgrade)
        {
            Close();

            //建筑建造中不能再次建造
            if (MissionPanel.isInProgress(model))
            {
                MessageBox.alert("建筑正在建造中");
                return;
            }

            // When the player is not on the city home controller, this click only switches
            // controller, and no building is selected in this call.
            if (app.CurrentCtrlId != ControllerId.CityHome)
            {  
                app.SetController(ControllerId.CityHome);
                return;
            }
            HomeController homeC = CityController.instance.homeController;
             if (model.type == MissionModel.Type.Build) {
                var buildtype = (BuildTypes)System.Convert.ToInt32(ext["kind"]);
                List<Building> list = player.getSpaces();//获得空地列表
                // The first entry from getSpaces becomes the construction site; an empty list
                // stops here with an alert.
                if (list.Count == 0) {
                    MessageBox.alert("没有空地了~");
                    return;
                }
                Building build = list[0];
                var buildCtrt = homeC.getBuldingController(build.id);
                if (buildCtrt != null)
                {
                    buildCtrt.SelectedBuilding();
                    CityUIPanel.instance.showBuildList(buildCtrt);
                }
                
            }else{

                int buildingType = System.Convert.ToInt32(ext["kind"]);
                List<Building> blist = player.getBuildsByType((BuildTypes)buildingType);;
                Building lastBuilding = null;
                if (blist.Count>0)
                {
                    if ( ext.ContainsKey("level"))
                    {
                        int level = System.Convert.ToInt32(ext["level"]);   
                        // Picks the highest-level building that is still below the target level.
                        // Example: levels 5, 3 and 2 with ext level 4 give the level-3 building.
                        // If every building is already at level 4 or above, lastBuilding stays
                        // null and nothing is selected.
                        lastBuilding = blist.OrderByDescending(b => b.level).ToList().Find(b => b.level < level);   
                        
                    }else{
                        // Without a level requirement, the first building of that type is used.
                        lastBuilding = blist[0];
                    }
                }

                if (lastBuilding != null)
                {
                    var buildCtrt = homeC.getBuldingController(lastBuilding.id);
                    if (buildCtrt != null)
                    {
                        buildCtrt.SelectedBuilding();
                        CityUIPanel.instance.currentBuildController = buildCtrt;
                        CityUIPanel.instance.showBuildingUpgrade();
                    }
                }
                
            }

            
        }

    }

    /// <summary>
    /// Restyles only while isInProgress is true. It copies the disabled sprite into normalSprite
    /// rather than disabling the button, so clicks still reach GoToClick, which then shows the
    /// in-progress alert.
    /// </summary>
    private void ShowBtnState() {
        if (model.type == MissionModel.Type.Build || model.type == MissionModel.Type.Upgrade)
        {
            if (isInProgress(model))
            {
                Find<UILabel>("Container/btn/Label").text = "进行中";
                Find<UILabel>("Container/btn/Label").spacingX = 2;
                Find<UIButton>("Container/btn").normalSprite = Find<UIButton>("Container/btn").disabledSprite;
            }
        }

    }

    /// <summary>
    /// Looks up one building of the mission's kind with getBuildByType and returns true when that
    /// building is under construction, upgrading or completed. Non-build missions and a missing
    /// building return false. For Build and Upgrade missions, ext must contain kind.
    /// </summary>
    public static bool isInProgress(MissionModel model) {
        Player player = Player.instance();
        if (model.type == MissionModel.Type.Build || model.type == MissionModel.Type.Upgrade)
        {
            var buildtype = (BuildTypes)System.Convert.ToInt32(model.ext["kind"]);
            Building b = player.getBuildByType(buildtype);
            if (b != null)
            {
                return b.isBuilding() || b.isUpgrading() || b.isCompleted();
            }         
        }
        return false;

    }

    private void FetchPrize() {
        // Disabled first so a second tap cannot send a duplicate request; the failure branch
        // enables it again.
        btnGet.isEnabled = false;
        Player.instance().FetchMissionPrize((resp) =>
        {
            // Unity overloads == for destroyed objects, so the response is dropped if the panel
            // was destroyed before it arrived.
            if (this == null)
            {
                return;
            }
            if (resp.isOk())
            {
                // PlayMove must run before btnGet is hidden, because it finds the PrizeList
                // through btnGet's parent.
                PlayMove(this.btnGet.gameObject);  //点击领取太阳移动动画
                if (btnGet != null)
                {
                    MoveSpritePanel.GetDown(getDown, 0.2f, 2.5f);
                    btnGet.gameObject.SetActive(false);
                }
            }
            else
            {
                MessageBox.alert(string.Format("抱歉，发生错误，请稍候再试。（{0}）", resp.getErr(), 2f));
                btnGet.isEnabled = true;
            }
        });
    }

    void OnDestroy() {
        if (player != null)
        {
            player.onChange -= OnPlayerChange;
        }
    }

    /// <summary>
    /// Instantiates MoveSpritePanel under the application object once per panel. It then animates
    /// the border/icon sprite of each PrizeList child through MoveSpritePanel.instance, skipping
    /// any child without that path.
    /// </summary>
    private void PlayMove(GameObject s)  
    {  //点击领取太阳移动动画
        if (spPanel == null)
        {
            GameObject childObj = NGUITools.AddChild(GameApplication.instance.gameObject, Resources.Load("prefab2/guide/MoveSpritePanel") as GameObject);
            spPanel = childObj.GetComponent<MoveSpritePanel>();
        }
        GameObject obj = s.transform.parent.FindChild("PrizeList").gameObject;
        foreach (Transform trans in obj.transform)
        {
            Transform tr_sprite = Find("border/icon", trans);
            if (tr_sprite == null)
                continue;
            string name = tr_sprite.GetComponent<UISprite>().spriteName;
            MoveSpritePanel.instance.PlayAnimationMove(tr_sprite.gameObject, name);
        }
    }

    /// <summary>
    /// Loads the prefab from Resources and parents it under the application object; Unity runs
    /// Awake during that instantiation, which sets instance.
    /// </summary>
    public static MissionPanel Create()
    {
        GameObject gob = Resources.Load<GameObject>("prefab2/common/MissionPanel");
        GameObject pv = NGUITools.AddChild(GameApplication.instance.gameObject, gob);
        MissionPanel missionPanel = pv.GetComponent<MissionPanel>();
        return missionPanel;
    }

    private static MissionPanel _instance;
    /// <summary>
    /// Reuses the cached _instance while it exists; a destroyed panel compares equal to null under
    /// Unity's ==, so it gets recreated.
    /// </summary>
    public static MissionPanel Open()
    {
        if (_instance == null)
        {
            _instance = Create();
        }
        _instance.Show();
        return _instance;
    }
}
