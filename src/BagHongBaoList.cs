/*
 * Lists the player's red envelopes in the bag. Query supplies the server request, and ParseData
 * pulls the entries out of the response's list field. The content panel is shown on start and on
 * enable, and hidden on disable.
 */
using SimpleJson;
using System.Collections.Generic;

public class BagHongBaoList : ListView<MyHongBaoModel, BagHongBaoItem> {

	protected override string prefab_item_path { get { return "prefab2/Bag/BagHongBaoItem"; } }

    void Start()
    {
        // base.Start returns an enumerator, so it has to run as a coroutine rather than as a plain
        // call.
        StartCoroutine(base.Start());
        SetContentVisable(true);
    }
    protected override string empty_tips_path {
        get { return content_panel_path + "/empty"; }
    }

    protected override string content_panel_path
    {
        get { return "hongbaoPanel"; }
    }


	protected override PomeloRequest Query() {
        return NetworkManager.instance.Request("player.redHandler.myGiftList");
	}

	protected override void OnEnable() {
		base.OnEnable();
        SetContentVisable(true);
	}

	protected override void OnDisable() {
		base.OnDisable();
        SetContentVisable(false);
	}

	protected override List<JsonObject> ParseData(PomeloResponse resp) {
		
		// Each element is cast with as, so an entry that is not a JSON object becomes null in the
		// result.
		List<object> list = resp.getData()["list"] as List<object>;

		List<JsonObject> models = new List<JsonObject>();

		list.ForEach((obj)=> { models.Add(obj as JsonObject); });

		return models;
	}

}
