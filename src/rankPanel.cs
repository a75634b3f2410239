/*
 * Runs a tabbed arena screen. Awake finds the UI nodes and registers three tab buttons against
 * three scroll views in matching order, and Start opens the tab given by the static panel_index.
 * Every tab show goes through OnTabShow, which sends one request per route, caches it, and parses
 * the reply into the Vo dictionaries player, pk and chark; the Creat*_Panel methods then turn
 * those into NGUI grid rows. The challenge tab is either open with a fight countdown, or hidden
 * behind a search view with a reopen countdown. Two repeating timers switch between these states,
 * and when one runs out it clears the cached requests and dictionaries and shows the tab again, so
 * a fresh request is sent. Row buttons carry their Vo as the listener parameter and start PVP
 * battles through Player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;
public class rankPanel : View
{
	private GameObject zhanji;
	private GameObject juezhan;
	private GameObject duihuan;
	private GameObject shuoming_button;
	private GameObject paihang_button;
	private GameObject Zhanji_panel;
	private GameObject Juezhan_panel;
	private GameObject Paihang_panel;
	private GameObject Duihuan_panel;
	private GameObject grid_juezhan;
	private GameObject item_juezhan;
	private GameObject grid_zhanji;
	private GameObject item_zhanji;
	private GameObject grid_paihang;
	private GameObject item_paihang;
	private GameObject grid_duihuan;
	private GameObject item_duihuan;
	private GameObject shuomingPanel;
	private GameObject scrollShuoming;
	private GameObject loading;
	private UITexture texture;
	private GameObject sp1;
	private GameObject sp2;
	private GameObject sp3;
	private UITexture faceSprite;
	private UILabel guoli;
	private UILabel name;
	private UILabel paiming;
	private UILabel wood;
	private UILabel gold;
	public int fightNumer;
	/// <summary>
	/// Tab index read once by Start and then reset to 0, so a value set before the panel opens only
	/// affects that one opening; 0 is the challenge tab, 1 the record tab, 2 the exchange tab,
	/// matching the order of tabContents in Awake.
	/// </summary>
	public static int panel_index = 0;
	/// <summary>
	/// Challenge opponents, keyed 0, 1, 2… in reply order; the key also becomes the row
	/// GameObject's name, which CreatJuezhan_Panel uses in its Find paths.
	/// </summary>
	public Dictionary<int, Vo> player = new Dictionary<int, Vo>();
	/// <summary>
	/// Battle records keyed from 0 with no gaps, because CreatZhanji_Panel reads pk[0] through
	/// pk[Count-1].
	/// </summary>
	public Dictionary<int, Vo> pk = new Dictionary<int, Vo>();
	/// <summary>
	/// Daily ranking rows, filled by LoadPaihangData and indexed 0..Count-1 by CreatPaihang_Panel.
	/// </summary>
	public Dictionary<int, Vo> chark = new Dictionary<int, Vo>();
	public Vo vo_juezhan;
	private GameObject mCurrentTabContent;
	private UILabel lbTime;
	private UILabel ftTime;
	/// <summary>
	/// Set after the first challenge reply arrives; together with juezhan_opened it decides whether
	/// a cached re-show brings back the search view.
	/// </summary>
	private bool juezhan_loaded = false;
	private bool juezhan_opened = false;
	/// <summary>
	/// UTC moment the open challenge round ends, from left_time; UpdateFightTime counts down to it.
	/// </summary>
	private DateTime fightTime;
	private int day_left;
	private int add_fp;
	/// <summary>
	/// UTC moment the closed challenge round reopens, set by LoadJueZhanAgain; UpdateTime counts
	/// down to it.
	/// </summary>
	private DateTime endTime;
	private PomeloRequest reqPaihang;
	private List<UIButton> tabButtons = new List<UIButton>();
	private List<GameObject> tabContents = new List<GameObject>();
	private GameObject genHead;
	private NetworkTexture networkTexture;
	/// <summary>
	/// Pending or finished requests keyed by route; a key that is present stops OnTabShow from
	/// fetching again until one of the reset paths clears the dictionary.
	/// </summary>
	private Dictionary<string, PomeloRequest> requests = new Dictionary<string, PomeloRequest>();
	public static rankPanel instance = null;

	void Start(){
		// The unread war count badge goes on the record tab button, and is skipped when opening
		// straight onto the exchange tab.
		if (panel_index != 2) {
			if (Player.instance ().GetUnread (Player.UnreadMsgType.War) > 0) {
				Find<UILabel> ("Container/btnsPanel/Button1/backlight/Label").text = Player.instance ().GetUnread (Player.UnreadMsgType.War).ToString ();
				Find ("Container/btnsPanel/Button1/backlight").gameObject.SetActive (true);
			}
		}
		lbTime = Find<UILabel> ("Scroll View_Search/bg/time");
		// ShowPanel needs the tab lists that Awake has already filled, so it can run here safely.
		ShowPanel (panel_index);
		panel_index = 0;
		ftTime = Find<UILabel> ("Container/My_Panel/LastTime/time");
		// Unsubscribed in OnDestroy, so the static Player event does not keep calling a destroyed
		// panel.
		Player.instance ().OnPvpChange += OnRankPvpChange;
	}
	private void OnRankPvpChange ()
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, so a late
		// event does nothing.
		if (this == null) {
			return;
		}
		// All three caches are cleared together: without the requests entry no new fetch happens,
		// and without clearing player the reload would call Add on keys that already exist, which
		// throws.
		player.Clear ();
		pk.Clear ();
		requests.Clear ();
		// The reload only happens while the challenge view is showing; it re-shows the tab at
		// panel_index, which Start has reset to 0 unless it was set again.
		if (Juezhan_panel.activeSelf)
		{
			ShowTab(panel_index);
		}
	}
	protected override void OnDestroy ()
	{
		Player.instance ().OnPvpChange -= OnRankPvpChange;
		base.OnDestroy ();
	}
	/// <summary>
	/// Called every second through InvokeRepeating while the challenge round is closed. For
	/// example, left_time 90 puts endTime 90 seconds ahead; the label counts down, and once the
	/// difference reaches 0 the search view is hidden and the tab reloads.
	/// </summary>
	private void UpdateTime(){
		if (lbTime == null){
			return;
		}
		string rtn = Util.ClearTimeSpanToStr(endTime - DateTime.UtcNow);
		if (!lbTime.gameObject.activeSelf) {
			lbTime.gameObject.SetActive (true);
		}
		lbTime.text = rtn;
		// The expiry check only runs while the search view is visible, so the reload happens once:
		// it hides that view before calling ShowTab.
		if (Find("Scroll View_Search").gameObject.activeSelf) {
			if ((endTime - DateTime.UtcNow).TotalSeconds <= 0) {
				Find("Scroll View_Search").gameObject.SetActive (false);
				requests.Clear();
				pk.Clear ();
				player.Clear ();
				ShowTab (panel_index);
			}
		}

	}
	/// <summary>
	/// Called every second while a challenge round is open; it mirrors UpdateTime but counts down
	/// to fightTime.
	/// </summary>
	private void UpdateFightTime(){
		if (ftTime == null) {
			return;
		}
		string rtn = Util.ClearTimeSpanToStr (fightTime - DateTime.UtcNow);
		if (!ftTime.gameObject.activeSelf) {
			ftTime.gameObject.SetActive (true);
		}
		ftTime.text = rtn;
		// The search-view check keeps this from firing again in later ticks, because the block
		// itself turns that view on.
		if ((fightTime - DateTime.UtcNow).TotalSeconds <= 0
		    && !Find("Scroll View_Search").gameObject.activeSelf) {
			Juezhan_panel.SetActive (false);
			Find ("Scroll View_Search").gameObject.SetActive (true);
			requests.Clear();
			pk.Clear ();
			player.Clear ();
			// Old opponent rows are removed here, because the next reply may be the closed state,
			// which never rebuilds the grid.
			if (grid_juezhan.transform.childCount > 0) {
				Util.DestroyTransformChilds (grid_juezhan.transform);
			}
			ShowTab (panel_index);
		}
	}
	private void ShowPanel(int i)
	{
		ShowTab(i);
	}
	
	/// <summary>
	/// Shows the content at index i and hides the others, and disables only the matching button so
	/// it looks selected. An index outside 0..2 throws on tabContents[i].
	/// </summary>
	private void ShowTab(int i)
	{
		GameObject tmpContent = tabContents[i];
		tabContents.ForEach(delegate(GameObject tab) {
			tab.SetActive(tab == tmpContent);
		});
		
		UIButton tmpButton = tabButtons[i];
		tabButtons.ForEach(delegate(UIButton btn) {
			btn.isEnabled = btn != tmpButton;
		});
		// Opening the record tab hides its unread badge, which Start turned on.
		if (i == 1) { //胜负记录
			tmpButton.transform.FindChild("backlight").gameObject.SetActive(false);
		}
		// Stored for OnGridReposition, which scrolls back to the top of whichever tab is current.
		mCurrentTabContent = tmpContent;
		OnTabShow(tmpContent);
	}

	/// <summary>
	/// Hooked in Awake as the onReposition callback of each tab grid, so that after a grid lays out
	/// its rows, the visible tab's scroll view resets.
	/// </summary>
	private void OnGridReposition() {
		if (mCurrentTabContent == null) {
			return;
		}
		UIScrollView scrollView = mCurrentTabContent.GetComponent<UIScrollView>();
		scrollView.ResetPosition();
	}
	
	/// <summary>
	/// Chooses a route and reply handler from the content object's name. Each handler checks the
	/// panel still exists, fills its data, and hides the tab's "load" child.
	/// </summary>
	private void OnTabShow(GameObject goContent) {
		Transform tfContent = goContent.transform;
		GameObject goLoading = tfContent.FindChild("load").gameObject;
		string tabName = goContent.name;
		string url = string.Empty;
		Action<PomeloResponse> onLoadTab = null;
		UIScrollView scrollView = goContent.GetComponent<UIScrollView>();
		switch (tabName) {
		case "Scroll View_juezhan":
			url = "player.arena2Handler.random";
			onLoadTab = delegate(PomeloResponse resp) {
				if (this == null) {
					return;
				}
				JsonObject data = resp.getData();
				LoadJueZhanDataFirst(data);
				juezhan_loaded = true;
				goLoading.SetActive(false);
			};
			break;
		case "Scroll View_ZhanJi":
			url = "player.arena2Handler.my";
			onLoadTab = delegate(PomeloResponse obj) {
				if (this == null) {
					return;
				}
				LoadZhanJiData(obj.getList());
				goLoading.SetActive(false);
			};
			// The record and exchange tabs hide the challenge search view, which sits outside the
			// tab contents and would otherwise stay over them.
			Find("Scroll View_Search").gameObject.SetActive(false);
			break;
		case "Scroll View_Paihang":
			url = "player.arenaHandler.dayRank";
			onLoadTab = delegate(PomeloResponse obj) {
				if (this == null) {
					return;
				}
				LoadPaihangData(obj.getData());
				goLoading.SetActive(false);
			};
			break;
		case "Scroll View_duihuan":
			url = "player.playerHandler.exchangeList";
			onLoadTab = delegate(PomeloResponse obj) {
				if (this == null) {
					return;
				}
				LoadDuihuanData(obj.getList());
				goLoading.SetActive(false);
			};
			Find("Scroll View_Search").gameObject.SetActive(false);
			break;
		default:
			break;
		}
		// The first show of a route turns on the spinner and sends the request. Later shows reuse
		// the data already built, apart from the case below.
		if (!requests.ContainsKey(url)){
			goLoading.SetActive(true);
			requests.Add(url,NetworkManager.instance.Request(url, onLoadTab));
		} else if (juezhan_loaded && !juezhan_opened && tabName == "Scroll View_juezhan") {
			Find("Scroll View_Search").gameObject.SetActive(true);
		} else {
			scrollView.ResetPosition();
		}
	}

	/// <summary>
	/// Maps a clicked button to its index in tabButtons; FindIndex gives -1 for any other object,
	/// so only the three registered buttons should call this.
	/// </summary>
	private void ShowTab(GameObject btnGo){
		int btnIndex = tabButtons.FindIndex(delegate (UIButton btn) {
			return btn.gameObject == btnGo;
		});
		ShowTab(btnIndex);
	}

	protected override void Awake()
	{	
		// Set before base.Awake so the static reference exists as early as possible.
		instance = this;
		base.Awake();
		zhanji = Find("Container/btnsPanel/Button1").gameObject;
		UIEventListener.Get (zhanji.gameObject).onClick += ChooseOnclick;
		juezhan = Find("Container/btnsPanel/Button0").gameObject;
		UIEventListener.Get (juezhan.gameObject).onClick += ChooseOnclick;
		duihuan = Find("Container/btnsPanel/Button2").gameObject;
		UIEventListener.Get (duihuan.gameObject).onClick += ChooseOnclick;
		Zhanji_panel = Find("Container/Scroll View_ZhanJi").gameObject;
		Zhanji_panel.SetActive (false);
		Juezhan_panel = Find ("Container/Scroll View_juezhan").gameObject;
		Juezhan_panel.SetActive (false);
		Paihang_panel = Find("Container/Scroll View_Paihang").gameObject;
		Paihang_panel.SetActive (false);
		Duihuan_panel = Find("Container/Scroll View_duihuan").gameObject;
		Duihuan_panel.SetActive (false);
		grid_juezhan = Find ("Container/Scroll View_juezhan/Grid").gameObject;
		grid_zhanji = Find("Container/Scroll View_ZhanJi/Grid").gameObject;
		grid_paihang = Find("Container/Scroll View_Paihang/Grid").gameObject;
		grid_duihuan = Find("Container/Scroll View_duihuan/Grid").gameObject;
		item_juezhan = Resources.Load ("prefab/UI_common/item_juezhan") as GameObject;
		item_zhanji = Resources.Load ("prefab/UI_common/item_zhanji") as GameObject;
		item_paihang = Resources.Load ("prefab/UI_common/item_paihang") as GameObject;
		item_duihuan = Resources.Load ("prefab/UI_common/item_duihuan") as GameObject;
		// Both lists are added in the same order so one index picks a content view and its button.
		// Paihang_panel is not added, so ShowTab never shows it.
		tabContents.Add(Juezhan_panel);
		tabContents.Add(Zhanji_panel);
		tabContents.Add(Duihuan_panel);
		tabButtons.Add(juezhan.GetComponent<UIButton>());
		tabButtons.Add(zhanji.GetComponent<UIButton>());
		tabButtons.Add(duihuan.GetComponent<UIButton>());
		// Only grids found under a "Grid" child with a UIGrid get the reposition callback.
		tabContents.ForEach( delegate(GameObject tab) {
			Transform tfGrid = tab.transform.FindChild("Grid");
			if (tfGrid != null) {
				UIGrid grid = tfGrid.GetComponent<UIGrid>();
				if (grid != null) {
					grid.onReposition = OnGridReposition;
				}
			}
		});
		genHead = Resources.Load("prefab2/common/GeneralHead") as GameObject;
		shuoming_button = Find("Container/My_Panel/back/shuoming_button").gameObject;
		UIEventListener.Get(shuoming_button).onClick += ButtonClick;
		paihang_button = Find("Container/My_Panel/back/paihang_button").gameObject;
		UIEventListener.Get(paihang_button).onClick += ButtonClick;
		loading = Find ("loading").gameObject;
		shuomingPanel = Find ("Container/rankShuoming").gameObject;
		scrollShuoming = Find ("Container/rankShuoming/Container/back_title/Scroll View").gameObject;
		texture = Find<UITexture> ("Texture", scrollShuoming.transform);
		EventDelegate.Add (Find<UIButton> ("Container/back_title/CloseBtn", shuomingPanel.transform).onClick, ShuomingPanelBool);
		sp1 = Find ("back/Sprite1", scrollShuoming.transform).gameObject;
		sp1.SetActive (false);
		sp2 = Find ("back/Sprite2", scrollShuoming.transform).gameObject;
		sp2.SetActive (false);
		sp3 = Find ("back/Sprite3", scrollShuoming.transform).gameObject;
		sp3.SetActive (false);
	}

	/// <summary>
	/// Fills the open-round header from the "my" object, turns each opponent in "list" into a Vo,
	/// and then builds the rows. player must be empty first, because entries are added with keys
	/// counting up from 0.
	/// </summary>
	private void LoadJueZhanData(JsonObject data){
		// left_time 剩余时间, 修改scroll_view_juezhan , prefab->item_juezhan
		fightTime = DateTime.UtcNow.AddSeconds(Util.GetInt(data["left_time"]));
		JsonObject my_data = (JsonObject)data["my"];
		base.gameObject.transform.FindChild("Container/My_Panel/back/cost_fp/num").GetComponent<UILabel>().text = my_data["food"].ToString();
		base.gameObject.transform.FindChild("Container/My_Panel/back/paiming_label/paiming_number").GetComponent<UILabel>().text = my_data["rank"].ToString();
		base.gameObject.transform.FindChild("Container/My_Panel/back/shengwang_label/shengwang_number").GetComponent<UILabel>().text = my_data["fp"].ToString();

		int i = 0;
		List<object> list = (List<object>)data["list"];
		list.ForEach(delegate (object item) {
			JsonObject jsonItem = (JsonObject)item;
			Vo vo = new Vo();
			vo.gold = Convert.ToInt32 (jsonItem ["gold"]);
			vo.name = Util.GetString (jsonItem ["name"]);
			if (jsonItem.ContainsKey ("place")) {
				vo.place = jsonItem ["place"].ToString ();
			} else {
				vo.place = string.Empty;
			}
			vo.serId = jsonItem["serId"].ToString();
			vo.guoli = Convert.ToInt32 (jsonItem ["level"]);
			vo.wood = Convert.ToInt32 (jsonItem ["stock"]);
			// pid keeps only the numeric id; tpid also keeps the full string in ext_id, which
			// ChooseFight sends to start the battle.
			GetTheFightId(jsonItem ["pid"], out vo.pid);
			GetTheFightId (jsonItem ["tpid"], out vo.tpid, out vo.ext_id);
			vo.facesprite = jsonItem ["gpic"]!=null?jsonItem ["gpic"].ToString ():String.Empty;
			vo.paiming = Convert.ToInt32 (jsonItem ["idx"]);
			vo.rate = GeneralModel.getRate(jsonItem["kind"].ToString(), System.Convert.ToInt32(jsonItem["evo"]));
			// A team is optional; without "team_gen" the Vo keeps its team list as created, and
			// the row shows no heads.
			if (jsonItem.ContainsKey ("team_gen")) {
				List<object> listteam_gen = (List<object>)jsonItem ["team_gen"];
				foreach (JsonObject temptGen in listteam_gen)
				{
					GeneralModel model = new GeneralModel(temptGen);
					vo.team.Add(model);
				}
			}
			this.player.Add (i++, vo);
		}
		);

		CreatJuezhan_Panel ();
	}

	/// <summary>
	/// Splits on ':' and takes the part after the first colon as the id, keeping the whole string.
	/// For example, "3:1024" gives id 1024 and ext_id "3:1024", while "1024" gives id 1024 and
	/// ext_id "1024".
	/// </summary>
	private void GetTheFightId(object json_val, out int id_set, out string ext_id) {
		string idStr = Util.GetString (json_val);
		string[] idArr = idStr.Split (':');
		if (idArr.Length > 1) {
			id_set = Util.GetInt (idArr [1]);
			ext_id = idStr;
		} else {
			id_set = Util.GetInt (json_val);
			ext_id = Util.GetString (json_val);
		}
	}

	/// <summary>
	/// Same parsing as the overload above, without keeping the string.
	/// </summary>
	private void GetTheFightId(object json_val, out int id_set) {
		string idStr = Util.GetString (json_val);
		string[] idArr = idStr.Split (':');
		if (idArr.Length > 1) {
			id_set = Util.GetInt (idArr [1]);
		} else {
			id_set = Util.GetInt (json_val);
		}
	}

	/// <summary>
	/// Only records when the closed round reopens; UpdateTime shows the countdown.
	/// </summary>
	private void LoadJueZhanAgain(JsonObject data){
		endTime = DateTime.UtcNow.AddSeconds(Util.GetInt(data["left_time"]));
	}

	/// <summary>
	/// A "list" in the reply means the round is open; without one the reply only carries left_time
	/// for the reopen countdown.
	/// </summary>
	private void LoadJueZhanDataFirst(JsonObject data)
	{
		if (data.ContainsKey ("list")) {
			Find ("Container/My_Panel").gameObject.SetActive (true);
			Find ("Scroll View_Search").gameObject.SetActive (false);
			LoadJueZhanData (data);
			juezhan_opened = true;
			// Exactly one countdown runs at a time: starting one timer always cancels the other.
			InvokeRepeating ("UpdateFightTime", 1f, 1f);
			CancelInvoke ("UpdateTime");
		} else {
			InvokeRepeating("UpdateTime", 1f, 1f);
			CancelInvoke("UpdateFightTime");
			juezhan_opened = false;
			Find ("Container/My_Panel").gameObject.SetActive (false);
			Juezhan_panel.SetActive (false);
			Find ("Scroll View_Search").gameObject.SetActive (true);
			// The search view's picture loads asynchronously, and the callback checks the panel
			// still exists before using it.
			NetworkResourceLoader.Instance.GetResource ("png/5_2.png", delegate(Texture2D text) {
				if (this == null) {
					return;
				}
				if (text != null) {
					Find<UITexture> ("Scroll View_Search/Texture").mainTexture = text;
				}
			});
			LoadJueZhanAgain (data);
		}
	}

	/// <summary>
	/// Turns each ranking entry into a Vo in chark, keyed from 0, and then builds the rows.
	/// </summary>
	private void LoadPaihangData(JsonObject data){
		int i = 0;
		List<object> list = (List<object>)data["list"];
		list.ForEach(item => {
			JsonObject jsonItem = (JsonObject)item;
			Vo vo = new Vo();
			vo.pid = Util.GetInt(jsonItem["pid"]);
			vo.name = Util.GetString (jsonItem ["name"]);
			vo.guoli = Convert.ToInt32 (jsonItem ["level"]);
			vo.paiming = Convert.ToInt32 (jsonItem ["idx"]);
			vo.win = Convert.ToInt32 (jsonItem ["cnt"]);
			vo.grow = Convert.ToInt32(jsonItem["grow"]);
			string teamKind = jsonItem["kind"].ToString();
			int evo = System.Convert.ToInt32(jsonItem["evo"]);
			vo.rate = GeneralModel.getRate(teamKind, evo);
			vo.facesprite =  jsonItem ["gpic"]!= null ? jsonItem ["gpic"].ToString():string.Empty;
			// A missing note becomes an empty string, so AddItemPaihangPrefab can read talk.Length
			// without a null check.
			if (jsonItem["note"] == null){
				vo.talk = string.Empty;
			}else{
				vo.talk = jsonItem["note"].ToString();
			}
			this.chark.Add (i++, vo);
		});
		CreatPaihang_Panel ();
	}

	/// <summary>
	/// Parses the battle records into pk and builds the record rows.
	/// </summary>
	private void LoadZhanJiData(List<JsonObject> list)
	{
		int i = 0 ;
		list.ForEach (delegate(JsonObject jsonItem) {
			// Each record is parsed inside its own try, so a bad entry is logged and skipped; i
			// only goes up after a successful Add, which keeps the keys contiguous for
			// CreatZhanji_Panel.
			try {
				Vo vo = new Vo ();
				vo.id = Util.GetInt (jsonItem ["id"]);
				vo.name = Util.GetString (jsonItem ["name"]);
				if (jsonItem.ContainsKey ("place")) {
					vo.place = jsonItem ["place"].ToString ();
				} else {
					vo.place = string.Empty;
				}
				vo.guoli = Convert.ToInt32 (jsonItem ["level"]);
				// The raw pid string is kept so AddItemZhanJiPrefab can compare it with the
				// player's own pid to tell which side the player was on.
				vo.zhuangtai = jsonItem ["pid"].ToString ();
				GetTheFightId (jsonItem ["tpid"], out vo.tpid);
				GetTheFightId (jsonItem ["pid"], out vo.pid, out vo.ext_id);
				
				vo.time = jsonItem ["pass"].ToString ();
				vo.jieguo = Convert.ToInt32 (jsonItem ["result"]);
				vo.war_back = Convert.ToInt32 (jsonItem ["war_back"]);
				vo.facesprite = jsonItem ["gpic"]!= null ? jsonItem ["gpic"].ToString():string.Empty;
				vo.grow = Convert.ToInt32 (jsonItem ["grow"]);
				vo.rate = GeneralModel.getRate (jsonItem ["kind"].ToString (), Convert.ToInt32 (jsonItem ["evo"]));
				// "data" is the list of {key, cnt} taken, the form RankZhanji reads from the same route.
				foreach (JsonObject got in (List<object>)jsonItem ["data"]) {
					if (got ["key"].ToString () == "stock") vo.wood = Convert.ToInt32 (got ["cnt"]);
					if (got ["key"].ToString () == "gold") vo.gold = Convert.ToInt32 (got ["cnt"]);
				}
				this.pk.Add(i++, vo);
			}catch(Exception e){
				Util.LogException(e);
			}
		});
		CreatZhanji_Panel ();
	}
	
	/// <summary>
	/// Rebuilds the exchange grid from scratch on each reply, and puts a placeholder row in place
	/// when the list is empty.
	/// </summary>
	private void LoadDuihuanData(List<JsonObject> list){

		//父物体清空
		if (grid_duihuan.transform.childCount > 0)
		{
			Util.DestroyTransformChilds(grid_duihuan.transform);
		}
		if (list.Count == 0) {
			GameObject HaventGrid = NGUITools.AddChild(grid_duihuan,Resources.Load("prefab2/friends/HaventGrids") as GameObject);
			HaventGrid.transform.FindChild("labelSprite").localPosition = new Vector3(0f,10f,0f);
			HaventGrid.transform.FindChild("labelSprite/Label").GetComponent<UILabel>().text = "[FFB1B1]没有可兑换的物品！[-]";
		}
		// The server's idx becomes both the row name and DuihuanItem.idx.
		foreach(JsonObject jsonItem in list){
			int index = Convert.ToInt32 (jsonItem["idx"]);
			AddItem(index, jsonItem);
		}
		grid_duihuan.GetComponent<UIGrid>().repositionNow = true;
	}

	/// <summary>
	/// Builds one exchange row: the prize icon through DropItem, a name with the count, the
	/// remaining exchange count, a power or description line, and the cost. It then copies the
	/// values DuihuanItem needs.
	/// </summary>
	private void AddItem(int index, JsonObject obj){
		GameObject newItem = NGUITools.AddChild (grid_duihuan.gameObject, item_duihuan);
		JsonObject pz = (JsonObject)obj ["prize"];
		DropItemModel model = new DropItemModel (pz);
		DropItem drop = DropItem.Create (newItem, model, new Vector2 (110f,110f), new Vector2 (-210f,-10f));
		drop.name_enabled = false;
		drop.num_enabled = false;
		drop.labelColor = "78523a";
		drop.GetComponent<UIWidget>().depth = 20;
		newItem.gameObject.name = index.ToString();
		int num = drop.GetComponent<DropItem>().item.num;
		// A count above 1 is added to the name, for example "<name>X5".
		if (num > 1) {
			Find ("name", newItem.transform).GetComponent<UILabel>().text = string.Format("{0}[78523a]X{1}",drop.GetComponent<DropItem>().getLabelText(), num);
		}else{
			Find ("name", newItem.transform).GetComponent<UILabel>().text = drop.GetComponent<DropItem>().getLabelText();
		}
		int left_cnt = Convert.ToInt32(obj["left_cnt"]);
		int max_cnt = Convert.ToInt32 (obj ["max_cnt"]);
		// A left_cnt of -1 hides the count row; any other value is shown as "left/max", for
		// example "2/5".
		if (left_cnt == -1) {
			Find ("cishu",newItem.transform).gameObject.SetActive(false);
		} else {
			Find ("cishu/num",newItem.transform).GetComponent<UILabel>().text = String.Format("{0}/{1}",left_cnt,max_cnt);
		}
		string itemKey = pz["key"].ToString();
		// Prizes keyed "general" or "genSp" show a power value; every other key shows a
		// description. Each line is filled only when its key is present.
		if (itemKey == "general" || itemKey == "genSp") {
			Find("power", newItem.transform).gameObject.SetActive(true);
			if (pz.ContainsKey("maxpower")) Find ("power/Label", newItem.transform).GetComponent<UILabel>().text = pz["maxpower"].ToString();
		} else {
			Find ("note", newItem.transform).gameObject.SetActive(true);
			if (pz.ContainsKey("desc")) Find ("note",newItem.transform).GetComponent<UILabel>().text = pz["desc"].ToString();
		}
		Find ("fp", newItem.transform).GetComponent<UILabel>().text = obj["fp"].ToString();
		newItem.GetComponent<DuihuanItem>().lefttime = Convert.ToInt32(obj["left_time"]);
		newItem.GetComponent<DuihuanItem>().cnt = left_cnt;
		newItem.GetComponent<DuihuanItem>().maxCnt = max_cnt;
		newItem.GetComponent<DuihuanItem>().idx = index;
		newItem.GetComponent<DuihuanItem>().needFp = Convert.ToInt32 (obj ["fp"]);
		newItem.GetComponent<DuihuanItem>().needLevel = Convert.ToInt32 (obj ["plevel"]);
	}

	/// <summary>
	/// Rebuilds the opponent grid from player, then marks the player's own entry, matched by both
	/// pid and serId, by hiding its fight button and showing "my".
	/// </summary>
	private void CreatJuezhan_Panel()
	{
		if (grid_juezhan.transform.childCount > 0)
		{
			Util.DestroyTransformChilds(grid_juezhan.transform);
		}
		foreach (KeyValuePair<int, Vo> vo in this.player) {
			GameObject obj = this.AddItemTemplatePrefab (item_juezhan, grid_juezhan, vo.Value);
			// Row names equal the dictionary keys, so the path "Grid/<key>/fight_button" used
			// below finds the right row.
			obj.name = vo.Key.ToString ();
			this.grid_juezhan.GetComponent<UIGrid> ().Reposition ();
		}
		Find ("Container/Scroll View_juezhan/load").gameObject.SetActive (false);
		grid_juezhan.GetComponent<UIGrid> ().repositionNow = true;
		foreach (KeyValuePair<int, Vo> vo in this.player) {
			if (Player.instance().pid == vo.Value.pid && 
				Player.instance().serId == vo.Value.serId) {
				Find ("Container/Scroll View_juezhan/Grid/" + vo.Key + "/fight_button").gameObject.SetActive (false);
				Find ("Container/Scroll View_juezhan/Grid/" + vo.Key + "/my").gameObject.SetActive (true);
				break;
			}
		}
	}

	/// <summary>
	/// Rebuilds the record grid from pk in key order, and adds a placeholder prompt when there are
	/// no records.
	/// </summary>
	private void CreatZhanji_Panel(){
		if (grid_zhanji.transform.childCount > 0){
			Util.DestroyTransformChilds(grid_zhanji.transform);
		}
		for (int len = 0; len < pk.Count ; len++) {
			GameObject obj = this.AddItemZhanJiPrefab (item_zhanji, grid_zhanji, pk[len]);
			obj.name = len.ToString ();
			this.grid_zhanji.GetComponent<UIGrid> ().Reposition ();
		}
		Find ("Container/Scroll View_ZhanJi/load").gameObject.SetActive (false);
		if (pk.Count == 0) {
			GameObject HaventGrid = NGUITools.AddChild(grid_zhanji,Resources.Load("prefab2/friends/HaventGrids") as GameObject);
			HaventGrid.transform.FindChild("labelSprite").localPosition = new Vector3(0f,10f,0f);
			HaventGrid.transform.FindChild("labelSprite/Label").GetComponent<UILabel>().text = "[FFB1B1]您还没有任何战斗记录！[-]\n赶快到【[FFDB5D]决战[-]】去挑战一下吧！[-]";
		}
		grid_zhanji.GetComponent<UIGrid> ().repositionNow = true;
	}
	
	// 初始化排行榜相关界面数据
	private void CreatPaihang_Panel(){
		// widgetsAreStatic is switched off while rows are added and laid out, then switched back
		// on, so the panel treats the finished rows as static again.
		UIPanel ParentPanel = grid_paihang.transform.parent.GetComponent<UIPanel> ();
		ParentPanel.widgetsAreStatic = false;
		for (int len = 0; len < chark.Count; len++) {
			GameObject obj = this.AddItemPaihangPrefab (item_paihang, grid_paihang, chark [len]);
			obj.name = len.ToString ();
		}
		grid_paihang.GetComponent<UIGrid> ().Reposition ();
		ParentPanel.widgetsAreStatic = true;
		Find ("Container/Scroll View_Paihang/load").gameObject.SetActive (false);
		// The own row is matched on pid only; the first match shows "my" and the search stops
		// there.
		foreach (KeyValuePair<int, Vo> vo in this.chark) {
			if (Player.instance ().pid == vo.Value.pid) {
				Find ("Container/Scroll View_Paihang/Grid/" + vo.Key + "/my").gameObject.SetActive (true);
				break;
			}
		}
		grid_paihang.GetComponent<UIGrid> ().repositionNow = true;
	}

	/// <summary>
	/// Creates one opponent row under grid and fills its labels, team heads and fight button.
	/// </summary>
	public GameObject AddItemTemplatePrefab(GameObject prefab, GameObject grid, Vo vo)
	{
		GameObject newGo = NGUITools.AddChild(grid, prefab);
		Transform tf = newGo.transform;
		newGo.transform.FindChild("guoli_label/guoli_number").GetComponent<UILabel>().text = vo.guoli.ToString();
		newGo.transform.FindChild("getRes/Label").GetComponent<UILabel>().text = string.Format("[78523a]可抢夺[ab3e3e]金币{0}+, 木材{1}+[-]", vo.gold, vo.wood);
		if (string.IsNullOrEmpty (vo.place)) {
			newGo.transform.FindChild ("name_label").GetComponent<UILabel> ().text = string.Format ("[0070cf]{0}[-]", vo.name);
		} else {
			newGo.transform.FindChild ("name_label").GetComponent<UILabel> ().text = string.Format ("[0070cf]{0}[-][78523a] ({1})[-]", vo.name, vo.place);
		}
		newGo.transform.FindChild("paiming_label/paiming_number").GetComponent<UILabel>().text = vo.paiming.ToString();
		GameObject fightButton = newGo.transform.FindChild("fight_button").gameObject;
		// Each team member becomes an 80x80 head; the UIDragScrollView lets a drag that starts on
		// a head still scroll the list.
		foreach (GeneralModel g in vo.team) {
			GameObject head = NGUITools.AddChild(tf.FindChild ("Grid").gameObject, genHead);
			head.GetComponent<UIWidget>().SetDimensions (80, 80);
			head.GetComponent<GeneralHead>().general = g;
			head.GetComponent<GeneralHead>().bJuezhan = true;
			head.AddComponent<UIDragScrollView>();
		}
		newGo.transform.FindChild ("Grid").GetComponent<UIGrid> ().Reposition ();
		// The Vo travels on the listener's parameter, and ChooseFight reads it back from there.
		UIEventListener.Get (fightButton).parameter = vo;
		UIEventListener.Get (fightButton).onClick += ChooseFight;
		return newGo;
	}

	/// <summary>
	/// Creates one ranking row with the head picture, level, rank, win count and an optional note
	/// bubble.
	/// </summary>
	public GameObject AddItemPaihangPrefab(GameObject prefab, GameObject grid, Vo vo)
	{
		GameObject newGo = NGUITools.AddChild(grid, prefab);
		Transform tf = newGo.transform;

		newGo.transform.FindChild("guoli_label/guoli_number").GetComponent<UILabel>().text = vo.guoli.ToString();
		newGo.transform.FindChild ("name_label").GetComponent<UILabel> ().text = vo.name;

		GeneralHead head = Find ("GeneralHead", tf).GetComponent<GeneralHead> ();
		head.pic = vo.facesprite;
		head.grow = vo.grow;
		head.rate = vo.rate;

		newGo.transform.FindChild("paiming_label/paiming_number").GetComponent<UILabel>().text = vo.paiming.ToString();
		newGo.transform.FindChild("win_label/win_number").GetComponent<UILabel>().text = vo.win.ToString();
		if (vo.talk.Length > 0) {
			newGo.transform.FindChild("talk_back/Label").GetComponent<UILabel>().text = vo.talk;
			newGo.transform.FindChild("talk_back").gameObject.SetActive(true);
		} else {
			newGo.transform.FindChild ("talk_back").gameObject.SetActive (false);
		}
		UISprite sprite = newGo.transform.FindChild ("chenghao_sprite").GetComponent<UISprite>();
		sprite.gameObject.SetActive (false);
		// Only ranks 1 to 3 show a title sprite; every other rank leaves it hidden.
		switch(vo.paiming){
		case 1:
			sprite.spriteName = "wz_junsheng";
			sprite.gameObject.SetActive (true);
			break;
		case 2:
			sprite.spriteName = "wz_wusheng";
			sprite.gameObject.SetActive (true);
			break;
		case 3:
			sprite.spriteName = "wz_zhanjiang";
			sprite.gameObject.SetActive (true);
			break;
		default:
				break;
		}
		return newGo;
	}

	/// <summary>
	/// Creates one record row and sets the result sprite, the revenge button and the loot text from
	/// which side the player was on and the result.
	/// </summary>
	public GameObject AddItemZhanJiPrefab(GameObject prefab, GameObject grid, Vo vo)
	{
		string str ="";
		GameObject newGo = NGUITools.AddChild(grid, prefab);
		GameObject fightButton = Find("fight_button",newGo.transform).gameObject;
		bool isWin = false;
		bool isDel = false;
		int a = (int)Player.instance().pid;
		// isWin is true when the record's pid string equals the player's own pid. For example,
		// player 500 against a record pid of "700" gives false, so the loss wording is used.
		if (vo.zhuangtai == a.ToString()) {
			isWin = true;
			str="抢夺";
		} else {
			isWin = false;
			str="损失";
		}
		UISprite sprite = newGo.transform.FindChild ("Sprite").GetComponent<UISprite>();
		// A result of 1 sets isDel; together with isWin this picks one of four sprites.
		if (vo.jieguo == 1) {
			isDel = true;
			sprite.spriteName = isWin?"wz_win_02":"wz_win";
		} else {
			isDel = false;
			sprite.spriteName = isWin?"wz_lose_02":"wz_lose";
		}
		// The revenge button only shows when the player was not that pid, the result is not 1, and
		// war_back is not 1. For example, result 0 and war_back 0 against pid "700" shows it.
		if (!isWin && !isDel && vo.war_back != 1) {
			fightButton.gameObject.SetActive(true);
		} else {
			fightButton.gameObject.SetActive(false);
		}
		UIEventListener.Get (fightButton).parameter = vo;
		UIEventListener.Get (fightButton).onClick += ChooseFuchou;
		
		newGo.transform.FindChild("guoli_label/guoli_number").GetComponent<UILabel>().text = vo.guoli.ToString();
		if (string.IsNullOrEmpty (vo.place)) {
			newGo.transform.FindChild ("name_label").GetComponent<UILabel> ().text = string.Format ("[0070cf]{0}[-]", vo.name);
		} else {
			newGo.transform.FindChild ("name_label").GetComponent<UILabel> ().text = string.Format ("[0070cf]{0}[-][78523a] ({1})[-]", vo.name, vo.place);
		}
		GeneralHead head = Find ("GeneralHead", newGo.transform).GetComponent<GeneralHead> ();
		head.pic = vo.facesprite;
		head.grow = vo.grow;
		head.rate = vo.rate;
		newGo.transform.FindChild("time_label").GetComponent<UILabel>().text = vo.time;

		// The loot line has three forms: the win wording with fixed zeros, the win wording with
		// the amounts, or the loss wording with the amounts.
		if(isWin && !isDel){
			newGo.transform.FindChild("getRes/Label").GetComponent<UILabel>().text = string.Format("[78523a]抢夺[ab3e3e]金币 0, 木材 0[-]", vo.gold, vo.wood);
		} else if (isWin && isDel) {
			newGo.transform.FindChild("getRes/Label").GetComponent<UILabel>().text = string.Format("[78523a]抢夺[ab3e3e]金币{0}+, 木材{1}+[-]", vo.gold, vo.wood);
		}else {
			newGo.transform.FindChild("getRes/Label").GetComponent<UILabel>().text = string.Format("[78523a]损失[ab3e3e]金币{0}+, 木材{1}+[-]", vo.gold, vo.wood);
		}
		return newGo;
	}
	
	/// <summary>
	/// Starts a challenge against the row's opponent using the full ext_id, with a loading overlay
	/// shown until the reply arrives.
	/// </summary>
	private void ChooseFight(GameObject s)
	{
		Vo vo = UIEventListener.Get(s).parameter as Vo;
		LoadingPanel loading = LoadingPanel.Create("正在发起战斗，请稍候...");
		loading.Show (View.AnimatorType.None);
		Player.instance ().FightToPlayer (vo.ext_id, delegate(PomeloResponse resp) {
			if (this == null) {
				return;
			}
			loading.Close (View.AnimatorType.None);
			if (!resp.isOk()) {
				// An error text equal to the food-shortage message opens the food purchase; any
				// other error is shown as an alert, and no battle starts.
				if (resp.getErr() == "粮草不足") {
					BuyFood.Open();
				} else {
					MessageBox.alert(resp.getErr());
				}
				return;
			}
			// On success the reply data goes straight to a PVP battle.
			JsonObject data = resp.getData();
			app.StartBattle(Defines.BattleType.Battle_Type_Pvp, data);
		});
	}
	
	/// <summary>
	/// Like ChooseFight, but for revenge: it also sends the record id so the server can tie the
	/// fight to that record.
	/// </summary>
	private void ChooseFuchou(GameObject s)
	{
		Vo vo = UIEventListener.Get(s).parameter as Vo;
		LoadingPanel loading = LoadingPanel.Create("正在发起战斗，请稍候...");
		loading.Show (View.AnimatorType.None);
		Player.instance ().FightToPlayer (vo.ext_id, vo.id, delegate(PomeloResponse resp) {
			loading.Close (View.AnimatorType.None);
			if (!resp.isOk()) {
				if (resp.getErr() == "粮草不足") {
					BuyFood.Open();
				} else {
					MessageBox.alert(resp.getErr());
				}
				return;
			}
			JsonObject data = resp.getData();
			app.StartBattle(Defines.BattleType.Battle_Type_Pvp, data);
		});
	}

	private void ChooseOnclick(GameObject s){
		ShowTab(s);
	}

	/// <summary>
	/// Coroutine that keeps the loading overlay up while the picture downloads, then shows the help
	/// panel.
	/// </summary>
	IEnumerator LoadPic(string picUrl)
	{
		loading.SetActive(true);
		networkTexture = new NetworkTexture(picUrl);
		yield return StartCoroutine(networkTexture.Execture());
		loading.SetActive(false);
		shuomingPanel.SetActive(true);
	}

	/// <summary>
	/// Dispatches on the clicked object's name, so the button names in the scene must stay
	/// "shuoming_button" and "paihang_button".
	/// </summary>
	private void ButtonClick(GameObject s){
		switch (s.name) {
		case "shuoming_button":
			SendNetShuoming();
			break;
		case "paihang_button":
			Util.CreateView<RankBang>(string.Empty);

			break;
		default:
			break;
		}

	}

	public void SearchFight(){
		RankSearch.opens ();
	}

	public void OpenlqTip(){
		Find ("Container/lq_Kuang").gameObject.SetActive (true);
	}

	public void CloselqTip(){
		Find ("Container/lq_Kuang").gameObject.SetActive (false);
	}

	/// <summary>
	/// Closes the prompt and the help panel before opening the coupon exchange view.
	/// </summary>
	public void ChangeToLiquan(){
		Find ("Container/lq_Kuang").gameObject.SetActive (false);
		Find ("Container/rankShuoming").gameObject.SetActive (false);
		Util.CreateView<CouponExchangePanel>(string.Empty);
	}

	/// <summary>
	/// Shows the help panel and loads the configured picture into it. When no picture URL is
	/// configured, it returns right after turning on the loading overlay.
	/// </summary>
	void SendNetShuoming(){
		loading.SetActive (true);
		if (string.IsNullOrEmpty (ServerCfg.Instance.pvprankPic)) {
			return;
		}

		shuomingPanel.gameObject.SetActive (true);
		string rtn = string.Format ("{0}",ServerCfg.Instance.pvprankPic);
		// The texture is sized to the picture's own width and height; nothing changes if the panel
		// has been destroyed or the download gives no texture.
		NetworkResourceLoader.Instance.GetResource (rtn, delegate(Texture2D tex) {
			if (this != null && tex != null){
				loading.SetActive(false);
				texture.mainTexture = tex;
				texture.width = tex.width;
				texture.height = tex.height;
				loading.SetActive (false);
			}
		});
	}

	void ShuomingPanelBool(){
		shuomingPanel.gameObject.SetActive (false);
	}

	/// <summary>
	/// Only a confirmed choice sends the gem purchase for "max_pvp"; on success it raises
	/// BUY_PVPFIGHT_COUNT so listeners can refresh.
	/// </summary>
	private void BtnClick(bool isConfirmed){
		if (isConfirmed) {
			string url = "player.shopHandler.gemBuy";
			JsonObject body = new JsonObject ();
			body.Add("product_id","max_pvp");
			NetworkManager.request(url,body, delegate (PomeloResponse resp){
				if (resp.isOk()) {
					GameEventManager.Notify(GameEventManager.GameEventType.BUY_PVPFIGHT_COUNT);
					MessageBox.alert("回复成功");
				}
			});
		}
	}
	/// <summary>
	/// Subtracts num from the fp value shown in the header label. For example, "1200" and num 300
	/// give "900"; Convert.ToInt32 throws if the label is not a number.
	/// </summary>
	public void FpChange(int num){
		int fp = System.Convert.ToInt32 (base.gameObject.transform.FindChild("Container/My_Panel/back/shengwang_label/shengwang_number").GetComponent<UILabel>().text);
		base.gameObject.transform.FindChild("Container/My_Panel/back/shengwang_label/shengwang_number").GetComponent<UILabel>().text = (fp-num).ToString();
	}
}
