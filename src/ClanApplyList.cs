/*
 * Shows a clan's pending join applications and lets the player approve or reject them. Open
 * instantiates the panel prefab under the application root and sets clan. Start runs after that:
 * it wires the close button, sets panel depths and loads the item prefab asynchronously, then runs
 * doShowList. doShowList waits for LoadData to fill applys from the server and adds one row per
 * entry. Approval goes through doApproval, which on success removes the row and its model,
 * refreshes the count label and counts passed approvals in idx. ClosePanel hands that count to
 * MyClan.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;


public class ClanApplyList : View
{
    /// <summary>
    /// Set by Open right after instantiation. LoadData passes it into each ApplyModel, and
    /// doApproval sends its id to the server.
    /// </summary>
    public ClanModel clan
    {
        get;
        set;
    }
    GameObject prefabItem;

    UIScrollView scrollView;
    GameObject goGrid;
    UIGrid grid;
    UILabel lbCount;
	/// <summary>
	/// Number of successful approvals with pass true during this panel's life; ClosePanel forwards
	/// it only when it is above 0.
	/// </summary>
	int idx = 0;

    List<ClanModel.ApplyModel> applys = new List<ClanModel.ApplyModel>();
    IEnumerator Start()
    {
        Transform tranContainer = transform.FindChild("Container");
        UIButton btnClosePanel = Util.Find<UIButton>(tranContainer, "btnClose");
        EventDelegate.Add(btnClosePanel.onClick, ClosePanel);

        Transform tranList = tranContainer.FindChild("ListPanel");
        scrollView = tranList.GetComponent<UIScrollView>();

        lbCount = Util.Find<UILabel>(tranContainer, "LabelCount/value");

        var panel = GetComponent<UIPanel>();
        // The inner list panel sits one depth above the outer panel (17 and 18), so rows draw over
        // the frame.
        int baseDepth = 17;
        panel.depth = baseDepth;
        tranList.GetComponent<UIPanel>().depth = baseDepth + 1;

        grid = Util.Find<UIGrid>(tranContainer, "ListPanel/Grid");
        goGrid = grid.gameObject;
        // Every grid reposition scrolls the list back to its start.
        grid.onReposition = OnListGridReposition;
        var resReq = Resources.LoadAsync<GameObject>("prefab2/Clan/ClanApplyItem");
        // prefabItem stays null until this load finishes, which is why rows are only added
        // afterwards, in doShowList.
        yield return resReq;
        prefabItem = resReq.asset as GameObject;

        StartCoroutine(doShowList());
    }

    void OnListGridReposition()
    {
        scrollView.ResetPosition();
    }
    void ClosePanel()
    {
		if (idx > 0 && MyClan.instance) {
			MyClan.instance.ChangeMemberLength(idx);
		}
        Close();
		
    }

    IEnumerator doShowList()
    {
        // Rows are added only after LoadData has finished. If the request failed, applys stays
        // empty and the grid is still repositioned.
        yield return StartCoroutine(LoadData());
        applys.ForEach(a =>
        {
            AddItem(a);
        });
        grid.repositionNow = true;
    }

    ClanApplyItem AddItem(ClanModel.ApplyModel m)
    {
        var go = NGUITools.AddChild(goGrid, prefabItem);
        var item = go.GetComponent<ClanApplyItem>();
        item.apply = m;
        return item;
    }


    IEnumerator LoadData()
    {
        var req = Player.instance().QueryClanApplyList();
        while (!req.IsDone)
        {
            yield return null;
        }

        var resp = req.Response;
        if (!resp.IsOk)
        {
            // On an error response nothing is added and UpdateCount is not called, so the count
            // label keeps its previous text.
            yield break;
        }

        var list = resp.getList();
        list.ForEach(i =>
        {
            applys.Add(new ClanModel.ApplyModel(clan, i));
        });

        UpdateCount();
    }
    void UpdateCount()
    {
        lbCount.text = string.Format("{0}", applys.Count);
    }

    /// <summary>
    /// With item null, message id 0 is sent. On success no row is removed, but idx, the grid and
    /// the count are still updated.
    /// </summary>
    public void Approval(bool pass, ClanApplyItem item = null)
    {
        StartCoroutine(doApproval(pass, item));

    }
    IEnumerator doApproval(bool pass, ClanApplyItem item)
    {
        Debug.LogError("approval:" + pass);
        int msg_id = 0;
        if (item != null)
            msg_id = item.apply.id;
        var req = Player.instance().Approval(pass, clan.id, msg_id);
        while (!req.IsDone)
            yield return null;

        var resp = req.Response;
        if (!resp.IsOk)
        {
            // On failure the error shows for 2 seconds and the row stays in place.
            MessageBox.alert(resp.getErr(), 2, null);
            yield break;
        }
        MessageBox.alert("审批成功", 0.5f, null);
		// Only passed approvals raise idx; a rejection just removes the row.
		if(pass){
			idx += 1 ;
		}
        if (item != null)
        {
            applys.Remove(item.apply);
            NGUITools.Destroy(item.gameObject);
        }
        grid.repositionNow = true;
        UpdateCount();
    }
    public static ClanApplyList Open(ClanModel clan)
    {
        GameApplication app = GameApplication.instance;
        GameObject obj = Resources.Load<GameObject>("prefab2/Clan/ClanApplyList");
        GameObject go = NGUITools.AddChild(app.gameObject, obj);

        app.CurrentController.AttachObject(go);

        ClanApplyList panel = go.GetComponent<ClanApplyList>();
        // clan is assigned here, before Unity runs Start on the new panel, so LoadData and
        // doApproval can read it.
        panel.clan = clan;
        return panel;
    }
}
