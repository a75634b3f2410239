/*
 * List of groups drawn as BigBrotherListItem rows. It can query player.brotherHandler.index and
 * read the list field of the reply.
 */
using UnityEngine;

public class BigBrotherListView : ListView<BrotherGroupModel, BigBrotherListItem>
{
	protected override string prefab_item_path {
		get {
			return "prefab2/Clan/Group/BigBrotherItem";
		}
	}
	
	public override bool QueryNeed {
		get {
			return false;
		}
	}
		
	void Start()
    {
        contentPanel = GetComponent<UIPanel>();
        StartCoroutine(base.Start());
    }

	protected override PomeloRequest Query ()
	{
		return NetworkManager.instance.Request("player.brotherHandler.index");
	}

	protected override System.Collections.Generic.List<SimpleJson.JsonObject> ParseData (PomeloResponse resp)
	{
		SimpleJson.JsonObject data = resp.getData();
		// A reply without a list key yields an empty list rather than an exception, so no rows are
		// shown.
		if (data.ContainsKey("list"))
		{
			return Util.JsonArrayToList(data["list"]);
		}

		return new System.Collections.Generic.List<SimpleJson.JsonObject>();
	}
}
