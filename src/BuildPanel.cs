/*
 * Lists the buildings the player can construct as tappable rows in a scrolling grid, and asks
 * CityUIPanel to confirm creation when a row is tapped. On each show, BeforeShow destroys the
 * previous rows and OnShow rebuilds them: entries from the player's keep_build list come first,
 * then one template per type from getListCanBuild. Closing the panel cancels the city controller's
 * building selection, and DontDestroyOnClose keeps the instance for reuse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJson;
public class BuildPanel : CityView
{
    /// <summary>
    /// Assigned in Awake, so it refers to the most recently woken instance.
    /// </summary>
    public static BuildPanel instance;
    private bool mInited = false;
    private UIButton btnClose;
    private UIGrid grid;
    private UIScrollView scrollView;
    /// <summary>
    /// Loaded from Resources on the first addItem call and reused for every later row.
    /// </summary>
    private GameObject _itemPrefab = null;
    /// <summary>
    /// Holds only the rows from the current load, because BeforeShow clears it while destroying the
    /// grid's children.
    /// </summary>
    public List<UnityEngine.GameObject> items = new List<UnityEngine.GameObject>();

    void Awake()
    {
        base.Awake();
        instance = this;
    }
	// Use this for initialization
	void Start () {
        base.Start();
        Init();
    }

    void Init()
    {   if (mInited) return;
        DontDestroyOnClose = true;
        btnClose = Find<UIButton>("Container/Panel View/close_button");
        scrollView = Find<UIScrollView>("Container/Panel View/Panel_list");
        grid = Find<UIGrid>("Container/Panel View/Panel_list/grid");
        // Once the grid has laid out its rows, the scroll view is reset to its start instead of
        // keeping the previous offset.
        grid.onReposition = onGridReposition;
            
        EventDelegate.Add(btnClose.onClick,new EventDelegate.Callback(ButtonHandle));
        mInited = true;
    }

    protected override void OnShow()
    {
        base.OnShow();
        loadBuildingTemplateList();
    }

    protected override void BeforeShow()
    {
        base.BeforeShow();
        // grid stays null until Init has run, so the first show skips destroying children.
        items.Clear();
        if (grid != null)
            Util.DestroyTransformChilds(grid.transform);
    }

    protected override void OnClose(bool isHide)
    {
        base.OnClose(isHide);
        CityController.instance.cancelSelectBuilding();
    }

    private void ButtonHandle()
    {
        UIButton btn = UIButton.current;
        switch (btn.name)
        {
            case "close_button":
                Hide(View.AnimatorType.None, null);
                break;
        }
    }

    private void addItem(BuildingTemplate item)
    {
        if (_itemPrefab == null)
            _itemPrefab = Resources.Load("prefab2/main/item_jianzu") as GameObject;
        GameObject go = NGUITools.AddChild(grid.gameObject,_itemPrefab);
        BuildingTemplateItem bti = go.GetComponent<BuildingTemplateItem>();

        bti.buildingTemplate = item;

        UIEventListener.Get(go).onClick += itemClickHandle;
        items.Add(go);
    }

    private void itemClickHandle(GameObject go)
    {
        BuildingTemplateItem bti = go.GetComponent<BuildingTemplateItem>();
        if (bti != null)
        {
            CityUIPanel.instance.showCreateBuildingConfirm(bti.buildingTemplate);
        }
    }

    private void loadBuildingTemplateList()
    {
        Init();

        List<BuildingTemplate> builds = new List<BuildingTemplate>();
        Player player = Player.instance();

        List<BuildTypes> bts = player.getListCanBuild();
        List<JsonObject> keepBuild = player.keep_build;
        // The lambda captures keepIdx and increments it for each entry, so three kept buildings
        // get indices 0, 1 and 2 in list order.
        int keepIdx = 0;
        keepBuild.ForEach((JsonObject obj) =>
            {
                BuildTypes type = (BuildTypes)Convert.ToInt32(obj["kind"]);
                int level = Convert.ToInt32(obj["level"]);
                BuildingTemplate template = BuildingTemplate.getTemplate(type,level,keepIdx++);
                template.isKeep = true;
                // pic and time are optional keys; when one is missing, the template keeps the
                // value set by getTemplate.
                if (obj.ContainsKey("pic"))
                {
                    int pic = Convert.ToInt32(obj["pic"]);
                    template.pic = pic;
                }
                if (obj.ContainsKey("time"))
                {
                    int time = Convert.ToInt32(obj["time"]);
                    template.time = time;
                }
                builds.Add(template);
            }
        );

        bts.ForEach((BuildTypes type) =>
            {
                builds.Add(BuildingTemplate.getTemplate(type));
            }
        );

        builds.ForEach((BuildingTemplate item) =>
        {
            addItem(item);
        });
        Debug.Log("items count:"+items.Count);
        // Requests layout on the grid's next update, which then calls onGridReposition.
        grid.repositionNow = true;
    }

    void onGridReposition()
    {
        scrollView.ResetPosition();
    }

}
