/*
 * Ranking list that fetches entries from the putTotalList route and renders each as a
 * ClanGiveRankingItem built from the ClanGiveRankingItem prefab. When the result is empty, it
 * reveals Container/NoRecord before the base empty handling runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class ClanGiveRankingList : ListView<ClanGiveRankingModel, ClanGiveRankingItem>
{
    public const string path = "prefab2/Clan/ClanGiveRankingPanel";
    protected override string prefab_item_path
    {
        get
        {
            return "prefab2/Clan/ClanGiveRankingItem";
        }
    }

    protected override PomeloRequest Query()
    {
        return NetworkManager.instance.Request("player.redHandler.putTotalList");
    }

    protected override IEnumerator Start()
    {
        yield return StartCoroutine(base.Start());
    }

    protected override void ShowEmptyTips()
    {
        transform.Find("Container/NoRecord").gameObject.SetActive(true);

        base.ShowEmptyTips();
    }
}
