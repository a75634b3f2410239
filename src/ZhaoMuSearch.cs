/*
 * Preview popup for enlisting: it asks the server for the generals in the enlist_type pool and
 * waits for the reply across frames. It then adds one item per general to the table and opens that
 * general's detail panel when an item is clicked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;

public class ZhaoMuSearch : PopupView
{

    UIScrollView view;
    UITable table;
    List<BaseGeneralModel> generals = new List<BaseGeneralModel>();
    GameObject prefab;
    public string enlist_type = "N";

    // Use this for initialization
    IEnumerator Start()
    {
        base.Start();

        view = Find<UIScrollView>("bg/ScrollView");
        table = Find<UITable>("bg/ScrollView/Table");

        prefab = Resources.Load("prefab2/shop/yulanItem") as GameObject;

        var req = NetworkManager.instance.Request("player.generalHandler.enlistPreview", new JsonObject() { { "type", enlist_type } });
       
        // Polled once per frame so the request does not block the main thread.
        while (!req.IsDone)
        {
            yield return null;
        }

        var resp = req.Response;

        // A failed reply leaves the list empty, so nothing is shown.
        if (!resp.IsOk) yield break;

        resp.getList().ForEach( (d)=> {
            generals.Add(new BaseGeneralModel(d));
        });
        ShowInfo();
    }


    void ShowInfo() {
        generals.ForEach((a) => {

            GameObject go = NGUITools.AddChild(table.gameObject, prefab);
            Find<UILabel>("name", go.transform).text = GeneralModel.NameColor(a.grow, a.name);
            GeneralHead gh = Find<GeneralHead>("GeneralHead", go.transform);
            gh.pic = a.pic;
            gh.grow = a.grow;
            gh.rate = GeneralRate.N;
            // The gid is kept as the listener parameter, and OpenDetailPanel reads it back with an
            // int cast.
            UIEventListener.Get(go).parameter = a.gid;

             //点击武将显示详情
            UIEventListener.Get(go).onClick += OpenDetailPanel;
        });

        // Tells the table to lay out the newly added children.
        table.repositionNow = true;
    }

    /// <summary>
    /// 开启武将详情界面
    /// </summary>
    void OpenDetailPanel(GameObject s)
    {
        int gid = (int) UIEventListener.Get(s).parameter;
        Debug.LogError("gid : " + gid);
        GeneralDetailPanel.Open(gid);

    }

    public void PanelClose()
    {
        Close(View.AnimatorType.Scale, null, true, 0.2f, 0f);
    }
}
