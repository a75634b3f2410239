/*
 * Popup that shows the number num and a grid with one DropItem per entry of json, each key with
 * its count. Both public fields are read in Start, so they must be set before the popup's first
 * frame. The green, blue and purple panels are hidden at start. A separate layout routine fills
 * them from three fixed json keys and centres the visible ones.
 */
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

public class GeneralFenjie : PopupView
{
    public int num;
    
    public JsonObject json;
    
    private List<GameObject> list = new List<GameObject>();

    private UIGrid grid;
    
    private GameObject green;
    private GameObject blue;
    private GameObject purple;

    void Start()
    {
        // Runs PopupView's setup before this popup's own lookups.
        base.Start();
        
        EventDelegate.Add(Find<UIButton>("close").onClick, Close);

        green = Find("back/green").gameObject;
        green.SetActive(false);
        blue = Find("back/blue").gameObject;
        blue.SetActive(false);
        purple = Find("back/purple").gameObject;
        purple.SetActive(false);
        
        grid = Find<UIGrid>("back/Grid");
        
        ShowInfo();
    }

    private void ShowInfo()
    {
        Find<UILabel>("back/number").text = num.ToString();

        // This local list shadows the GameObject list field used by the region below.
        var list = new List<DropItemModel>();

        foreach (var o in json)
        {
            // Each entry is wrapped as a {"key", "cnt"} object for DropItemModel; grid order
            // follows json enumeration order.
            list.Add(new DropItemModel(new JsonObject()
            {
                {"key", o.Key},
                {"cnt", o.Value}
            }));
        }
        list.ForEach(model =>
        {
            var item = DropItem.Create(grid.gameObject, model, new Vector2(72,105));

            // Higher NGUI depth draws on top of lower-depth widgets in the same panel.
            item.GetComponent<UIWidget>().depth = 20;
        });
    }

    #region 

    /// <summary>
    /// Each key that is present fills its panel's label with "X" plus the count and appends the
    /// panel in green, blue, purple order. Example: only wuhunN and wuhunS give green at x -72 and
    /// purple at x 72.
    /// </summary>
    private void ShowTankuang()
    {
        Find<UILabel>("back/number").text = num.ToString();

        if (json.ContainsKey("wuhunN"))
        {
            Find<UILabel>("back/green/num").text = string.Format("X{0}", json["wuhunN"]);
            list.Add(green);
        }

        if (json.ContainsKey("wuhunR"))
        {
            Find<UILabel>("back/blue/num").text = string.Format("X{0}", json["wuhunR"]);
            list.Add(blue);
        }

        if (json.ContainsKey("wuhunS"))
        {
            Find<UILabel>("back/purple/num").text = string.Format("X{0}", json["wuhunS"]);
            list.Add(purple);
        }
        
        
        IndexGameObj();
    }

    /// <summary>
    /// Places one, two or three panels symmetrically around x 0 at y 37. Other counts activate the
    /// objects without moving them, and an empty list returns early.
    /// </summary>
    private void IndexGameObj()
    {
        int count = list.Count;

        if (count == 0)
            return;

        foreach (GameObject o1 in list)
        {
            o1.SetActive(true);
        }

        switch (count)
        {
            case 1:
                list[0].transform.localPosition = new Vector3(0, 37, 0);
                break;

            case 2:
                list[0].transform.localPosition = new Vector3(-72, 37, 0);
                list[1].transform.localPosition = new Vector3(72, 37, 0);
                break;

            case 3:
                list[0].transform.localPosition = new Vector3(-135, 37, 0);
                list[1].transform.localPosition = new Vector3(0, 37, 0);
                list[2].transform.localPosition = new Vector3(135, 37, 0);
                break;
        }
    }

    #endregion
}
