/*
 * A list of brothers padded with invite buttons up to Defines.Clan_Small_Brother_Count_Limit.
 * QueryNeed is false, so models are added from outside, as ClanXDShouhuo1 does. Start loads the
 * invite button prefab before the base list starts. Kicking a row sends a kick request and removes
 * the row on success.
 */
using UnityEngine;
using SimpleJson;
using System.Collections;
using System.Collections.Generic;

public class SmallBrotherManagerList : ListView<SmallBrotherManagerModel.SmallBrother, SmallBrotherManagerItem>
{
    GameObject prefabAddBtn;

    protected override string prefab_item_path
    {
        get
        {
            return "prefab2/Clan/Group/SmallBrotherManagerItem";
        }
    }

    public override bool QueryNeed
    {
        get
        {
            return false;
        }
    }

    IEnumerator Start()
    {
        // The invite prefab is loaded before base.Start runs, so prefabAddBtn is set for the
        // invite buttons that ShowList adds.
        ResourceRequest req = Resources.LoadAsync<GameObject>("prefab2/Clan/Group/SmallBrotherInviteBtn");
        yield return req;
        this.prefabAddBtn = req.asset as GameObject;

        StartCoroutine(base.Start());
    }

    public override void ShowList()
    {
        base.ShowList();
        // For example, a limit of 5 with 3 rows adds 2 invite buttons; at or over the limit none
        // are added and the grid is not repositioned.
        int remainCount = Defines.Clan_Small_Brother_Count_Limit - this.items.Count;
        if (remainCount > 0)
        {
            for (int i = 0; i < remainCount; i++)
            {
                this.AddInviteBtn();
            }
            this.goGrid.GetComponent<DragGrid>().OnReposition();
        }
    }

    /// <summary>
    /// With no brothers the grid shows only invite buttons and no empty tip.
    /// </summary>
    protected override void ShowEmptyTips()
    {
        //do nothing
    }

    public void KickBrother(SmallBrotherManagerItem item)
    {
        StartCoroutine(this.doKickBrother(item));
    }

    IEnumerator doKickBrother(SmallBrotherManagerItem item)
    {
        PomeloRequest req = NetworkManager.instance.Request(
            "player.brotherHandler.kick",
            new SimpleJson.JsonObject(){
                {"tid", item.model.brotherId}
            }
        );
        while (!req.IsDone)
            yield return null;
        PomeloResponse resp = req.Response;
        if (!resp.IsOk)
        {
            MessageBox.alert(resp.getErr(), 1);
            yield break;
        }
        // The row is removed only after the server confirms the kick.
        this.RemoveItem(item);
        this.grid.repositionNow = true;
        MessageBox.alert("kicked", 0.5f);
    }

    private void AddInviteBtn()
    {
        GameObject go = NGUITools.AddChild(this.goGrid, this.prefabAddBtn);
        this.grid.AddChild(go.transform);
        EventDelegate.Add(go.GetComponent<UIButton>().onClick, this.OpenInvite);
    }

    private void OpenInvite()
    {
        Util.CreateView<ClanXDInvition>("");
    }
}
