/*
 * Exchange shop list: the base ListView sends the exchangeList request from Query, turns the
 * response into JSON rows through ParseData and builds a RankShopItem for each row from the item
 * prefab path.
 */
using System.ComponentModel;
using SimpleJson;

using System.Collections.Generic;


public class RankShop : ListView<RankShopModel, RankShopItem>
{
	public string search {
		get;
		set;
	}





	#region implemented abstract members of ListView
	protected override PomeloRequest Query ()
	{
		return NetworkManager.instance.Request ("player.playerHandler.exchangeList", null);
    }

	protected override string prefab_item_path {
		get {
			return "prefab/UI_common/item_duihuan";
		}
	}


	protected override string loading_path {
		get {
			return "LoadingPanel";
		}
	}

	protected override string content_panel_path {
		get {
			return "Container/mainPanel/list_Panel";
		}
	}


	protected override System.Collections.IEnumerator Start ()
	{
		
		// The player's fp is written into the header before the base start runs; RankShopItem
		// lowers this label after each successful exchange.
		this.Find<UILabel>("Container/mainPanel/bg/bgdi/num").text = Player.instance().fp.ToString();

		yield return StartCoroutine (base.Start ());
	}

	protected override List<JsonObject> ParseData (PomeloResponse resp)
	{
		var rows = resp.getList ();
		List<JsonObject> rlt = new List<JsonObject> ();
		rows.ForEach (obj => {
            rlt.Add(obj);
		});
		return rlt;
	}
	#endregion

	public void ClosePanel()
	{
        this.Close(View.AnimatorType.None, null, true, 0.2f, 0f);
	}

    public void OpenBree()
    {
    }
}
