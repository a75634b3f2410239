/*
 * Server picker that turns a list of server JSON objects into one clickable row each, inside a
 * UITable within a scroll view. Entries come from the public list field, which a caller can set,
 * or which the two loader methods fill from the network or from a bundled JSON resource under the
 * key left. Rows are built only in Start, so the list must be filled before Start runs. Clicking a
 * row passes its JSON to onChoose and hides the view.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SimpleJson;
using UnityEngine;

using Debug = UnityEngine.Debug;

public class ChooseServers:View
{
    public class GameServerInfo
    {
        /// <summary>
        /// Reads id, name and url as strings and tag as an integer; Convert.ToInt32 throws if tag
        /// holds non-numeric text.
        /// </summary>
        public GameServerInfo(JsonObject info)
        {
            id = Convert.ToString(info["id"]);
            name = Convert.ToString(info["name"]);
            url = Convert.ToString(info["url"]);
            tag = Convert.ToInt32(info["tag"]);
        }

        public string id { get; private set; }

        public string name { get; private set; }

        public int tag { get; private set; }

        public string url { get; private set; }

    }

    #region 构建属性

    public System.Action<JsonObject> onChoose;

    public List<JsonObject> list = new  List<JsonObject> ();

    #endregion
    private bool itemcollider = true;


    private GameObject obj;

    /// <summary>
    /// 预设
    /// </summary>
    private GameObject prefab;

    /// <summary>
    /// 卷轴
    /// </summary>
    private UIScrollView scrollView;

    /// <summary>
    /// 表格
    /// </summary>
    private UITable table;




    void Start()
    {
        LoadList();
    }


    protected override void Awake()
    {
        obj = Find("bg").gameObject;
        // Marking the background as selected lets NGUI call OnBgSelect with false when focus moves
        // elsewhere.
        UICamera.selectedObject = obj;
        UIEventListener.Get(obj).onSelect = OnBgSelect;
        prefab = Resources.Load("prefab2/welcome/serverItem") as GameObject;
        scrollView = Find<UIScrollView>("bg/Scroll View");
        table = Find<UITable>("bg/Scroll View/Table");
    }


    public void OnBgSelect(GameObject go, bool isSelected)
    {
        if (!isSelected && itemcollider)
        {
        }
    }

    void ReceiveServerList()
    {
        NetworkManager.request("", (PomeloResponse resp) => {
            if (resp.isOk())
            {
                var json = resp.getData<JsonObject>();
                ((List<object>)json["left"]).ForEach(o=>list.Add(o as  JsonObject));
            }
            else
            {
                MessageBox.alert("连接失败");
            }
        });
    }

    void ReceiveThisServerList()
    {
        var json = Util.loadJson<JsonObject>("prefab2/welcome/servers_tips");

        // Each element of left is cast with as, so an element that is not an object is appended as
        // null.
        if (json.ContainsKey("left"))
        {
            ((List<object>)json["left"]).ForEach(o => list.Add(o as JsonObject));
        }
    }


    void LoadList()
    {
        // A null or empty list builds nothing and skips the layout calls.
        if (list == null || list.Count == 0)
            return;
        foreach (JsonObject item in list)
        {
            AddServerItem(item);
        }
        // The table lays out the new rows first, so the scroll view resets against their final
        // bounds.
        table.Reposition();
        scrollView.ResetPosition();
    }

    void AddServerItem(JsonObject json)
    {
        var go = NGUITools.AddChild(table.gameObject, prefab);
        // The row's JSON is stored on its listener so that SendServer can read it back from the
        // clicked object.
        UIEventListener.Get(go.gameObject).parameter = json;
        UIEventListener.Get(go.gameObject).onClick += SendServer;
        go.name = json["id"].ToString();
        Find<UILabel>("num",go.transform).text = json["id"].ToString();
        Find<UILabel>("name",go.transform).text = json["name"].ToString();
        int tag = Convert.ToInt32(json["tag"]);
            // A tag of 1 gives the green new-server style; every other value, including 0, gives
            // the red style.
            if (tag== 1)
            {
                Find<UISprite>("type", go.transform).spriteName = "icon_sever_new";
                Find<UISprite>("back", go.transform).spriteName = "btn_sever_green";
            }
            else
            {
                Find<UISprite>("type",go.transform).spriteName = "icon_sever_hot";
                Find<UISprite>("back",go.transform).spriteName = "btn_sever_red";
            
            }
    }


    void SendServer(GameObject s)
    {
        var json = UIEventListener.Get(s).parameter as JsonObject;
        if (onChoose != null)
        {
            onChoose(json);
        }
        Hide(View.AnimatorType.None);
    }
}
