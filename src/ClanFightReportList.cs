/*
 * Lists the player's clan fight reports. Query asks the server, ParseData takes the response's
 * list array, and each entry becomes a ClanFightReportItem built from the named prefab.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJson;

public class ClanFightReportList : ListView<ClanFightPlayerModel, ClanFightReportItem>
{
    protected override PomeloRequest Query()
    {
        return NetworkManager.instance.Request("player.cwarHandler.my");
    }

    protected override string prefab_item_path
    {
        get
        {
            return "prefab2/Clan/ClanFightPlayerItem";
        }
    }

    void Start()
    {
        // contentPanel is assigned before the base list coroutine starts.
        this.contentPanel = GetComponent<UIPanel>();
        StartCoroutine(base.Start());
    }

    protected override List<JsonObject> ParseData(PomeloResponse resp)
    {
        JsonObject data = (JsonObject)resp.getData();
        return Util.JsonArrayToList(data["list"]);
    }
}
