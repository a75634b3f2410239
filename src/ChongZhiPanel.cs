/*
 * A popup that lists drop items in two grids and sends one server request when its main button is
 * pressed. Callers must fill the public lists and strings before Start runs, because Start reads
 * them only once. Items from `models` go to the scrolling content grid and items from `weibo` go
 * to the prize grid. The main button sends "player.playerHandler.postWeibo" with `wbType`. On
 * success the panel plays the "haveGet" animation and closes one second later; on failure it shows
 * the server error and re-enables its buttons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJson;

public class ChongZhiPanel : PopupView
{

    private GameObject goGrid;
    private GameObject boGrid;
    private UIScrollView scrollView;
    public List<DropItemModel> models = new List<DropItemModel>();
    public List<DropItemModel> weibo = new List<DropItemModel>();
    public string title = string.Empty;
    public string btnlabel = string.Empty;
    public string wbType = string.Empty;

    /// <summary>
    /// Start is a coroutine so that ResetPosition runs one frame after the items are created, once
    /// the grids have been laid out.
    /// </summary>
    private IEnumerator Start ()
    {
        base.Start ();
        // If the title or button string is empty, the prefab's own label text stays.
        if (!string.IsNullOrEmpty(title))
        {
            this.Find<UILabel>("Container/bgTitle/Label").text = title;
        }
        if (!string.IsNullOrEmpty(btnlabel))
        {
            Find<UILabel>("Container/btn/Label").text = btnlabel;
        }

        EventDelegate.Add(Find<UIButton>("Container/btn").onClick, SendToWeibo);
        EventDelegate.Add(Find<UIButton>("Container/btnClose").onClick, ClosePanel);
        Transform tran = transform;
        var tran_grid = tran.FindChild ("Container/ContentPanel/Grid");
        goGrid = tran_grid.gameObject;
        boGrid = tran.FindChild("Container/PrizePanel/Grid").gameObject;
        scrollView = Util.Find<UIScrollView> (tran, "Container/ContentPanel");
        // Each grid is filled only when its list has items, so an empty list leaves that grid
        // empty.
        if (models.Count > 0)
        {
            ShowGrid();
        }
        if (weibo.Count>0)
        {
            ShowBoGrid();
        }
        yield return null;

        scrollView.ResetPosition ();
    }

    private void ShowGrid ()
    {
        foreach (var t in models)
        {
            var v = DropItem.Create (goGrid, t, Vector2.zero, Vector2.zero);
        }
        // The content grid is a UITable and the prize grid a UIGrid, so each is repositioned
        // through its own component.
        goGrid.GetComponent<UITable>().Reposition();
    }

    private void ShowBoGrid()
    {
        foreach (var d in weibo)
        {
            var v = DropItem.Create(boGrid, d, Vector2.zero, Vector2.zero);
            // The label colour is overridden only for items in the prize grid.
            v.labelColor = "78523a";
        }
        boGrid.GetComponent<UIGrid>().Reposition();
    }

    public void ClosePanel()
    {
        this.Close (AnimatorType.None);
    }

    public void SendToWeibo()
    {
        // Both buttons stay disabled while the request is pending, so it cannot be sent twice and
        // the panel cannot be closed mid-request.
        Find<UIButton>("Container/btn").isEnabled = false;
        Find<UIButton>("Container/btnClose").isEnabled = false;
        string cmd = "player.playerHandler.postWeibo";
        JsonObject data = new JsonObject();
        data.Add("type",wbType);
        NetworkManager.request(cmd, data, (obj) =>
                                            {
            if (obj.isOk())
            {
                MoveSpritePanel.GetDown(Find("Container/haveGet").gameObject, 0.2f, 3f);
                StartCoroutine(BtnState()); 
            }
            else
            {
                MessageBox.alert(obj.getErr());
                Find<UIButton>("Container/btnClose").isEnabled = true;
                Find<UIButton>("Container/btn").isEnabled = true;
            }
        });
        
    }

    /// <summary>
    /// The one-second wait keeps the "haveGet" animation on screen before the panel closes.
    /// </summary>
    IEnumerator BtnState()
    {
        yield return new WaitForSeconds(1f);
        Find<UIButton>("Container/btnClose").isEnabled = true;
        Find<UIButton>("Container/btn").isEnabled = true;
        Close(AnimatorType.None);
    }
}
