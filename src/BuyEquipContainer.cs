/*
 * Shows a grid of items for sale from the server's equipment shop inside an NGUI view. The view is
 * created as one shared instance through either of two open overloads. The overload used sets
 * openType, and the response callback reads it: with 0 every returned entry gets a row, and with 1
 * only entries whose "get.kind" equals the code KeyValue derives from kind get one. Start runs on
 * a later frame than open, so the fields open assigns right after AddChild are already set when
 * Start loads the row prefab and sends the request.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJson;

public class BuyEquipContainer:View {
    private UIGrid shopGrid;
    private GameObject shopItem;

    public EquipmentList equip;
    public EquipmentSetupList changeEquip;
    public EquipmentModel.Kind kind;
    public int openType=0;
    public static BuyEquipContainer instance;

    public bool empty = false;
    private void Start()
    {
        shopGrid = Find<UIGrid>("BuyGrid");
        shopItem = Resources.Load("prefab2/shop/shop_gemItem") as GameObject;
        CreatBlueList();
    }
    private void CreatBlueList()
    {
        if (empty)
        {
            Debug.LogError("wei kong...");
        }
        // If the grid already has rows, it is not filled again and no request is sent.
        if(shopGrid.transform.childCount>0)
        {
            return;
        }

        ViewLoading vload =  ViewLoading.AddLoad(gameObject, new Vector3(0, -350, 0));
        string reqPath = "player.shopHandler.shop";
        var req = new JsonObject();
        req.Add("type", "eqShop");
        NetworkManager.request(reqPath, req, (PomeloResponse cb) =>
        { 
            // Unity's overloaded equality treats a destroyed component as null, so a response that
            // arrives after this view is gone is dropped.
            if(this==null)
                return;
            if (cb.isOk())
            {
                // Only a successful response clears the loader's flag.
                vload.mStarted = false;
                var data = cb.getList();
                if(openType==0)
                {
                    foreach (var item in data)
                    {
                        GameObject shopItemObj = NGUITools.AddChild(shopGrid.gameObject, shopItem);
                        ShopGemItem gemItem = shopItemObj.GetComponent<ShopGemItem>();
                        gemItem.json = item;
                        gemItem.buyType = "gemShop";
                    }
                    // Setting repositionNow makes UIGrid lay out the new rows on its next update.
                    shopGrid.repositionNow = true;
                }
                else if(openType==1)
                {
                    // Matching entries are collected first, then rows are created for them in the
                    // order the server returned them.
                    List<JsonObject> cachItem = new List<JsonObject>();
                    string kindvalue = KeyValue();
                    foreach (var item in data)
                    {
                        JsonObject get = (JsonObject)item["get"];
                        if (get["kind"].ToString() == kindvalue)
                        {
                            cachItem.Add(item);
                        }
                    }
                    foreach (var item in cachItem)
                    {
                        GameObject shopItemObj = NGUITools.AddChild(shopGrid.gameObject, shopItem);
                        ShopGemItem gemItem = shopItemObj.GetComponent<ShopGemItem>();
                        gemItem.json = item;
                        gemItem.buyType = "gemShop";
                    }
                    shopGrid.repositionNow = true;
                }
            }
        });
    }
    private string KeyValue()
    {
        string value = string.Empty;
        // Mount and Treasure, like any kind not listed, leave the value empty.
        switch (kind)
        {
            case EquipmentModel.Kind.Armor: value = "hj"; break;
            case EquipmentModel.Kind.Helmet: value = "tk"; break;
            case EquipmentModel.Kind.Mount: break;
            case EquipmentModel.Kind.Treasure: break;
            case EquipmentModel.Kind.Weapon: value = "wq"; break;
            case EquipmentModel.Kind.Wrist: value = "hw"; break;
        }
        return value;
    }
    public static BuyEquipContainer open(GameObject grid,EquipmentList equip)
    {
        // If an instance already exists it is returned unchanged, and grid and equip are ignored.
        if (instance == null)
        {
            GameObject prefab = Resources.Load("prefab2/equipment/BuyEquipContainer") as GameObject;
            GameObject clone = NGUITools.AddChild(grid, prefab);
            instance = clone.GetComponent<BuyEquipContainer>();
            instance.equip = equip;
            instance.openType = 0;
        }
        return instance;
    }
    /// <summary>
    /// Works like the other overload, but stores the setup list and kind and selects the filtered
    /// mode.
    /// </summary>
    public static BuyEquipContainer open(GameObject grid, EquipmentSetupList equip ,EquipmentModel.Kind kind)
    {
        if (instance == null)
        {
            GameObject prefab = Resources.Load("prefab2/equipment/BuyEquipContainer") as GameObject;
            GameObject clone = NGUITools.AddChild(grid, prefab);
            instance = clone.GetComponent<BuyEquipContainer>();
            instance.changeEquip = equip;
            instance.kind = kind;
            instance.openType = 1;
        }
        return instance;
    }
    public void DesGameObj()
    {
        // Closes with no animation and destroys the object.
        Close(AnimatorType.None, null, true);
    }
}
