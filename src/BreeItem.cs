/*
 * Shows one tip row in the BreeUp guide panel. BreeUp sets Json before the row starts. Start
 * caches the child widgets, and LoadItem copies the title and description, shows the Sprite marker
 * when toggle is 1, and shows a button when the optional btn key is 1. Clicking that button routes
 * by the title text to a shop tab, a panel or a controller, then closes the guide through BreeUp's
 * static instance.
 */
using UnityEngine;
using SimpleJson;
using System;
public class BreeItem : View
{
    /// <summary>
    /// Read keys are title, shuoming and toggle; btn is optional and counts as 0 when absent.
    /// </summary>
    public JsonObject Json;
    GameObject btn;
    UILabel title;
    UILabel shuoming;
    GameObject sprite;

    void Start()
    {

        btn = Find("btn").gameObject;
        title = this.Find<UILabel>("title");
        shuoming = this.Find<UILabel>("shuoming");
        sprite = Find("Sprite").gameObject;
        LoadItem();
    }
    void LoadItem()
    {
        // A row without data keeps the prefab's own text.
        if (Json == null)
            return;
        title.text = Json["title"].ToString();
        shuoming.text = Json["shuoming"].ToString();
        int toggle = Convert.ToInt32(Json["toggle"]);
        int btnNum = 0;
        if (Json.ContainsKey("btn"))
        {
            // Example: {"btn":1} shows the button, while a missing key or any other value hides
            // it.
            btnNum = Convert.ToInt32(Json["btn"]);
        }
        if (toggle == 1)
        {
            sprite.gameObject.SetActive(true);
        }
        else
        {
            sprite.gameObject.SetActive(false);
        }
        if (btnNum == 1)
        {
            btn.gameObject.SetActive(true);
            // Plain assignment rather than += leaves a single handler on the button.
            UIEventListener.Get(btn).onClick = ChoosePanel;

        }
        else
        {
            btn.gameObject.SetActive(false);
        }
    }

    void ChoosePanel(GameObject s)
    {
        // Dispatch keys on the label's current text, so a title in the tip config must match one
        // of these strings exactly to reach its screen.
        switch (title.text)
        {
            case "抽取武将":
            case "紫色武将":
            case "招募武将":
                GameApplication.instance.SetController(ControllerId.Shop);
                break;
            case "首充武将":
            case "购买元宝":
            case "首充优惠":
                // The static tab choice is written before SetController opens the shop.
                Shop_Jiuguan.defaultTab = 2;
                GameApplication.instance.SetController(ControllerId.Shop);
                break;
            case "武将进阶":
           case "武将强化":
                // Both upgrade titles open the general popup on its default view; 获得武魂
                // additionally calls ToFenjie.
                GeneralPopupPanel panel1 = GeneralPopupPanel.Open();
                panel1.Show();
                break;
            case "获得武魂":
                GeneralPopupPanel panel = GeneralPopupPanel.Open();
                panel.Show();
                panel.ToFenjie();
                break;
            case "绿色套装":
                Shop_Jiuguan.defaultTab = 3;
                Shop_Jiuguan.shopTabId = 2;
                GameApplication.instance.SetController(ControllerId.Shop);
                break;
            case "强化石":
                Shop_Jiuguan.defaultTab = 3;
                Shop_Jiuguan.shopTabId = 1;
                GameApplication.instance.SetController(ControllerId.Shop);
                break;
            // Although it is written mid-switch, default runs only for titles that match no case,
            // including the cases listed below it; it shows a retry message.
            default:
                MessageBox.alert("请稍后再试", 1f);
                break;

            case "签到送神将":
            case "每日签到":
                GameObject prefab = Resources.Load("prefab2/common/DayPrizeView") as GameObject;
                // The daily prize view is attached under the UIRoot that contains this row.
                GameObject copy = NGUITools.AddChild(NGUITools.FindInParents<UIRoot>(this.gameObject).gameObject, prefab);
                break;
            case "兑换武将":
                Util.CreateView<RankIndex>(string.Empty);
                Util.CreateView<RankShop>(string.Empty);
                break;
            case "史实活动":
            case "资源活动":
                GameApplication.instance.SetController(ControllerId.Activity);
                break;
            case "武将上阵":
            case "装备神器":
                GameApplication.instance.SetController(ControllerId.Team);
                break;
            case "主城建设":
            case "建筑生产":
                GameApplication.instance.SetController(ControllerId.CityHome);
                break;
            case "剧情模式":
                GameApplication.instance.SetController(ControllerId.Fb);
                break;
            case "成长礼包":
            case "等级礼包":
                JingCaiHuoDong.tableId = 4;
                JingCaiHuoDong.CreateHuoDongPanel();
                break;
            case "紫色套装":
                SceretShop.openCreat();
                break;
            case "主线任务"://任务
                MissionPanel.Create();
                break;
            case "决战排名":
                Util.CreateView<RankIndex>(string.Empty);
                Util.CreateView<RankBang>(string.Empty);
                break;
            case "掠夺资源":
                Util.CreateView<RankMap>(string.Empty);
                break;
            case "军团"://军团
                // With clan_id 0 the player gets a join-or-create message instead of the clan
                // screen.
                if (Player.instance().clan_id == 0)
                {
                    MessageBox.alert("您现在没有加入军团,请先加入或创建军团");

                }
                else
                {
                    GameObject prefab3 = Resources.Load("prefab2/Clan/MyClan") as GameObject;
                    GameObject copy3 = NGUITools.AddChild(NGUITools.FindInParents<UIRoot>(this.gameObject).gameObject, prefab3);
                }
                break;
            case "军团战"://军团战
                if (Player.instance().clan_id == 0)
                {
                    // Without a clan, the NoClanFight prefab opens under the application root in
                    // place of the ClanFight view.
                    GameObject prefab3 = Resources.Load("prefab2/Clan/NoClanFight") as GameObject;
                    GameObject copy3 = NGUITools.AddChild(GameApplication.instance.gameObject, prefab3);
                }
                else
                {
                    ClanFight clanFight = Util.CreateView<ClanFight>(string.Empty);
                }
                break;
            case "军团商店":
                if (Player.instance().clan_id == 0)
                {
                    MessageBox.alert("您现在没有加入军团,请先加入或创建军团");
                }
                else
                {
                    ClanShop clanShop = Util.CreateListView<ClanShop>();
                }
                break;
            case "红包"://军团红包
                // The red-packet entry opens the Hongbao view when clan_id is 0 and
                // ClanHongBaoPanel otherwise.
                if (Player.instance().clan_id == 0)
                {
                    Util.CreateView<ClanHongbao>("prefab2/Clan/Hongbao");
                }
                else
                {
                    Util.CreateView<ClanHongBaoPanel>("");
                }
                break;
           case "装备列表":
            case "装备强化":
            case "装备分解":
                Util.CreateView<EquipmentPanel>(string.Empty);
                break;
            case "装备碎片":
                EquipmentPanel ep = Util.CreateView<EquipmentPanel>(string.Empty);
                // The static piece tab is set after the equipment panel is created.
                EquipmentPanel.tab_on_show = EquipmentPanel.TabId.Piece;
                break;
        }
        // Runs after every branch, including default and the no-clan messages, so any click closes
        // the guide panel.
        BreeUp.instance.ClosePanel();
    }

}
