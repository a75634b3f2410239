using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJson;

/// <summary>
/// UI layer of the city screen (prefab2/main/cityUIPanel). It holds the city buttons (main
/// mission, 17G) and opens the building popups for the selected building. BuildPanel and
/// BuildingMenu are children that are shown and hidden again; the other popups are children kept
/// inactive as templates and cloned per use, since they destroy themselves on close; FastUpgrade
/// comes from its Defines prefab. The building requests (build, rebuild, upgrade, cancel) are sent
/// from here and their results applied to the Building, then passed on through the Player's
/// build delegates.
/// </summary>
public class CityUIPanel : View
{
    public static CityUIPanel instance;

    // set by the city's code (not parts of the prefab)
    [NonSerialized]
    public CityController cityController;
    [NonSerialized]
    public BuildingController currentBuildController;

    private Player player;
    private Transform btnMission;
    private GameObject missionLight;
    private Transform btn17G;
    private GameObject light17G;

    /// <summary>
    /// Popup children cloned per use; hidden in Awake so they only appear through a show call.
    /// </summary>
    static string[] TemplateNames = new string[]
    {
        "BuildingUpgradePanel",
        "BuildingRemovePanel",
        "BuildingChengqiang",
        "ChengqiangDetail",
        "BuildingDetail",
        "BuildingCancelConfirm",
        "BuyFarmer",
    };
    private Dictionary<string, GameObject> templates = new Dictionary<string, GameObject>();
    private GameObject goBuildPanel;
    private GameObject goBuildingMenu;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
        goBuildPanel = Find("BuildPanel").gameObject;
        goBuildingMenu = Find("BuildingMenu").gameObject;
        goBuildPanel.SetActive(false);
        goBuildingMenu.SetActive(false);
        foreach (string name in TemplateNames)
        {
            Transform t = Find(name);
            if (t == null) continue;
            t.gameObject.SetActive(false);
            templates[name] = t.gameObject;
        }
    }

    protected override void Start()
    {
        base.Start();
        player = Player.instance();

        btnMission = Find("buttons/3BtnMission");
        if (btnMission != null)
        {
            UIEventListener.Get(btnMission.gameObject).onClick += OnMissionClick;
            Transform l = btnMission.FindChild("light");
            if (l != null) missionLight = l.gameObject;
        }
        btn17G = Find("buttons/4Btn17G");
        if (btn17G != null)
        {
            UIEventListener.Get(btn17G.gameObject).onClick += On17GClick;
            Transform l = btn17G.FindChild("light");
            if (l != null) light17G = l.gameObject;
        }

        if (player != null)
        {
            player.onChange += OnPlayerChange;
            UpdateMissionLight(player.mainMission);
            Btn17GState(player.bindState);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (player != null)
        {
            player.onChange -= OnPlayerChange;
        }
        if (instance == this)
        {
            instance = null;
        }
    }

    void OnPlayerChange(string key, object val)
    {
        if (key == "mainMission")
        {
            UpdateMissionLight(val as MissionModel);
        }
    }

    void UpdateMissionLight(MissionModel m)
    {
        if (missionLight != null)
        {
            missionLight.SetActive(m != null && m.isCompleted);
        }
    }

    void OnMissionClick(GameObject go)
    {
        if (player == null || player.mainMission == null)
        {
            return;
        }
        CityView.CloseAll();
        MissionPanel.Open();
    }

    #region 17G

    /// <summary>
    /// Shows the 17G button for the bind state: 0 (gift taken) hides it; 101, 201 and 211 have a
    /// gift to fetch, so the button is lit.
    /// </summary>
    public void Btn17GState(int state)
    {
        if (btn17G == null)
        {
            return;
        }
        btn17G.gameObject.SetActive(state != 0);
        if (light17G != null)
        {
            light17G.SetActive(state == 101 || state == 201 || state == 211);
        }
    }

    void On17GClick(GameObject go)
    {
        if (player == null) return;
        int state = player.bindState;
        switch (state)
        {
            case 100:   // 注册账号
            case 199:
            case 200:   // 绑定17G账号
            case 111:   // 下载
                Util.CreateView<Panel17G>();
                break;
            case 1:
            case 101:
            case 201:
            case 211:   // 领取礼包
                Panel17BangOk ok = Util.CreateView<Panel17BangOk>();
                ok.binState = state;
                break;
        }
    }

    #endregion

    #region popups

    /// <summary>
    /// A fresh inactive copy of a template child with its view component; the view's Awake runs
    /// when it is shown.
    /// </summary>
    T CreatePopup<T>(string name) where T : View
    {
        GameObject template;
        if (!templates.TryGetValue(name, out template))
        {
            throw new NullReferenceException("CityUIPanel template:" + name);
        }
        GameObject go = NGUITools.AddChild(gameObject, template);
        go.name = name;
        go.SetActive(false);
        T view = NGUITools.AddMissingComponent<T>(go);
        if (view is CityView)
        {
            (view as CityView).cityUI = this;
        }
        return view;
    }

    Building currentBuilding
    {
        get
        {
            if (currentBuildController == null) return null;
            return currentBuildController.dataSource;
        }
    }

    public void showBuildList(BuildingController c)
    {
        currentBuildController = c;
        hideBuildingMenu();
        BuildPanel panel = NGUITools.AddMissingComponent<BuildPanel>(goBuildPanel);
        panel.cityUI = this;
        panel.Show(View.AnimatorType.Move, Vector3.down);
    }

    public void showBuildingMenu(BuildingController c)
    {
        currentBuildController = c;
        BuildingMenu menu = NGUITools.AddMissingComponent<BuildingMenu>(goBuildingMenu);
        menu.cityUI = this;
        // The menu fills itself in BeforeShow, so an open menu is hidden first to refill it.
        if (menu.isDisplay)
        {
            menu.Hide(View.AnimatorType.None);
        }
        menu.building = c.dataSource;
        menu.Show(View.AnimatorType.Scale);
    }

    public void hideBuildingMenu()
    {
        BuildingMenu menu = goBuildingMenu.GetComponent<BuildingMenu>();
        if (menu != null && menu.isDisplay)
        {
            menu.Hide(View.AnimatorType.None);
        }
    }

    public BuildingUpgradePanel showBuildingUpgrade()
    {
        if (currentBuilding == null) return null;
        BuildingUpgradePanel panel = CreatePopup<BuildingUpgradePanel>("BuildingUpgradePanel");
        panel.building = currentBuilding;
        panel.Show(View.AnimatorType.Move, Vector3.down);
        return panel;
    }

    public void showBuildingRemove()
    {
        if (currentBuilding == null) return;
        BuildingRemovePanel panel = CreatePopup<BuildingRemovePanel>("BuildingRemovePanel");
        panel.building = currentBuilding;
        panel.Show(View.AnimatorType.Move, Vector3.down);
    }

    public void ShowBuildChengqiang()
    {
        if (currentBuilding == null) return;
        BuildingChengqiang panel = CreatePopup<BuildingChengqiang>("BuildingChengqiang");
        panel.build = currentBuilding;
        panel.Show(View.AnimatorType.Scale);
    }

    public void showChengqiangDetail()
    {
        if (currentBuilding == null) return;
        ChengqiangDetail panel = CreatePopup<ChengqiangDetail>("ChengqiangDetail");
        panel.build = currentBuilding;
        panel.Show(View.AnimatorType.Scale);
    }

    public void showBuildingDetail()
    {
        if (currentBuilding == null) return;
        BuildingDetail panel = CreatePopup<BuildingDetail>("BuildingDetail");
        panel.building = currentBuilding;
        panel.Show(View.AnimatorType.Move, Vector3.down);
    }

    public void showBuildingCancelConfirm()
    {
        if (currentBuilding == null) return;
        BuildingCancelConfirm panel = CreatePopup<BuildingCancelConfirm>("BuildingCancelConfirm");
        panel.Show(View.AnimatorType.Scale);
    }

    /// <summary>
    /// lackFarmer: opened because every farmer is busy, so the player is told first; at the
    /// farmer limit there is nothing to hire and only the tip is shown.
    /// </summary>
    public void showBuyFarmer(bool lackFarmer)
    {
        if (lackFarmer)
        {
            if (player.farmer >= 5)
            {
                MessageBox.alert("农民都在忙碌中，请等待建筑完成！");
                return;
            }
            MessageBox.alert("农民都在忙碌中，雇佣更多农民吧！");
        }
        BuyFarmer panel = CreatePopup<BuyFarmer>("BuyFarmer");
        panel.building = currentBuilding;
        panel.Show(View.AnimatorType.Scale);
    }

    /// <summary>
    /// Gems to finish a running build or upgrade at once: 10 per started half hour left, the same
    /// rate as FastUpgrade.
    /// </summary>
    static int FinishPrice(Building b)
    {
        int rest = Mathf.Max(0, Util.timeDiff(DateTime.UtcNow, b.completeTime));
        return (rest / (30 * 60) + 1) * 10;
    }

    public void showFinishByGemConfirm()
    {
        Building b = currentBuilding;
        if (b == null || !(b.isBuilding() || b.isUpgrading()))
        {
            return;
        }
        int price = FinishPrice(b);
        MessageBox.confirm(string.Format("[78523a]花费[ab3e3e]{0}[-]元宝立即完成{1}？[-]", price, b.isBuilding() ? "建造" : "升级"), (ok) =>
        {
            if (!ok) return;
            // The price is taken again: the timer ran on while the box was open.
            int cost = FinishPrice(b);
            if (!player.hasEnoughGem(cost))
            {
                MessageBox.GemTips(cost);
                return;
            }
            player.finish(b, true, (PomeloResponse resp) =>
            {
                if (!resp.isOk())
                {
                    MessageBox.alert(resp.getErr());
                }
            });
        });
    }

    #endregion

    #region building actions

    /// <summary>
    /// A farmer works on a build or upgrade until it is collected (he walks home on completion);
    /// one more job needs a free farmer.
    /// </summary>
    bool hasFreeFarmer()
    {
        int busy = 0;
        if (player.builds != null)
        {
            player.builds.ForEach(b =>
            {
                if (b.isBuilding() || b.isUpgrading() || b.isCompleted()) busy++;
            });
        }
        return busy < player.farmer;
    }

    /// <summary>
    /// Shows the loading mark on the building while its request runs.
    /// </summary>
    void SetLoading(Building b, bool show)
    {
        b.pending = show;
        if (player.onBuildLoading != null)
        {
            player.onBuildLoading(b, show);
        }
    }

    /// <summary>
    /// Builds the chosen template (a new building or a stored one) on the selected empty plot.
    /// </summary>
    public void showCreateBuildingConfirm(BuildingTemplate template)
    {
        Building space = currentBuilding;
        if (space == null || !space.isSpace() || space.isBuilding() || space.pending)
        {
            MessageBox.alert("请选择一块空地");
            return;
        }
        if (!template.isKeep)
        {
            if (!player.hasEnoughGem(template.gem))
            {
                MessageBox.GemTips(template.gem);
                return;
            }
            if (!player.hasEnoughGold(template.gold))
            {
                MessageBox.ChangeToShop("金币", "招财符", "goldPk", (ShopBuyTanKuang cf) => { }, true);
                return;
            }
            if (!player.hasEnoughWood(template.wood))
            {
                MessageBox.ChangeToShop("木材", "伐木令", "stockPk", (ShopBuyTanKuang cf) => { }, true);
                return;
            }
        }
        if (!hasFreeFarmer())
        {
            showBuyFarmer(true);
            return;
        }

        BuildPanel panel = goBuildPanel.GetComponent<BuildPanel>();
        if (panel != null && panel.isDisplay)
        {
            panel.Hide(View.AnimatorType.None);
        }

        // The stored entry is taken now: a push may replace the whole store before the answer.
        JsonObject keepEntry = null;
        if (template.isKeep && player.keep_build != null && template.keepBuildingIdx >= 0 && template.keepBuildingIdx < player.keep_build.Count)
        {
            keepEntry = player.keep_build[template.keepBuildingIdx];
        }

        SetLoading(space, true);
        Action<PomeloResponse> cb = (PomeloResponse resp) =>
        {
            SetLoading(space, false);
            if (!resp.isOk())
            {
                MessageBox.alert(resp.getErr());
                return;
            }
            space.build(resp.getData());
            if (keepEntry != null && player.keep_build != null)
            {
                // The stored building is back on the map, so its entry leaves the store (a no-op
                // when a pushed store already left it out).
                player.keep_build.Remove(keepEntry);
            }
            if (player.onBuildCreate != null)
            {
                player.onBuildCreate(space);
            }
        };
        if (template.isKeep)
        {
            NetworkManager.instance.ReBuild(space.id, template.keepBuildingIdx, cb);
        }
        else
        {
            NetworkManager.instance.Build(space.id, template.type, cb);
        }
    }

    public void doBuildingUpgrade()
    {
        Building b = currentBuilding;
        if (b == null || b.state != Building.State.Normal || b.isMaxLevel() || b.pending)
        {
            return;
        }
        if (!player.hasEnoughGold(b.upgradeGold))
        {
            MessageBox.ChangeToShop("金币", "招财符", "goldPk", (ShopBuyTanKuang cf) => { }, true);
            return;
        }
        if (!player.hasEnoughWood(b.upgradeWood))
        {
            MessageBox.ChangeToShop("木材", "伐木令", "stockPk", (ShopBuyTanKuang cf) => { }, true);
            return;
        }
        if (!hasFreeFarmer())
        {
            showBuyFarmer(true);
            return;
        }
        SetLoading(b, true);
        NetworkManager.instance.Upgrade(b.id, (PomeloResponse resp) =>
        {
            SetLoading(b, false);
            if (!resp.isOk())
            {
                MessageBox.alert(resp.getErr());
                return;
            }
            b.setUpgrading(resp.getData());
            if (player.onBuildUpgrade != null)
            {
                player.onBuildUpgrade(b);
            }
        });
    }

    public FastUpgrade doFastUpgrade()
    {
        if (currentBuilding == null) return null;
        FastUpgrade fast = Util.CreateView<FastUpgrade>();
        fast.cityUI = this;
        fast.building = currentBuilding;
        return fast;
    }

    /// <summary>
    /// Stops the selected building's construction (back to an empty plot) or upgrade.
    /// </summary>
    public void doBuildingCancel()
    {
        Building b = currentBuilding;
        if (b == null || !(b.isBuilding() || b.isUpgrading()) || b.pending)
        {
            return;
        }
        SetLoading(b, true);
        NetworkManager.instance.Request("player.buildHandler.cancel", new JsonObject() { { "bid", b.id } }, (PomeloResponse resp) =>
        {
            SetLoading(b, false);
            if (!resp.isOk())
            {
                MessageBox.alert(resp.getErr());
                return;
            }
            b.cancel();
            if (player.onBuildCancel != null)
            {
                player.onBuildCancel(b);
            }
        });
    }

    #endregion
}
