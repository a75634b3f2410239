/*
 * Uses the same row type and prefab as the give ranking, but queries getTotalList and forces
 * is_give to false on every model, so each row uses the second content format.
 */
using UnityEngine;
using SimpleJson;

public class ClanGrabRankingList : ListView<ClanGiveRankingModel, ClanGiveRankingItem>
{
    protected override string prefab_item_path
    {
        get
        {
            return "prefab2/Clan/ClanGiveRankingItem";
        }
    }

    protected override PomeloRequest Query()
    {
        return NetworkManager.instance.Request("player.redHandler.getTotalList");
    }

    protected override ClanGiveRankingModel CreateModel(JsonObject obj)
    {
        var m = base.CreateModel(obj);
        // This overrides whatever the base parse set for is_give.
        m.is_give = false;

        return m;
    }

    protected override void ShowEmptyTips()
    {
        transform.Find("Container/NoRecord").gameObject.SetActive(true);

        base.ShowEmptyTips();
    }
}
