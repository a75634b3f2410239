/*
 * Drives a three-tab screen for enlisting generals, recharging, and an item shop, switched by
 * ChoosePanel. Awake and Start look up UI objects and attach click handlers, then Start opens
 * defaultTab, begins loading enlist info and refreshes the enlist labels once per second. The
 * shared EnlistInfo `info`, filled by doGetEnlistInfo, feeds the label refresh, the pre-enlist
 * checks and the dialogs opened from the team buttons, and info_loaded gates every click in
 * ONclick. Enlisting runs as a coroutine that reloads info, checks capacity and currency, sends
 * the request and passes the result to a one-general or ten-general player. The recharge and shop
 * lists are fetched into grids on first open and reused, except that a successful payment forces
 * the recharge list to be fetched again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;
using System;

/// <summary>
/// Awake stores each new object in the static instance, so Shop_Jiuguan.instance refers to the most
/// recently awakened one.
/// </summary>
public class Shop_Jiuguan : View
{
	// UI elements of enlist
	Transform btn1;
	Transform btn2;
	Transform btn3;


	Transform team1;
	Transform team2;
	Transform team3;
	Transform pos1;
	Transform pos2;
	Transform pos3;
	
	Transform btnSkip;	//跳过动画的按钮
	GameObject jiuguan_panel;
	bool mFreeChecked = false;
	public Enlist3DCtrl enlistCtrl;
	GameObject cardSprite;

	GameObject generalEnlist;
	GameObject TenGeneral;
	
	static public Shop_Jiuguan instance;
	UISprite evoName;

	// UI elements of shop
	GameObject shopItem;
	GameObject zbItem;
	GameObject boyMore;
	UILabel shuaxin;
	UILabel gemLabel;
	UILabel gBlueLabel;
	UILabel lbMore;
	GameObject CostGrid;
	GameObject costItem;
	UIScrollView costView;
	GameObject vipTips;
	UIButton vipTequanBtn;
	GameObject shopTip;
	
	UIScrollView shopPanel;
	UIGrid shopGrid1;
	UIGrid shopGrid2;
	GameObject myMoney;
	GameObject gemBtn;
	GameObject blueBtn;
	GameObject gemLight;
	GameObject blueLight;
	GameObject loadSprite;

	GameObject tenBack;
	GameObject tenAgain;
	
	/// <summary>
	/// Holds the "vip" object from the last successful recharge-list response. It stays null until
	/// then, and OpenVipTequanDesc only passes it on when it is not null.
	/// </summary>
	SimpleJson.JsonObject currVipProperty = null;
	/// <summary>
	/// Set to true once the blue shop list has loaded.
	/// </summary>
	public bool netFinish = false;
	
	/// <summary>
	/// While false, the first tab button goes through ChoosePanel(1); once true, it goes through
	/// ONclick's "btn1" case.
	/// </summary>
	bool initDone = false;

	EnlistInfo info = new EnlistInfo()
		;
	UILabel lb1;
	UILabel lb2;
	UILabel lb3;

	GameObject lbCost1;
	GameObject lbCost2;
	GameObject lbCost3;
	
	/// <summary>
	/// True only after the latest info fetch succeeded. A failed fetch sets it back to false, which
	/// stops UpdateContent and blocks ONclick.
	/// </summary>
	public bool info_loaded = false;
	/// <summary>
	/// Guards doGetEnlistInfo so that only one request is in flight; later callers wait on it
	/// instead.
	/// </summary>
	private bool mInfoLoading = false;
	/// <summary>
	/// Set after a successful payment so the next CreatCostView clears the grid and fetches the
	/// recharge list again instead of reusing it.
	/// </summary>
	private bool bCost = false;
	
	/// <summary>
	/// Read by Start. ChoosePanel resets it to 1, so a value set by a caller applies to a single
	/// opening.
	/// </summary>
	public static int defaultTab = 1;
	/// <summary>
	/// When the shop tab opens, 1 selects the gem list and any other value selects the blue list
	/// once, then resets to 1.
	/// </summary>
	public static int shopTabId = 1;

	/// <summary>
	/// Item key that the gem list scrolls to after loading. It is cleared once a matching item is
	/// found.
	/// </summary>
	public static string djType = string.Empty;
	/// <summary>
	/// For m of 1, 2 or 3, first runs that panel's setup, then shows only that panel's objects and
	/// disables its tab button. Any other m hides every panel and enables all three buttons. It
	/// uses boyMore, which is assigned in Start, so it must not run before Start.
	/// </summary>
	public void ChoosePanel(int m)
	{
		switch(m)
		{
		case 1:
			OpenShow();
			break;
		case 2:
			CreatCostView();
			break;
		case 3:
			if(Shop_Jiuguan.shopTabId == 1)
				shopEvent(gemBtn);
			else
			{
				shopEvent(blueBtn);
				Shop_Jiuguan.shopTabId = 1;
			}
			break;
		}
		
		jiuguan_panel.SetActive(m == 1);
		boyMore.SetActive(m == 1);
		costView.gameObject.SetActive(m == 2);
		// In review mode the recharge panel's top anchor is pulled in by 50, and the VIP box below
		// stays hidden.
		if(m == 2 && Defines.InReview) costView.GetComponent<UIPanel>().topAnchor.absolute = -50;
		shopTip.SetActive(m == 3);
		shopPanel.gameObject.SetActive(m == 3);
		// The money panel is hidden on every tab.
		myMoney.SetActive(false);
		vipTips.SetActive(m == 2 && !Defines.InReview);
		btn1.GetComponent<UIButton>().isEnabled = m!=1;
		btn2.GetComponent<UIButton>().isEnabled = m!=2;
		btn3.GetComponent<UIButton>().isEnabled = m!=3;
		defaultTab = 1;
	}
	protected override void Awake ()
	{
		instance = this;
		// The three tab buttons are looked up under this node, so it must be found first.
		Transform main = Find("Container/back_texture1/sprite1", null);
		//title

		btn1 = Find("btn1", main);
		btn1.GetComponent<UIButton>().isEnabled = false;
		btn2 = Find("btn2", main);
		btn3 = Find("btn3", main);
		

		btnSkip = Find("skip", null);

		// 招募团队
		team1 = Find("Container/jiuguan/Grid/team1", null);
		team2 = Find("Container/jiuguan/Grid/team2", null);
		team3 = Find("Container/jiuguan/Grid/team3", null);
		
		//点击事件
		List<Transform> btns = new List<Transform>() {team1, team2, team3, btnSkip};
		foreach (Transform tb in btns)
			EventDelegate.Add(tb.GetComponent<UIButton>().onClick, ONclick);
		

		EventDelegate.Add(btn1.GetComponent<UIButton>().onClick, changePanel);
		EventDelegate.Add(btn2.GetComponent<UIButton>().onClick, openChongzhi);
		EventDelegate.Add(btn3.GetComponent<UIButton>().onClick, openShop);
		
		//初始点
		pos1 = Find("Container/jiuguan/postion1", null);
		pos2 = Find("Container/jiuguan/postion2", null);
		pos3 = Find("Container/jiuguan/postion3", null);
		
		jiuguan_panel = Find("Container/jiuguan", null).gameObject;
		generalEnlist = Find("GeneralEnlist", null).gameObject;
		TenGeneral = Find("TenGeneral", null).gameObject;
		// TenGeneral must be resolved before these lookups because both search under its
		// transform.
		tenBack = Find("Container/tenBack", TenGeneral.transform).gameObject;
		tenAgain = Find("Container/tenAgain", TenGeneral.transform).gameObject;
		cardSprite = Find("GeneralEnlist/Container/labelPanel/soloBorder/bg/pic", null).gameObject;

		//按钮事件
		EventDelegate.Add(Find<UIButton>("Container/title/back/Sprite/btnClose", generalEnlist.transform).onClick, ONclick);
		EventDelegate.Add(Find<UIButton>("Container/title/back/Sprite/btnAgain", generalEnlist.transform).onClick, ONclick);
		EventDelegate.Add(tenBack.GetComponent<UIButton>().onClick, ONclick);

		CostGrid = Find("Container/Chongzhi/grid", null).gameObject;
		// Loaded once here and instantiated by AddCostItem for each recharge entry.
		costItem = Resources.Load("prefab2/shop/item_cost")as GameObject;
		costView = Find<UIScrollView>("Container/Chongzhi", null);
		
		shopPanel = Find<UIScrollView>("Container/ShopPanel", null);
		shopGrid1 = Find<UIGrid>("grid1", shopPanel.transform);
		shopGrid2 = Find<UIGrid>("grid2", shopPanel.transform);
		myMoney = Find("Container/back_texture1/Panel", null).gameObject;
		Player s= Player.instance();

		// These money labels are filled once from the player's current values.
		Find<UILabel>("myMoney/longyu/value", myMoney.transform).text = string.Format("{0}",s.gem);
		Find<UILabel>("myMoney/lanyu/value", myMoney.transform).text = string.Format("{0}",s.gem_blue);
		shopTip = Find("Container/back_texture1/shopTips", null).gameObject;
		shopItem = Resources.Load("prefab2/shop/shop_gemItem")as GameObject;
		zbItem = Resources.Load("prefab2/shop/shop_gemItem")as GameObject;
		gemBtn = Find("gemBtn", shopTip.transform).gameObject;
		blueBtn = Find("blueBtn", shopTip.transform).gameObject;
		gemLight = Find("gemLight", shopTip.transform).gameObject;
		blueLight = Find("blueLight", shopTip.transform).gameObject;
		
		// Both shop tabs share shopEvent, which branches on the clicked object's name.
		UIEventListener.Get(gemBtn).onClick += shopEvent;
		UIEventListener.Get(blueBtn).onClick += shopEvent;

		loadSprite = Find("loading", null).gameObject;
		loadSprite.SetActive(false);

		vipTips = Find("Container/back_texture1/vipContainer", null).gameObject;
		vipTequanBtn = Find<UIButton>("btn", vipTips.transform);
		EventDelegate.Add(vipTequanBtn.onClick, OpenVipTequanDesc);
	}
	/// <summary>
	/// Looks up the labels the refresh writes to, opens the first tab, starts the info fetch, and
	/// schedules UpdateContent.
	/// </summary>
	void Start()
	{
		base.Start();
		lb1 = Find<UILabel>("Container/jiuguan/Grid/team1/Sprite/Label", null);
		lb2 = Find<UILabel>("Container/jiuguan/Grid/team2/Sprite/Label", null);
		lb3 = Find<UILabel>("Container/jiuguan/Grid/team3/Sprite/Label", null);
		lbCost1 = Find("Container/jiuguan/Grid/team1/Sprite/type", null).gameObject;
		lbCost2 = Find("Container/jiuguan/Grid/team2/Sprite/type", null).gameObject;
		lbCost3 = Find("Container/jiuguan/Grid/team3/Sprite/type", null).gameObject;
		shuaxin = Find<UILabel>("Container/jiuguan/myMoney/shuaxin/value", null);
		gBlueLabel = Find<UILabel>("Container/jiuguan/myMoney/lanyu/value", null);
		gemLabel = Find<UILabel>("Container/jiuguan/myMoney/longyu/value", null);
		
		boyMore = Find("Container/back_texture1/boyMore", null).gameObject;
		lbMore = Find<UILabel>("Container/back_texture1/boyMore/Label", null);


		ChoosePanel(defaultTab);
		StartCoroutine(doGetEnlistInfo());
		// Invoked by name every second starting immediately. It returns at once until info has
		// loaded.
		InvokeRepeating("UpdateContent", 0f, 1f);
	}

	/// <summary>
	/// If a fetch is already running, this waits for it to finish and returns, so a caller that
	/// yields on it can read info_loaded from that fetch.
	/// </summary>
	IEnumerator doGetEnlistInfo()
	{
		if (mInfoLoading)
		{
			while (mInfoLoading)
			{
				yield return null;
			}
			yield break;
		}
		mInfoLoading = true;

		PomeloRequest req = Player.instance().getGeneraTotal(null);
		// Polls the request once per frame until the response arrives.
		while (!req.IsDone)
		{
			yield return null;
		}

		PomeloResponse resp = req.Response;

		// On failure, info keeps its old contents but info_loaded turns false, so the labels
		// freeze and clicks are refused.
		if (!resp.IsOk)
		{
			info_loaded = false;
			mInfoLoading = false;
			yield break;
		}

		info.Update(resp.getData());

		info_loaded = true;
		mInfoLoading = false;

		// Refreshes right away instead of waiting up to a second for the next scheduled call.
		UpdateContent();
	}

	/// <summary>
	/// Points at the R team when its enlist is free, otherwise at the N team when that is free. S
	/// is not considered.
	/// </summary>
	void CheckFreeEnlistGuide()
	{
		Transform guideTarget = null;
		if (info.R_free)
		{
			guideTarget = team2;
		}
		else if (info.N_free)
		{
			guideTarget = team1;
		}
		if (guideTarget != null)
		{
			mFreeChecked = true;
			GuidePointer.Create(guideTarget, GuidePointer.Direction.Down, "免费招募", Vector3.zero)
				.Show(AnimatorType.None, null, null, 0.2f, 0f);
		}
	}

	/// <summary>
	/// Fills the N, R and S columns, each showing either a free state or a cost with an optional
	/// countdown, then the money and counter labels. Text in [rrggbb]…[-] uses NGUI color tags.
	/// </summary>
	void UpdateContent()
	{
		if (!info_loaded) return;

		// Countdowns subtract UtcNow from the info times. For example, a free time 5 minutes after
		// now yields a 5-minute span for Util.ClearTimeSpanToStr.
		System.DateTime now = System.DateTime.UtcNow;
		if (!info.N_free)
		{	
			// A free time of -1 means no countdown applies. Only the enlist-prop cost line is
			// shown.
			if (info.N_free_time_second == -1)
			{
				lbCost1.SetActive(true);
				Find<UILabel>("Label", lbCost1.transform).text = string.Format("消耗        [ffd74c]1[-], 拥有[ffd74c]{0}", info.enlist_prop.count);
				lb1.text = string.Empty;
			}
			else
			{
				// With free uses left, the countdown is shown beside the cost. With none left, the
				// "used up" text replaces the countdown.
				if (info.freeNCnt > 0)
				{
					lb1.text = string.Format("\n[58edff]{0}[-]后免费", Util.ClearTimeSpanToStr(info.N_free_time - now ));
					lbCost1.SetActive(true);
					Find<UILabel>("Label", lbCost1.transform).text = string.Format("消耗        [ffd74c]1[-], 拥有[ffd74c]{0}", info.enlist_prop.count);
				}
				else
				{
					lbCost1.SetActive(true);
					Find<UILabel>("Label", lbCost1.transform).text = string.Format("消耗        [ffd74c]1[-], 拥有[ffd74c]{0}", info.enlist_prop.count);
					lb1.text = string.Format("\n[ffb6b6]今日免费已用完[-]");
				}
			}
		}
		else
		{
			lb1.text = "免费招募";
			lbCost1.SetActive(false);
		}
		// R and S always show their gem cost when not free, and show a countdown only when the
		// free time is not -1.
		if (!info.R_free)
		{
			if (info.R_free_time_second != -1)
			{
				lb2.text = string.Format("\n[58edff]{0}[-]后免费", Util.ClearTimeSpanToStr(info.R_free_time - now));
			}
			else
			{
				lb2.text = String.Empty;
			}
			lbCost2.SetActive(true);

			Find<UILabel>("Label", lbCost2.transform).text = string.Format("消耗        [ffd74c]{0}", info.R_gem_cost);
		}
		else
		{
			lb2.text = "免费招募";
			lbCost2.SetActive(false);
		}
		if (!info.S_free)
		{
			if (info.S_free_time_second != -1)
			{
				lb3.text = string.Format("\n[58edff]{0}[-]后免费", Util.ClearTimeSpanToStr(info.S_free_time - now));
			}
			else
			{
				lb3.text = String.Empty;
			}
			lbCost3.SetActive(true);
			
			Find<UILabel>("Label", lbCost3.transform).text = string.Format("消耗        [ffd74c]{0}", info.S_gem_cost);
		}
		else
		{
			lb3.text = "免费招募";
			lbCost3.SetActive(false);
		}
		// Bottom labels show the prop count, both currencies and S_left.
		Player m = Player.instance();
		shuaxin.text = string.Format("{0}", info.enlist_prop.count);
		gemLabel.text = string.Format("{0}",m.gem);
		gBlueLabel.text = string.Format("{0}", m.gem_blue);
		lbMore.text = string.Format("{0}", info.S_left);
	}


	//-------方法------
	void OpenShow()
	{
		jiuguan_panel.SetActive(true);
	}

	void changePanel()
	{ 
		if(!initDone)
			ChoosePanel(1);
		else
			ONclick();
	}

	void openChongzhi()
	{
		ChoosePanel(2);
	}

	void openShop()
	{
		ChoosePanel(3);
	}

	//-----招募 方法-----
	public void Enlist(EnlistType etype)
	{
		StartCoroutine(doEnlist(etype));
	}


	/// <summary>
	/// The numeric values are what enlistGeneral sends to the server, so changing them changes the
	/// request. UNKNOW falls into the default branches of the checks below: one slot and no cost
	/// check.
	/// </summary>
	[System.Serializable]
	public enum EnlistType
	{
		UNKNOW = 5,

		N = 0,
		S = 1,
		S10 = 2,
		R = 3,
		R10 = 4,
	}


	/// <summary>
	/// Cleared on every exit path of doEnlist so that a later enlist can start.
	/// </summary>
	private bool mIsEnlisting = false;
	public bool isEnlisting { get
		{
			return mIsEnlisting;
		}
	}

	/// <summary>
	/// Steps run in order: reload info so the checks see current counts, check capacity, check
	/// currency, show loading for one second, then send the request and play the result.
	/// </summary>
	IEnumerator doEnlist(EnlistType etype)
	{
		if (mIsEnlisting)
		{
			yield break;
		}
		mIsEnlisting = true;

		// May only wait on a fetch that is already in flight, as doGetEnlistInfo explains.
		yield return StartCoroutine(doGetEnlistInfo());
		if (!info_loaded)
		{
			mIsEnlisting = false;
			MessageBox.alert("发生错误 ，请稍候再试。", 1f);
			yield break;
		}

		// Capacity is checked before currency, so a player who is short on both sees the capacity
		// dialog.
		if (IsGeneralOverLimit(etype))
		{
			mIsEnlisting = false;
			yield break;
		}
		
		if (!IsEnoughResource(etype))
		{
			mIsEnlisting = false;
			yield break;
		}

		LoadingPanel loading = LoadingPanel.Create("正在搜寻武将....");
		loading.Show(AnimatorType.None);
		yield return new WaitForSeconds(1f);

		PomeloRequest req = Player.instance().enlistGeneral((int)etype, false);
		yield return NetworkManager.instance.WaitDone(req);
		PomeloResponse resp = req.Response;
		if (resp.IsOk)
		{
			// Ten-pull types return a list of generals. The others return a single object.
			if (etype == EnlistType.R10 || etype == EnlistType.S10)
			{
				List<GeneralModel> models = new List<GeneralModel>();
				resp.getList().ForEach(delegate(SimpleJson.JsonObject dt) {
					models.Add(new GeneralModel(dt));
				});
				WujiangTen.Play(models, etype);
			}
			else
			{
				GeneralModel model = new GeneralModel(resp.getData());
				WuJiangOne.Play(model, etype);
			}
		}
		else 
		{
			MessageBox.alert(resp.getErr(), 1f);
		}
		// Clears the flag and loading panel, then refetches info in the background so the labels
		// show the new counts and free times.
		mIsEnlisting = false;
		loading.Close(AnimatorType.None);
		StartCoroutine(doGetEnlistInfo());
	}

	/// <summary>
	/// Returns false after showing a message when the player cannot pay. R and R10 use gem_blue, S
	/// and S10 use gem, and N uses the enlist prop. The free flags only waive single pulls. For
	/// example, with R_free set and gem_blue 0, R passes, but R10 with R_gem_cost10 above gem_blue
	/// fails.
	/// </summary>
	private bool IsEnoughResource(EnlistType etype)
	{
		bool rt = true;
		Player player = Player.instance();
		switch (etype)
		{
		case EnlistType.R:
			if (!info.R_free && player.gem_blue < info.R_gem_cost)
			{
				MessageBox.alert("主公，您的礼金不足,您可以通过军团抢红包获取礼金！", 1.2f);
				rt = false;
			}
			break;
		case EnlistType.R10:
			if (player.gem_blue < info.R_gem_cost10)
			{
				MessageBox.alert("主公，您的礼金不足,您可以通过军团抢红包获取礼金！", 1.2f);
				rt = false;
			}
			break;
		case EnlistType.N:
			if (!info.N_free && info.enlist_prop.count <= 0)
			{	//招募令不足
				MessageBox.alert("招募令不足", 1f);
				rt = false;
			}
			break;
		case EnlistType.S:
			if (!info.S_free && player.gem < info.S_gem_cost)
			{
				MessageBox.GemTips(info.S_gem_cost);
				rt = false;
			}
			break;
			
		case EnlistType.S10:
			if (player.gem < info.S_gem_cost10)
			{	//元宝不足
				MessageBox.GemTips(info.S_gem_cost10);
				rt = false;
			}	
			break;
		default:
			break;
		}
		return rt;
	}
	
	/// <summary>
	/// Returns true when the pull would exceed player.maxGen. For example, with 95 generals and a
	/// maximum of 100, a single pull gives 96 and is allowed, while a ten-pull gives 105 and is
	/// blocked. When blocked, it offers a dialog that opens the general popup on its decompose
	/// view.
	/// </summary>
	private bool IsGeneralOverLimit(EnlistType etype)
	{
		bool rt = false;
		Player player = Player.instance();
		switch (etype)
		{
		case EnlistType.R10:
		case EnlistType.S10:
			if (info.general_count + 10 > player.maxGen)
			{
				rt = true;
			}
			break;
			
		default:
			if (info.general_count + 1 > player.maxGen)
			{
				rt = true;
			}
			break;
		}
		
		if (rt)
		{
			MessageBox.confirm("[78523a][ab3e3e]您的武将数已达上限[-]\n建议分解品质较差的武将!", delegate(bool is_go)
			{
				if (!is_go)	{ return; }
				GeneralPopupPanel genPopupPanel = GeneralPopupPanel.Open();
				genPopupPanel.Show(AnimatorType.None);
				genPopupPanel.ToFenjie();				
			}, "分  解");
		}
		return rt;
	}

	public void ActiveTenGeneral()
	{
		TenGeneral.gameObject.SetActive(true);
	}



	/// <summary>
	/// Re-enables all three tab buttons so the caller can disable just the active one.
	/// </summary>
	void resetAllBtn()
	{
		btn1.GetComponent<UIButton>().isEnabled = true;
		btn2.GetComponent<UIButton>().isEnabled = true;
		btn3.GetComponent<UIButton>().isEnabled = true;
	}

	/// <summary>
	/// Dispatches on UIButton.current.name, so renaming a button object in the scene silently stops
	/// its case from matching. The info_loaded gate also blocks close and skip.
	/// </summary>
	void ONclick()
	{
		if (!info_loaded)
		{
			MessageBox.alert("请稍后，系统正在初始化！", 2f);
			return;
		}
		UIButton go=UIButton.current;
		switch (go.name)
		{
		// Reached from changePanel once initDone is set. It shows the enlist panel, hides the
		// recharge and shop scroll views, and disables only btn1.
		case "btn1":
			jiuguan_panel.SetActive(true);
			boyMore.SetActive(true);
			costView.gameObject.SetActive(false);
			shopPanel.gameObject.SetActive(false);
			resetAllBtn();
			go.isEnabled = false;
			break;
		// Each team opens a Zhaomu_tk dialog that shares this info object and receives the type
		// letter N, R or S.
		case "team1":
			{
				Zhaomu_tk pannel = Util.CreateView<Zhaomu_tk>();
				pannel.info = info;
				pannel.general_type = "N";
				pannel.Show(AnimatorType.Scale);
				break;
			}	
		case "team2":
			{
				Zhaomu_tk pannel = Util.CreateView<Zhaomu_tk>();
				pannel.info = info;
				pannel.general_type = "R";
				pannel.Show(AnimatorType.Scale);
				break;
			}	
		case "team3":
			{
				Zhaomu_tk pannel = Util.CreateView<Zhaomu_tk>();
				pannel.info = info;
				pannel.general_type = "S";
				pannel.Show(AnimatorType.Scale);
				break;
			}
		case "skip":
			Skip();
			break;
		//generalEnlist
		case "btnClose":
			backToEnlist();
			break;
		// Again buttons fall through with no action here.
		case "btnAgain":
			break;
			
		case "tenBack":
			backToEnlist();
			break;
		case "tenAgain":
			break;
			
		default:
			break;
		}
	}

	
	//------充值 方法-------
	void CreatCostView()
	{
		if (bCost)
		{
			if (CostGrid.transform.childCount > 0)
			{
				Util.DestroyTransformChilds(CostGrid.transform);
			}
			bCost = false;
		}
		else if(CostGrid.transform.childCount > 0) return;

		ViewLoading vload = ViewLoading.AddLoad(Find("Container/back_texture1/sprite1", null).gameObject, new Vector3(0, -350, 0));

		NetworkManager.request("player.shopHandler.purList", 
		                       new SimpleJson.JsonObject() {{"pur_flag", "gemIOS"}},
		
		                       delegate(PomeloResponse cb) {
			if (cb.isOk())
			{
				// A destroyed Unity object compares equal to null, so a response that arrives
				// after this view is gone is ignored.
				if (this == null)
				{
					return;
				}
				vload.mStarted = false;
				//清空当前list
				List<GameObject> currItems = new List<GameObject>();
				foreach (Transform si in CostGrid.transform)
				{
					currItems.Add(si.gameObject);
				}
				if (currItems.Count > 0)
				{
					currItems.ForEach(delegate(GameObject c) {
						NGUITools.Destroy(c);
					});
				}

				SimpleJson.JsonObject okCb = cb.getData<SimpleJson.JsonObject>();
				List<System.Object> okl = ((List<System.Object>)okCb["list"]);

				if (okl.Count > 0)
				{
					foreach (SimpleJson.JsonObject li in okl)
					{
						AddCostItem(li);
						
					}
				}
				CostGrid.GetComponent<UIGrid>().repositionNow = true;
				costView.ResetPosition();

				//VIP信息
				SimpleJson.JsonObject vipInfo = (SimpleJson.JsonObject)okCb["vip"];
				currVipProperty = vipInfo;
				// For example, cur_gem 300 and max_gem 500 show 200 still needed, "300 / 500", a
				// bar at 0.6 and the next icon icon_vip_{cur_vip+1}. When is_max is above 0, the
				// bar is full instead.
				int openMore = Convert.ToInt32(vipInfo["cur_gem"]);
				int chongTimes = Convert.ToInt32(vipInfo["cur_vip"]);
				int isMax = Convert.ToInt32(vipInfo["is_max"]);
				int needTotal = Convert.ToInt32(vipInfo["max_gem"]);
				
				Find<UILabel>("vipLevel/Value", vipTips.transform).text = "VIP" + chongTimes;
				if(isMax <= 0)
				{
					Find("tip", vipTips.transform).gameObject.SetActive(true);
					Find("tipMax", vipTips.transform).gameObject.SetActive(false);
					Find<UILabel>("tip/numValue", vipTips.transform).text = Convert.ToString(needTotal - openMore);
					Find<UISprite>("tip/vipLevel", vipTips.transform).spriteName = "icon_vip_" + (chongTimes + 1);
					Find<UILabel>("exp/expBg/value", vipTips.transform).text = openMore + " / " + needTotal;
					Find<UIProgressBar>("exp/expBg/exp", vipTips.transform).value = (float)(Convert.ToDouble(openMore)/Convert.ToDouble(needTotal));
				}
				else
				{
					Find("tip", vipTips.transform).gameObject.SetActive(false);
					Find("tipMax", vipTips.transform).gameObject.SetActive(true);
					Find<UIProgressBar>("exp/expBg/exp", vipTips.transform).value = 1;
					Find<UILabel>("exp/expBg/value", vipTips.transform).text = needTotal + " / " + needTotal;
				}
				
				vipTequanBtn.isEnabled = true;
			}
			else 
			{
				// On failure, only the privilege button is disabled. vload.mStarted is cleared
				// only on the success path.
				vipTequanBtn.isEnabled = false;
			}
		});
	}
	/// <summary>
	/// Adds one recharge entry. With free_cnt, the gem count moves up to y 32 and a bonus line
	/// appears at y -12. Without it, the count sits at y 10.
	/// </summary>
	void AddCostItem(SimpleJson.JsonObject json)
	{
		if (json == null)
		{
			return;
		}

		GameObject newItem = NGUITools.AddChild(CostGrid, costItem);
		//赠送处理
		if (json.ContainsKey("free_cnt"))
		{
			//双赠送
			int free_cnt = Convert.ToInt32(json["free_cnt"]);
			Find("back/get", newItem.transform).localPosition = new Vector3 (140, 32, 0);
			Find<UILabel>("back/get/num", newItem.transform).text = ((object)json["gem_cnt"]).ToString();
			Find("back/getAdd", newItem.transform).gameObject.SetActive(true);
			Find("back/getAdd", newItem.transform).localPosition = new Vector3(150, -12, 0);
			Find<UILabel>("back/getAdd/Label", newItem.transform).text = string.Format("再赠送元宝 {0} 个", free_cnt);
		}
		else
		{
			//基础赠送
			Find("back/get", newItem.transform).localPosition = new Vector3 (140, 10, 0);
			Find<UILabel>("back/get/num", newItem.transform).text = ((object)json["gem_cnt"]).ToString();
		}
		//是否显示赠送仙玉文字
		Find("back/getAdd", newItem.transform).gameObject.SetActive(!Defines.InReview);
		//是否显示『多倍』
		Find("back/can_multi", newItem.transform).gameObject.SetActive(false);
		// The multiple marker shows only when can_multi is at least 1 and review mode is off.
		if (json.ContainsKey("can_multi"))
		{
			int can_multi = Convert.ToInt32(json["can_multi"]);
			if (can_multi >= 1 && !Defines.InReview)
			{
				Find("back/can_multi", newItem.transform).gameObject.SetActive(true);
			}
		}
		Find("back/get", newItem.transform).gameObject.SetActive(true);

		Find<UILabel>("back/cost/money", newItem.transform).text = string.Format("{0} 元", ((object)json["price"]).ToString() );
		string picString = ((object)json["pic"]).ToString();

		newItem.GetComponent<ItemCost>().ipic = picString;

		// The product id is stored as the listener parameter, and ChongZhiTips reads it back from
		// the clicked object.
		UIEventListener.Get(Find("back/btn", newItem.transform).gameObject)
			.parameter = ((object)json["id"]).ToString();
		UIEventListener.Get(Find("back/btn", newItem.transform).gameObject).onClick +=  ChongZhiTips;
	}

	/// <summary>
	/// Shows the purchase overlay, asks the server for an order on the stored product id, and then
	/// hands the order data to the SDK payment call.
	/// </summary>
	void ChongZhiTips(GameObject s)
	{
		Find("purchaseLoading", null).gameObject.SetActive(true);
		string buy_product_Id = UIEventListener.Get(s).parameter as string;

		if (buy_product_Id.Length <= 0)
		{
			MessageBox.alert("支付验证失败，请重试！", 2f);
			return;
		}

		NetworkManager.request(
			"player.shopHandler.purchasePartner",
		      new SimpleJson.JsonObject() {{"product_id", buy_product_Id}},
			delegate(PomeloResponse cb) {
				if (cb.isOk())
				{
					if (this == null)
					{
						return;
					}

					GameApplication.instance.sdkApadter.SdkPay(
						cb.getData<SimpleJson.JsonObject>(),
						delegate(string str) {
							// The SDK reports success as the string "true". On success, bCost
							// forces ChoosePanel(2) to rebuild the recharge list and refresh the
							// VIP figures.
							if (str == "true")
							{
								bCost = true;
								ChoosePanel(2);
							}
							else
							{
								MessageBox.alert("支付失败，请重试！", 2f);
							}
							Find("purchaseLoading", null).gameObject.SetActive(false);
						}
					);
				}
				else
				{
					Find("purchaseLoading", null).gameObject.SetActive(false);
					MessageBox.alert("连接失败，请检查您的网络！", 2f);
				}
		});	
	}

	void ShowTips(GameObject s)
	{
		// Expects a GeneralModel as the listener parameter and opens a detail panel under this
		// view.
		GeneralModel gm = UIEventListener.Get(s).parameter as GeneralModel;
		GameObject xx = Resources.Load("prefab2/main/GeneralXiangxi_Panel") as GameObject;
		GameObject xp = NGUITools.AddChild(gameObject, xx);

		xp.GetComponent<GeneralXiangxi>().CreatPanel(gm, null);
	}

	/// <summary>
	/// Hides the 3D enlist controller, the skip button and both result panels, disables the result
	/// animator, and shows the main container and UIMain again.
	/// </summary>
	void backToEnlist()
	{
		enlistCtrl.gameObject.SetActive(false);
		btnSkip.gameObject.SetActive(false);
		generalEnlist.gameObject.SetActive(false);
		TenGeneral.gameObject.SetActive(false);
		
		Find("Container", null).gameObject.SetActive(true);
		generalEnlist.GetComponent<Animator>().enabled = false;
		btnSkip.gameObject.SetActive(false);
		
		UIMain.instance.Show(AnimatorType.None);
	}

	void OpenVipTequanDesc()
	{
		VipTequanDesc tequanPopup = Util.CreateListView<VipTequanDesc>();
		if (currVipProperty != null)
		{
			tequanPopup.displayVipProperty(currVipProperty);
		}
	}

	void OpenPrizeView()
	{
		GameObject prizeview = Resources.Load("prefab2/common/DayPrizeView") as GameObject;
		GameObject childObject = NGUITools.AddChild(this.gameObject, prizeview);
	}

	/// <summary>
	/// Waits half a second and then attaches the prize view under the UIRoot rather than under this
	/// view.
	/// </summary>
	IEnumerator CreatPrizeView(){
		yield return new WaitForSeconds(0.5f);
		GameObject prizeview = Resources.Load("prefab2/common/DayPrizeView") as GameObject;
		GameObject childObject = NGUITools.AddChild(NGUITools.FindInParents<UIRoot>(this.gameObject).gameObject, prizeview);
	}

	public void showGeneralCard()
	{
	}

	
	/// <summary>
	/// Hides the skip button and tells the 3D enlist controller to skip its animation.
	/// </summary>
	void Skip(){
		btnSkip.gameObject.SetActive(false);
		enlistCtrl.Skip();
	}

	/// <summary>
	/// gemBtn maps to tab 1 and blueBtn to tab 2, each loading its list the first time. Any other
	/// name hides both grids and highlights.
	/// </summary>
	void shopEvent(GameObject s)
	{
		int num = 0;
		switch(s.name)
		{
		case "gemBtn":
			num = 1;
			CreatGemList();
			break;
		case "blueBtn":
			num = 2;
			CreatBlueList();
			break;
		}
		gemLight.SetActive(num == 1);
		blueLight.SetActive(num == 2);
		shopGrid1.gameObject.SetActive(num == 1);
		shopGrid2.gameObject.SetActive(num == 2);
		shopPanel.ResetPosition();
	}

	/// <summary>
	/// Fetches the gem shop once and skips the request if the grid already has items.
	/// </summary>
	void CreatGemList()
	{
		if (shopGrid1.transform.childCount > 0) return;

		ViewLoading vload = ViewLoading.AddLoad(Find("Container/back_texture1/sprite1", null).gameObject, new Vector3(0, -350, 0));

		NetworkManager.request(
			"player.shopHandler.shop",
		      new SimpleJson.JsonObject() {{"type", "gemShop"}},
			delegate(PomeloResponse cb) {
				if (this == null) return;
				if (cb.isOk())
				{
					vload.mStarted = false;

					List<SimpleJson.JsonObject> okl = cb.getList();
					int k = 1;
					foreach (SimpleJson.JsonObject wj2 in okl)
					{
						GameObject wujiangItem2 = NGUITools.AddChild(shopGrid1.gameObject, shopItem);
						// Items are named by their 1-based position so that the djType search
						// below can recover an index from the name.
						wujiangItem2.name = k.ToString();
						ShopGemItem iWujiang2 = wujiangItem2.GetComponent<ShopGemItem>();
						iWujiang2.json = wj2;

						iWujiang2.buyType = "gemShop";
						SimpleJson.JsonObject getObj = (SimpleJson.JsonObject)wj2["get"];
						iWujiang2.iType = ((object)getObj["key"]).ToString();
						++k;
					}

					shopGrid1.repositionNow = true;
					shopPanel.ResetPosition();

					if(!string.IsNullOrEmpty(Shop_Jiuguan.djType))
					{
						foreach(Transform si in shopGrid1.transform)
						{
							string sity = si.GetComponent<ShopGemItem>().iType;
							Debug.LogError("itpye: " +sity);
							if(Shop_Jiuguan.djType == sity)
							{
								
								Shop_Jiuguan.djType = string.Empty;
								// Items 1 and 2 need no scrolling. For index 4 the grid moves up
								// by 20 + 3 * 176 = 548. The return statements leave only this
								// callback.
								int index = System.Convert.ToInt32(si.gameObject.name);
								if(index < 3) return;
								Vector3 okm = shopGrid1.transform.localPosition;
								shopGrid1.transform.localPosition = new Vector3(okm.x, okm.y + 20 + (index - 1) * 176, 0);
								return;
							}
						}
					}
				}
				else {}
			}
		);
	}
	/// <summary>
	/// Repositions the gem grid in place without fetching again.
	/// </summary>
	public void shopGridRefresh()
	{
		shopGrid1.Reposition();
	}
	/// <summary>
	/// Fetches the blue shop once with the same item prefab. These items are not named by index and
	/// are also tagged "gemShop".
	/// </summary>
	void CreatBlueList()
	{
		if (shopGrid2.transform.childCount > 0) return;
		ViewLoading vload = ViewLoading.AddLoad(Find("Container/back_texture1/sprite1", null).gameObject, new Vector3(0, -350, 0));

		NetworkManager.request(
			"player.shopHandler.shop",
		      new SimpleJson.JsonObject() {{"type", "eqShop"}},
			
			delegate(PomeloResponse cb) {
				if (this == null) return;
				if (cb.isOk())
				{
					netFinish = true;
					vload.mStarted = false;
					
					List<SimpleJson.JsonObject> okl = cb.getList();
					foreach (SimpleJson.JsonObject wj2 in okl)
					{
						GameObject wujiangItem2 = NGUITools.AddChild(shopGrid2.gameObject, shopItem);
						ShopGemItem iWujiang2 = wujiangItem2.GetComponent<ShopGemItem>();
						iWujiang2.json = wj2;
						iWujiang2.buyType = "gemShop";

					}

					shopGrid2.repositionNow = true;
					shopPanel.ResetPosition();
					
				}
				else {}
			}
			);
	}
}
