/*
 * Publish list. Query picks the clan-wide gift route for clan admins and the personal list
 * otherwise. ParseData both rebuilds the Receive grid of DropItems from the send array and returns
 * the list array as row data, and ShowList hides ToOpen rows from non-admins. Each row publishes
 * through PublishItem, and on success both this view and the clan HongBao list reload.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJson;


public class ClanHongBaoPublicList : ListView<ClanHongBaoPublishModel, HongBaoPublishItem>
{
	protected override string prefab_item_path
	{
		get
		{
			return "prefab2/Clan/ClanHongBaoGiveItem";
		}
	}

    protected override List<JsonObject> ParseData(PomeloResponse resp)
    {
        // Old DropItems are destroyed first so each reload doesn't stack a new set on top of the
        // previous one.
        GameObject tmp_items = transform.FindChild("Container/Receive/Grid").gameObject;
        if (tmp_items.transform.childCount > 0)
        {
            Util.DestroyTransformChilds(tmp_items.transform);
        }
        List<object> temp = resp.getData()["send"] as List<object>;
        List<JsonObject> tempjs = new List<JsonObject>();
        temp.ForEach((object item) =>
        {
            tempjs.Add(item as JsonObject);
        });

        tempjs.ForEach(delegate(JsonObject jsItem)
        {
            DropItemModel itemModel = new DropItemModel(jsItem);
            DropItem item = DropItem.Create(tmp_items, itemModel);
            item.depth = 5;
        });
        // Repositions only after all items exist so the grid lays them out together.
        tmp_items.GetComponent<UIGrid>().Reposition();

        var data = resp.getData()["list"] as List<object>;

        List<JsonObject> models = new List<JsonObject>();
        data.ForEach((object obj) =>
        {

            models.Add(obj as JsonObject);
        });
        // Receive is shown here and hidden again by ShowEmptyTips when there are no rows.
        transform.Find("Container/Receive").gameObject.SetActive(true);
        return models;
    }
	protected override PomeloRequest Query ()
	{
		PomeloRequest req = null;
        Player pbl = Player.instance();
        // ClanAdmin above 0 counts as admin here and in ShowList.
        if(pbl.ClanAdmin>0){
            req = NetworkManager.instance.Request("player.redHandler.clanGift", new JsonObject { { "clan_id", Player.instance().clan_id }  });
        }else{
            req = NetworkManager.instance.Request("player.redHandler.myGiftList");
        }
		return req;
	}

    public override void ShowList()
    {
        Player pbl = Player.instance();
        if(pbl.ClanAdmin<=0){
            List<ClanHongBaoPublishModel> deleItem = new List<ClanHongBaoPublishModel>();
            // Removals are collected first and applied afterwards so models isn't changed while
            // foreach enumerates it.
            foreach (ClanHongBaoPublishModel item in models)
            {
                if (item.type == MyHongBaoModel.Type.ToOpen)
                {
                    deleItem.Add(item);
                }
            }
            foreach (ClanHongBaoPublishModel item in deleItem)
            {
                models.Remove(item);
            }
        }
        base.ShowList();
    }

    public void PublishItem(HongBaoPublishItem item)
    {
        StartCoroutine(doPublish(item));
    }

    protected override void ShowEmptyTips()
    {
        transform.Find("Container/NoRecord").gameObject.SetActive(true);
        transform.Find("Container/Receive").gameObject.SetActive(false);
        base.ShowEmptyTips();
    }

	IEnumerator doPublish(HongBaoPublishItem item)
	{
		PomeloRequest req = null;
        // A positive id means an existing clan entry to open; otherwise the pur_id is put to the
        // clan with type 1.
        if (item.model.id > 0)
        {
            req = NetworkManager.instance.Request("player.redHandler.openClanGift", new JsonObject { { "id", item.model.id } });
        }
        else
        {
            req = NetworkManager.instance.Request("player.redHandler.putToClan", new JsonObject { { "pur_id", item.model.pur_id }, { "type", 1 } });
        }

		while (!req.IsDone)
		{
			yield return null;
		}
		
		PomeloResponse resp = req.Response;
		if (!resp.IsOk)
		{
			MessageBox.alert(resp.getErr());
			yield break;
		}

        // ToSend entries open a prize view whose cnt is per_value times 10, so a per_value of 5
        // gives 50; all other types get a plain success alert.
        if(item.model.type == MyHongBaoModel.Type.ToSend)
        {
            HongbMPrize hbPrize = Util.CreateView<HongbMPrize>(string.Empty);
            hbPrize.prize = item.model.sendPrize;
            hbPrize.type = 1;
            hbPrize.cnt = item.model.per_value * 10;
        }
        else
        {
            MessageBox.alert("发送成功");
        }
        Reload();
		// Also reloads the clan list through its static instance, if one exists.
		ClanHongBaoList.RefreshList();
	}
    public void OpenJiuGuan()
    {
        PopupView.CloseAll();
        Shop_Jiuguan.defaultTab = 2;
        GameApplication.instance.SetController(ControllerId.Shop, false, true);
    }

}
