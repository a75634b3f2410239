/*
 * Lists chat messages for request type 0 in a UITable, on top of the generic ListView and the
 * ChatOtherItem prefab. Query fetches the list, and ParseData reverses it for display while
 * passing the "person" and "quick" arrays to the parent ChatPanel. addItems appends messages that
 * arrive later. After each append, show or enable, updateScrollPostion repositions the table.
 * OnListGridReposition then sets the scroll bar back to oldValue, which nothing here changes from
 * 1.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;
public class ChatAllScrollView : ListView<ChatModel, ChatOtherItem>
{
	private float oldValue = 1;
	private const int MAX_ITEM_NUM = 100;

	void Start()
	{
		StartCoroutine (base.Start ());
	}

	protected override string prefab_item_path
    {
        get
        {
            return "prefab2/Chat/ChatOtherItem";
        }
    }
	protected override string content_panel_path
    {
        get
        {
            return string.Empty;
        }
	}


	protected override ListView<ChatModel, ChatOtherItem>.GridComponentType gridType
	{
		get
		{
			return ListView<ChatModel, ChatOtherItem>.GridComponentType.UITable;;
		}
	}

	public void addItems(List<ChatModel> list)
	{
		// Not started yet (the panel opened on another tab): its own load brings these later.
		if (prefabItem == null) return;
		// Once 100 items are shown, one of the oldest items is removed for each new message, so
		// 100 items plus 3 new ones stay at 100; GetRange throws if the new list is longer than
		// the current items.
		if (this.items.Count >= MAX_ITEM_NUM) {
			int remove_num = list.Count;
			List<ChatOtherItem> temp_list = this.items.GetRange (0, remove_num).ToList<ChatOtherItem> ();
			Debug.LogError (temp_list.Count);
			temp_list.ForEach (delegate (ChatOtherItem it) {
				this.RemoveItem (it, false, false);
			});
		
		}
		UIScrollBar bar = cacheTran.GetComponent<UIScrollBar> ();
		AppendItems (list, true);
		// The bar is read after appending, and the view repositions only when the bar is above
		// 0.95, near its end.
		if (bar.value > 0.95) {
			updateScrollPostion ();
		}

	}

	public override void ShowList ()
	{
		base.ShowList ();
		updateScrollPostion ();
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

	protected override List<JsonObject> ParseData (PomeloResponse resp)
	{
		List<JsonObject> list = new List<JsonObject> ();
		List<JsonObject> pearent_list = new List<JsonObject> ();
		List<string> quick_list = new List<string> ();
		JsonObject res = resp.getData ();
		if (res.ContainsKey ("list"))
			Util.JsonArrayToList (res ["list"]).ForEach (delegate(JsonObject d) {
				list.Add (d);
			});
		if (res.ContainsKey ("person")) {
			Util.JsonArrayToList (res ["person"]).ForEach (delegate(JsonObject d) {
				pearent_list.Add (d);
			});
			// Both the person and quick branches need a ChatPanel among the parents; without one,
			// the call on it throws.
			ChatPanel ap = NGUITools.FindInParents<ChatPanel> (this.gameObject);
			ap.OnPearentList (pearent_list);

		}

		if(res.ContainsKey ("quick")) {
			JsonArrayToList (res["quick"]).ForEach(delegate(string d) {
				quick_list.Add(d);
			});
			ChatPanel ap = NGUITools.FindInParents<ChatPanel> (this.gameObject);
			ap.OnQuickList (quick_list);
		}
		list.Reverse ();
		return list;
	}


	/// <summary>
	/// Entries that are not strings become null, and an argument that is not a List&lt;object&gt;
	/// makes ForEach throw a NullReferenceException.
	/// </summary>
	List<string> JsonArrayToList(object obj) {
		List<string> list = new List<string> ();
		List<object> fromObjList = obj as List<object>;
		fromObjList.ForEach (delegate(object d) {
			list.Add(d as string);
		});
		return list;
	}

	protected override void OnListGridReposition() {
		base.OnListGridReposition ();
		UIScrollBar bar = cacheTran.GetComponent<UIScrollBar> ();
		bar.value = oldValue;
	}

	protected override PomeloRequest Query ()
	{
		return NetworkManager.instance.Request("player.clanHandler.chatList", new JsonObject()
		                                      {
				{"type", 0}
			}, null);
	}
}
