/*
 * Runs a friends panel with three tabs (friends, invites, waiting) and a search mode. Awake wires
 * up the tab, close, search and back buttons and fills the level drop-down, and Start opens tab 0.
 * Each tab switch or search clears the grid and sends a request. Its reply goes to showList, which
 * builds one row per entry and updates the invite and wait count badges. showList stores each
 * row's JSON in fbData under the instance IDs of its buttons, and of the whole row on tab 0, so
 * the click handlers can find it later. currTabId is shared state: 0 to 2 are tabs, 4 marks a
 * level search, and it decides which row buttons appear and what a button click sends.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJson;

public class FriendslPanel : View
{
	/// <summary>
	/// Indices 0, 1 and 2 are the tab ids; Awake fills them from btn1 to btn3, and the index of the
	/// clicked button becomes currTabId.
	/// </summary>
	public GameObject[] tabButtons = new GameObject[3];
	private GameObject grid;
	private PomeloRequest req;
	/// <summary>
	/// -1 means no tab has been shown yet, which lets Start open tab 0; OnLevelShow sets 4 for
	/// level search results.
	/// </summary>
	private int currTabId = -1;
	/// <summary>
	/// Filled from the 'invite' field of a reply, shown on the btn2 badge, and lowered by one after
	/// each successful cancel on tab 1.
	/// </summary>
	private int invite;//好友状态数量
	/// <summary>
	/// Filled from the 'wait' field, shown on the btn3 badge, and lowered by one after each
	/// successful accept or reject on tab 2.
	/// </summary>
	private int wait;
	/// <summary>
	/// Maps a GameObject instance ID (row buttons, and whole rows on tab 0) to the JSON row it was
	/// built from; OnTabShow clears it.
	/// </summary>
	Dictionary<int, JsonObject> fbData = new Dictionary<int, JsonObject>();  
	private GameObject inviteSprite;
	private GameObject waitSprite;
	private UIPopupList mList;
	private UILabel Label;
	/// <summary>
	/// Static, so it holds the ranges from the most recent Awake; searchButtonClick searches entry
	/// 0 first.
	/// </summary>
	private static List<string> levels;
	private GameObject myFriendsMenu;
	private GameObject searchFriendMenu;
	private GameObject searchBtn;
	private GameObject backBtn;
	private GameObject listPanel;
	private UIInput input ;
	private UILabel inputLabel ;
	private static Action<GameObject> adv ;
	protected override void Awake()
	{
		base.Awake();
		this.tabButtons[0] = Find("Container/mainPanel/uiPanel/bgSprite/btn1").gameObject;
		this.tabButtons[1] = Find("Container/mainPanel/uiPanel/bgSprite/btn2").gameObject;
		this.tabButtons[2] = Find("Container/mainPanel/uiPanel/bgSprite/btn3").gameObject;

		foreach(GameObject btn in this.tabButtons)
		{
			UIEventListener.Get(btn).onClick = this.OnNavButtonClick;
		}
		listPanel = Find("Container/mainPanel/List_Panel").gameObject;
		grid =  Find("Container/mainPanel/List_Panel/grid").gameObject;
		// After the grid lays out its rows, OnGridReposition resets the scroll view.
		grid.GetComponent<UIGrid>().onReposition = OnGridReposition;
		inviteSprite = Find("Container/mainPanel/uiPanel/bgSprite/btn2/countSprite").gameObject;
		waitSprite = Find("Container/mainPanel/uiPanel/bgSprite/btn3/countSprite").gameObject;
		UIEventListener.Get(Find("Container/mainPanel/uiPanel/titlebg/close_button").gameObject).onClick = this.closeButtonClick;
		searchBtn = Find("Container/mainPanel/uiPanel/titlebg/search_btn").gameObject;
		UIEventListener.Get(searchBtn).onClick = this.searchButtonClick;
		backBtn = Find("Container/mainPanel/uiPanel/titlebg/back_btn").gameObject;
		UIEventListener.Get(backBtn).onClick = this.backButtonClick;
		
		myFriendsMenu = Find("Container/mainPanel/uiPanel/bgSprite").gameObject;
		searchFriendMenu = Find("Container/mainPanel/uiPanel/searchBox").gameObject;
		//默认显示我的好友菜单,隐藏搜索菜单.返回按钮
		myFriendsMenu.SetActive(true);
		searchFriendMenu.SetActive(false);
		backBtn.SetActive(false);
		searchBtn.SetActive(true);

		//导航栏的popList
		mList = Find<UIPopupList>("Container/mainPanel/uiPanel/searchBox/guoli_selected");
		Label = Find<UILabel>("Label", mList.transform);
		// The placeholder goes first and onPopListChanged ignores it; the level ranges follow in
		// order.
		mList.items.Clear();
		mList.items.Add("按国力搜索");
		levels = Defines.getLevelRange(Player.instance().level);
		for(int i = 0 ; i < levels.Count ; i++) {
			mList.items.Add(levels[i]);
		}
		EventDelegate.Add(mList.onChange, onPopListChanged);

		input = Find<UIInput>("Container/mainPanel/uiPanel/searchBox/keyword");
		inputLabel = Find<UILabel>("Label", input.transform);
		EventDelegate.Add(input.onSubmit, onSearchKeyword);
	}

	private void Start()
	{
		// Skips the default tab when a tab was already chosen before Start runs.
		if (this.currTabId == -1)
		{
			this.OnNavButtonClick(this.tabButtons[0]);
		}
	}

	public void onSearchKeyword() {
		TableLoadingPanel loadingPanel = TableLoadingPanel.Create (listPanel.gameObject);
		loadingPanel.Show(AnimatorType.Fade, null, null, 0.3f, 1f);
		//input搜索框
		string msg = input.value;
		// An empty keyword sends nothing and leaves the grid as it is.
		if(msg != string.Empty) {
			//改变为按国力选择
			mList.value = "按国力搜索";
		
			JsonObject obj = new JsonObject();
			obj["name"] = msg;
			this.clearGrid();
			Debug.LogError("msg 1: " + obj);
			// The request is not kept in req, so clearReq does not abort it; this == null catches
			// a panel destroyed before the reply.
			NetworkManager.request("player.playerHandler.search", obj, delegate(PomeloResponse resp) {
				if(this == null)
					return;
				if(resp.isOk())
				{
					showList(resp);
				}
			});
		}

		// The loading panel closes right after the request is sent, not when the reply arrives.
		loadingPanel.Close(AnimatorType.None, null, true, 0.2f, 0f);
	}

	//导航栏popList的等级改变选项
	public void onPopListChanged() {
		Label.text = mList.value;
		if(mList.value != "按国力搜索") {
			OnLevelShow(mList.value);
		}
	}

	/// <summary>
	/// Searches by level range and also by name when the keyword input's label has text; any
	/// pending list request is aborted first.
	/// </summary>
	private void OnLevelShow(string levels) {
		TableLoadingPanel loadingPanel = TableLoadingPanel.Create (listPanel.gameObject);
		loadingPanel.Show(AnimatorType.Fade, null, null, 0.3f, 1f);
		Debug.LogError("label text : " + inputLabel.text);
		JsonObject obj = new JsonObject();
		obj["level"] = levels;
		// Reads the input's label, not input.value, so the name is whatever the label currently
		// shows.
		if(!string.IsNullOrEmpty(inputLabel.text)) {
			obj["name"] = inputLabel.text;
		}
		this.clearGrid();
		this.clearReq();
		Debug.LogError("msg 2: " + obj);
		req = NetworkManager.request("player.playerHandler.search", obj, delegate(PomeloResponse resp) {
			if(this == null)
				return;
			if(resp.isOk())
			{
				// Set before showList, so rows show only btn_4 and an empty result gets the search
				// message.
				currTabId = 4;
				showList(resp);
			}
		});

		loadingPanel.Close(AnimatorType.None, null, true, 0.2f, 0f);
	}

	private void closeButtonClick(GameObject btn)
	{
		this.Close(AnimatorType.Scale, null, true, 0.2f, 0f);
	}

	//搜索按钮
	private void searchButtonClick(GameObject btn) {
		Find<UILabel>("Container/mainPanel/uiPanel/titlebg/titleSprite/name_label").text = "搜索盟友";
		//显示搜索菜单,隐藏我的好友菜单
		myFriendsMenu.SetActive(false);
		searchFriendMenu.SetActive(true);
		backBtn.SetActive(true);
		searchBtn.SetActive(false);
		// Opening search mode at once lists players in the first level range.
		this.OnLevelShow(FriendslPanel.levels[0]);
	}

	//返回按钮
	private void backButtonClick(GameObject btn) {
		Find<UILabel>("Container/mainPanel/uiPanel/titlebg/titleSprite/name_label").text = "我的盟友";
		//显示我的好友菜单,隐藏搜索菜单
		myFriendsMenu.SetActive(true);
		searchFriendMenu.SetActive(false);
		backBtn.SetActive(false);
		searchBtn.SetActive(true);
		// Back to tab 0; OnNavButtonClick reloads only if currTabId differs, for example 4 after a
		// level search.
		this.OnNavButtonClick(this.tabButtons[0]);
	}

	/// <summary>
	/// Disables the clicked tab button and enables the others. A btn that is not in tabButtons
	/// leaves tabId at -1, and OnTabShow then loads 'friend'.
	/// </summary>
	private void OnNavButtonClick(GameObject btn)
	{
		if (btn == null)
		{
			return;
		}
		GameObject currBtn = null;
		int tabId = -1;
		for (int i = 0 ; i < 3 ; i++)
		{
			currBtn = this.tabButtons[i];
			if (currBtn == null)
			{
				continue;
			}
			if (currBtn == btn)
			{
				tabId = i;
				currBtn.GetComponent<UIButton>().isEnabled = false;
			}
			else
			{
				currBtn.GetComponent<UIButton>().isEnabled = true;
			}
		}
		// Clicking the active tab again does not reload it.
		if(this.currTabId != tabId)
		{
			this.currTabId = tabId;
			this.showTab(tabId);
		}
	}

	/// <summary>
	/// Sets currTabId and loads the tab without changing the tab buttons' enabled state.
	/// </summary>
	public void showTab(int tabId) {

		this.currTabId = tabId;
		this.OnTabShow(tabId);		
	}

	private void OnTabShow(int tabId)
	{
		TableLoadingPanel loadingPanel = TableLoadingPanel.Create (listPanel.gameObject);
		loadingPanel.Show(AnimatorType.Fade, null, null, 0.3f, 1f);
		//向server请求数据
		JsonObject obj = new JsonObject();
		// Tab 1 requests 'invite', tab 2 requests 'wait', and any other id, 0 included, requests
		// 'friend'.
		switch(tabId)
		{
		case 1:
			obj["type"] = "invite";
			break;
		case 2:
			obj["type"] = "wait";
			break;
		default:
			obj["type"] = "friend";
			break;
		}
		// Old rows, their fbData entries and the previous list request are dropped before the new
		// request.
		this.clearGrid();
		this.fbData.Clear();
		this.clearReq();
		// showList takes the reply directly and runs its own this == null check.
		this.req = NetworkManager.request("player.friendHandler.list", obj, this.showList);

		loadingPanel.Close(AnimatorType.None, null, true, 0.2f, 0f);
	}

	private void showList(PomeloResponse resp)
	{
		if (this == null)
		{
			return;
		}
		if (resp.isOk())
		{
			// 得到的数据好友数据列表
			JsonObject full = resp.getData<JsonObject>();

			// 'list' must be present; when 'invite' or 'wait' is missing, the previous count
			// stays.
			JsonArray dataList = (JsonArray)full["list"];
			if (full.ContainsKey("invite"))
				invite = Convert.ToInt32(full["invite"]);
			if(full.ContainsKey("wait"))
				wait = Convert.ToInt32(full["wait"]);
			
			//好友请求数
			if (invite > 0) {
				inviteSprite.transform.FindChild ("Label").GetComponent <UILabel>().text = invite.ToString();
				inviteSprite.SetActive (true);
			} else {
				inviteSprite.SetActive (false);
			}
			//我的盟友 显示等待审核数
			if (wait > 0) {
				waitSprite.transform.FindChild ("Label").GetComponent <UILabel>().text = wait.ToString();
				waitSprite.SetActive (true);
			} else {
				waitSprite.SetActive (false);
			}
			GameObject friendItem = Resources.Load("prefab2/friends/friendsGridItemPrefab") as GameObject;
			GameObject itemObj = null;
			int itemCnt = dataList.Count;
			if(itemCnt > 0)
			{
				int cnt = 0;
				foreach(JsonObject row in dataList)
				{
					itemObj = NGUITools.AddChild(this.grid, friendItem);
					// Rows are named 0, 1, 2 and so on in reply order.
					itemObj.name = cnt.ToString();
					cnt++;
					//好友姓名
					itemObj.transform.FindChild("bgSprite/username").GetComponent<UILabel>().text = Convert.ToString(row["name"]);
					//好友国力
					itemObj.transform.FindChild("bgSprite/guoli/Label").GetComponent<UILabel>().text = Convert.ToString(row["level"]);
					//好友备注
					string notes = Convert.ToString(row["note"]);
					if(notes.Length > 0) {
						itemObj.transform.FindChild("bgSprite/noteLabel").GetComponent<UILabel>().text = notes;
						itemObj.transform.FindChild("bgSprite/noteLabel").gameObject.SetActive(true);
					} else {
						itemObj.transform.FindChild("bgSprite/noteLabel").gameObject.SetActive(false);
					}
						
					//加载武将姓名
					Util.Find<GeneralHead>(itemObj.transform, "GeneralHead").playerModel = new BasePlayerModel(row);
					
					GameObject btnQuitNRequest = itemObj.transform.FindChild("bgSprite/btn_4").gameObject;
					GameObject btnAccept = itemObj.transform.FindChild("bgSprite/btn_3").gameObject;
					GameObject btnReject = itemObj.transform.FindChild("bgSprite/btn_2").gameObject;
					GameObject btnRequestAgin = itemObj.transform.FindChild("bgSprite/btn_1").gameObject;
					UIEventListener.Get(btnQuitNRequest).onClick = this.onBtnClicked;
					UIEventListener.Get(btnAccept).onClick = this.onBtnClicked;
					UIEventListener.Get(btnReject).onClick = this.onBtnClicked;
					UIEventListener.Get(btnRequestAgin).onClick = this.onBtnClicked;
					// All four buttons map to the same row, so onBtnClicked can find it from any
					// of them.
					this.fbData[btnQuitNRequest.GetInstanceID()] = row;
					this.fbData[btnAccept.GetInstanceID()] = row;
					this.fbData[btnReject.GetInstanceID()] = row;
					this.fbData[btnRequestAgin.GetInstanceID()] = row;

					// Tab 1 shows only btn_3, tab 2 shows btn_1 and btn_2, and search (4) shows
					// only btn_4. Any other tab hides all four and makes the whole row open
					// showDetail.
					switch(this.currTabId)
					{
					case 1: //审核中
						btnAccept.SetActive(true);
						btnRequestAgin.SetActive(false);
						btnReject.SetActive(false);
						btnQuitNRequest.SetActive(false);
						break;
					case 2: //等待中
						btnQuitNRequest.SetActive(false);
						btnAccept.SetActive(false);
						btnRequestAgin.SetActive(true);
						btnReject.SetActive(true);
						break;
					case 4:
						btnQuitNRequest.SetActive(true);
						btnAccept.SetActive(false);
						btnRequestAgin.SetActive(false);
						btnReject.SetActive(false);
						break;
					default:
						btnQuitNRequest.SetActive(false);
						btnAccept.SetActive(false);
						btnRequestAgin.SetActive(false);
						btnReject.SetActive(false);
						UIEventListener.Get(itemObj).onClick = this.showDetail;
						this.fbData[itemObj.gameObject.GetInstanceID()] = row;
						break;
					}
				}
			}
			else
			{
				// An empty list gets a single placeholder row whose message depends on the tab.
				GameObject haventItem = NGUITools.AddChild(this.grid, 
				                                           Resources.Load("prefab2/friends/HaventGrids") as GameObject);
				switch(this.currTabId)
				{
				case 1: //审核中
					haventItem.transform.FindChild("labelSprite/Label").GetComponent<UILabel>().text = "您还没有申请任何人为您的好友！";
					break;
				case 2: //等待中
					haventItem.transform.FindChild("labelSprite/Label").GetComponent<UILabel>().text = "您还没有任何盟友申请哦！";
					break;
				case 4:
					haventItem.transform.FindChild("labelSprite/Label").GetComponent<UILabel>().text = "没有搜索到任何用户！";
					break;
				default:
					haventItem.transform.FindChild("labelSprite/Label").GetComponent<UILabel>().text = "[FFB1B1]您还没有任何盟友![-]\n您可以点击左上角【[FFDB5D]搜索按钮[-]】搜索盟友，\n或邀请您的盟友来一起游戏！[-]";
					break;
				}
			}
			// Triggers the grid layout, which then calls OnGridReposition.
			this.grid.GetComponent<UIGrid>().repositionNow = true;
		}
	}

	//显示详情：
	private void showDetail(GameObject obj)
	{
		// Only tab 0 opens details. The popup is added under the UIRoot, not this panel, and
		// receives the row object and the grid.
		if (this.currTabId == 0)
		{
			//好友详情
			GameObject friendDetail = Resources.Load("prefab2/friends/FriendDetail") as GameObject;
			GameObject detailObj = NGUITools.AddChild(NGUITools.FindInParents<UIRoot>(base.gameObject).gameObject, friendDetail);
			FriendDetail detailClasss = detailObj.GetComponent<FriendDetail>();
			detailClasss.Show(AnimatorType.Scale, null, null, 0.2f, 0f);
			//将obj.GetInstanceID()传入SetData
			int id = obj.GetInstanceID();
			// Keyed by the row's own instance ID, which showList stores only in its default case.
			JsonObject data = fbData[id];
			detailClasss.setData(data);
			detailClasss.setItem(obj, this.grid);
			
		}
	}
	/// <summary>
	/// Finds the row by the button's instance ID, disables the button while the request is pending,
	/// and picks the action by currTabId. Failures re-enable the button; tabs without a case send
	/// nothing.
	/// </summary>
	private void onBtnClicked(GameObject obj)
	{
		int id = obj.GetInstanceID();
		JsonObject data = fbData[id];
		UIButton objBtn = obj.GetComponent<UIButton>();
		objBtn.isEnabled = false;
		switch(this.currTabId)
		{
		case 1: //取消申请
			JsonObject req1 = new JsonObject();
			req1["id"] = Convert.ToInt32(data["id"]);
			NetworkManager.request("player.friendHandler.del", req1, delegate(PomeloResponse resp) {
				if(this == null)
					return;
				if(resp.isOk())
				{
					// Button, then bgSprite, then the row: going up two parents destroys the whole
					// row.
					GameObject parent = obj.transform.parent.transform.parent.gameObject;
					NGUITools.Destroy(parent);
					grid.GetComponent<UIGrid>().repositionNow = true;

					//请求数  总数减1
					invite = invite - 1;
					if (invite > 0) {
						inviteSprite.transform.FindChild ("Label").GetComponent <UILabel>().text = invite.ToString();
						inviteSprite.SetActive (true);
					} else {
						inviteSprite.SetActive (false);
					}
				}
				else
				{
					MessageBox.alert("取消申请失败，请重试！");
					objBtn.isEnabled = true;
				}
			});
			break;
		case 2: //同意|拒绝
			JsonObject req2 = new JsonObject();
			req2["id"] = Convert.ToInt32(data["id"]);
			// btn_1 accepts; btn_2, the only other button shown on tab 2, rejects.
			if(obj.name == "btn_1")
			{
				req2["rsp"] = "accept";
			}
			else
			{
				req2["rsp"] = "reject";
			}
			NetworkManager.request("player.friendHandler.response", req2, delegate(PomeloResponse resp) {
				if(this == null)
					return;
				if(resp.isOk())
				{
					//减数量
					wait = wait - 1;
					if(wait > 0)
					{
						waitSprite.transform.FindChild("Label").GetComponent<UILabel>().text = this.wait.ToString();
						waitSprite.SetActive(true);
					}
					else
					{
						waitSprite.SetActive(false);
					}
					
					GameObject parent = obj.transform.parent.transform.parent.gameObject;
					NGUITools.Destroy(parent);
					grid.GetComponent<UIGrid>().repositionNow = true;
				}
				else
				{
					// Codes 2100, 2101 and 2102 get their own messages; any other failure shows
					// the reply's error text.
					if(resp.getCode() == 2100) // 对方已取消好友申请/对方已删除好友
					{
						MessageBox.alert("对方已取消好友申请！");
						objBtn.isEnabled = true;
					}
					else if(resp.getCode() == 2101) //您的好友数量已达上限
					{
						MessageBox.alert("您的好友数量已达上限！");
						objBtn.isEnabled = true;
					}
					else if(resp.getCode() == 2102) //对方好友数量已达上限
					{
						MessageBox.alert("对方好友数量已达上限！");
						objBtn.isEnabled = true;
					}
					else
					{
						MessageBox.alert(resp.getErr().ToString());
						objBtn.isEnabled = true;
					}
				}
			});
			break;
		case 4:
			JsonObject req4 = new JsonObject();
			// Invite sends the row's 'pid' as 'fid', while cancel and response send 'id'.
			req4["fid"] = System.Convert.ToInt32(data["pid"]);
			NetworkManager.request("player.friendHandler.invite", req4, delegate(PomeloResponse resp) {
				if(this == null)
					return;
				if(resp.isOk())
				{
					// On success the button stays disabled and its label changes to show the
					// invite was sent.
					objBtn.transform.FindChild("Label").GetComponent<UILabel>().text = "已申请";
					objBtn.transform.FindChild("Background").gameObject.SetActive(false);
				}
				else
				{
					objBtn.isEnabled = true;
					MessageBox.alert("申请盟友失败，请重试！");
				}
			});
			break;
		}
	}

	/// <summary>
	/// Aborts only the request stored in req, which OnTabShow and OnLevelShow set.
	/// </summary>
	private void clearReq()
	{
		if (this.req != null)
		{
			this.req.abort();
			this.req = null;
		}
	}

	private void clearGrid()
	{
		// Children are collected first, so destroying them does not change the transform list
		// being walked.
		List<GameObject> rows = new List<GameObject>();
		//遍历清除grid的子Object
		foreach (Transform child in this.grid.transform) {
			rows.Add(child.gameObject);
		}
		rows.ForEach(delegate(GameObject child)
		{
			NGUITools.Destroy(child);
		});
	}
	
	private void OnGridReposition() 
	{
		// Requires a UIScrollView on the grid's parent; the list snaps back to its start after
		// each layout.
		NGUITools.MarkParentAsChanged(this.grid);
		this.grid.transform.parent.GetComponent<UIScrollView>().ResetPosition();
	}
}
