/*
 * Shows the chat list for request type 1 and ignores any "person" or "quick" data. After each
 * append or full show it clears groupColor on every item, so names are drawn without the channel
 * color prefix. It keeps at most 100 items by dropping the oldest, and after each reposition it
 * sets the scroll bar back to oldValue, which stays 1.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;

public class ChatClanScrollView : ListView<ChatModel,ChatOtherItem> {

	private float oldValue = 1;
	private const int MAX_ITEM_NUM = 100;
	
	void Start()
	{
		StartCoroutine (base.Start ());
	}
	
	protected override string prefab_item_path {
		get {
			return "prefab2/Chat/ChatOtherItem";
		}
	}
	
	protected override string content_panel_path {
		get {
			return string.Empty;
		}
	}
	
	
	protected override GridComponentType gridType {
		get {
			return GridComponentType.UITable;;
		}
	}
	
	public void addItems(List<ChatModel> list)
	{
		// Drops one of the oldest items for each new message once 100 are shown; if there are more
		// new messages than current items, GetRange throws.
		if (this.items.Count >= MAX_ITEM_NUM) {
			int remove_num = list.Count;
			List<ChatOtherItem> temp_list = this.items.GetRange (0, remove_num).ToList<ChatOtherItem> ();
			Debug.LogError (temp_list.Count);
			temp_list.ForEach (delegate(ChatOtherItem it) {
				this.RemoveItem (it, false, false);
			});
			
		}
		UIScrollBar bar = cacheTran.GetComponent<UIScrollBar> ();
		AppendItems (list, true);
		UpdateGroupColor ();
		if (bar.value > 0.95) {
			updateScrollPostion ();
		}
		
	}
	
	public override void ShowList ()
	{
		base.ShowList ();
		UpdateGroupColor ();
		updateScrollPostion ();
	}
	/// <summary>
	/// ChatOtherItem reads groupColor only in its Start, so clearing it here affects only items
	/// whose Start has not run yet; labels that are already built keep their text.
	/// </summary>
	private void UpdateGroupColor ()
	{
		items.ForEach (delegate(ChatOtherItem g) {
			g.groupColor = false;
		});
	}
	void OnEnable ()
	{
		updateScrollPostion ();
	}
	
	private void updateScrollPostion () {
		UIScrollBar bar = cacheTran.GetComponent<UIScrollBar> ();
		UIScrollView sc = cacheTran.GetComponent<UIScrollView> ();
		DragGrid dg = Util.Find<DragGrid> (cacheTran.transform, "Grid");
		this.SetGridComponentValue (GridActionType.RepositionNow, null);
		sc.UpdatePosition ();
		dg.OnReposition ();
	}
	
	protected override void OnListGridReposition() {
		base.OnListGridReposition ();
		UIScrollBar bar = cacheTran.GetComponent<UIScrollBar> ();
		bar.value = oldValue;
	}
	protected override List<JsonObject> ParseData (PomeloResponse resp)
	{
		List<JsonObject> list = new List<JsonObject> ();
		JsonObject res = resp.getData ();
		if (res.ContainsKey ("list"))
			Util.JsonArrayToList (res ["list"]).ForEach (delegate(JsonObject d) {
				list.Add (d);
			});
		list.Reverse ();
		
		return list;
	}
	
	protected override PomeloRequest Query ()
	{
		return NetworkManager.instance.Request("player.clanHandler.chatList", new JsonObject()
		                                      {
			{"type", 1}
		}, null);
	}



}
