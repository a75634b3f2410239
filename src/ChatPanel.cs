/*
 * Runs the chat popup: a tab control with world, clan and private tabs over one input area whose
 * visible widgets depend on the selected tab. A send goes to the server route for the resolved
 * channel, with a minimum gap between sends. Incoming chats arrive through Player events that are
 * subscribed only while the panel is enabled. A private target is picked in a ChatSearch popup,
 * which calls back into OnAddPrivateItem. Quick phrases are kept by ChatPanel, shown by ChatQuick
 * and edited through ChatShortcutOpener, and every edit is pushed to the server as a whole list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;


/// <summary>
/// Tracks three channel values: mCurrentChannel follows the selected tab, mCurrentChatChannel
/// follows the popup and only matters on the world tab, and channel_on_start holds a request made
/// before Start.
/// </summary>
public class ChatPanel : PopupView
{
	/// <summary>
	/// None (0) means no choice: Open skips ChangeChannel for it and OnPopupChange uses it as "no
	/// label matched".
	/// </summary>
	public enum Channel
	{
		None = 0,
		All = 1,
		Clan = 2,
		Private = 3
	}
	private const int MAX_TIME = 900;
	Channel mCurrentChannel = Channel.All;
	Channel channel_on_start = Channel.All;
	Channel mCurrentChatChannel = Channel.All;
	List<UIButton> tabButtons = new List<UIButton>();
	
	/// <summary>
	/// Maps each channel to its tab button name. ChangeChannel looks up by channel and OnTabSelect
	/// looks up by name, so None has no entry and ChangeChannel(None) would throw.
	/// </summary>
	private static Dictionary<Channel, string> ChannelTabNames = new Dictionary<Channel, string>(){
		{Channel.All, "btnWorld"},
		{Channel.Clan, "btnClan"},
		{Channel.Private, "btnPrivate"}
	};

	/// <summary>
	/// Server route per channel, indexed by GetCurrentChannel in sendBtnHandler, which can only
	/// yield All, Clan or Private.
	/// </summary>
	private static Dictionary<Channel, string> ChannelNetNames = new Dictionary<Channel, string>(){
		{Channel.All, "player.clanHandler.worldSay"},
		{Channel.Clan, "player.clanHandler.chatSay"},
		{Channel.Private, "player.clanHandler.personSay"}
	};
	
	/// <summary>
	/// Popup labels. OnPopupChange matches popList.value against these, and a player's name written
	/// into the last slot by AddUIPrivateItem matches none of them.
	/// </summary>
	private static Dictionary<Channel, string> ChannelPopNames = new Dictionary<Channel, string>(){
		{Channel.All,"世界"},
		{Channel.Clan,"军团"},
		{Channel.Private,"私聊"}
	};
	
	private TabControl mTab;
	private bool mStarted;
	private UIPopupList popList;
	/// <summary>
	/// Draft text shared by both input fields, so switching tabs carries the unsent text into
	/// whichever input InputUIChange shows.
	/// </summary>
	private string currentInputTxt = null;

	private ChatAllScrollView all_scroll;
	private ChatClanScrollView clan_scroll;
	private ChatPrivateScrollView private_scroll;
	/// <summary>
	/// Recent private targets, newest first, handed to ChatSearch.
	/// </summary>
	List<BasePlayerModel> playerList = new List<BasePlayerModel>();

	//快捷key
	List<string> quickList = new List<string>();
	/// <summary>
	/// Receiver of private messages; while it is null, choosing the private channel opens
	/// ChatSearch instead of sending.
	/// </summary>
	BasePlayerModel mCurrentPrivatePlayer;

	ChatQuick chatQuick;

	/// <summary>
	/// Util.now() value of the last send that passed every check; sendBtnHandler requires a gap of
	/// at least 5 from it.
	/// </summary>
	int oldTime = 0;

	private Player player;
	
	void Awake()
	{
		// Set before base.Awake because Unity calls OnEnable right after Awake, and OnEnable needs
		// player to subscribe to chat events.
		player = Player.instance ();
		base.Awake ();
	}
	
	void Start()
	{
		base.Start();
		// Set before the ChangeChannel call at the end of Start, so that call selects a tab
		// instead of only being stored again.
		mStarted=true;
		mTab=GetComponent<TabControl>();
		
		Transform buttonPanel=cacheTran.FindChild("Container/tabButtons");
		Transform allContentPanel=cacheTran.FindChild("Container/AllContentPanel");
		Transform clanContentPanel=cacheTran.FindChild("Container/ClanContentPanel");
		Transform privateContentPanel=cacheTran.FindChild("Container/PrivateContentPanel");
		
		// Tabs are added in the order world, clan (clan members only), private.
		mTab.AddTab(Util.Find<UIButton> (buttonPanel, "btnWorld"), allContentPanel.gameObject);

		if (IsClan()) {
			mTab.AddTab (Util.Find<UIButton> (buttonPanel, "btnClan"), clanContentPanel.gameObject);
		} 
		mTab.AddTab(Util.Find<UIButton> (buttonPanel, "btnPrivate"), privateContentPanel.gameObject);
		// Without a clan, the private button takes the clan button's position and the clan button
		// is hidden.
		if(!IsClan()){
			var btnClan = buttonPanel.FindChild("btnClan");
			var btnPrivate = buttonPanel.FindChild("btnPrivate");
			btnPrivate.localPosition=btnClan.localPosition;
			btnClan.gameObject.SetActive(false);
		}
		all_scroll = allContentPanel.GetComponent<ChatAllScrollView>();
		clan_scroll = clanContentPanel.GetComponent<ChatClanScrollView>();
		private_scroll = privateContentPanel.GetComponent<ChatPrivateScrollView>();

		UIButton sendBtn = Util.Find<UIButton>(cacheTran,"Container/Inputer/Container/sendBtn");
		EventDelegate.Add(sendBtn.onClick, new EventDelegate.Callback(this.sendBtnHandler));
		EventDelegate.Add(Util.Find<UIInput>(cacheTran,"Container/Inputer/Container/inputer").onChange, OnInputChange);
		EventDelegate.Add(Util.Find<UIInput>(cacheTran,"Container/Inputer/Container/inputer2").onChange, OnInputChange);
			
		// The popup items follow the same order, so the private label is always the last item,
		// which AddUIPrivateItem relies on when it replaces that item.
		popList = Util.Find<UIPopupList>(cacheTran,"Container/Inputer/Container/channel");
		popList.items.Add(ChannelPopNames[Channel.All]);
		if(IsClan()){
			popList.items.Add(ChannelPopNames[Channel.Clan]);
		}
		popList.items.Add(ChannelPopNames [Channel.Private]);
		popList.value = ChannelPopNames [Channel.All];

		// Only the world panel counts as opened from the start. The clan and private panels are
		// added by OnTabSelect, and until then ReceiveClanChats and ReceiveChats skip their views.
		initTabs.Add (allContentPanel.gameObject);

		chatQuick = Util.Find<ChatQuick> (cacheTran, "Container/Panel");

		// The start tab's selection goes through OnTabSelect too, so a clan start gets the clan input.
		mTab.onSelect += OnTabSelect;
		// Applies the channel stored by an earlier ChangeChannel, or All by default.
		ChangeChannel (channel_on_start);

	}
	
	private bool IsClan ()
	{
		if (Player.instance().clan_id > 0) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// On the world tab the popup picks the target (for example, popup on clan gives Clan); on the
	/// clan or private tab the tab itself decides.
	/// </summary>
	private Channel GetCurrentChannel()
	{
		if(mCurrentChannel == Channel.All)
			return mCurrentChatChannel;
		return mCurrentChannel;
	}

	/// <summary>
	/// Checks run in order: send gap, empty text, private target. A rejected attempt leaves oldTime
	/// alone. Example: last send at 100, click at 103 gives 3 &lt; 5 and an alert; click at 105
	/// passes.
	/// </summary>
	private void sendBtnHandler(){
		if (Util.now () - oldTime < 5) {
			MessageBox.alert ("发送消息的间隔时间应该大于5秒！");
			return;
		}

		var note = currentInputTxt;
		if (string.IsNullOrEmpty (note)) {
			MessageBox.alert ("发送聊天内容不能为空。");
			return;
		}

		var channel = GetCurrentChannel();
		var path = ChannelNetNames [channel];

		var data = new JsonObject {
			{"note",note}
		};

		if(channel==Channel.Private){
			if(mCurrentPrivatePlayer != null){
				var tid = mCurrentPrivatePlayer.pid;
				data.Add("tid",tid);
			} else {
				// A private send with no target opens the search popup and sends nothing; the user
				// must click send again.
				OpenChatSearch();
				return;
			}
		}

		oldTime = Util.now();
		
		StartCoroutine(Send (path, data));
	}
	
	/// <summary>
	/// Polls the request once per frame. On success SetInputText clears both the visible input and
	/// currentInputTxt.
	/// </summary>
	IEnumerator Send(string path, JsonObject data)
	{
		var req = NetworkManager.instance.Request (path, data);
		while (!req.IsDone)
			yield return null;
	 
		PomeloResponse resp = req.Response;
		if (resp.IsOk) {
			SendSuccessResetUI();
			MessageBox.alert ("消息发送成功！");

		} else {
			MessageBox.alert ("消息发送失败！");
		}
	}

	private void SendSuccessResetUI(){
		SetInputText (string.Empty);
	}

	/// <summary>
	/// Finds the channel whose label equals the popup value. No match falls back to Private.
	/// Example: items [world, clan, "Bob"] with "Bob" chosen gives Private.
	/// </summary>
	public void OnPopupChange(){
		Channel m = Channel.None;
		foreach(var item in ChannelPopNames){
			if(item.Value == popList.value){
				m = item.Key;
			}
		}
		if(m==Channel.None){
			mCurrentChatChannel = Channel.Private;
		} else {
			mCurrentChatChannel = m;
		}
		if (mCurrentChatChannel == Channel.Private && mCurrentPrivatePlayer == null) {
			OpenChatSearch ();
		}
	}
	
	
	private void OnRecentLoaded ()
	{
	}
	
	
	
	/// <summary>
	/// Before Start only remembers the channel; after Start it selects the matching tab by button
	/// name.
	/// </summary>
	public void ChangeChannel (Channel channel)
	{
		if (!mStarted) { channel_on_start = channel; return; }
		mTab.SelectTab (ChannelTabNames[channel]);
	}

	List<GameObject> initTabs = new List<GameObject> ();

	/// <summary>
	/// Linear search by reference over the panels opened so far.
	/// </summary>
	private bool IsInitTab(GameObject go){
		for(var i=0;i<initTabs.Count;i++)
		if (initTabs [i] == go) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Marks the panel as opened, maps the button name back to its channel (an unknown name leaves
	/// mCurrentChannel unchanged) and reshapes the input area.
	/// </summary>
	public void OnTabSelect (string name, GameObject go)
	{		
		if (!IsInitTab (go)) {
			initTabs.Add (go);
		}
		
		foreach (var item in ChannelTabNames) {
			if (item.Value == name) {
				mCurrentChannel = item.Key;
			}
		}
		InputUIChange (mCurrentChannel);
		
	}

	/// <summary>
	/// Prefers inputer when it is active; if neither input is active the previous draft is kept.
	/// </summary>
	public void OnInputChange(){
		var inputer = cacheTran.FindChild("Container/Inputer/Container/inputer");
		var inputer2 = cacheTran.FindChild("Container/Inputer/Container/inputer2");
		if (inputer.gameObject.activeSelf) {
			currentInputTxt = inputer.GetComponent<UIInput>().value;
		}else if(inputer2.gameObject.activeSelf){
			currentInputTxt = inputer2.GetComponent<UIInput>().value;
		}
	}
	
	/// <summary>
	/// World shows the channel popup with inputer. Private shows channel2 (the target name label)
	/// with inputer and opens search when there is no target. Clan shows only inputer2. None
	/// changes nothing. Each case writes the shared draft into the input it shows.
	/// </summary>
	public void InputUIChange (Channel channel)
	{
		var popTrans = cacheTran.FindChild("Container/Inputer/Container/channel");
		var inputTrans = cacheTran.FindChild("Container/Inputer/Container/inputer");
		var inputTrans2 = cacheTran.FindChild ("Container/Inputer/Container/inputer2");
		var popTrans2 = cacheTran.FindChild ("Container/Inputer/Container/channel2");

		var input = inputTrans.GetComponent<UIInput> ();
		var input2 = inputTrans2.GetComponent<UIInput> ();

		switch (channel) {
		case Channel.All:
			popTrans2.gameObject.SetActive(false);
			popTrans.gameObject.SetActive(true);
			inputTrans.gameObject.SetActive(true);
			input.value = currentInputTxt;
			inputTrans2.gameObject.SetActive(false);
			break;
		case Channel.Private:
			popTrans2.gameObject.SetActive(true);
			popTrans.gameObject.SetActive(false);
			inputTrans.gameObject.SetActive(true);

			input.value = currentInputTxt;

			inputTrans2.gameObject.SetActive(false);
			if(mCurrentPrivatePlayer == null){
				OpenChatSearch();
			}else{}

			break;
		case Channel.Clan:
			popTrans2.gameObject.SetActive(false);
			inputTrans2.gameObject.SetActive(true);

			input2.value = currentInputTxt;

			popTrans.gameObject.SetActive(false);
			inputTrans.gameObject.SetActive(false);
			break;
		default:
			break;
		}
	}
	
	
	/// <summary>
	/// Removes useLess entries from the caller's own list, then adds the rest to the world view
	/// only when something is left.
	/// </summary>
	private void ReceiveWorldChats (List<ChatModel> chats)
	{
		var removeList = new List<ChatModel> ();

		for(var i=0;i<chats.Count;i++){
			if(chats[i].useLess){
				removeList.Add(chats[i]);
			} else {

			}
		}

		removeList.ForEach (m=>{
			chats.Remove(m);
		});

		if(chats.Count > 0){
			all_scroll.addItems (chats);
		}
	}

	/// <summary>
	/// Clan chats always go to the world view, and the same list also goes to the clan view once
	/// the clan tab has been opened.
	/// </summary>
	private void ReceiveClanChats (List<ChatModel> chats)
	{
		all_scroll.addItems (chats);
		var contentPanel = cacheTran.FindChild("Container/ClanContentPanel").gameObject;
		if (IsInitTab (contentPanel)) {
			clan_scroll.addItems (chats);
		}
	}
	
	/// <summary>
	/// Private chats follow the same rule as clan chats, using the private panel.
	/// </summary>
	private void ReceiveChats (List<ChatModel> chats)
	{
		all_scroll.addItems (chats);
		var contentPanel = cacheTran.FindChild("Container/PrivateContentPanel").gameObject;
		if (IsInitTab (contentPanel)) {
			private_scroll.addItems (chats);
		}
	}
	
	
	
	/// <summary>
	/// Paired with the removals in OnDisable, so a hidden panel takes no chat events; player is
	/// null only if Awake has not run.
	/// </summary>
	void OnEnable ()
	{
		base.OnEnable ();
		if (player != null) {
			player.chatNotify += ReceiveChats;
			player.onClanChatNotify += ReceiveClanChats;
			player.onWorldChatNotify += ReceiveWorldChats;
		}
	}
	
	void OnDisable ()
	{
		base.OnDisable ();
		if (player != null) {
			player.chatNotify -= ReceiveChats;
			player.onClanChatNotify -= ReceiveClanChats;
			player.onWorldChatNotify -= ReceiveWorldChats;
		}
	}

	public void AskForPublishHongbao(){
		StartCoroutine (doAskForPublishHongbao ());
	}

	/// <summary>
	/// Fetches the gift list and stops silently on failure. If any entry is ToSend, a clan member
	/// gets the bag on its HongBao tab, while others are asked to join a clan. With no such entry
	/// the user is offered the shop.
	/// </summary>
	IEnumerator doAskForPublishHongbao(){
		var player = Player.instance();
		var req = NetworkManager.instance.Request ("player.redHandler.myGiftList");
		while (!req.IsDone)
			yield return null;
		var resp = req.Response;
		if (!resp.IsOk) {
			yield break;
		}

		var has_hongbao = false;
		var json_list = resp.getList ();
		if (json_list.Count > 0) {
			var hongbaos = new List<MyHongBaoModel>();
			json_list.ForEach (d => hongbaos.Add (new MyHongBaoModel (d)));
			has_hongbao = hongbaos.Exists (hb => hb.type == MyHongBaoModel.Type.ToSend);
		}


		if (has_hongbao) {
			if (player.clan_id > 0) {
				PopupView.CloseAll();

				// Static and set before the view is created, so BagPanel can read it when it
				// starts.
				BagPanel.tab_on_start = BagPanel.TabId.HongBao;
				Util.CreateView<BagPanel>().Show (View.AnimatorType.Fade, duration: .2f, delay: .2f);
			} else {
				MessageBox.confirm ("[78523a]加入军团后才能发红包哦,现在去加吗？[-]", ok => {
					if(!ok){
						return;
					}
					Util.CreateView<ClanPanel>();
				});
			}
		} else {
			MessageBox.confirm("[78523a]充值可以获得红包哦，要充值吗？[-]",ok=>{
				if(!ok){
					return;
				}
				Shop_Jiuguan.defaultTab = 2;
				app.GoTo(ControllerId.Shop);
			});
		}



	}

	/// <summary>
	/// Always becomes the current target, but is inserted at the front only if no entry has the
	/// same pid; an existing entry keeps its position.
	/// </summary>
	public void OnAddPrivateItem(BasePlayerModel bp){
		mCurrentPrivatePlayer = bp;
		if(!IsPrivateExist(playerList,bp))
			playerList.Insert (0, bp);

		AddUIPrivateItem ();
	}

	/// <summary>
	/// Writes the target's name into both labels and replaces the last popup item (the private
	/// slot) with it. Example: [world, private] becomes [world, "Bob"]. popList.value is saved and
	/// restored so the selection does not move.
	/// </summary>
	public void AddUIPrivateItem(){
		UILabel input = Util.Find<UILabel>(cacheTran,"Container/Inputer/Container/channel2/Label");
		
		UILabel popTransLabel = Util.Find<UILabel>(cacheTran,"Container/Inputer/Container/channel/Label");

		if(mCurrentPrivatePlayer != null){
			input.text = mCurrentPrivatePlayer.name;
			popTransLabel.text = mCurrentPrivatePlayer.name;

			var tempValue = popList.value;
			popList.items.RemoveAt(popList.items.Count-1);
			popList.items.Add (mCurrentPrivatePlayer.name);
			popList.value = tempValue;
		}
	}
	
	/// <summary>
	/// Players are matched by pid, not by reference.
	/// </summary>
	bool IsPrivateExist(List<BasePlayerModel> list,BasePlayerModel bp){
		for(var i=0;i<list.Count;i++){
			if(list[i].pid == bp.pid){
				return true;
			}
		}
		return false;
	}
	

	/// <summary>
	/// Right after creation Start has not run, so ChangeChannel only stores the channel and Start
	/// applies it. The default 0 is None and leaves the world tab.
	/// </summary>
	public static ChatPanel Open (Channel channel = 0)
	{
		ChatPanel panel = Util.CreateView<ChatPanel> ("prefab2/common/ChatPanel");
		if (channel != 0)
			panel.ChangeChannel (channel);
		return panel;
	}

	public static void OpenShortcutBox(){

		var open = Util.CreateView<ChatShortcutOpener> ();
	}
	

	/// <summary>
	/// Gives the popup a back reference for OnAddPrivateItem. The list instance is shared only when
	/// non-empty; otherwise the popup keeps its own empty list.
	/// </summary>
	public void OpenChatSearch (){
		var search = Util.CreateView<ChatSearch> ();
		search.pearentPanel = this;
		if (playerList.Count > 0) {
			search.playerList = playerList;
		}
	}

	/// <summary>
	/// Replaces the recent list from JSON, and the first entry becomes the current target.
	/// </summary>
	public void OnPearentList(List<JsonObject> list){
		playerList = new List<BasePlayerModel> ();
		list.ForEach (d => playerList.Add(new BasePlayerModel(d)));
		if (list.Count > 0) {
			mCurrentPrivatePlayer = playerList [0];
			AddUIPrivateItem();
		}
	}

	/// <summary>
	/// The list is kept by reference, and GetQuickList returns that same instance to ChatQuick.
	/// </summary>
	public void OnQuickList(List<string> list){
		quickList = list;
		UpdateQuickList ();
	}

	public List<string> GetQuickList(){
		return quickList;
	}

	private void UpdateQuickList(){
		
	}

	/// <summary>
	/// An empty oldContent means a new phrase, inserted at the front. Otherwise the first exact
	/// match is replaced; if there is none, an alert shows and nothing is sent.
	/// </summary>
	public void OnQuickEnter(string content,string oldContent){
		int index = GetQuickListAt (oldContent);

		if (oldContent == string.Empty) {
			quickList.Insert (0, content);
		} else {
			if (index != -1) {
				quickList [index] = content;
			} else {
				MessageBox.alert ("数据更新失败，请稍后重试！");
				return;
			}
		}

		NetQuickUpdate ();
	}

	/// <summary>
	/// Removes the first exact match. The list is sent to the server whether or not a match was
	/// found.
	/// </summary>
	public void OnQuickDel(string content,string oldContent){
		int index = GetQuickListAt (oldContent);

		if (index != -1) {
			quickList.RemoveAt (index);
		} else {
			MessageBox.alert ("数据更新失败，请稍后重试！");
		}

		NetQuickUpdate ();
	}

	public void OnQuickSelect(string content){
		SetInputText (content);
	}

	/// <summary>
	/// Writes to whichever input is active, with inputer first, and always updates the shared
	/// draft.
	/// </summary>
	void SetInputText(string content){
		var inputer = cacheTran.FindChild("Container/Inputer/Container/inputer");
		var inputer2 = cacheTran.FindChild("Container/Inputer/Container/inputer2");
		if (inputer.gameObject.activeSelf) {
			var input = inputer.GetComponent<UIInput>();
			input.value = content;
		}else if(inputer2.gameObject.activeSelf){
			var input = inputer2.GetComponent<UIInput>();
			input.value = content;
		}

		currentInputTxt = content;

	}

	/// <summary>
	/// Sends the whole phrase list as an array under "quick".
	/// </summary>
	void NetQuickUpdate(){
		var data = new JsonObject {
			{"quick",quickList.ToArray()}
		};
		StartCoroutine(SendNetQuickUpdate ("player.clanHandler.chatQuick",data));
	}

	/// <summary>
	/// Returns the first index with exact string equality, or -1.
	/// </summary>
	int GetQuickListAt(string oldContent){
		for (var i=0;i<quickList.Count;i++) {
			if(quickList[i] == oldContent){
				return i;
			}
		}
		return -1;
	}

	IEnumerator SendNetQuickUpdate(string path, JsonObject data)
	{
		var req = NetworkManager.instance.Request (path, data);
		while (!req.IsDone)
			yield return null;
		 
		PomeloResponse resp = req.Response;
		if (resp.IsOk) {
			UpdateQuickList();
			MessageBox.alert ("聊天快捷键更新成功！");
			
		} else {
			MessageBox.alert ("更新失败请稍后重试！");
		}
	}

	ChatModel mCurrentOpenPrivateModel;

	public void OpenPrivateTarget(ChatModel m){
		mCurrentOpenPrivateModel = m;
	}

	/// <summary>
	/// The stored chat model is set as the target before ChangeChannel. If tab selection reaches
	/// InputUIChange, the private branch then finds a target and does not open the search popup.
	/// </summary>
	public void SetPrivateTarget(){
		if (mCurrentOpenPrivateModel != null) {
			mCurrentPrivatePlayer = mCurrentOpenPrivateModel;
			
			ChangeChannel (Channel.Private);
			OnAddPrivateItem (mCurrentPrivatePlayer);
		}
	}

	int beforeTime = 0;
}

/// <summary>
/// Lists private chat history fetched with chatList type 2 and caps the item count at MAX_ITEM_NUM
/// by dropping the oldest items.
/// </summary>
public class ChatPrivateScrollView : ListView<ChatModel, ChatOtherItem>
{
	private const int MAX_ITEM_NUM = 100;
	float oldValue = 1f;


	void Start(){
		StartCoroutine (base.Start());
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
			return GridComponentType.UITable;
		}
	}
	/// <summary>
	/// At 100 or more items, removes as many items from the front as are arriving. Example: 100
	/// items plus 3 new drops the first 3, leaving 100. The view repositions to follow only when
	/// the bar is past 0.95.
	/// </summary>
	public void addItems (List<ChatModel> list)
	{
		if (items.Count >= MAX_ITEM_NUM) {
			var count = list.Count;
			var removeList = items.GetRange(0,count);
			var tempList = new List<ChatOtherItem>(removeList);
			Debug.LogError(removeList.Count);
			tempList.ForEach(it => RemoveItem(it));
		}

		var sBar = GetComponent<UIScrollBar> ();

		AppendItems (list);

		UpdateGroupColor ();

		if (sBar.value > 0.95) {
			updateScrollPostion ();
		}

	}

	public override void ShowList ()
	{
		base.ShowList ();
		updateScrollPostion ();
	}

	private void UpdateGroupColor(){
		foreach (var item in items) {	
			item.groupColor = false;
		}
	}
	
	void OnEnable ()
	{
		updateScrollPostion ();	

	}
	
	/// <summary>
	/// Forces an immediate grid reposition, then updates the scroll view and the DragGrid.
	/// </summary>
	private void updateScrollPostion ()
	{
		var sBar = GetComponent<UIScrollBar> ();
		var sView = GetComponent<UIScrollView> () as UIScrollView;
		var grid = Util.Find<DragGrid> (transform, "Grid");
		
		SetGridComponentValue (GridActionType.RepositionNow, null);
		
		sView.UpdatePosition ();
		grid.OnReposition ();

		UpdateGroupColor ();
	}


	/// <summary>
	/// Restores the bar to oldValue, which stays 1 in this class.
	/// </summary>
	protected override void OnListGridReposition ()
	{
		base.OnListGridReposition ();
		var sBar = GetComponent<UIScrollBar> ();
		sBar.value = oldValue;
	}
	
	/// <summary>
	/// Takes the "list" array (empty if the key is missing) and reverses the server's order.
	/// </summary>
	protected override List<JsonObject> ParseData (PomeloResponse resp)
	{
		var list = new List<JsonObject> ();
		JsonObject json = resp.getData ();
		if (json.ContainsKey ("list")) {
			
			Util.JsonArrayToList (json ["list"]).ForEach (d => list.Add(d));
		}
		
		list.Reverse ();
		
		return list;
	}
	
	protected override PomeloRequest Query ()
	{
		return NetworkManager.instance.Request ("player.clanHandler.chatList", new
			JsonObject {{"type", 2}});
	}

}

/// <summary>
/// Shows the quick-phrase dropdown of the ChatPanel found among its parents. Adding or editing
/// opens ChatShortcutOpener, whose results come back through OnQuickEnter and OnQuickDel and are
/// forwarded to the panel.
/// </summary>
public class ChatQuick : MonoBehaviour {
	//maxItem limit
	private const int MAX_ITEM = 10;
	// Use this for initialization
	void Start () {
		var onOpen = transform.FindChild ("QuickBtn").gameObject;
		// Losing selection hides the dropdown after a 0.2-second delay (HideQuick); clicking the
		// button toggles it.
		UIEventListener.Get (onOpen).onSelect += OnSelect;
		UIEventListener.Get (onOpen).onClick += go => ShowQuick ();
		UIEventListener.Get (transform.FindChild ("Quick/btnAdd").gameObject).onClick += go => OnAddQuick ();
	}


	/// <summary>
	/// Destroys the old items, then creates one item per phrase, each with its content set before
	/// its Start runs.
	/// </summary>
	void SetData(List<string> list){
		var itemPath = "prefab2/Chat/QuickItem";
		GameObject prefabItem = Resources.Load(itemPath) as GameObject;
		
		Transform grid = transform.FindChild("Quick/Grid");
		UIGrid gridComponent = grid.GetComponent<UIGrid>();

		Util.DestroyTransformChilds (grid);

		

		for (var i=0; i < list.Count; i++) {
			GameObject item_go = NGUITools.AddChild (grid.gameObject, prefabItem);
			var quickItem = item_go.transform.GetComponent<ChatQuickItem>();
			quickItem.content = list[i];
		}
		gridComponent.Reposition ();


	}

	void enableQuick(){
		var chatPanel = NGUITools.FindInParents<ChatPanel> (transform);
		var list = chatPanel.GetQuickList ();
		SetData (list);
		Overall ();


	}

	void OnSelect(GameObject go,bool isSelected){
		if (!isSelected) {
			StartCoroutine(HideQuick());
		}
	}

	IEnumerator HideQuick(){
		yield return new WaitForSeconds(0.2f);
		transform.FindChild("Quick").gameObject.SetActive(false);
	}

	/// <summary>
	/// Data is reloaded only when the dropdown opens.
	/// </summary>
	public void ShowQuick(){
		var quick = transform.FindChild ("Quick").gameObject;
		if (quick.activeSelf) {
			quick.SetActive(false);
		} else {
			quick.SetActive(true);
			enableQuick();
		}

	}

	/// <summary>
	/// Sizes the background to the grid height plus the title height. Example: grid 120 and title
	/// 40 give 160.
	/// </summary>
	void Overall(){
		var grid = transform.FindChild ("Quick/Grid");

		var tl = Util.Find<UIWidget>(transform,"Quick/title");
		var s = Util.Find<UISprite>(transform,"Quick/bg");
		Bounds bound = NGUIMath.CalculateRelativeWidgetBounds(grid.transform);
		int height = (int)bound.size.y;
		s.height = height + tl.height;

		tl.UpdateAnchors();
		grid.GetComponent<UIWidget>().UpdateAnchors();
	}

	/// <summary>
	/// The limit of 10 counts the grid's child items. An empty content tells OnQuickEnter to insert
	/// a new phrase.
	/// </summary>
	public void OnAddQuick(){

		Debug.LogError ("aaa3--" + Time.frameCount);
		var grid = transform.FindChild ("Quick/Grid");
		var gridComponent = grid.GetComponent<UIGrid> ();
		if (gridComponent.GetChildList ().Count >= MAX_ITEM) {
			MessageBox.alert (string.Format("最多建{0}条快捷键", MAX_ITEM),2f);
			return;
		}

		OpenShortcutBox ("");
		Close ();
	}

	private void Close(){
		transform.FindChild ("Quick").gameObject.SetActive (false);
	}

	public void OnEditItem(string content){
		OpenShortcutBox (content);
		Close();
	}

	/// <summary>
	/// The content passed here comes back later as oldContent, which identifies the phrase being
	/// edited.
	/// </summary>
	private void OpenShortcutBox(string content){
		var open = Util.CreateView<ChatShortcutOpener> ();
		open.content = content;
		open.quick = this;
	}



	public void OnQuickEnter(string content,string oldContent){
		var panel = NGUITools.FindInParents<ChatPanel>(transform);
		panel.OnQuickEnter (content, oldContent);
	}

	public void OnQuickDel(string content,string oldContent){
		var panel = NGUITools.FindInParents<ChatPanel>(transform);
		panel.OnQuickDel (content, oldContent);
	}

	public void OnSelectItem(string content){
		var panel = NGUITools.FindInParents<ChatPanel>(transform);
		panel.OnQuickSelect (content);
		Close ();
	}
}

public class ChatQuickBtn : MonoBehaviour {
	public GameObject quick;
	// Use this for initialization
	void Start () {
		
	}
}

/// <summary>
/// The label is filled once in Start, so content must be set before then. Clicking the item selects
/// the phrase, and btnEdit opens it for editing.
/// </summary>
public class ChatQuickItem : PopupView
{
	// Use this for initialization
	void Start () {

		UILabel title = Util.Find<UILabel>(transform,"Label");
		title.text = content;
		UIEventListener.Get (gameObject).onClick += go => OnSelectHandler ();
		UIEventListener.Get (transform.FindChild ("btnEdit").gameObject).onClick += go => OnButtonHandler ();
	}

	public string content{ get; set;}

	public void OnButtonHandler(){
		var parent = NGUITools.FindInParents<ChatQuick>(transform);
		parent.OnEditItem (content);
	}

	public void OnSelectHandler(){
		var parent = NGUITools.FindInParents<ChatQuick>(transform);
		parent.OnSelectItem (content);
	}
}

/// <summary>
/// Lists recent players (playerList is set by ChatPanel before Start) and searches by name; a found
/// player goes back to pearentPanel.
/// </summary>
public class ChatSearch : PopupView
{
	// Use this for initialization
	void Start () {
		base.Start();
		var item_path = "prefab2/Chat/SearchPersonItem";
		GameObject prefabItem = Resources.Load(item_path) as GameObject;

		// The empty placeholder is hidden once any player is listed.
		if(playerList.Count>0){
			var trans = transform.FindChild("Container/Empty");
			trans.gameObject.SetActive(false);
		}
		ParsePlayerList (playerList, prefabItem);
		EventDelegate.Add(Util.Find<UIInput>(transform,"Container/Input").onChange, OnInputChange);
		EventDelegate.Add(Util.Find<UIButton>(transform,"Container/btnSearch").onClick, OnSearchPerson);
	}

	void ParsePlayerList(List<BasePlayerModel> list,GameObject item){
		var trans = transform.FindChild("Container/Panel/Table");
		var table = trans.GetComponent<UITable> ();
		
		for (var i=0; i < list.Count; i++) {
			GameObject item_go = NGUITools.AddChild (trans.gameObject, item);
			SearchPersonItem p = item_go.transform.GetComponent<SearchPersonItem>();
			p.model = list[i];
		}
		table.repositionNow = true;

	}

	public List<BasePlayerModel> playerList = new List<BasePlayerModel>();

	void AddPlayerItem(){
		var target = transform.FindChild("Container/Panel/Table").gameObject;
		GameObject prefabItem = Resources.Load("prefab2/chat/SearchPersonItem") as GameObject;
		NGUITools.AddChild(target, prefabItem);
	}

	string mCurrentTxt;

	/// <summary>
	/// Reads the label text under the input instead of the UIInput value.
	/// </summary>
	public void OnInputChange(){
		UILabel input = Util.Find<UILabel>(transform,"Container/Input/Label");
		mCurrentTxt = input.text;
	}

	public void OnSearchPerson(){
		if (mCurrentTxt == string.Empty || mCurrentTxt == null) {
			MessageBox.alert ("请输入好友昵称");
			return;
		}

		var path = "player.playerHandler.getByName";
		var data = new JsonObject {
			{"name",mCurrentTxt}
		};
		StartCoroutine(GetNetPersonList(path,data));
	}

	/// <summary>
	/// Only a successful reply with exactly one player counts; zero or several results get the same
	/// not-found alert.
	/// </summary>
	IEnumerator GetNetPersonList(string path, JsonObject data)
	{
		var req = NetworkManager.instance.Request (path, data);
		while (!req.IsDone)
			yield return null;
		
		PomeloResponse resp = req.Response;
		
		var dList = resp.getList ();
		if (!resp.IsOk || dList.Count == 0 || dList.Count > 1) {
			MessageBox.alert("找不到该昵称的人物！",2f);
			yield break;
		}

		if (dList.Count == 1) {
			var bp = parsePlayerData(dList[0]);
			SendAddPrivateItem(bp);
		}
	}

	/// <summary>
	/// Hands the player to the chat panel and closes without animation; without a panel it does
	/// nothing.
	/// </summary>
	public void SendAddPrivateItem(BasePlayerModel bp){
		
		if (pearentPanel != null) {
			pearentPanel.OnAddPrivateItem (bp);
			Close (View.AnimatorType.None);
		}
	}

	BasePlayerModel parsePlayerData(JsonObject data){
		return new BasePlayerModel (data);
	}

	public ChatPanel pearentPanel;
}
