/*
 * Context menu for a selected Building. Its buttons are shown or hidden according to the
 * building's state and then laid out in a grid. Init finds the six Grid/ItemN buttons once and
 * routes them all to itemClickHandle, which picks a CityUIPanel dialog by button name and then
 * hides the menu through the city controller. BeforeShow refreshes the title and the button
 * visibility on each show, so building must be set before the menu is shown.
 */
using UnityEngine;
public class BuildingMenu : CityView
{
    public Building building;
    private Player player;
    private bool mInited = false;

    private UILabel lbTitle;
    private UIButton btnBuild;
    private UIButton btnCancel;
    private UIButton btnDetail;
    private UIButton btnUpgrade;
    private UIButton btnFinish;
    private UIButton btnFarmer;
    private UIButton btnRemove;
    private UIGrid grid;
    public GameObject homeController;

    void Start()
    {
        Init();
    }

    void Init()
    {
        if (mInited) return;
        DontDestroyOnClose = true;
        lbTitle = Find<UILabel>("title");
        grid = Find<UIGrid>("Grid");
        btnBuild = Find<UIButton>("Grid/Item0");
        btnCancel = Find<UIButton>("Grid/Item1");
        btnDetail = Find<UIButton>("Grid/Item2");
        btnUpgrade = Find<UIButton>("Grid/Item3");
        btnFinish = Find<UIButton>("Grid/Item4");
        btnFarmer = Find<UIButton>("Grid/Item5");
        UIButton[] btns = { btnBuild, btnCancel, btnDetail, btnUpgrade, btnFinish, btnFarmer };

        foreach (var btn in btns)
        {
            EventDelegate.Add(btn.onClick, itemClickHandle);
        }

        mInited = true;
    }

    protected override void BeforeShow()
    {
        base.BeforeShow();
        // Init is called here too, so the widgets exist even if the menu is shown before Start has
        // run.
        Init();
        // Shield buildings show the bare name; other buildings get a level suffix, for example "
        // (Lv.3)" at level 3.
        lbTitle.text = string.Format("{0}{1}", building.name, building.isShield()?string.Empty:(" (Lv." + building.level + ")"));

        InitMenuItems();
    }

    protected override void OnShow()
    {
        base.OnShow();
        grid.Reposition();
    }


    /// <summary>
    /// 初始化菜单
    /// </summary>
    private void InitMenuItems()
    {
        //城墙未生效，则显示（购买城墙）
        if (building.type == BuildTypes.SHIELD && building.getExpireTime() <= 0)
        {
            btnBuild.gameObject.SetActive(true);
        }
        else
        {
            btnBuild.gameObject.SetActive(false);
        }

        //建造/升级中
        if (building.isBuilding() || building.isUpgrading())
        {
            btnCancel.gameObject.SetActive(true);
        }
        else
        {
            btnCancel.gameObject.SetActive(false);
        }
        //始终显示
        btnDetail.gameObject.SetActive(true);
        //非城墙，正常情况，非最高级
        if (!building.isShield() && building.state == Building.State.Normal && !building.isMaxLevel())
        {
            btnUpgrade.gameObject.SetActive(true);
        }
        else
        {
            btnUpgrade.gameObject.SetActive(false);
        }

        //建造/升级中
        if (building.isBuilding() || building.isUpgrading())
        {
            btnFinish.gameObject.SetActive(true);
        }
        else
        {
            btnFinish.gameObject.SetActive(false);
        }

        // The farmer limit of 5 matches the "x/5" text written by UpdateBtnContent.
        player = Player.instance();
        //雇佣农民,主城&&农夫小于5
        if (player.farmer < 5 && building.type == BuildTypes.HOME)
        {
            btnFarmer.gameObject.SetActive(true);
        }
        else
        {
            btnFarmer.gameObject.SetActive(false);
        }

        // Labels are refreshed only on active buttons, so hidden buttons are left untouched.
        foreach (Transform tran in grid.transform)
        {
            if (tran.gameObject.activeSelf)
                UpdateBtnContent(tran);
        }
        // Repositions the grid immediately and again on its next update, so the layout reflects
        // the buttons just toggled.
        grid.enabled = true;
        grid.Reposition();
        grid.repositionNow = true;
    }
    /// <summary>
    /// Only Item3, with the upgrade gold and wood, and Item5, with the farmer count out of 5, have
    /// extra labels; other names change nothing.
    /// </summary>
    private void UpdateBtnContent(Transform btn)
    {
        switch (btn.name)
        {
            case "Item3":
                FindLabel("gold", btn).text = building.upgradeGold.ToString();
                FindLabel("wood", btn).text = building.upgradeWood.ToString();

                break;
            case "Item5":
                FindLabel("value", btn).text = string.Format("{0}/{1}", Player.instance().farmer, 5);
                break;
        }
    }


    private void itemClickHandle()
    {
        // All menu buttons share this handler, so UIButton.current identifies which one was
        // clicked.
        UIButton btn = UIButton.current;
        switch (btn.name)
        {
		case "Item0":{
				CityUIPanel.instance.ShowBuildChengqiang();
			}break;
            case "Item1":
                CityUIPanel.instance.showBuildingCancelConfirm();
                break;
            case "Item2":
                // For shield buildings the detail button opens a different dialog.
                if (building.type == BuildTypes.SHIELD)
                    CityUIPanel.instance.showChengqiangDetail();
                else
                    CityUIPanel.instance.showBuildingDetail();
                break;
            case "Item3":
                CityUIPanel.instance.showBuildingUpgrade();
                break;
            case "Item4":
                CityUIPanel.instance.showFinishByGemConfirm();
                break;
            case "Item5":
                CityUIPanel.instance.showBuyFarmer(false);
                break;
            case "Item6":
                CityUIPanel.instance.showBuildingRemove();
                break;
            default:
                break;
        }
        // Runs after every case, including unmatched names, so any click hides the menu.
        CityUIPanel.instance.cityController.hideBuildingMenu();
    }

}
