/*
 * Shows a popup of daily prizes with two tabs: a normal list fetched from dayPrizeList and a
 * recharge list fetched from dayMoneyPrize. Open creates the single instance from a prefab, and
 * Start finds the UI nodes, sizes the scroll clip region and opens the tab chosen by the static
 * tableId. Each tab fetches its data once and builds one row per entry into its grid. Each row's
 * DayPrizeModel is stored under its claim button's instance ID, so a click can find its model. A
 * claim blocks input with the current controller's mask, sends a fetch request, and on success
 * marks the model claimed and plays a prize animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class DayPrizeView : PopupView 
{
	/// <summary>
	/// Single shared instance; Open creates it on first use and reuses it after that.
	/// </summary>
	public static DayPrizeView instance = null;
	
	private GameObject closeBtn;
	private GameObject back;
	private GameObject scroll;
	private Transform scrollViewTran;
	private GameObject normalBtn;
	private GameObject specialBtn;
	private Transform SpecialView;
	private UIGrid SpecialGrid;
	private GameObject SpeItem;
	/// <summary>
	/// Tab to open in Start: 1 is the normal list and 2 is the recharge list. It goes back to 1
	/// after the recharge tab opens, so later opens default to the normal list.
	/// </summary>
	public static int tableId = 1;
	
	private PomeloRequest req;
	private UIPanel scrollPanel;
	private UIGrid grid;
	private GameObject resourceItemPrefab;
	private DayPrizeModel currPrize;
	private MoveSpritePanel spPanel;
	/// <summary>
	/// Base y offset used to scroll the normal grid to the current day. Start adds 80 to it when
	/// Defines.InReview is set.
	/// </summary>
	private float gdHeight = 110f;
	
	/// <summary>
	/// Holds one day's entry: its 1-based position in the list, the server's state and the list of
	/// prize objects.
	/// </summary>
	public class DayPrizeModel
	{
		public int state; // 0:不可领 1:可领 2:已领
		public int dayIndex = 1;
		public List<SimpleJson.JsonObject> prizes = new List<SimpleJson.JsonObject>();
		
		/// <summary>
		/// Copies state only when the key is present, so a missing state stays 0 (cannot claim).
		/// The data must contain a "prize" list, or the cast throws.
		/// </summary>
		public DayPrizeModel(int index, SimpleJson.JsonObject data)
		{
			dayIndex = index;
			if (data.ContainsKey("state")) 
			{
				state = System.Convert.ToInt32(data["state"]);
			}
			((List<object>)data["prize"]).ForEach((object p) => {
				if (this == null) {
					return;
				}
				prizes.Add((SimpleJson.JsonObject)p);
			});
		}
		
		/// <summary>
		/// Returns the cnt of the first prize whose key matches, or 0 when none does.
		/// </summary>
		public int getCnt(string key)
		{
			foreach(SimpleJson.JsonObject prize in prizes)
			{
				if (prize.ContainsKey("key") && prize.ContainsKey("cnt") && System.Convert.ToString(prize["key"]) == key)
				{
					return System.Convert.ToInt32(prize["cnt"]);
				}
			}
			return 0;
		}
		
		/// <summary>
		/// True when any prize has the key "general". The claim handlers use this to pick the
		/// general-reveal animation.
		/// </summary>
		public bool hasGeneral()
		{
			foreach(SimpleJson.JsonObject prize in prizes)
			{
				if (prize.ContainsKey("key") && System.Convert.ToString(prize["key"]) == "general")
				{
					return true;
				}
			}
			return false;
		}
		
		public bool hasGot()
		{
			return this.state == 2;
		}
		
		public bool canGet()
		{
			return this.state == 1;
		}
		
		public void setState(int state)
		{
			this.state = state;
		}
	}
	
	private List<DayPrizeModel> modelList = new List<DayPrizeModel>();
	private Dictionary<int, DayPrizeModel> models = new Dictionary<int, DayPrizeModel>();
	private Dictionary<int, GameObject> items = new Dictionary<int, GameObject>();
	

	/// <summary>
	/// Loads the prefab and adds it under GameApplication only when no instance exists; every call
	/// then shows the view.
	/// </summary>
	public static DayPrizeView Open()
	{
		if (instance == null)
		{
			var asset = Resources.Load<GameObject>("prefab2/common/DayPrizeView");
			var go = NGUITools.AddChild(GameApplication.instance.gameObject, asset);
			instance = go.GetComponent<DayPrizeView>();
		}
		instance.Show(AnimatorType.None);
		return instance;
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		closeBtn = transform.FindChild("Container/back_title/CloseBtn").gameObject;
		// Close is wired in Awake, while the other buttons are wired in Start after their nodes
		// are found.
		UIEventListener.Get(this.closeBtn.gameObject).onClick += Btnclose;
	}
	
	private void ChangeTable(int i)
	{
		switch(i)
		{
		case 1:
			OpenNormal(this.normalBtn);
			break;
		case 2:
			OpenSpecial(this.specialBtn);
			tableId = 1;
			break;
		}
	}
	
	private void OpenNormal(GameObject s)
	{
		StateBool(true);
		loadPrizeData();
	}
	
	private void OpenSpecial(GameObject s)
	{
		StateBool(false);
		LoadSpecialData();
	}
	
	private void StateBool(bool bShow)
	{
		this.scrollPanel.gameObject.SetActive(bShow);
		// The button of the tab being shown is disabled, so it reads as selected and can't be
		// clicked again.
		this.normalBtn.GetComponent<UIButton>().isEnabled = bShow ? false: true;
		this.specialBtn.GetComponent<UIButton>().isEnabled = bShow ? true: false;
		this.Find("Container/back_title/SpecialTips").gameObject.SetActive(!bShow);
		this.SpecialView.gameObject.SetActive(!bShow);
	}
	void Start()
	{
		base.Start();
		
		this.resourceItemPrefab = Resources.Load("prefab2/common/dayPrizeResourceItem") as GameObject;
		this.SpeItem = Resources.Load("prefab2/common/daySpecialItem") as GameObject;
		scrollViewTran = transform.FindChild("Container/back_title/Scroll View");
		grid = scrollViewTran.FindChild("Grid").GetComponent<UIGrid>();
		grid.onReposition += OnGridReposition;
		SpecialView = transform.FindChild("Container/back_title/SpecialView");
		SpecialGrid = SpecialView.FindChild("Grid").GetComponent<UIGrid>();
		
		this.scrollPanel = scrollViewTran.GetComponent<UIPanel>();
		this.Find("load", this.scrollViewTran).gameObject.SetActive(true);
		
		normalBtn = Find("Container/back_title/normalBtn").gameObject;
		specialBtn = Find("Container/back_title/SpecialBtn").gameObject;
		// Uses assignment instead of +=, so these become the only click handlers on the tab
		// buttons.
		UIEventListener.Get(normalBtn).onClick = OpenNormal;
		UIEventListener.Get(specialBtn).onClick = OpenSpecial;
		if (Defines.InReview)
		{
			normalBtn.SetActive(false);
			specialBtn.SetActive(false);
			// When the tab buttons are hidden, the list panel moves up and gdHeight grows from 110
			// to 190 to match.
			scrollViewTran.GetComponent<UIPanel>().topAnchor.absolute = -50;
			gdHeight = gdHeight + 80;
		}else
		{
			normalBtn.SetActive(true);
			specialBtn.SetActive(true);
		}
		back = Find("Container/back").gameObject;
		float backH = back.GetComponent<UISprite>().height;
		// Stretches the clip region to the actual height of the back sprite. For example, a height
		// of 645 gives diff 100, so the clip centre moves down by 50 and its fourth component
		// (height) grows by 100. The width is fixed at 570.
		float diff = backH - 545;
		float baseclipY = scrollViewTran.GetComponent<UIPanel>().baseClipRegion.y;
		float baseW = scrollViewTran.GetComponent<UIPanel>().baseClipRegion.w;
		scrollViewTran.GetComponent<UIPanel>().baseClipRegion = new Vector4(0,  baseclipY-diff/2 , 570,  baseW+diff);
		
		// Runs after all node lookups above, because both tabs use the grids, buttons and panel
		// found here.
		ChangeTable(tableId);
		
		if(Player.instance().GetUnread(Player.UnreadMsgType.SperSion) > 0)
		{
			Find("light", specialBtn.transform).gameObject.SetActive(true);
		}
		
		// Removed again in OnDestroy, so the Player singleton doesn't call back into a destroyed
		// view.
		Player.instance().onUnreadChange += OnReadMessage;
	}
	
	
	private void OnReadMessage(Player.UnreadMsgType type, int count)
	{
		if (type == Player.UnreadMsgType.SperSion) {
			Find("light", specialBtn.transform).gameObject.SetActive(count>0);
		}
	}
	
	private int left;
	private string GenName;
	private int total;
	private void loadPrizeData()
	{
		// Rows are built only once per view instance. Switching back to this tab keeps the
		// existing rows and sends no new request.
		if( grid.transform.childCount > 0)
		{
			return;
		}

		req = NetworkManager.request("player.playerHandler.dayPrizeList", OnPrizeDataLoaded);	
	}
	
	private void LoadSpecialData()
	{
		if(SpecialGrid.transform.childCount > 0 )
		{
			return;	
		}
		spe = NetworkManager.request("player.playerHandler.dayMoneyPrize", OnSpecialDataLoaded);
	}
	
	private void OnPrizeDataLoaded(PomeloResponse resp)
	{
		// A Unity object compares equal to null after it is destroyed, so a reply that arrives
		// after the popup closes is ignored.
		if(this == null)
		{
			return;	
		}
		
		if (resp.isOk()) {
			SimpleJson.JsonObject data = resp.getData();
			this.list = (List<object>)data["list"];
			// left feeds UpdateTips, gname is the label shown in the tips, and total is the
			// current day number, used for enabling rows and scrolling.
			left = System.Convert.ToInt32(data["left"]);
			GenName = data["gname"].ToString();
			total = System.Convert.ToInt32(data["total"]);
			showList();
		}

		req = null;
	}
	
	private List<object> list = null;
	private void showList()
	{
		if (list == null) {
			return;
		}
		// The lambda captures index, so rows are numbered 1, 2, 3… in list order, and that number
		// becomes each model's dayIndex.
		int index = 1;
		list.ForEach((object d) => {
			if (this == null) {
				return;
			}
			this.AddItem(index++, d);
		});
		UpdateTips(this.left);
		this.Find("load", this.scrollViewTran).gameObject.SetActive(false);
		// 有第几天的位置
		if (total > 0 && total <= this.list.Count)
		{
			// Scrolls so row total sits near the top. For example, total 3 with gdHeight 110 gives
			// y = 110 + 2 × 133 = 376. The scroll is skipped when total is 0 or greater than the
			// row count.
			grid.transform.localPosition = new Vector3(0, gdHeight + (total - 1) * 133, 0); // 133为每行的高
		}
		
		// Triggers a grid layout; OnGridReposition then refreshes the scroll panel.
		grid.repositionNow = true;
	}
	
	private void UpdateTips(int left) 
	{
		Transform res = transform.FindChild("Container/back_title/countTips");
		UILabel leftDay = res.FindChild("label1/leftday").GetComponent<UILabel>();
		
		UILabel Name = res.FindChild("label1/Label").GetComponent<UILabel>();
		Name.text = this.GenName;
		
		 
		
	}
	
	private void AddItem(int index, object obj)
	{
		if (this == null)
		{
			return;	
		}
		var dic = (SimpleJson.JsonObject)obj;
			GameObject go = NGUITools.AddChild(this.grid.gameObject, resourceItemPrefab);
			go.gameObject.name = index.ToString();
			Transform res = go.transform;
			// The row's GameObject name and the model's dayIndex both come from the same counter,
			// so they match.
			DayPrizeModel model = new DayPrizeModel(index, (SimpleJson.JsonObject)obj);
	
			UILabel dayLabel = res.FindChild("Label").GetComponent<UILabel>();
			dayLabel.text = string.Format("第 {0} 天", model.dayIndex);
			
			res.FindChild("PrizeGrid").GetComponent<PrizeGridScript>().data = model;
			
			UIButton getBtn = res.FindChild("btnGet").GetComponent<UIButton>();
			
			modelList.Add(model);
			// Days after the current one get the disabled sprite. The state check below still
			// re-enables a button whose state is 1.
			if(System.Convert.ToInt32( model.dayIndex ) > total)
			{
				 getBtn.transform.FindChild("Background").GetComponent<UISprite>().spriteName = "btn_05_disable";
				 getBtn.isEnabled = false;
			}
			if (model.canGet())
			{
				getBtn.isEnabled = true;
				UIEventListener.Get(getBtn.gameObject).parameter = go.gameObject.name;
				UIEventListener.Get(getBtn.gameObject).onClick += GetPrizeHandler;
				// Keyed by the button's instance ID, which is the key GetPrizeHandler looks up
				// when it is clicked.
				models.Add(getBtn.gameObject.GetInstanceID(), model);
			}
			else if (model.hasGot())
			{
				res.FindChild("getDown").gameObject.SetActive(true);
				getBtn.gameObject.SetActive(false);
				// The [FFFFFF]…[-] markup is an NGUI colour tag.
				getBtn.transform.FindChild("Label").GetComponent<UILabel>().text =  string.Format("[FFFFFF]已领取[-]", 0);
				
				getBtn.transform.FindChild("Background").GetComponent<UISprite>().spriteName = "btn_05_disable";
				
				getBtn.isEnabled = false;
			}
			else
			{
				getBtn.isEnabled = false;
				UIEventListener.Get(getBtn.gameObject).onClick += ShowFailMessBox;
			}
			// Keyed by dayIndex. Dictionary.Add throws on a duplicate key, but the counter keeps
			// the keys unique.
			items.Add(model.dayIndex, go);	
		
	}
	
	private void GetPrizeHandler(GameObject btn)
	{
		string day = UIEventListener.Get(btn).parameter as string;
		DayPrizeModel data = models[btn.GetInstanceID()];
		Controller ctrl = GameApplication.instance.CurrentController;
		// The mask and loading overlay block input until the reply arrives and are turned off
		// first in the callback.
		ctrl.mask.SetActive(true);
		ctrl.loading.SetActive(true);
		NetworkManager.request("player.playerHandler.fetchDayPrize", 
				delegate(PomeloResponse resp) {
			if(this == null)
			{
				return;	
			}
			ctrl.mask.SetActive(false);
			ctrl.loading.SetActive(false);
			if (resp.isOk())
			{
				// Only the in-memory model is updated; the row is changed directly below rather
				// than rebuilt.
				data.setState(2);
				UpdateTips(this.left - 1);
				if (data.hasGeneral())
				{
					// The mask is turned back on and stays on until the WuJiangOne reveal reports
					// that it closed.
					ctrl.mask.SetActive(true);
					
					try {
						SimpleJson.JsonObject obj = resp.getData();
						GameObject downGot = btn.transform.parent.FindChild("getDown").gameObject;
						MoveSpritePanel.GetDown(downGot, 0.2f, 2.5f);
						
						btn.gameObject.SetActive(false);
						
						GeneralModel generalModel = new GeneralModel(obj);
						WuJiangOne wj1 = WuJiangOne.Play(generalModel, Shop_Jiuguan.EnlistType.UNKNOW);
						wj1.onClosed = delegate(bool cancel) {
							ctrl.mask.SetActive(false);
						};
					} catch(System.Exception) {
					}
				} else
				{
					PlayMove(btn);
					
					GameObject downGot = btn.transform.parent.FindChild("getDown").gameObject;
					MoveSpritePanel.GetDown(downGot, 0.2f, 2.5f);
			
					btn.gameObject.SetActive(false);
				}
			} else
			{
				MessageBox.alert("发生错误，请稍候再试。", 2f, null);
			}
		});
	}
	
	private void PlayMove(GameObject s)
	{
		// Creates the move-sprite panel once and keeps it in spPanel for later claims.
		if(spPanel == null)
					{
						GameObject spMove = NGUITools.AddChild(GameApplication.instance.gameObject, Resources.Load("prefab2/guide/MoveSpritePanel") as GameObject);
						spPanel = spMove.GetComponent<MoveSpritePanel>();
					}		
		 GameObject spritegrid= s.transform.parent.FindChild("PrizeGrid").gameObject;
		// Animates each prize cell's border/icon sprite. Cells without that child are skipped.
		foreach( Transform trans in spritegrid.transform )
		{
			Transform getIcon = Find("border/icon", trans);
			if(getIcon == null)
			{
				continue;	
			}else
			{
				GameObject chose = getIcon.gameObject;
				string name = chose.GetComponent<UISprite>().spriteName;
				MoveSpritePanel.instance.PlayAnimationMove(chose, name);
				continue;
			}
		}
	}
	
	private void ShowFailMessBox(GameObject s)
	{
	}
	
	private IEnumerator CloseDayPrize(float delay)
	{
		if( delay > 0 )
		{
			yield return new WaitForSeconds(delay);	
		}
		DayPrizeView inst = DayPrizeView.instance;
		if (inst != null && inst.ViewState == View.State.Showed)
		{
			inst.Close();
		}
	}
	private void OnGridReposition()
	{
		// Refreshing the panel after each layout keeps the clipping and scroll bounds in line with
		// the new rows.
		scrollPanel.Refresh();	
	}
	
	// Destroy时取消请求 一般情况是User直接离开Scene 节省调用
	private void OnDestroy()
	{
		if (req != null)
		{
			// Aborting the pending list request keeps its callback from running against this view.
			req.abort();
			req = null;
		}
		Player.instance().onUnreadChange -= OnReadMessage;
	}

	private List<DayPrizeModel> modelSList = new List<DayPrizeModel>();
	/// <summary>
	/// The recharge tab's models, keyed by claim-button instance ID just like models.
	/// </summary>
	private Dictionary<int, DayPrizeModel> Smodels = new Dictionary<int, DayPrizeModel>();
	private Dictionary<int, GameObject> Sitems = new Dictionary<int, GameObject>();
	
	private PomeloRequest spe;
	
	
	private void OnSpecialDataLoaded(PomeloResponse resp)
	{
		if(this == null)
		{
			return;	
		}
		
		if (resp.isOk()) {
			SimpleJson.JsonObject data = resp.getData();
			this.Slist = (List<object>)data["list"];
			Sleft = System.Convert.ToInt32(data["less_money"]);
			// less_money is the recharge amount placed into the tip. The bracket codes are NGUI
			// colour tags.
			Find("Container/back_title/SpecialTips/label1", null).GetComponent<UILabel>().text = string.Format("[543b18]每日充值 [116787]{0}元以上 [-]即可领取 [ab3e3e]豪华奖励[-] 哦！", Sleft);
			showSpeList();
		}

		req = null;
	}
	
	private List<object> Slist = null;
	private int Sleft ;
	private int Stotal;
	
	private void showSpeList()
	{
		if (Slist == null) 
		{
			return;
		}
		int index = 1;
		Slist.ForEach((object d) => {
			if (this == null) {
				return;
			}
			this.AddSItem(index++, d);
		});
		this.Find("load", SpecialView).gameObject.SetActive(false);
		// 有第几天的位置
		if (Stotal > 0 )
		{
			// Uses a fixed base of 60 instead of gdHeight, with the same 133-per-row step as the
			// normal list.
			SpecialGrid.transform.localPosition = new Vector3(0, 60 + (Stotal - 1) * 133, 0); // 133为每行的高
		}
		
		SpecialGrid.repositionNow = true;
		
	}

	
	private void AddSItem(int index, object obj)
	{
		if (this == null)
		{
			return;	
		}
		var dic = (SimpleJson.JsonObject)obj;
		
		GameObject go = NGUITools.AddChild(this.SpecialGrid.gameObject, SpeItem);
		go.gameObject.name = index.ToString();
		Transform res = go.transform;
		DayPrizeModel model = new DayPrizeModel(index, (SimpleJson.JsonObject)obj);

		UILabel dayLabel = res.FindChild("Label").GetComponent<UILabel>();
		dayLabel.text = string.Format("第 {0} 天", model.dayIndex);
		
		res.FindChild("PrizeGrid").GetComponent<PrizeGridScript>().data = model;
		
		UIButton getBtn = res.FindChild("btnGet").GetComponent<UIButton>();
		
		
		// The parameter is the server's "idx" value, not the row counter, and SpeBtnOnclick sends
		// it back when claiming.
		UIEventListener.Get(getBtn.gameObject).parameter = System.Convert.ToInt32(dic["idx"]); ;
		UIEventListener.Get(getBtn.gameObject).onClick += SpeBtnOnclick;
		
		modelSList.Add(model);
		
		// State 0 shows the recharge button, 1 shows a claimable button, 2 shows the claimed mark,
		// and any other value shows a disabled claim button.
		if(model.state == 0)
		{
			res.FindChild("chongzhiBtn").gameObject.SetActive(true);
		}else if(model.state == 1)
		{
			res.FindChild("btnGet").gameObject.SetActive(true);
			// Only claimable rows are registered, so SpeBtnOnclick finds a model only for buttons
			// from state 1.
			Smodels.Add(res.FindChild("btnGet").gameObject.gameObject.GetInstanceID(), model);
		}else if(model.state == 2)
		{
			res.FindChild("getDown").gameObject.SetActive(true);
		}else
		{
			res.FindChild("btnGet").gameObject.SetActive(true);
			 res.FindChild("btnGet").gameObject.GetComponent<UIButton>().isEnabled = false;
		}
		// Wired on every row, but the button is only made active here for state 0.
		UIEventListener.Get(res.FindChild("chongzhiBtn").gameObject).onClick += ChangeChongzhiPanel;
		
		Sitems.Add(model.dayIndex, go);
		
	}
	
	private void ChangeChongzhiPanel(GameObject s)
	{
		// Set before switching controllers so the shop opens on that tab; the popup then closes
		// itself.
		Shop_Jiuguan.defaultTab = 2;
		GameApplication.instance.SetController(ControllerId.Shop, false, true);
		this.Close();
	}
	private void SpeBtnOnclick(GameObject btn)
	{
		// The parameter holds a boxed int set in AddSItem, so it is unboxed with a direct cast.
		int idx = (int)UIEventListener.Get(btn).parameter;
	
		DayPrizeModel data = Smodels[btn.GetInstanceID()];
		Controller ctrl = GameApplication.instance.CurrentController;
		ctrl.mask.SetActive(true);
		ctrl.loading.SetActive(true);
		SimpleJson.JsonObject param = new SimpleJson.JsonObject();
		// The server picks the prize by this idx.
		param.Add("idx", idx);
		NetworkManager.request("player.playerHandler.fetchDayMoneyPrize", param, 
				delegate(PomeloResponse resp) {
			if(this == null)
			{
				return;	
			}
			ctrl.mask.SetActive(false);
			ctrl.loading.SetActive(false);
			if (resp.isOk())
			{
				data.setState(2);
				// Shares the normal tab's tips update and its left count.
				UpdateTips(this.left - 1);
				if (data.hasGeneral())
				{
					ctrl.mask.SetActive(true);
					
					GameObject downGot = btn.transform.parent.FindChild("getDown").gameObject;
					MoveSpritePanel.GetDown(downGot, 0.2f, 2.5f);
			
					btn.gameObject.SetActive(false);
					
					try {
						SimpleJson.JsonObject obj = resp.getData();
						GeneralModel generalModel = new GeneralModel(obj);
						WuJiangOne wj1 = WuJiangOne.Play(generalModel, Shop_Jiuguan.EnlistType.UNKNOW);
						wj1.onClosed = delegate(bool cancel) {
							ctrl.mask.SetActive(false);
						};
					} catch(System.Exception) {
					}
				} else
				{
					PlayMove(btn);
					
					GameObject downGot = btn.transform.parent.FindChild("getDown").gameObject;
					MoveSpritePanel.GetDown(downGot, 0.2f, 2.5f);
			
					btn.gameObject.SetActive(false);
				}
			} else
			{
				MessageBox.alert("发生错误，请稍候再试。", 2f, null);
			}
		});
		
	}
	
	private void Btnclose(GameObject s)
	{
		this.Close();	
	}
}
