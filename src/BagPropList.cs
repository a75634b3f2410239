/*
 * Lists the bag's props and carries out their use. UseProp starts a coroutine. A prop flagged as
 * not usable only navigates to a related screen. A usable one asks for a quantity, sends it to the
 * server, lowers the local count and then shows what was gained. A row whose count reaches zero
 * triggers Reload of the whole list; otherwise only that row is refreshed.
 */
using System.Collections.Generic;
using SimpleJson;
using System.Collections;


public class BagPropList : ListView<PropModel, BagPropItem> {

	protected override string content_panel_path { get { return "propPanel"; } }
	protected override string prefab_item_path { get { return "prefab2/Bag/BagItem"; } }
	protected override string empty_tips_path { get { return content_panel_path + "/empty"; } }

    void Start()
    {
        StartCoroutine(base.Start());
        SetContentVisable(true);
    }


	protected override PomeloRequest Query() {
        return NetworkManager.instance.Request("player.itemHandler.list");
	}

	protected override void OnEnable() {
		base.OnEnable();
        SetContentVisable(true);
	}

	protected override void OnDisable() {
		base.OnDisable();
        SetContentVisable(false);
	}

    public void ReFrush()
    {
        Reload();
    }

	public void UseProp(BagPropItem item) {

        StartCoroutine(doUsePropItem(item));
	}



    IEnumerator doUsePropItem(BagPropItem item)
    {
        var prop = item.model;

        // Non-usable props never reach the server here. Each listed type opens another screen,
        // while Exp, Food and GeneralFragment do nothing.
        if (prop.useable == false)
        {
            switch (prop.prop_id)
            {
                case GameItemType.Coupon: //抵用券
                    // The action passed with the city-home navigation sets JingCaiHuoDong.tableId
                    // to 2 before creating that panel.
                    app.GoTo(ControllerId.CityHome, () =>
                    {
                        JingCaiHuoDong.tableId=2;
                        JingCaiHuoDong.CreateHuoDongPanel();
                    });
                    break;
                case GameItemType.EnlistKey://招募令
                    app.GoTo(ControllerId.Shop);
                    break;
                case GameItemType.SecretShopKey://钥匙
                    app.GoTo(ControllerId.CityHome, () =>
                    {
                        SceretShop.openCreat();
                    });
                    break;
                case GameItemType.SoulGreen://绿魂石
                case GameItemType.SoulBlue://蓝魂石
                case GameItemType.SoulPurple://紫魂石
                case GameItemType.GenExpPk:
                    GeneralPopupPanel.Open();
                    break;
                case GameItemType.EquipStoneN://装备强化石头
                case GameItemType.EquipStoneR://装备强化石头
                case GameItemType.EquipStoneS://装备强化石头
                    EquipmentPanel ep = Util.CreateView<EquipmentPanel>(string.Empty);
                    ep.Show(View.AnimatorType.Fade);

                    break;
                case GameItemType.ChgName:
                    ChangeName.open(item,this);
                    break;
                case GameItemType.Exp:
                    break;
                case GameItemType.Food:
                    break;
                case GameItemType.GeneralFragment:
                    break;  
            }
            yield break;
        }

        //可用使用

        int use_count = 1;

        // A usable prop first asks for a quantity, capped at the number owned.
        QuantityChoose choose = Util.CreateView<QuantityChoose>(string.Empty);
        choose.desc = string.Format("[78523a]请选择使用 [ab3e3e]{0}[-] 的数量", prop.name);
        choose.MaxCount = prop.count;
        choose.spriteName = GameItemTools.getItemSpriteName(prop.prop_id);
        // The close callback sets choosed, and the loop below polls it once per frame, so the
        // coroutine waits until the dialog closes.
        bool choosed = false;
        choose.onClosed += (bool isHide) =>
        {
            choosed = true;
        };
        choose.Show(View.AnimatorType.Fade);
        while (choosed == false) {
            yield return 0;
        }
        choose.onClosed = null;
        // Cancelling the dialog ends the use without sending any request.
        if (choose.is_confirm == false) {
            yield break;
        }
        use_count = choose.count;

        // The item id and the chosen count go out as item_id and cnt, and the coroutine polls each
        // frame until the request finishes.
        var req = NetworkManager.instance.Request("player.itemHandler.use", new JsonObject() {
            {"item_id", item.model.id},
            {"cnt", use_count}
        });
        while (req.IsDone == false) {
            yield return 0;
        }
        var resp = req.Response;
        if (resp.IsOk == false) {
            MessageBox.alert(resp.getErr(), 1f);
            yield break;
        }

        // The local count drops only after a successful reply. For example, using 2 of 5 leaves 3
        // and refreshes just this row, while using all 5 leaves 0 and reloads the list.
        item.model.count -= use_count;
        if (item.model.count > 0)
        {
            item.UpdateContent();
        }
        else
        {
            Reload();
        }
        // Resource packs report the gain as add times the count used; for example, add 100 used 3
        // times reports 300. Every other prop shows the reward list from the reply.
        switch (prop.prop_id)
        {
            case GameItemType.GoldPk:
            case GameItemType.StockPk:
            case GameItemType.FoodPk:
                string name = string.Empty;
                if (prop.prop_id == GameItemType.FoodPk)
                {
                    name = "粮草";
                }
                else if (prop.prop_id == GameItemType.GoldPk)
                {
                    name = "金币";
                }
                else {
                    name = "木材";
                }
                MessageBox.alert(string.Format("使用成功，已增加{0}{1}", prop.add*use_count, name), 1f);
                break;
            default:
                try
                {
                    var prize_list = resp.getList();
                    List<DropItemModel> models = new List<DropItemModel>();
                    // A prize entry that fails to parse is logged and skipped, so the others are
                    // still shown.
                    prize_list.ForEach((d) =>
                    {
                        try
                        {
                            models.Add(new DropItemModel(d));
                        }
                        catch (System.Exception e)
                        {
                            Util.LogException(e);
                        }
                    });

                    // If no prize parsed, no panel appears.
                    if (models.Count > 0)
                    {
                        var success = Util.CreateView<SuccessPanel>(string.Empty);
                        success.models = models;
                        success.Show(View.AnimatorType.Scale);
                    }
                }
                catch (System.Exception e)
                {
                    // When reading the reply's list throws, a plain success message is shown
                    // instead, because the server already accepted the use.
                    MessageBox.alert("使用成功!", 1f);

                    Util.LogException(e);
                }
                break;
        }
    }
	
}
