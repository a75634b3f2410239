/*
 * List view that loads the player's envelopes from myGiftList, shows the reply's clan rewards in
 * the receive grid, and lists only models of type ToSend as HongBaoStoreClanItem rows.
 */
using SimpleJson;
using System;
using System.Collections.Generic;
using UnityEngine;
public class HongBaoStoreList : ListView<MyHongBaoModel, HongBaoStoreClanItem>
{
    protected override string prefab_item_path
    {
        get
        {
            return "prefab2/HongBao/HongBaoStoreClanItem";
        }
    }

    protected override PomeloRequest Query()
    {
        return NetworkManager.instance.Request("player.redHandler.myGiftList", null);
    }

    /// <summary>
    /// Clears old grid children first so that reloads do not stack rewards, then rebuilds DropItems
    /// from data.clan. It returns data.list for the base class to turn into models. The reply must
    /// contain both arrays.
    /// </summary>
    protected override List<JsonObject> ParseData(PomeloResponse resp)
    {
        GameObject grid = base.transform.FindChild("Container/Receive/Grid").gameObject;
        if (grid.transform.childCount > 0)
        {
            Util.DestroyTransformChilds(grid.transform);
        }
        List<object> clanArr = resp.getData()["clan"] as List<object>;
        List<JsonObject> clanJs = new List<JsonObject>();
        clanArr.ForEach(item => clanJs.Add(item as JsonObject));
        clanJs.ForEach(delegate (JsonObject jsItem) {
            DropItemModel model = new DropItemModel(jsItem);
            DropItem item2 = DropItem.Create(grid, model, new Vector2(), new Vector2());
            item2.depth = 5;
        });
        grid.GetComponent<UIGrid>().Reposition();
        List<object> arr = resp.getData()["list"] as List<object>;
        List<JsonObject> list = new List<JsonObject>();
        arr.ForEach(obj => list.Add(obj as JsonObject));
        base.transform.Find("Container/Receive").gameObject.SetActive(true);
        return list;
    }

    protected override bool OnDataLoaded(List<MyHongBaoModel> model_list)
    {
        // Filtering happens after parsing, so rows of other types are parsed but not shown.
        return base.OnDataLoaded(model_list.FindAll(m => m.type == MyHongBaoModel.Type.ToSend));
    }

    protected override void ShowEmptyTips()
    {
        // Hides the receive section that ParseData shows, when there is nothing to list.
        base.transform.Find("Container/Receive").gameObject.SetActive(false);
        base.ShowEmptyTips();
    }
}
