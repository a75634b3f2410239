/*
 * Builds a scrolling NGUI list screen: it loads rows from a Pomelo request, turns each JSON object
 * into a model and spawns one prefab item per model under a grid or a table. Start finds the
 * content panel, scroll view, loading indicator and grid, loads the item prefab asynchronously,
 * then runs LoadData when load_on_start is set. LoadData calls Query, polls it each frame, parses
 * the response into models, passes them to OnDataLoaded and then calls ShowList. ShowList and
 * ShowMore share Model_Showed_Offset, the number of models already turned into items, so paging
 * resumes where it stopped. Subclasses must supply prefab_item_path and, when QueryNeed is true,
 * Query.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using SimpleJson;
using UnityEngine;

/// <summary>
/// CreateModel builds T_MODEL through Activator with a single JsonObject argument, so each model
/// type needs such a constructor in addition to the parameterless one that the new() constraint
/// requires.
/// </summary>
public class ListView<T_MODEL, T_SCRIPT> : View where T_MODEL : Model, new() where T_SCRIPT : ListItem<T_MODEL>
{
    /// <summary>
    /// Routes every grid operation through the one switch in SetGridComponentValue, so the UIGrid
    /// and UITable differences stay in one place.
    /// </summary>
    public enum GridActionType
    {
        Init,
        RepositionNow,
        AddChild,
        OnDestroy
    }

    public enum GridComponentType
    {
        UITable,
        UIGrid
    }

    /// <summary>
    /// models holds every loaded model in display order, and items holds the spawned rows in the
    /// order they were created from models.
    /// </summary>
    public List<T_MODEL> models = new List<T_MODEL>();
    protected List<T_SCRIPT> items = new List<T_SCRIPT>();
    /// <summary>
    /// Set to true by ShowEmptyTips and to false by HideEmptyTips, so it tracks whether the empty
    /// hint was last shown; it starts true, before any load.
    /// </summary>
    public bool Bempty = true;
    protected GameObject prefabItem;
    protected UIScrollView scrollView;
    protected GameObject goGrid;
    protected UIGrid grid;
    protected UITable table;
    protected UIPanel panel;
    protected UIPanel contentPanel;
    protected GameObject loading;
    public Comparison<T_MODEL> sorter;
    /// <summary>
    /// Set only by OnDataLoaded, and Sort does nothing until it is true.
    /// </summary>
    public bool data_loaded { get; protected set; }
    protected bool list_showed;
    protected bool started;

    /// <summary>
    /// Index in models of the next model to show, which is also the count already shown; hasMore
    /// compares it with models.Count.
    /// </summary>
    protected int Model_Showed_Offset;

    protected virtual GridComponentType gridType
    {
        get
        {
            return GridComponentType.UIGrid;
        }
    }

    /// <summary>
    /// When true, ShowList shows only Item_Count_First_Page models, and Start hooks OnClipMove so
    /// that scrolling to the end appends Item_Count_Show_More more. When false, every model is
    /// shown at once.
    /// </summary>
    protected virtual bool Enable_Show_More
    {
        get
        {
            return false;
        }
    }

    protected virtual int Item_Count_First_Page
    {
        get
        {
            return 10;
        }
    }

    protected virtual int Item_Count_Show_More
    {
        get
        {
            return 10;
        }
    }

    /// <summary>
    /// Returns null rather than throwing for an index outside the list, such as -1 or items.Count.
    /// </summary>
    public T_SCRIPT GetItem(int index)
    {
        if (items.Count <= index || index < 0)
        {
            return null;
        }
        return items[index];
    }

    /// <summary>
    /// When false, Start loads nothing, so models must come from elsewhere, for example
    /// CreateModels followed by ShowList.
    /// </summary>
    protected virtual bool load_on_start
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// When false, LoadData returns at once and Start shows whatever models already holds.
    /// </summary>
    public virtual bool QueryNeed
    {
        get { return true; }
    }


    /// <summary>
    /// Must be overridden: the base getter throws, which would stop Start at the prefab load.
    /// </summary>
    protected virtual string prefab_item_path
    {
        get
        {
            throw new NotImplementedException("prefab_item_path");
        }
    }

    protected virtual string empty_tips_path
    {
        get
        {
            return "Container/empty";
        }
    }

    protected virtual string loading_path
    {
        get
        {
            return "loading";
        }
    }

    protected virtual string content_panel_path
    {
        get
        {
            return "Container/ContentPanel";
        }
    }

    /// <summary>
    /// Order matters here. contentPanel must resolve before the scroll view and grid lookups, and
    /// the prefab must load before LoadData, because ShowList spawns items from prefabItem. started
    /// is set first so that IsNeedReload can succeed on a later OnEnable.
    /// </summary>
    protected virtual IEnumerator Start()
    {
        base.Start();
        started = true;

        panel = GetComponent<UIPanel>();

        // Each lookup runs only while its field is still null, so a value assigned earlier is
        // kept.
        if (contentPanel == null)
        {
            contentPanel = Util.Find<UIPanel>(cacheTran, content_panel_path);
        }
        if (contentPanel == null)
        {
            // A missing content panel is fatal, since the scroll view and the grid are both looked
            // up under it.
            throw new NullReferenceException("contentPanel:" + content_panel_path);
        }
        if (scrollView == null)
        {
            scrollView = contentPanel.GetComponent<UIScrollView>();
        }

        if (!string.IsNullOrEmpty(loading_path))
        {
            Transform tranLoading = cacheTran.Find(loading_path);
            if (null != tranLoading)
            {
                loading = tranLoading.gameObject;
            }
        }
        SetGridComponentValue(GridActionType.Init);

        // The coroutine resumes once the asset is ready; a missing asset or one that is not a
        // GameObject leaves prefabItem null, which throws below.
        ResourceRequest resReq = Resources.LoadAsync<GameObject>(prefab_item_path);
        yield return resReq;
        prefabItem = resReq.asset as GameObject;
        if (prefabItem == null)
        {
            throw new NullReferenceException(prefab_item_path);
        }

        // Waiting on the nested coroutine makes the scroll hook below attach only after the first
        // load and display have finished.
        if (load_on_start)
        {
            yield return StartCoroutine(LoadData());
        }
        // When QueryNeed is true, LoadData has already shown the list through OnDataLoaded, so
        // only the no-query path shows it here.
        if (!QueryNeed)
        {
            ShowList();
        }

        if (Enable_Show_More)
        {
            scrollView.panel.onClipMove += OnClipMove;
        }
    }

    /// <summary>
    /// Init must run before the other actions, because they use the grid or table that it stores.
    /// </summary>
    protected virtual void SetGridComponentValue(GridActionType action, GameObject go = null)
    {
        switch (action)
        {
            case GridActionType.Init:
                {
                    if (gridType == GridComponentType.UIGrid)
                    {

                        // Both variants look for a child named "Grid" under the content panel, and
                        // the result is used without a null check.
                        grid = Util.Find<UIGrid>(contentPanel.transform, "Grid");
                        goGrid = grid.gameObject;
                        grid.onReposition += OnListGridReposition;
                    }
                    else
                    {
                        table = Util.Find<UITable>(contentPanel.transform, "Grid");
                        goGrid = table.gameObject;
                        table.onReposition += OnListGridReposition;
                    }
                    break;
                }
            case GridActionType.RepositionNow:
                {
                    if (gridType == GridComponentType.UIGrid)
                    {
                        grid.repositionNow = true;
                    }
                    else if (table != null)
                    {
                        table.repositionNow = true;
                    }
                    break;
                }
            case GridActionType.AddChild:
                {
                    if (gridType == GridComponentType.UIGrid)
                    {
                        grid.AddChild(go.transform, false);
                    }
                    else
                    {
                        // For a table, the new item is placed below the current content bounds.
                        // For example, if the rows are 300 units tall, it goes to y = -300, offset
                        // by the table's own x.
                        Bounds b=NGUIMath.CalculateRelativeWidgetBounds(table.transform);
                        go.transform.localPosition = new Vector3(-table.transform.localPosition.x, -b.size.y);
                    }
                    break;
                }
            case GridActionType.OnDestroy:
                {
                    if (gridType == GridComponentType.UIGrid)
                    {
                        if (grid != null)
                        {
                            grid.onReposition -= OnListGridReposition;
                        }
                    }
                    else if (table != null)
                    {
                        table.onReposition -= OnListGridReposition;
                    }
                    break;
                }
        }
    }

    //滑动到最后一个，显示更多
    void OnClipMove(UIPanel p)
    {


        // Asks the panel how far it would have to move to keep the scroll content's bounds, with
        // their minimum raised by half the clip size, inside the clip region. A negative y is
        // taken as reaching the end of the list, which appends the next page.
        UIPanel panel = p;
        Bounds b = scrollView.bounds;
        Vector4 v4 = panel.finalClipRegion;
        Vector3 cons = panel.CalculateConstrainOffset(b.min + new Vector3(v4.z / 2f, v4.w / 2f), b.max);

        if (cons.y < 0 && Enable_Show_More)
        {
            ShowMore(false);
        }

    }

    /// <summary>
    /// Passing show_all makes ShowMore take every remaining model in one call.
    /// </summary>
    public void ShowAll()
    {
        ShowMore(true);
    }

    /// <summary>
    /// Throws when no sorter is set and does nothing before data is loaded. Otherwise it re-sorts
    /// and rebuilds every item through Refresh, so paging restarts at the first page.
    /// </summary>
    public void Sort()
    {
        if (sorter == null)
        {
            throw new NullReferenceException("sorter");
        }

        if (data_loaded)
        {
            models.Sort(sorter);
            Refresh();
        }
    }

    /// <summary>
    /// Rebuilds the items from the current models without querying again; resetting the offset
    /// makes ShowList start from index 0.
    /// </summary>
    protected void Refresh()
    {
        ClearItems();
        Model_Showed_Offset = 0;
        ShowList();
    }

    protected bool hasMore
    {
        get { return Model_Showed_Offset < models.Count; }
    }

    /// <summary>
    /// Worked example: with 25 models, an offset of 20 and a page size of 10, count = min(10, 5) =
    /// 5. Models 20 to 24 are appended, the offset becomes 25, hasMore turns false and OnAllShowed
    /// runs. With show_all, the Min clamps m_size to the remainder.
    /// </summary>
    protected virtual void ShowMore(bool show_all = false)
    {
        int m_size = models.Count;
        if (m_size == 0 || !hasMore)
            return;
        int value_show = show_all ? m_size : Item_Count_Show_More;
        int count = Mathf.Min(value_show, m_size - Model_Showed_Offset);
        List<T_MODEL> rang = models.GetRange(Model_Showed_Offset, count);
        if (rang.Count > 0)
        {
            AppendItems(rang);
            Model_Showed_Offset += count;
        }

        if (!hasMore)
        {
            OnAllShowed();
        }
    }

    /// <summary>
    /// Hook that runs once every model has an item, called from both ShowList and ShowMore.
    /// </summary>
    protected virtual void OnAllShowed()
    {
    }

    protected virtual void ShowLoading()
    {
        if (null != loading)
        {
            loading.SetActive(true);
        }
    }

    protected virtual void HideLoading()
    {
        if (null != loading)
        {
            loading.SetActive(false);
        }
    }

    /// <summary>
    /// Requires started so that an OnEnable arriving before Start cannot trigger a second load.
    /// ReloadNow is a public flag that LoadData clears.
    /// </summary>
    protected virtual bool IsNeedReload()
    {
        return started && ReloadNow;
    }
    protected virtual void OnCloseBtnClick()
    {
        Close(AnimatorType.None);
    }

    /// <summary>
    /// Each reposition returns the scroll view to its starting position.
    /// </summary>
    protected virtual void OnListGridReposition()
    {
        if (scrollView != null)
        {
            scrollView.ResetPosition();
        }
    }

    protected void UpdateItem(T_SCRIPT item)
    {
        item.UpdateContent();
    }

    /// <summary>
    /// The model is removed only when asked. The object is deactivated before it is destroyed so
    /// that it disappears at once.
    /// </summary>
    public void RemoveItem(T_SCRIPT item, bool reposition = false, bool remove_model = false)
    {
        if (remove_model)
        {
            models.Remove(item.model);
        }
        items.Remove(item);
        item.gameObject.SetActive(false);
        NGUITools.Destroy(item.gameObject);

        if (reposition)
        {
            SetGridComponentValue(GridActionType.RepositionNow);
        }
    }

    /// <summary>
    /// Removes every item first and repositions only once at the end, rather than once per item.
    /// </summary>
    public void RemoveItems(List<T_SCRIPT> items_remove, bool remove_model = false)
    {
        items_remove.ForEach((it) =>
        {
            RemoveItem(it, false, remove_model);
        });
        SetGridComponentValue(GridActionType.RepositionNow);
    }

    protected virtual void OnItemCreated(T_SCRIPT item)
    {
    }

    /// <summary>
    /// The model is assigned before OnItemCreated so the hook can read it; the item is then
    /// appended to items and placed by the AddChild action.
    /// </summary>
    protected T_SCRIPT AddItem(T_MODEL m, int idx)
    {
        var go = NGUITools.AddChild(goGrid, prefabItem);
        T_SCRIPT t = NGUITools.AddMissingComponent<T_SCRIPT>(go);
        t.model = m;

        OnItemCreated(t);
        items.Add(t);

        SetGridComponentValue(GridActionType.AddChild, go);
        return t;
    }

    protected void SetContentVisable(bool vis)
    {
        if (contentPanel != null)
        {
            contentPanel.gameObject.SetActive(vis);
        }
    }

    protected virtual void OnEnable()
    {
        if (IsNeedReload())
        {
            Reload();
        }
    }

    protected virtual void OnDisable()
    {
    }

    protected virtual PomeloRequest Query()
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// request holds the current query, and load_start_frame stores the frame in which the newest
    /// LoadData call began.
    /// </summary>
    protected PomeloRequest request = null;
    protected int load_start_frame;
    public bool ReloadNow;
    /// <summary>
    /// Each call copies the start frame into a local. If another LoadData starts in a later frame
    /// while this request is pending, the field no longer matches and the older run quits without
    /// touching models. Two calls made in the same frame are not told apart.
    /// </summary>
    protected IEnumerator LoadData()
    {
        ReloadNow = false;

        if (!QueryNeed)
        {
            yield break;
        }

        HideEmptyTips();

        load_start_frame = Time.frameCount;
        int curr_load_frame = load_start_frame;

        ShowLoading();

        DateTime start = DateTime.UtcNow;
        request = Query();

        // Polls once per frame with no timeout.
        while (!request.IsDone)
        {

            yield return null;
        }
        Debug.LogWarning("ListView query time: " + (DateTime.UtcNow - start).TotalMilliseconds + " ms");
        if (load_start_frame != curr_load_frame)
        {
            Debug.LogWarning("load_start_frame != curr_load_frame give up");
            yield break;
        }

        PomeloResponse resp = request.Response;
        // The value from OnLoadFailed decides what happens. A negative value stops and shows the
        // empty tips, 0 retries at once, and a positive value waits that many seconds and then
        // retries, unless a newer load has begun meanwhile.
        if (!resp.IsOk)
        {
            float retry_delay = OnLoadFailed();

            if (retry_delay >= 0)
            {
                if (retry_delay > 0)
                {
                    yield return new WaitForSeconds(retry_delay);
                    if (load_start_frame != curr_load_frame) { yield break; }
                }

                yield return StartCoroutine(LoadData());
            }
            else
            {
                HideLoading();
                ShowEmptyTips();
            }
            yield break;
        }

        // Each object is converted on its own, so a row whose model constructor throws is logged
        // and skipped while the others are kept.
        List<JsonObject> list = ParseData(resp);
        List<T_MODEL> model_list = new List<T_MODEL>();
        list.ForEach((d) =>
        {
            try
            {
                model_list.Add(CreateModel(d));
            }
            catch (Exception e)
            {
                Util.LogException(e);
            }
        });
        // If OnDataLoaded returns false, a subclass can keep the list from being shown; the
        // loading indicator is hidden either way.
        if (OnDataLoaded(model_list))
        {
            ShowList();
        }
        HideLoading();

    }

    protected virtual void OnModelCreated(T_MODEL m)
    {
    }

    protected virtual T_MODEL CreateModel(JsonObject obj)
    {
        T_MODEL m = Activator.CreateInstance(typeof(T_MODEL), new object[] { obj }) as T_MODEL;
        OnModelCreated(m);
        return m;
    }

    /// <summary>
    /// Appends to models without clearing, sorting or spawning items.
    /// </summary>
    public void CreateModels(List<JsonObject> data)
    {
        data.ForEach((d) =>
        {
            models.Add(CreateModel(d));
        });
    }

    /// <summary>
    /// Clears the items but keeps the old models until OnDataLoaded replaces them; the load
    /// coroutine is started without being awaited.
    /// </summary>
    protected void Reload()
    {
        ClearItems();
        StartCoroutine(LoadData());
    }

    /// <summary>
    /// The parameter shadows the models field. The grid object is expected to carry a DragGrid
    /// component, whose lookup is used directly.
    /// </summary>
    protected void AppendItems(List<T_MODEL> models, bool reposition = false)
    {
        if (models.Count > 0)
        {
            DateTime start = DateTime.UtcNow;
            for (int i = 0; i < models.Count; i++)
            {
                AddItem(models[i], i);
            }
            goGrid.GetComponent<DragGrid>().OnReposition();

            Debug.LogWarning("Create List Items time:" + (DateTime.UtcNow - start).TotalMilliseconds + " ms");
        }
    }

    /// <summary>
    /// Iterates over a copy, because RemoveItem removes entries from items.
    /// </summary>
    protected void ClearItems()
    {
        List<T_SCRIPT> itemList = new List<T_SCRIPT>(items);
        itemList.ForEach((it) =>
        {
            RemoveItem(it);
        });
    }

    /// <summary>
    /// Without paging, every model is shown and the offset becomes models.Count. With paging,
    /// min(Item_Count_First_Page, count) are shown: for 25 models that is 10, with the offset at
    /// 10. With no models, the empty tips are shown and the offset is left unchanged.
    /// </summary>
    public virtual void ShowList()
    {
        List<T_MODEL> default_show_range = null;

        if (!Enable_Show_More)
        {
            default_show_range = models;
            Model_Showed_Offset = models.Count;
        }
        else
        {
            if (models.Count > 0)
            {
                int count = Mathf.Min(Item_Count_First_Page, models.Count);
                default_show_range = models.GetRange(0, count);
                Model_Showed_Offset = count;
            }
        }
        if (default_show_range != null && default_show_range.Count > 0)
        {
            AppendItems(default_show_range);
            scrollView.ResetPosition();
        }
        else
        {
            ShowEmptyTips();
        }
        if (!hasMore)
        {
            OnAllShowed();
        }
        _isReady = true;
    }

    /// <summary>
    /// The hint is looked up by path on every call, and a missing child is ignored.
    /// </summary>
    protected virtual void ShowEmptyTips()
    {
        Bempty = true;
        Transform empty_tran = cacheTran.FindChild(empty_tips_path);
        if (empty_tran != null)
        {
            empty_tran.gameObject.SetActive(true);
        }
    }

    protected virtual void HideEmptyTips()
    {
        Bempty = false;
        Transform empty_tran = cacheTran.FindChild(empty_tips_path);
        if (empty_tran != null)
        {
            empty_tran.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The default of -1 means no retry, so a failed load ends with the empty tips.
    /// </summary>
    protected virtual float OnLoadFailed()
    {
        return -1;
    }

    /// <summary>
    /// Replaces models wholesale, sorts them when a sorter is set and marks the data as loaded;
    /// returning true tells LoadData to show the list.
    /// </summary>
    protected virtual bool OnDataLoaded(List<T_MODEL> model_list)
    {
        models.Clear();
        models.AddRange(model_list);

        //添加排序
        if (sorter != null)
        {
            models.Sort(sorter);
        }

        data_loaded = true;

        return true;
    }

    protected virtual List<JsonObject> ParseData(PomeloResponse resp)
    {
        return resp.getList();
    }

    /// <summary>
    /// Unhooks the reposition handler that Init added and drops the loaded models and the request.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        SetGridComponentValue(GridActionType.OnDestroy);
        models.Clear();
        request = null;

    }

}
