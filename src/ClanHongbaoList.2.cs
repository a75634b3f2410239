/*
 * List of HongBaoBroadcastModel rows fetched from clanGiftLog into Container/ListPanel, where each
 * row can send a request to join its clan.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class ClanHongbaoList : ListView<HongBaoBroadcastModel, HongBaoBroadcastItem>
{
	protected override string prefab_item_path
	{
		get
		{
			return "prefab2/Clan/hongbaoItem";
		}
	}

    protected override string content_panel_path
    {
        get
        {
            return "Container/ListPanel";
        }
    }

    protected override PomeloRequest Query()
    {
        var req = NetworkManager.instance.Request("player.redHandler.clanGiftLog");
        return req;
    }

    public void ApplyJoinClan(HongBaoBroadcastItem item)
    {
        StartCoroutine(doApplyJoin(item));
    }

    /// <summary>
    /// Polls the join request each frame; on error it alerts and leaves all rows unchanged.
    /// </summary>
    IEnumerator doApplyJoin(HongBaoBroadcastItem item)
    {
        HongBaoBroadcastModel m = item.model;
        int clan_id = m.clan_id;
        PomeloRequest req = Player.instance().ApplyJoinClan(clan_id);
        while (!req.IsDone)
        {
            yield return null;
        }
        PomeloResponse resp = req.Response;
        if (!resp.IsOk)
        {
            MessageBox.alert(resp.getErr());
            yield break;
        }
        // On success, every row with the same clan_id is marked applied, not just the clicked one,
        // so repeated log entries for one clan stay consistent.
        items.FindAll((HongBaoBroadcastItem it) =>
        {
            return it.model.clan_id == clan_id;
        }).ForEach((HongBaoBroadcastItem it) =>
        {
                it.SetApplyed();
            });
    }
}
