/*
 * Shows the clan exchange list: the ListView base requests "player.playerHandler.clanExchList",
 * passes the reply through ParseData and builds one clanShopItem per entry from the item prefab
 * under the content panel. Start fills the clan score label before handing control to the base
 * Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;
public class ClanShop : ListView<ClanShopModel,clanShopItem> {
	
	#region implemented abstract members of ListView

	override protected string prefab_item_path
	{
		get{ return "prefab2/Clan/clanShopItem"; }
	}
	protected override PomeloRequest Query ()
	{
		return NetworkManager.instance.Request ("player.playerHandler.clanExchList");
	}
	override protected string loading_path{get{return "LoadingPanel";}}
	override protected string content_panel_path{get{return "Container/mainPanel/list_Panel";}}

	public string search {get;set;}
	/// <summary>
	/// The score label and BreeBtn handler are set up before the base coroutine runs, so they are
	/// ready before list items load; BreeBtn is hidden while Defines.InReview is true.
	/// </summary>
	override protected IEnumerator Start ()
	{

		Find<UILabel> ("Container/mainPanel/bg/bgdi/num").text = Player.instance ().clan_score.ToString ();
		if(Defines.InReview)
		{
			Find("Container/mainPanel/bg/bgdi/BreeBtn").gameObject.SetActive(false);
		}
		else
		{
			Find("Container/mainPanel/bg/bgdi/BreeBtn").gameObject.SetActive(true);
		}
		UIButton BreeBtn = Find<UIButton> ("Container/mainPanel/bg/bgdi/BreeBtn");
		EventDelegate.Add (BreeBtn.onClick, BreeBtnClicked);
		yield return StartCoroutine (base.Start()); 
	}
	private void BreeBtnClicked()
	{
		ClanBree breePanel =  Util.CreateView<ClanBree> () ;
		breePanel.parent  = gameObject;
	}

	/// <summary>
	/// Copies every response entry unchanged into a new list, so an empty response gives an empty
	/// list.
	/// </summary>
	protected override List<JsonObject> ParseData (PomeloResponse resp)
	{
		List<JsonObject> data = resp.getList();	
		var filterData = new List<JsonObject>();
		data.ForEach((JsonObject obj)=>{
			filterData.Add(obj);
		});
	

		return filterData;
	}
	#endregion


	public void ClosePanel(){
		Close (View.AnimatorType.None);
	}
	public void OpenBree(){
	
	}
}
