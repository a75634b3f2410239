/*
 * A tabbed activity popup: a column of tab buttons on the left, with one content panel per tab
 * whose data is fetched from the server and built into NGUI grids from prefabs loaded in Awake.
 * Awake caches the panel references, hides the tabs whose server config flags are off, and hides
 * the button column. Start then collects the still-active buttons into trans, opens the tab chosen
 * by the static tableId, and shows the buttons and highlight one frame later. CheckTable is the
 * single tab dispatcher: it hides the other panels, calls the tab's Creat method, and slides the
 * light highlight to the clicked button. Most in-tab clicks go through SendBtnMessage, which
 * switches on the clicked object's name and updates shared state such as purchase flags and day
 * counters.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using SimpleJson;
using System;

public class JingCaiHuoDong:PopupView {

	/// <summary>
	/// Highlight that CheckTable tweens onto the selected tab button. It shares a parent with btns,
	/// which is why CheckTable adds the two local positions together.
	/// </summary>
	private Transform light;
	/// <summary>
	/// Parent of the tab buttons. It holds a UIGrid, and each button is named "btn" plus its tab
	/// index.
	/// </summary>
	private Transform btns;

	private UIScrollView levelPanel;
	private UIGrid levelGrid;
	private GameObject levelItem;

	private UIScrollView leichongPanel;
	private UIGrid leijiGrid;
	private GameObject leijiItem;

	UIScrollView planPanel;
	UIGrid planGrid;
	GameObject planItem;

	UIScrollView yuePanel;
	private UIGrid yuekaGrid;
	private GameObject yuekaItem;
	private Transform sp3;

	UIScrollView yiyuanPanel;
	UIGrid yiyuanGrid;
	GameObject yiyuanBtn;

	private GameObject sp1;
	private GameObject baoziBtn;

	UIScrollView libaoPanel;
	UIGrid libaoGrid;
	private GameObject TkPrefab;

	private UIScrollView xiaofeiPanel;
	private UIGrid xiaofeiGrid;
	private GameObject xiaofeiItem;

	private GameObject LuckPanel;

	private UIScrollView CaipiaoPanel;
	private UIGrid caipiaoGrid;
	private GameObject caipiaoItem;
	private Transform sp9;

	private UIScrollView Vip;
	private UIScrollView vipList;
	private UIGrid vipGrid;
	private UILabel vipLevel;
	private UIButton vipSearch;
	private UIButton vipGet;
	private UITexture VipPic;

	private GameObject liquanPanel;

	TableLoadingPanel loading;

	/// <summary>
	/// Only the tab buttons that were active when Start ran, in child order. MoveBtnGrid uses
	/// positions in this list to pick the scroll value and to fall back when a tab is hidden.
	/// </summary>
	List<GameObject> trans = new List<GameObject>();
	/// <summary>
	/// Scroll value last chosen by MoveBtnGrid. OnReposition reapplies it after the grid resets its
	/// scroll position.
	/// </summary>
	float pbar = 0;

	private int total;
	/// <summary>
	/// Level reward rows keyed by level, each holding the level, state and id as strings. Only the
	/// first row seen for a level is kept.
	/// </summary>
	Dictionary<int,Dictionary<string,string>> DicList = new Dictionary<int,Dictionary<string,string>> ();

	private int PlanNeedVip;
	private int buyPlanNum ;
	/// <summary>
	/// Stays true while the plan grid can be reused. A successful purchase sets it false so that
	/// CreatPlanLevel destroys and rebuilds the rows.
	/// </summary>
	private bool BuyPlanBool = true;

	/// <summary>
	/// Maps a prize key to the word that AddPlanItem puts after the count. Keys that are missing
	/// here give an empty word.
	/// </summary>
	private Hashtable keyDict = new Hashtable {
		{"gem", "元宝"},
		{"gold", "金币"},
		{"stock", "木材"},
		{"fp", "声望"},
	};

	/// <summary>
	/// Set only by CreateHuoDongPanel, which skips creating a new panel while this is non-null.
	/// </summary>
	public static JingCaiHuoDong instance;

	/// <summary>
	/// The purchase popup currently shown. CreatBuyTK opens no second popup while this still refers
	/// to a live object.
	/// </summary>
	private BuyTanKuang buyTk;

	MoveSpritePanel spPanel;

	private int NeedYueka;
	private int currentDay;
	private int maxDay;
	private int yuekaNeedVip;
	List<DropItemModel> yuekaList = new List<DropItemModel>();
	List<DropItemModel> yiyuanList = new List<DropItemModel>();

	/// <summary>
	/// The value -1 means the food page has not been fetched yet, and CreatBaozi only requests
	/// while it holds -1. Otherwise it holds the server state, and eating sets it to 2.
	/// </summary>
	private int baoziState = -1;
	private int baoziFood;

	/// <summary>
	/// Set after CreatLuckTimePanel fills its panel, so that reopening the tab does not request
	/// again. Brefrush clears it to force a reload.
	/// </summary>
	private bool bRefrush = false;

	private bool bshow = true;//锦囊妙计

	private int needGem = 0;
	private EnlistInfo info = new EnlistInfo();

	List<DropItemModel> vipModels = new List<DropItemModel>();
	/// <summary>
	/// Server claim state for the daily vip prize. The value 0 enables the claim button, and 1
	/// shows the claimed text.
	/// </summary>
	private int vipState = -1;

	/// <summary>
	/// Tab index to open on the next Start. OtherCheck resets it to 0, so every later opening
	/// defaults to the first tab.
	/// </summary>
	public static int tableId = 0;

	/// <summary>
	/// The order matters here. AddBtns must read which buttons are active (set by Awake from the
	/// config) before OtherCheck looks up tab positions in trans. PanelRezero hides every content
	/// panel before one is chosen. The button column and highlight, hidden in Awake, are shown only
	/// after one frame has passed.
	/// </summary>
	IEnumerator Start () {
		base.Start ();
		AddBtns ();
		PanelRezero ();
		OtherCheck (tableId);
		Init();
		yield return null;
		btns.gameObject.SetActive (true);
		light.gameObject.SetActive (true);
	}
		
	/// <summary>
	/// 对没有激活的按钮排序
	/// </summary>
	void AddBtns()
	{
		// Records each button whose own active flag is on, so that tabs disabled in Awake are left
		// out of the positions used by MoveBtnGrid.
		foreach(Transform tr in btns)
		{
			if(tr.gameObject.activeSelf)
			{
				trans.Add(tr.gameObject);
			}
		}

		UIGrid grid = btns.GetComponent<UIGrid>();
		grid.Reposition ();
		// The callback is attached after the first Reposition, so it runs on later repositions and
		// reapplies pbar.
		grid.onReposition = OnReposition;
	}

	/// <summary>
	/// Hooks the close button to Btnclose. The handler is added with +=, so each call to Init adds
	/// one more listener.
	/// </summary>
	void Init(){
		if (gameObject != null)
		{
			UIEventListener.Get(Find("Container/mainPanel/close").gameObject).onClick += Btnclose;
		}
	}//init
		
	/// <summary>
	/// Every lookup below uses a fixed hierarchy path inside the prefab. Renaming a child in the
	/// prefab breaks the matching Find, and the calls that follow it then fail with a null
	/// reference.
	/// </summary>
	void Awake () {
		base.Awake ();
		levelPanel = Find<UIScrollView>("Container/mainPanel/level_Panel");
		levelGrid = Find<UIGrid> ("Container/mainPanel/level_Panel/grid");
		levelItem = Resources.Load ("prefab2/common/awardItem") as GameObject;

		leichongPanel = Find<UIScrollView>("Container/mainPanel/leijichongzhi_Panel");
		leijiGrid = Find<UIGrid> ("Container/mainPanel/leijichongzhi_Panel/grid");
		leijiItem = Resources.Load ("prefab2/mainActivity/item_leiji") as GameObject;


		planPanel = Find<UIScrollView>("Container/mainPanel/plan_Panel");
		planGrid = Find<UIGrid>("Container/mainPanel/plan_Panel/grid");
		planItem = Resources.Load("prefab2/mainActivity/planItem") as GameObject;


		yuePanel = Find<UIScrollView> ("Container/mainPanel/yue_Panel");
		sp3 = Find ("Container/mainPanel/yue_Panel/sp3");
		yuekaGrid = Find<UIGrid> ("yuekaPanel/back/backSprite/Grid",sp3);

		yiyuanPanel = Find<UIScrollView> ("Container/mainPanel/yiyuan_Panel");
		yiyuanGrid = Find<UIGrid> ("Texture/bottom/list/grid", yiyuanPanel.transform);
		yiyuanBtn = Find ("Texture/bottom/yiyuanBtn", yiyuanPanel.transform).gameObject;
		// The yiyuan, baozi and caipiao buttons, like the plan and yueka buttons wired later,
		// share SendBtnMessage, which tells them apart only by object name.
		UIEventListener.Get(yiyuanBtn).onClick += SendBtnMessage;

		Vip = Find<UIScrollView> ("Container/mainPanel/Vip_Panel");
		VipPic = Find<UITexture> ("pic", Vip.transform);
		vipGrid = Find<UIGrid> ("bottom/list/grid", Vip.transform);
		vipList = Find<UIScrollView> ("bottom/list", Vip.transform);
		vipLevel = Find<UILabel> ("bottom/vipLabel", Vip.transform);
		vipSearch = Find<UIButton> ("bottom/vipSearch", Vip.transform);
		EventDelegate.Add (vipSearch.onClick, SearchVipTq);
		vipGet = Find<UIButton> ("bottom/vipGet", Vip.transform);

		sp1 = Find ("Container/mainPanel/bg/spts/sp1").gameObject;
		baoziBtn = Find ("Sprite", sp1.transform).gameObject;
		UIEventListener.Get (baoziBtn).onClick += SendBtnMessage;


		libaoPanel = Find<UIScrollView> ("Container/mainPanel/libao_Panel");
		libaoGrid = Find<UIGrid> ("grid",libaoPanel.transform);

		xiaofeiPanel = Find<UIScrollView> ("Container/mainPanel/leijixiaofei_Panel");
		xiaofeiGrid = Find<UIGrid> ("grid", xiaofeiPanel.transform);
		xiaofeiItem = Resources.Load ("prefab2/mainActivity/leijiCost_item") as GameObject;

		LuckPanel = Find ("Container/mainPanel/LuckTime_Panel").gameObject;

		CaipiaoPanel = Find<UIScrollView> ("Container/mainPanel/Caipiao_Panel");
		caipiaoGrid = Find<UIGrid> ("Grid", CaipiaoPanel.transform);
		caipiaoItem = Resources.Load ("prefab2/mainActivity/item_caipiao") as GameObject;
		sp9 = Find ("Container/mainPanel/bg/spts/sp9");
		UIEventListener.Get (Find ("caipiaoGetBtn",sp9).gameObject).onClick += SendBtnMessage;

		liquanPanel = Find ("Container/mainPanel/liquan").gameObject;

		light = Find("Container/mainPanel/bg/Panel/light");

		btns = Find ("Container/mainPanel/bg/Panel/btns");
		// Every tab button, active or not, routes its click to CheckTable, which switches on the
		// button's name.
		foreach (Transform tr in btns) {
			UIEventListener.Get (tr.gameObject).onClick += CheckTable;
		}
			
		ServerCfg.ActivityCfg cfg = ServerCfg.Instance.activity;

		Dictionary<GameObject,bool> dict = new Dictionary<GameObject, bool>{
			{Find ("btn0", btns).gameObject,cfg.sum_pur},	//累计充值
			{Find ("btn6", btns).gameObject,cfg.Gift},		//超值礼包
			{Find ("btn7", btns).gameObject,cfg.sum_use},	//累计消费
			{Find ("btn8", btns).gameObject,cfg.time_enlist},	//时来运转
			{Find ("btn9", btns).gameObject,cfg.lottery},	//抽奖
		};
		// Tabs whose config flag is false are deactivated here. Start's AddBtns then leaves them
		// out of trans, and the grid closes up the gap.
		foreach (KeyValuePair<GameObject,bool> keyPair in dict){
			keyPair.Key.SetActive (keyPair.Value);
		}

		// The column stays hidden until Start has positioned it one frame later.
		btns.gameObject.SetActive (false);

		TkPrefab = Resources.Load ("prefab2/mainActivity/BuyTanKuang") as GameObject;

		ShowLight ();
	}//awake

	/// <summary>
	/// Turns on the small light under a tab when the player has unread items of the matching type.
	/// CheckTable turns each light off again when that tab is opened.
	/// </summary>
	void ShowLight()
	{
		//主线
		if(Player.instance().GetUnread(Player.UnreadMsgType.LevelMission)>0)
			Find ("btn4/light", btns).gameObject.SetActive (true);

		//等级
		if(Player.instance().GetUnread(Player.UnreadMsgType.Levelplan)>0)
			Find ("btn3/light", btns).gameObject.SetActive (true);

		//免费的吃包子
		if(Player.instance().GetUnread(Player.UnreadMsgType.Eat)>0)
			Find ("btn1/light", btns).gameObject.SetActive (true);
		
		//月卡
		if(Player.instance().GetUnread(Player.UnreadMsgType.MonthVip)>0)
			Find ("btn5/light", btns).gameObject.SetActive (true);

		//vip礼物
		if(Player.instance().GetUnread(Player.UnreadMsgType.VipGet)>0)
			Find ("btn10/light", btns).gameObject.SetActive (true);
	}

	/// <summary>
	/// Runs after the tab grid repositions. The scroll view is reset first, and then the stored
	/// pbar is written to the progress bar. A zero pbar is skipped because the reset already leaves
	/// the view at that position.
	/// </summary>
	void OnReposition()
	{
		//位置重置
		Find<UIScrollView>("Container/mainPanel/bg/Panel").ResetPosition ();

		if (pbar != 0) 			
			Find<UIProgressBar>("Container/mainPanel/bg/Panel").value = pbar;

	}

	//打开时点击相关事件，//0开服活动 1主线 2超值礼包 3等级 4关卡 5月卡 6累计 7消费 8时来运转 9抽奖 10 vip
	public void OtherCheck(int idx)
	{
		// Each index from 0 to 10 selects the button "btn" plus that index. Any other value opens
		// nothing, but tableId is still cleared.
		switch (idx) 
		{
		case 0:
			MoveBtnGrid(Find ("btn0", btns).gameObject);
			break;
		case 1:
			MoveBtnGrid(Find ("btn1", btns).gameObject);
			break;
		case 2:
			MoveBtnGrid(Find ("btn2", btns).gameObject);
			break;
		case 3:
			MoveBtnGrid(Find ("btn3", btns).gameObject);
			break;
		case 4:
			MoveBtnGrid(Find ("btn4", btns).gameObject);
			break;
		case 5:
			MoveBtnGrid(Find ("btn5", btns).gameObject);
			break;
		case 6:
			MoveBtnGrid(Find ("btn6", btns).gameObject);
			break;
		case 7:
			MoveBtnGrid(Find ("btn7", btns).gameObject);
			break;
		case 8:
			MoveBtnGrid(Find ("btn8", btns).gameObject);
			break;
		case 9:
			MoveBtnGrid(Find ("btn9", btns).gameObject);
			break;
		case 10:
			MoveBtnGrid(Find ("btn10", btns).gameObject);
			break;
		default:
			break;
		}//switch

		tableId = 0;
	}

	/// <summary>
	/// 移动左侧标签位置
	/// </summary>
	void MoveBtnGrid(GameObject s)
	{
		// A requested tab that is hidden falls back to the first active button. A button that is
		// not found in trans leaves index at 0.
		if (!s.activeSelf && trans.Count > 0)
			s = trans [0];
		int index = 0;
		for (int i = 0; i < trans.Count; i++) 
		{
			if (trans [i] == s)
				index = i;
		}

		//特殊处理“超值礼包列表的位置”
		if (index == 5 || index == 6)
			Find<UIProgressBar>("Container/mainPanel/bg/Panel").value = 0.7f;
		else if (index > 6)
			Find<UIProgressBar>("Container/mainPanel/bg/Panel").value = 1f;
		else
			Find<UIProgressBar>("Container/mainPanel/bg/Panel").value = 0f;

		pbar = Find<UIProgressBar> ("Container/mainPanel/bg/Panel").value;

		// Opens the tab as if it had been clicked, which also moves the highlight.
		CheckTable (s);
	}//moveBtngrid

	//创建等级数据
	void CreateLevelData()
	{
		// Rows already present mean the data was loaded earlier, so a second request is skipped.
		if (levelGrid.transform.childCount > 0)
		{
			return;
		}

		ViewLoading vload = ViewLoading.AddLoad (Find ("Container/mainPanel/bg/spts/sp4").gameObject, new Vector3(0, -225));

		NetworkManager.request ("player.msgHandler.levelPrize", (PomeloResponse res) => {

			// Unity's overloaded equality makes this true once the component has been destroyed.
			// The callback stops here if the popup closed before the response arrived, rather than
			// touching destroyed objects.
			if(this == null){
				return;
			}

			if(res.isOk()){
				vload.mStarted=false;
				JsonObject node = res.getData();
				total = Convert.ToInt32(node["total"]);
				List<object> list = (List<object>)node["list"];
				foreach(object trans in list){
					Dictionary<string,string> dic = new Dictionary<string, string>();

					JsonObject trObj = (JsonObject)trans;

					//奖励
					List<object> prizeList = (List<object>)trObj["prize"];
					//等级
					int index = Convert.ToInt32(trObj["level"]);

					dic.Add("level",trObj["level"].ToString());
					dic.Add("state",trObj["state"].ToString());
					dic.Add("id",trObj["id"].ToString());

					// A duplicate level keeps its first row in DicList, but AddLevelItem below
					// still adds a grid item for it.
					if(!DicList.ContainsKey(index))
						DicList.Add(index, dic);

					AddLevelItem(index,prizeList,Convert.ToInt32(trObj["id"]),Convert.ToInt32(trObj["state"]));
				}//foreach

				// Finds the 1-based position, in DicList's enumeration, of the first row that is
				// claimable (0) or not yet reached (-1). If every row is claimed, line stays 0 and
				// the grid is not moved.
				int tempIndex = 1;
				int line = 0;
				//剔除state == 1 和 -1 的 转换为int（index）
				foreach(KeyValuePair<int,Dictionary<string,string>> pair in DicList)
				{
					int state = Convert.ToInt32(pair.Value["state"]);

					if(state==0 || state==-1){
						line = tempIndex;
						break;
					}

					tempIndex++;
				}//foreach

				levelGrid.Reposition ();

				levelPanel.ResetPosition ();

				Vector3 oldPos = levelGrid.transform.localPosition;

				//设定定位
				if (line> 1)
				{
					Vector3 newPos = new Vector3 (0, oldPos.y + 15 +176 * (line -2), 0);
					levelGrid.transform.localPosition = newPos;
				}
			}//if
		});

	}//CreateLevelData

	/// <summary>
	/// The item is named after its level. The prize list is cast element by element to JsonObject,
	/// so a non-object entry throws InvalidCastException.
	/// </summary>
	void AddLevelItem(int index,List<object> list,int id,int state)
	{
		GameObject obj = NGUITools.AddChild (levelGrid.gameObject, levelItem);
		obj.gameObject.name = index.ToString ();

		List<JsonObject> newList = new List<JsonObject> ();
		list.ForEach ((object js) => {
			newList.Add((JsonObject) js);
		});

		FindLabel ("Label",obj.transform).text = index.ToString();
		obj.transform.FindChild("PrizeGrid").GetComponent<AwardGridScript> ().list = newList;
		obj.transform.FindChild ("PrizeGrid").GetComponent<AwardGridScript> ().id = id;
		obj.transform.FindChild ("PrizeGrid").GetComponent<AwardGridScript> ().state = state;	//0 可领取 -1 还没到等级 1领取完成
	}//addItem

	/// <summary>
	/// Builds the leiji panel once; a populated grid skips both the texture load and the request.
	/// </summary>
	void CreatLeijiChongz()
	{
		if (leijiGrid.transform.childCount > 0)
			return;
		
		//图片
		GeneralTextureManager.getTexture ("4000_2", "png", false, (Texture2D texture) =>
			{
				if(this==null){
					return;
				}
				// The texture callback checks that the popup is still alive before it assigns the
				// texture to the sp0 back image.
				Find<UITexture> ("Container/mainPanel/bg/spts/sp0/back").mainTexture = texture;
			});

		ViewLoading vload = ViewLoading.AddLoad (Find ("Container/mainPanel/bg/spts/sp0").gameObject, new Vector3 (-143,-203));

		NetworkManager.request ("player.playerHandler.sumPurPrizeList", (PomeloResponse cb) => {
			if(this==null){
				return;
			}
			if(cb.isOk()){
				vload.mStarted = false;
				JsonObject data = cb.getData();

				//描述
				Find<UILabel> ("Container/mainPanel/bg/spts/sp0/time").text = data["note"].ToString();

				List<object> list = (List<object>)data["list"];

				foreach(object obj in list)
				{
					JsonObject json = (JsonObject)obj;

					AddleijiItem(json);
				}
				leijiGrid.Reposition();

				leichongPanel.ResetPosition();
			}
		});
	}//CreatLeijiChongz

	/// <summary>
	/// The square-bracket codes in the text are NGUI colour tags, and [-] ends a colour. A state of
	/// 0 shows the active "btn" button; any other state shows "btnDown" instead.
	/// </summary>
	void AddleijiItem(JsonObject json)
	{
		GameObject obj = NGUITools.AddChild (leijiGrid.gameObject, leijiItem);

		Find<UILabel> ("label", obj.transform).text = string.Format("[116787]再充[ab3e3e] {0} [-] 元即送",json ["left"].ToString ());

		if (Convert.ToInt32 (json["state"]) == 0) 
		{
			Find ("btnDown", obj.transform).gameObject.SetActive (false);
			Find ("btn", obj.transform).gameObject.SetActive (true);
		} 
		else 
		{
			Find ("btnDown", obj.transform).gameObject.SetActive (true);
			Find ("btn", obj.transform).gameObject.SetActive (false);
		}

		string pic = json["pic"].ToString ();

		if (json.ContainsKey ("prize")) {

			List<object> items = (List<object>)json["prize"];

			foreach (object o in items) {
				JsonObject item = (JsonObject)o;
				DropItemModel model = new DropItemModel (item);
				// Each prize icon gets drag forwarding so that dragging it scrolls the list. Its
				// depth of 20 keeps it drawn above the row background.
				DropItem d = DropItem.Create (Find ("grid", obj.transform).gameObject, model, new Vector2 (), new Vector2 ());
				d.GetComponent<UIWidget> ().depth = 20;
				d.armyType_enabled = false;
				d.gameObject.AddComponent<UIDragScrollView> ();
				d.labelColor = "78523a";
				d.labelSize = 17;
			}
		}//if
				
		// The row's button leads to the shop instead of claiming a reward here.
		EventDelegate.Add (Find<UIButton> ("btn", obj.transform).onClick, ChangeToShop);
	}//AddleijiItem

	/// <summary>
	/// With rows present, the grid is reused unless a purchase set BuyPlanBool false. In that case
	/// the old rows are destroyed (Unity removes them at the end of the frame) and the list is
	/// fetched again.
	/// </summary>
	void CreatPlanLevel()
	{
		if (planGrid.transform.childCount > 0) 
		{
			if (BuyPlanBool)
				return;
			else 
			{
				foreach(Transform tr in planGrid.transform)
				{
					Destroy(tr.gameObject);	
				}//foreach

				BuyPlanBool = true;
			}
		}

		NetworkManager.request ("player.msgHandler.growPrize", (PomeloResponse cb) => {
			if(this==null){
				return;
			}
			if(cb.isOk())
			{
				JsonObject temobj = cb.getData();

				Find<UILabel> ("Container/mainPanel/plan_Panel/sp2/needNum/num").text = temobj ["buyGem"].ToString ();

				//需要VIP等级
				PlanNeedVip = Convert.ToInt32(temobj["need_vip"]);
				//需要元宝
				buyPlanNum = Convert.ToInt32(temobj["buyGem"]);
				int state = Convert.ToInt32(temobj["state"]);

				// Any state other than 0 marks the plan as already bought: the buy button is
				// disabled and relabelled, and the sp2 purchase box is hidden.
				if(state!=0)
				{
					Find<UIButton>("Container/mainPanel/plan_Panel/sp2/btn2").isEnabled = false;
					Find<UILabel>("Container/mainPanel/plan_Panel/sp2/btn2/Label").text = "已购买";
					Find("Container/mainPanel/plan_Panel/sp2").gameObject.SetActive(false);
				}

				//购买
				UIEventListener.Get (Find ("Container/mainPanel/plan_Panel/sp2/btn2").gameObject).onClick += SendBtnMessage;
				//充值
				UIEventListener.Get (Find ("Container/mainPanel/plan_Panel/sp2/btn1").gameObject).onClick += SendBtnMessage;

				List<object> list = (List<object>)temobj ["list"];

				// line starts at 1 and counts up once for each claimed row (state 1). With 3
				// claimed rows, line becomes 4 and the grid shifts by 170 * 2 = 340. With 0 or 1
				// claimed rows, the shift is none or zero.
				int tempIndex = 0;
				int line = 1;

				foreach (object obj in list) {
					JsonObject json = (JsonObject)obj;

					int state1 = Convert.ToInt32(json ["state"]);

					if(state1==1)
					{
						line+=1;
					}
						
					AddPlanItem (json);
				}//foreach

				planGrid.Reposition ();

				planPanel.ResetPosition ();

				tempIndex = line;

				Vector3 oldPos = planGrid.transform.localPosition;

				//设定定位
				if (tempIndex> 1)
				{
					Vector3 newPos = new Vector3 (0, oldPos.y + 170 * (tempIndex -2), 0);
					planGrid.transform.localPosition = newPos;
				}
			}//if
		});
	}//CreatPlanLevel

	/// <summary>
	/// Only the first prize of each level is shown. Its key chooses the icon sprite and the word
	/// from keyDict, and cnt gives the amount.
	/// </summary>
	void AddPlanItem(JsonObject json)
	{
		GameObject obj = NGUITools.AddChild (planGrid.gameObject, planItem);
		obj.name = json["level"].ToString();

		JsonObject prizeObj = (json["prize"] as List<object>)[0] as JsonObject;

		string key = prizeObj ["key"].ToString ();
		string spriteName = GameItemTools.getItemSpriteName (GameItemTools.getItemType (key));
		Find<UISprite>("backSprite/pic",obj.transform).spriteName = spriteName;
		Find<UILabel>("backSprite/Label",obj.transform).text = string.Format("x{0}",prizeObj["cnt"].ToString());

		string keyLabel = string.Empty;
		if (keyDict.ContainsKey (key))
			keyLabel = keyDict [key].ToString ();
		Find<UILabel>("name_label",obj.transform).text = string.Format("{0}级成长基金", Convert.ToInt32(json["level"]));
		Find<UILabel>("labelSprite/Label",obj.transform).text = string.Format("达到{0}级可以领取{1}{2}", Convert.ToInt32(json["level"]), Convert.ToInt32(prizeObj["cnt"]), keyLabel);

		int state = Convert.ToInt32 (json ["state"]);

		//0可领取 －1不可领 1已领取
		switch (state) 
		{
		case 1:
			Find ("getBtn", obj.transform).gameObject.SetActive (false);
			Find ("getDown", obj.transform).gameObject.SetActive (true);
			break;
		case 0:
			Find<UIButton> ("getBtn", obj.transform).isEnabled = true;
			Find ("getBtn", obj.transform).gameObject.SetActive (true);
			Find ("getDown", obj.transform).gameObject.SetActive (false);
			break;
		case -1:
			Find<UIButton> ("getBtn", obj.transform).isEnabled = false;
			Find ("getBtn", obj.transform).gameObject.SetActive (true);
			Find ("getDown", obj.transform).gameObject.SetActive (false);
			break;
		default:
			break;
		}//switch
				
		// The row id is stored on the listener, and SendBtnMessage reads it back when fetching the
		// prize.
		UIEventListener.Get (Find ("getBtn", obj.transform).gameObject).parameter = Convert.ToInt32 (json ["id"]);
		UIEventListener.Get (Find ("getBtn", obj.transform).gameObject).onClick += SendBtnMessage;
	}

	/// <summary>
	/// Plan rows, the plan buy and charge buttons, the yueka button, and the yiyuan, baozi and
	/// caipiao buttons all call this. Each case is chosen by the clicked object's name, so a
	/// renamed prefab child stops working here.
	/// </summary>
	void SendBtnMessage(GameObject s)
	{
		switch (s.name) 
		{
		case "getBtn":		//领取成长基金
			{
				// Reads the plan row id that AddPlanItem stored on this button.
				int id = (int)UIEventListener.Get (s).parameter;
				
				NetworkManager.request ("player.msgHandler.fetchPrize", new JsonObject { { "id", id } }, (PomeloResponse obj) => {
					if(this==null){
						return;
					}
					if (obj.isOk ()) {
						// On success, the stamp next to the button is shown, the prize icon flies
						// off, and the button is hidden so the reward cannot be claimed twice.
						GameObject predown = s.transform.parent.FindChild("getDown").gameObject;
						MoveSpritePanel.GetDown(predown,0.2f,2.5f);
						JiJinMove(s);
						s.SetActive (false);
					}
				});
			}
			break;

		case "btn1":		//vip立即充值
			ChangeToShop ();
			break;

		case "btn2":		//成长计划购买
			// The vip level and gem balance are checked locally before any request. A shortfall
			// shows a message, or the gem tip with the needed amount, and sends nothing.
			if (Player.instance().vip < PlanNeedVip) 
			{
				MessageBox.alert (string.Format ("Vip等级不足{0}级，不能购买", PlanNeedVip), 1.5f);
				return;
			}

			if (Player.instance ().gem >= buyPlanNum) {
				NetworkManager.request ("player.shopHandler.buyGrow", (PomeloResponse obj) => {
					if(this==null){
						return;
					}
					if (obj.isOk ()) {
						CreatBuyTK (2);
						// Marks the cached rows as stale and rebuilds them, so the bought state
						// and claim buttons reflect the purchase.
						BuyPlanBool = false;
						CreatPlanLevel ();	//如果买下来后就刷新界面
					}
					else{
						
					}
				});
			}
			else
			{
				MessageBox.GemTips(buyPlanNum);
			}
			
			break;
		case "yueBtn":
			// The button is disabled straight away so repeated taps cannot send duplicate
			// requests. Each early exit and failure path below turns it back on.
			s.GetComponent<UIButton> ().isEnabled = false;
			// The state was stored by CreatYuekaData: 0 means not bought, 1 means claimable, 2
			// means already claimed.
			int state = (int)UIEventListener.Get (s).parameter;
			switch(state)
			{
			case 0:		//未购买
				if (Player.instance().vip < yuekaNeedVip) 
				{
					MessageBox.alert (string.Format ("Vip等级不足{0}级，不能购买", yuekaNeedVip), 1.5f);
					s.GetComponent<UIButton> ().isEnabled = true;
					return;
				}
				if (Player.instance ().gem >= NeedYueka) 
				{
					NetworkManager.request ("player.shopHandler.vipBuy", (PomeloResponse obj) => {
						if(this==null){
							s.GetComponent<UIButton> ().isEnabled = true;
							return;
						}
						if (obj.isOk ()) {
							CreatBuyTK (1);
							s.GetComponent<UIButton>().isEnabled = true;
							Find<UILabel> ("yueBtn/Label", sp3).text = "领 取";
							Find<UIButton>("yueBtn",sp3).isEnabled = true;
							Find ("needNum", sp3).gameObject.SetActive (false);
							// The day label is refreshed from the stored counters. The parameter
							// becomes 1 so that the next click claims, and onClick is assigned
							// rather than added so only one handler stays attached.
							Find<UILabel>("yuekaPanel/leftday/num",sp3).text = string.Format("{0} / {1}",currentDay,maxDay);
							UIEventListener.Get (Find ("yueBtn", sp3).gameObject).parameter = 1;
							UIEventListener.Get (Find ("yueBtn", sp3).gameObject).onClick = SendBtnMessage;
						} else {
							MessageBox.alert (obj.getErr (), 1.0f);
							s.GetComponent<UIButton> ().isEnabled = true;
						}
					});
				}
				else
				{
					s.GetComponent<UIButton> ().isEnabled = true;
					MessageBox.GemTips(NeedYueka);
				}
				break;

			case 2:		//已领取

				break;
			case 1:		//可领取
				NetworkManager.request ("player.shopHandler.vipFetch", (PomeloResponse obj) => {
					if(this==null){
						s.GetComponent<UIButton> ().isEnabled = true;
						return;
					}
					if (obj.isOk ()) {

						SuccessPanel sp = Util.CreateView<SuccessPanel> ();
						sp.models = yuekaList;
						sp.Show (View.AnimatorType.Scale);

						s.GetComponent<UIButton> ().isEnabled = true;
						Find<UILabel> ("yueBtn/Label", sp3).text = "已领取";
						Find<UIButton> ("yueBtn", sp3).isEnabled = false;
						PlayMove (s);

						// The shown remaining days drop by one after a claim; for example, left 10
						// of 30 shows "9 / 30". When currentDay is already 0 the label is not
						// changed and the button is enabled again.
						if (currentDay > 0) {
							Find<UILabel> ("yuekaPanel/leftday/num", sp3).text = string.Format ("{0} / {1}", currentDay - 1, maxDay);
						} else {
							s.GetComponent<UIButton> ().isEnabled = true;
						}
					} else {
						MessageBox.alert (obj.getErr (), 1.0f);
						s.GetComponent<UIButton> ().isEnabled = true;
					}
				});
				break;
			default:
				break;
			}
			break;
		case "yiyuanBtn":
			// An overlay blocks input while the order is created and paid. It is hidden after the
			// SDK reports back and also on a request error.
			Find ("purchaseLoading").gameObject.SetActive (true);
			NetworkManager.request ("player.shopHandler.buyOneYuan", (PomeloResponse cb) => {
				if(this==null){
					return;
				}
				if(cb.isOk()){
					JsonObject node = cb.getData<JsonObject>();
					GameApplication.instance.sdkApadter.SdkPay(node, (string str) => {
						// The SDK callback signals success only with the exact string "true". Any
						// other value counts as a failed payment.
						if(str != "true")
						{
							MessageBox.alert("支付失败，请重试！", 2f);
						}
						else
						{
							SuccessPanel sp = Util.CreateView<SuccessPanel> ();
							sp.models = yiyuanList;
							sp.Show (View.AnimatorType.Scale);
						}
						Find ("purchaseLoading").gameObject.SetActive (false);
					});
				}
				else{
					MessageBox.alert("发生错误", 1.0f);
					Find ("purchaseLoading").gameObject.SetActive (false);
				}
			});
			break;
		case "Sprite"://打开吃包子menu
			// State 0 means the event has not started, so no request is sent. Other states reach
			// the server, which decides whether eating is allowed.
			if(baoziState == 0)
			{
				MessageBox.alert ("活动未开始，，请稍等片刻",1.0f);
				return;
			}

			NetworkManager.request ("player.playerHandler.eatFood", (PomeloResponse cb) => {
				if(this==null){
					return;
				}
				if(cb.isOk())
				{
					Find("Spback",sp1.transform).gameObject.SetActive(false);
					Find("kuaichi",sp1.transform).gameObject.SetActive(false);
					string tx = string.Format("恭喜您获得{0}点粮草",baoziFood);
					BaoziAnimation(Find("Sprite",sp1.transform).gameObject);
					MessageBox.alert(tx,1.0f);
					// Setting state 2 matches the finished state that CreatBaozi uses to hide the
					// food sprites.
					baoziState = 2;
				}
				else{
					
				}
			});
			break;
		case "caipiaoGetBtn":
			// The lottery button is disabled while the number is requested and is enabled again
			// whether or not the request succeeds.
			s.GetComponent<UIButton> ().isEnabled = false;
			NetworkManager.request ("player.msgHandler.lotteryNum", (PomeloResponse obj) => {
				if (obj.isOk ()) {
					JsonObject json = obj.getData ();
					DuiJiang dj = Util.CreateView<DuiJiang> ();
					dj.tips = string.Format ("[543b18]您的兑奖号是:[ab3e3e] {0}[-]\n今晚9点准时开奖!", json ["number"].ToString ());
					dj.Show (View.AnimatorType.Scale);
				} else {
					MessageBox.alert (obj.getErr (), 1.0f);
				}
				s.GetComponent<UIButton>().isEnabled = true;
			});
			break;
		default:
			break;
		}//switch
	}//SendBtnMessage
		
	/// <summary>
	/// Instantiates the purchase popup and sets its icon and text by kind: 1 for the yueka purchase
	/// and 2 for the plan purchase. Kind 3 also hides the second label and resizes the first to two
	/// lines. Any other value shows the popup with the prefab's own text.
	/// </summary>
	void CreatBuyTK(int i)
	{
		if (buyTk != null)
			return;
		
		GameObject go = NGUITools.AddChild (gameObject, TkPrefab);
		buyTk = go.GetComponent<BuyTanKuang> ();

		switch (i) 
		{
		case 1:
			Find<UISprite> ("Container/bg/back/icon", go.transform).spriteName = "icon_lock_10";
			Find<UILabel> ("Container/bg/back/Label1",go.transform).text = string.Format("恭喜您获得月卡!");
			Find<UILabel> ("Container/bg/back/Label2",go.transform).text = string.Format("[ffe743]30天内每日都可以\n领取奖励哦![-]");
			break;
		case 2:
			Find<UISprite> ("Container/bg/back/icon", go.transform).spriteName = "icon_lock_09";
			Find<UILabel> ("Container/bg/back/Label1",go.transform).text = string.Format("成功购买成长计划!");
			Find<UILabel> ("Container/bg/back/Label2",go.transform).text = string.Format("[ffe743]总计可返还[-][ff8383]4888[-][ffe743]元宝![-]");
			break;
		case 3:
			Find<UISprite> ("Container/bg/back/icon", go.transform).spriteName = "icon_lock_11";
			Find<UILabel> ("Container/bg/back/Label1",go.transform).text = string.Format("恭喜您获得\n超值大礼包哦!!");
			Find<UILabel> ("Container/bg/back/Label1",go.transform).maxLineCount = 2;
			Find<UILabel> ("Container/bg/back/Label1",go.transform).height = 80;
			Find ("Container/bg/back/Label1",go.transform).localPosition = new Vector3(76,3,0);
			Find ("Container/bg/back/Label2",go.transform).gameObject.SetActive(false);
			break;
		default:
			break;
		}
		buyTk.Show (View.AnimatorType.Scale);
	}//createBuytank

	/// <summary>
	/// Adds three tweens to the clicked sprite: a move toward sp1's "widget" over 5 seconds, a fade
	/// from 1 to 0 over 1 second, and a shrink to 0.3 scale over 1 second.
	/// </summary>
	void BaoziAnimation(GameObject obj)
	{
		TweenTransform tt = obj.AddComponent<TweenTransform> ();
		TweenAlpha ta = obj.AddComponent<TweenAlpha> ();
		TweenScale ts = obj.AddComponent<TweenScale> ();
		tt.from = obj.transform;
		tt.to = Find ("widget", sp1.transform);
		tt.duration = 5.0f;

		ta.from = 1.0f;
		ta.to = 0.0f;
		ta.duration = 1.0f;

		ts.from = new Vector3(1.0f,1.0f,1.0f);
		ts.to = new Vector3(0.3f,0.3f,0.3f);
		ts.duration = 1.0f;

		tt.Play ();
	}

	/// <summary>
	/// Creates the MoveSpritePanel under the application root the first time it is needed. Every
	/// icon in the yueka prize grid is then passed to MoveSpritePanel.instance to fly away.
	/// </summary>
	void PlayMove(GameObject s)
	{
		if (spPanel == null) {
			GameObject go = NGUITools.AddChild (GameApplication.instance.gameObject,Resources.Load ("prefab2/guide/MoveSpritePanel") as GameObject);
			spPanel = go.GetComponent<MoveSpritePanel>();
		}

		GameObject predown = s.transform.parent.FindChild ("yuekaPanel/back/backSprite/Grid").gameObject;

		foreach (Transform tr in predown.transform) {
			GameObject go = Find ("border/icon",tr).gameObject;
			string spriteName = go.GetComponent<UISprite> ().spriteName;
			MoveSpritePanel.instance.PlayAnimationMove (go,spriteName);
		}//预制体
	}//playMove

	/// <summary>
	/// Does the same as PlayMove, but flies only the single prize picture of a plan row.
	/// </summary>
	void JiJinMove(GameObject s)
	{
		if (spPanel == null) {
			GameObject go = NGUITools.AddChild (GameApplication.instance.gameObject,Resources.Load ("prefab2/guide/MoveSpritePanel") as GameObject);
			spPanel = go.GetComponent<MoveSpritePanel>();
		}

		GameObject predown = s.transform.parent.FindChild ("backSprite/pic").gameObject;
		string spriteName = predown.GetComponent<UISprite> ().spriteName;
		MoveSpritePanel.instance.PlayAnimationMove (predown,spriteName);

	}

	/// <summary>
	/// Unlike the other tabs, the yueka tab is rebuilt on every opening: the old prize items are
	/// destroyed and the data is fetched again.
	/// </summary>
	void CreatYuekaData()
	{
		if (yuekaGrid.transform.childCount > 0)
		{
			foreach(Transform tr in yuekaGrid.transform)
			{
				Destroy(tr.gameObject);	
			}//foreach
		}

		NetworkManager.request ("player.shopHandler.vip", (PomeloResponse cb) => {
			if(this==null){
				return;
			}
			if(cb.isOk())
			{
				JsonObject obj = cb.getData();

				//需要VIP等级
				yuekaNeedVip = Convert.ToInt32(obj["need_vip"]);
				Find<UILabel> ("needNum/num", sp3).text = obj["gem"].ToString ();

				//需要消耗
				NeedYueka =  Convert.ToInt32(obj["gem"]);

				// left and day are kept in fields because the buy and claim handlers rewrite the
				// day label later without another request.
				currentDay = Convert.ToInt32(obj["left"]);

				maxDay = Convert.ToInt32 (obj ["day"]);

				Find<UILabel>("yuekaPanel/leftday/num",sp3).text = string.Format("{0} / {1}",Convert.ToInt32(obj["left"]),Convert.ToInt32(obj["day"]));

				int state = Convert.ToInt32(obj["state"]);

				switch(state)
				{
				case 1:
					Find<UILabel> ("yueBtn/Label", sp3).text = "领 取";
					Find<UIButton>("yueBtn",sp3).isEnabled = true;
					Find ("needNum", sp3).gameObject.SetActive (false);
					break;
				case 2:
					Find<UILabel> ("yueBtn/Label", sp3).text = "已领取";
					Find<UIButton>("yueBtn",sp3).isEnabled = false;
					Find ("needNum", sp3).gameObject.SetActive (false);
					break;
				case 0:
					Find<UILabel>("yueBtn/Label", sp3).text = "立即购买";
					Find<UIButton>("yueBtn",sp3).isEnabled = true;
					Find ("needNum", sp3).gameObject.SetActive (true);
					break;
				default:
					break;
				}//switch

				// The state goes on the button for SendBtnMessage to read. Assigning onClick
				// replaces earlier handlers, so opening the tab again does not stack them.
				UIEventListener.Get (Find ("yueBtn", sp3).gameObject).parameter = state;

				UIEventListener.Get (Find ("yueBtn", sp3).gameObject).onClick = SendBtnMessage;

				List<object> prizeList = (List<object>)obj["prize"];

				// yuekaList is cleared before filling, so the SuccessPanel shown after a claim
				// lists only the current prizes.
				yuekaList.Clear();
				foreach(object o in prizeList)
				{
					JsonObject temp = (JsonObject)o;
					DropItemModel model = new DropItemModel(temp);
					yuekaList.Add(model);
					AddYuekaItem(model);
				}
				yuekaGrid.Reposition();
				yuePanel.ResetPosition();
			}//if
		});
	}//CreatYuekaData

	/// <summary>
	/// Depth 30 draws the prize above the yueka panel background.
	/// </summary>
	void AddYuekaItem(DropItemModel prize)
	{
		DropItem d = DropItem.Create(yuekaGrid.gameObject,prize, new Vector2(),new Vector2());
		d.depth = 30;
	}//AddYuekaItem

	/// <summary>
	/// Fills the yiyuan prize grid once. Each model is also kept in yiyuanList so that a successful
	/// payment can show the same prizes.
	/// </summary>
	void CreatOneYuan()
	{
		if (yiyuanGrid.transform.childCount > 0)
			return;

		NetworkManager.request ("player.shopHandler.oneYuan", (PomeloResponse cb) => {
			if(this==null){
				return;
			}
			if(cb.isOk()){
				JsonObject obj = cb.getData();

				List<object> prizeList = (List<object>)obj["prize"];
				foreach(object o in prizeList)
				{
					JsonObject temp = (JsonObject)o;
					DropItemModel model = new DropItemModel(temp);
					yiyuanList.Add(model);
					createYiyuanItem(model);
				}
				yiyuanGrid.Reposition ();
			}//if
		});
	}//CreatOneYuan

	void createYiyuanItem(DropItemModel prize)
	{
		DropItem d = DropItem.Create(yiyuanGrid.gameObject,prize, new Vector2(),new Vector2());
		d.depth = 30;
	}//createYiyuanItem

	/// <summary>
	/// Fetches the food page only while baoziState is still -1. Its state decides whether the food
	/// sprite and its two helper objects are shown, and its food amount is kept for the message
	/// after eating.
	/// </summary>
	void CreatBaozi()
	{
		if (baoziState != -1)
			return;

		NetworkManager.request ("player.playerHandler.foodPage", (PomeloResponse cb) => {
			if(this==null){
				return;
			}
			if(cb.isOk()){
				JsonObject obj = cb.getData();
				baoziState = Convert.ToInt32(obj["state"]);
				baoziFood = Convert.ToInt32(obj["food"]);
				switch(baoziState)
				{
				case 0://未开始
					Find("Sprite",sp1.transform).gameObject.SetActive(false);
					Find("Spback",sp1.transform).gameObject.SetActive(false);
					Find("kuaichi",sp1.transform).gameObject.SetActive(false);
					break;
				case 1://开始
					Find("Sprite",sp1.transform).gameObject.SetActive(true);
					Find("Spback",sp1.transform).gameObject.SetActive(true);
					Find("kuaichi",sp1.transform).gameObject.SetActive(true);
					break;
				case 2://完成
					Find("Sprite",sp1.transform).gameObject.SetActive(false);
					Find("Spback",sp1.transform).gameObject.SetActive(false);
					Find("kuaichi",sp1.transform).gameObject.SetActive(false);
					break;
				default:
					break;
				}
			}
			else{
				
			}
		});
	}//CreatBaozi

	/// <summary>
	/// Built once per popup. The spinner is placed at (0, -480) on the main panel and its flag is
	/// cleared when the response succeeds.
	/// </summary>
	void CreatCostPanel()
	{
		if (xiaofeiGrid.transform.childCount > 0)
			return;

		ViewLoading vload = ViewLoading.AddLoad (Find ("Container/mainPanel").gameObject, new Vector3(0f, -480));

		NetworkManager.request ("player.playerHandler.sumUsedMoneyPrize", (PomeloResponse cb) => {
			if(cb.isOk()){
				JsonObject obj = cb.getData();

				vload.mStarted = false;
				// The player's total spending is read once and passed to each row as the progress
				// numerator.
				int cost = Convert.ToInt32(obj["myUsed"]);

				//时间描述
				Find<UILabel> ("Container/mainPanel/bg/spts/sp7/time/num").text = obj["note"].ToString();

				GeneralTextureManager.getTexture (obj["pic"].ToString(),"png",false,(Texture2D texture) =>
					{
						if(this==null){
							return;
						}
						Find<UITexture>("Container/mainPanel/bg/spts/sp7").mainTexture = texture;
					});

				List<object> prizeList = (List<object>)obj["list"];
				foreach(object o in prizeList)
				{
					JsonObject temp = (JsonObject)o;
					AddCostItem(temp,cost);
				}
				// repositionNow lets the grid lay out on its next update rather than immediately.
				xiaofeiGrid.repositionNow = true;
				xiaofeiPanel.ResetPosition ();
			}
		});
	}//CreatCostPanel

	/// <summary>
	/// Shows progress as spent over target; for example, 350 spent toward 1000 shows "350 / 1000".
	/// State 0 keeps the claim button visible but disabled, 1 enables it, and any other value shows
	/// the getDown stamp.
	/// </summary>
	void AddCostItem(JsonObject json,int cost)
	{
		GameObject obj = NGUITools.AddChild (xiaofeiGrid.gameObject, xiaofeiItem);
		Find<UILabel> ("tip1",obj.transform).text = string.Format("累积消费满{0}元宝,即可获得以下奖励",Convert.ToInt32(json["money"]));
		Find<UILabel> ("tip2",obj.transform).text = string.Format("{0} / {1}",cost,Convert.ToInt32(json["money"]));

		if (Convert.ToInt32 (json ["state"]) == 0) {
			Find ("getDown", obj.transform).gameObject.SetActive (false);
			Find<UIButton> ("btnGet", obj.transform).isEnabled = false;
		} 
		else if(Convert.ToInt32(json ["state"])==1) {
			Find ("getDown", obj.transform).gameObject.SetActive (false);
			Find ("btnGet", obj.transform).gameObject.SetActive (true);
		}
		else{
			Find ("getDown", obj.transform).gameObject.SetActive (true);
			Find ("btnGet", obj.transform).gameObject.SetActive (false);
		}

		if (json.ContainsKey("prize")) {
			List<object> prizeList = (List<object>)json ["prize"];
			foreach (object o in prizeList) {
				JsonObject p = (JsonObject)o;

				DropItemModel item = new DropItemModel(p);

				DropItem d = DropItem.Create(Find("Grid",obj.transform).gameObject,item, new Vector2(), new Vector2());
				d.labelColor = "78523a";
				d.armyType_enabled = false;
				d.GetComponent<UIWidget> ().depth = 20;
				d.gameObject.AddComponent<UIDragScrollView> ();
			}
		}//if

		// The reward idx is stored on the button, and onClick is assigned so that each row has
		// exactly one handler.
		UIEventListener.Get (Find ("btnGet",obj.transform).gameObject).parameter = Convert.ToInt32(json ["idx"]);
		UIEventListener.Get (Find ("btnGet",obj.transform).gameObject).onClick = getCostRewad;
	}//AddCostItem

	/// <summary>
	/// The button stays disabled during the request. On success it is hidden, the stamp is shown,
	/// and each prize icon flies off. It is enabled again at the end, which matters only when the
	/// request failed.
	/// </summary>
	void getCostRewad(GameObject s)
	{
		s.GetComponent<UIButton> ().isEnabled = false;
		int i = (int)UIEventListener.Get (s).parameter;

		NetworkManager.request ("player.playerHandler.doUsedMoneyPrize", new JsonObject { { "idx", i } }, (PomeloResponse cb) => {
			if(cb.isOk())
			{
				GameObject predown = s.transform.parent.FindChild("getDown").gameObject;
				s.SetActive(false);
				MoveSpritePanel.GetDown(predown,0.2f,2.5f);

				Transform tr1 = s.transform.parent.FindChild("Grid");
				foreach(Transform t in tr1)
				{
					//最后一次返回时t == tr1 主要因为给物体添加了Grid组件
					Transform t1 = Find ("border/icon",t);

					// Children without a border/icon child have no sprite to fly and are skipped.
					if(t1 == null)
					{
					}
					else
					{
						GameObject go = t1.gameObject;
						string spriteName = go.GetComponent<UISprite> ().spriteName;
						MoveSpritePanel.instance.PlayAnimationMove (go, spriteName);
					}
				}//foreach
			}
			else{
				
			}
			s.GetComponent<UIButton> ().isEnabled = true;
		});
	}//getCostRewad

	/// <summary>
	/// Gives each direct child of parent drag forwarding and an 88 by 110 box collider, so touches
	/// on the children scroll the enclosing view.
	/// </summary>
	void AddScrollview(GameObject parent)
	{
		foreach (Transform trans in parent.transform) 
		{
			trans.gameObject.AddComponent<UIDragScrollView> ();
			BoxCollider box = trans.gameObject.AddComponent<BoxCollider> ();
			box.size = new Vector3 (88, 110,0);
		}
	}

	//时来运转
	void CreatLuckTimePanel()
	{
		// Skipped while bRefrush is true, which means the panel was already filled and no Brefrush
		// reload is pending.
		if (bRefrush)
			return;

		NetworkManager.request ("player.generalHandler.timeIndex", (PomeloResponse cb) => {
			if (cb.isOk ()) {
				JsonObject json = cb.getData ();

				Find<UILabel> ("titleBack/tips/wuli",LuckPanel.transform).text = json ["wuli"].ToString();
				Find<UILabel> ("titleBack/tips/zhili",LuckPanel.transform).text = json ["zhili"].ToString();
				Find<UILabel> ("titleBack/tips/tipo",LuckPanel.transform).text = json ["tipo"].ToString();
				Find<UILabel> ("titleBack/tips/powerBg/power",LuckPanel.transform).text = json["max_power"].ToString();
				Find<UILabel> ("titleBack/tips/country/name",LuckPanel.transform).text = json["name"].ToString();
				// The country number picks a flag sprite through CountryName. Numbers outside 0 to
				// 3 give an empty sprite name.
				Find<UISprite> ("titleBack/tips/country",LuckPanel.transform).spriteName = CountryName(Convert.ToInt32(json["country"]));

				// The prize picture URL is stored on the description button for ShowLuckSm to read
				// when it is clicked.
				UIEventListener.Get (Find ("titleBack/shuomingBtn",LuckPanel.transform).gameObject).parameter = json["prize_pic"].ToString ();
				UIEventListener.Get (Find ("titleBack/shuomingBtn",LuckPanel.transform).gameObject).onClick += ShowLuckSm;

				GeneralTextureManager.getTexture (json ["pic"].ToString (), "png", false, (Texture2D texture) => {
					Find<UITexture> ("titleBack/pic",LuckPanel.transform).mainTexture = texture;
				});
						
				Find<UILabel> ("bottom/ActivityTime/Label",LuckPanel.transform).text = json ["note"].ToString ();
				Find<UILabel> ("bottom/lastTime/num",LuckPanel.transform).text = Util.TimeSpanToStr (Convert.ToInt32 (json ["left_time"]));
				Find<UILabel> ("bottom/Label3",LuckPanel.transform).text = Convert.ToString (json ["prize_note"]);
				Find<UILabel> ("bottom/Label1",LuckPanel.transform).text = string.Format("[58edff]再招[ffffff]{0}[-]次后,下次招将必得[f390ff]紫将![-]", json ["left_cnt"].ToString ());
				Find<UILabel> ("bottom/Label2",LuckPanel.transform).text = string.Format ("排名: [5dff51] {0}   [-]积分: [fff04c] {1}[-]   元宝:  [fff04c]{2} [-]", json ["my_rank"].ToString (), json ["score"].ToString (), json ["gem"].ToString ());
				Find<UILabel> ("bottom/need/num",LuckPanel.transform).text = json ["cost"].ToString ();

				// The cost is kept so that BuyGeneral can check the gem balance before sending a
				// request.
				needGem = Convert.ToInt32 (json ["cost"]);

				UIEventListener.Get (Find ("bottom/BuyBtn",LuckPanel.transform).gameObject).onClick =  BuyGeneral;

				List<object> itemList = (List<object>)json ["rank"];
				// Ranks are numbered from 1 to match the child names under bottom/rank/title.
				int i = 1;
				foreach (object it in itemList) {
					JsonObject item = (JsonObject)it;
					ShowRank (item,i);
					i++;
				}
				LuckPanel.GetComponent<UIScrollView> ().ResetPosition ();

				bRefrush = true;
			}
		});
	}//CreatLuckTimePanel

	/// <summary>
	/// Activates the rank slot whose child is named with the number i, then fills in its name and
	/// score. The prefab must have a slot for each rank the server returns.
	/// </summary>
	void ShowRank(JsonObject json,int i)
	{
		Find ("bottom/rank/title/"+i,LuckPanel.transform).gameObject.SetActive (true);
		Find<UILabel> ("bottom/rank/title/" + i + "/name",LuckPanel.transform).text = json ["name"].ToString ();
		Find<UILabel> ("bottom/rank/title/" + i + "/num",LuckPanel.transform).text = json ["score"].ToString ();
	}

	//弹出锦囊妙计图
	public void ShowLuckSm(GameObject s)
	{
		// The URL comes from the button parameter set in CreatLuckTimePanel.
		string url = UIEventListener.Get (s).parameter.ToString ();

		// The first click loads the picture and shows the panel only when a texture arrives. bshow
		// then becomes false, so later clicks just reopen the panel without loading again.
		if (bshow) {	//如果没加载先加载
			Debug.Log ("here");
			//加载图片
			NetworkResourceLoader.Instance.GetResource (url, (Texture2D text) => {
				if(this==null){
					return;
				}
				if(text!=null)
				{
					Find("Container/mainPanel/luckShuoming").gameObject.SetActive(true);
				}
				//添加图片
				Find<UITexture> ("Container/mainPanel/luckShuoming/Container/back_title/view/Texture").mainTexture = text;
				//重置面板
				Find<UIScrollView>("Container/mainPanel/luckShuoming/Container/back_title/view").ResetPosition();
				bshow = false;
				},true);
		} else {
			Find("Container/mainPanel/luckShuoming").gameObject.SetActive(true);
		}
	}//ShowLuckSm

	/// <summary>
	/// Hides the description picture panel again; its loaded texture stays in place for the next
	/// ShowLuckSm.
	/// </summary>
	public void CloseLuckSm()
	{
		Find("Container/mainPanel/luckShuoming").gameObject.SetActive(false);
	}//CloseLuckSm

	/// <summary>
	/// The gem balance is checked against the cost from the last panel load. After a successful
	/// request the button stays disabled until Brefrush enables it again.
	/// </summary>
	void BuyGeneral(GameObject s)
	{
		s.GetComponent<UIButton> ().isEnabled = false;

		if (Player.instance ().gem < needGem) {
			MessageBox.GemTips (needGem);
			s.GetComponent<UIButton> ().isEnabled = true;
			return;
		}

		NetworkManager.request ("player.generalHandler.timeEnlist",(PomeloResponse obj) => {
			if (obj.isOk ()) {		//成功新的大招信
				JsonObject json = obj.getData ();
				GeneralModel model = new GeneralModel (json);
				WuJiangOne.Play (model, Shop_Jiuguan.EnlistType.UNKNOW);
				// The coroutine is started by its name, so renaming Brefrush breaks this call
				// without a compile error.
				StartCoroutine ("Brefrush");
			} else if(Convert.ToInt32(obj.getCode())==2150) {
				MessageBox.confirm ("[78523a][ab3e3e]您的武将数已达上限[-]\n建议分解品质较差的武将!", ChangeGeneralPanel, "分  解");
				s.GetComponent<UIButton> ().isEnabled = true;
			} else {
				MessageBox.alert (obj.getErr (), 1.0f);
				s.GetComponent<UIButton> ().isEnabled = true;
			}
		});
	}//BuyGeneral

	/// <summary>
	/// After a 2 second pause, the loaded flag is cleared and the panel is requested again, so the
	/// rank and score values reflect the new recruit.
	/// </summary>
	IEnumerator Brefrush()
	{
		yield return new WaitForSeconds (2.0f);
		bRefrush = false;
		this.Find<UIButton> ("bottom/BuyBtn",LuckPanel.transform).isEnabled = true;
		CreatLuckTimePanel ();
	}

	/// <summary>
	/// Accepting closes this popup and opens the general panel directly on its decompose view.
	/// </summary>
	private void ChangeGeneralPanel(bool isTrue)
	{
		if (isTrue) {
			Close (View.AnimatorType.None);
			GeneralPopupPanel pp = GeneralPopupPanel.Open();
			pp.Show(View.AnimatorType.None);
			pp.ToFenjie ();
		} else {

		}
	}//ChangeGeneralPanel

	/// <summary>
	/// Built once per popup. The spinner is anchored on sp9's di child, and open_time is shown as a
	/// whole number in the header label.
	/// </summary>
	void CreatCaiPiaoInfo()
	{
		if (caipiaoGrid.transform.childCount > 0)
			return;

		ViewLoading vload = ViewLoading.AddLoad (Find ("Container/mainPanel/bg/spts/sp9/di").gameObject, new Vector3(0, 0));

		NetworkManager.request ("player.msgHandler.lottery", (PomeloResponse cb) => {
			if(cb.isOk())
			{
				vload.mStarted=false;
				JsonObject obj = cb.getData();

				Find<UILabel>("back/Label",sp9).text = string.Format("[204d73]领取[ca400a]兑奖号[-],  每晚[ca400a]{0}[-]点\n准时开奖!",Convert.ToInt32(obj["open_time"]));

				List<object> list = (List<object>)obj["prize"];
				foreach(object j in list)
				{
					ShowCaiPiaoItem((JsonObject)j);
				}
				caipiaoGrid.repositionNow = true;
				CaipiaoPanel.ResetPosition ();
			}
		});
	}//CreatCaiPiaoInfo

	/// <summary>
	/// The prize loop casts each element to JsonObject through the typed foreach, so a non-object
	/// entry throws InvalidCastException.
	/// </summary>
	void ShowCaiPiaoItem(JsonObject json)
	{
		GameObject go = NGUITools.AddChild (caipiaoGrid.gameObject, caipiaoItem);
		Find<UILabel>("index",go.transform).text = json["name"].ToString();

		List<object> prize = (List<object>)json["prize"];

		foreach(JsonObject j in prize)
		{
			DropItemModel itemModel = new DropItemModel(j);
			DropItem d = DropItem.Create(Find("Grid",go.transform).gameObject,itemModel, new Vector2(), new Vector2());
			d.labelColor = "543b18";
			d.GetComponent<UIWidget>().depth = 20;
		}

		Find<UIGrid> ("Grid", go.transform).repositionNow = true;

		// Only an item with exactly this name gets the alternative title background sprite.
		if(json["name"].ToString() == "一等奖")
		{
			Find<UISprite>("titleback1",go.transform).spriteName = "btn_haoli_03";
		}

		// A num of 0 shows fixed text instead of a winner count.
		if (Convert.ToInt32 (json ["num"]) == 0) {
			Find<UILabel> ("num",go.transform).text = string.Format ("参与有奖");
		}
		else {
			Find<UILabel> ("num",go.transform).text = string.Format ("{0} 名",json["num"].ToString());
		}
	}//ShowCaiPiaoItem

	/// <summary>
	/// Maps 0→guo_wz_01, 1→guo_wz_04, 2→guo_wz_03 and 3→guo_wz_02. The mapping does not follow
	/// numeric order, and any other value returns an empty string.
	/// </summary>
	public string CountryName(int index)
	{
		string spriteName = string.Empty;
		switch (Convert.ToInt32 (index)) {
		case 0:
			spriteName = "guo_wz_01";
			break;
		case 1:
			spriteName = "guo_wz_04";
			break;
		case 2:
			spriteName = "guo_wz_03";
			break;
		case 3:
			spriteName = "guo_wz_02";
			break;
		default:
			break;
		}
		return spriteName;
	}

	//跳转购物界面
	void ChangeToShop()
	{
		// This popup is closed first, and then the tab index is set before the controller switch
		// so the shop opens on that tab.
		Close (View.AnimatorType.None);
		Shop_Jiuguan.defaultTab = 2; //2元宝界面
		GameApplication.instance.SetController (ControllerId.Shop,false,true);
	}//changeToShop

	/// <summary>
	/// Waits for the network texture coroutine to finish and then assigns its texture to the vip
	/// picture.
	/// </summary>
	IEnumerator loadVipPic()
	{
		NetworkTexture nt = new NetworkTexture ("png/1024_1.png");
		yield return StartCoroutine (nt.Execture ());
		this.VipPic.mainTexture = nt.texture;
	}//loadPic

	/// <summary>
	/// Built once per popup. The layout depends on vip level: level 0 hides the claim button and
	/// shows the charge container, and higher levels show the level text and the claim button.
	/// </summary>
	void CreatVip(){
		if (vipGrid.transform.childCount > 0)
			return;
		StartCoroutine ("loadVipPic");

		if (Player.instance ().vip == 0) {
			vipGet.gameObject.SetActive (false);
			Find ("bottom/viewBack", Vip.transform).gameObject.SetActive (false);
			Find ("bottom/vipContainer", Vip.transform).gameObject.SetActive (true);
			vipLevel.text = "VIP";
			vipLevel.transform.localPosition = new Vector3 (0, 152f, 0f);
			Find<UILabel> ("Label", vipLevel.transform).text = "充值";
		} else {
			vipLevel.text = string.Format("VIP {0}", Player.instance().vip);
			vipLevel.transform.localPosition = new Vector3 (-15, 152f, 0f);
			Find<UILabel> ("Label", vipLevel.transform).text = "每日福利";
			vipGet.gameObject.SetActive (true);
			Find ("bottom/viewBack", Vip.transform).gameObject.SetActive (true);
			Find ("bottom/vipContainer", Vip.transform).gameObject.SetActive (false);
		}
			
		NetworkManager.request ("player.playerHandler.vipDayPrizeList", (PomeloResponse cb) => {
			if(this==null){
				return;
			}
			if(cb.isOk()){
				JsonObject data = cb.getData();
				vipState = Convert.ToInt32(data["state"]);
				List<object> prizes = (List<object>)data["prize"];
				foreach(object o in prizes){
					JsonObject p = (JsonObject)o;
					DropItemModel model = new DropItemModel(p);
					// The models are kept so that GetVipObj can show the same prizes after a
					// successful claim.
					vipModels.Add(model);
					this.CreatVipItem(model);
				}
				vipGrid.Reposition();
				vipList.ResetPosition();
				Vip.ResetPosition ();
				// The claim button is enabled only for state 0. State 1 also relabels it as
				// claimed.
				vipGet.isEnabled = vipState == 0;
				if(vipState == 1){
					Find<UILabel> ("Label",vipGet.transform).text = "已领取";
				}
				UIEventListener.Get(vipGet.gameObject).onClick = GetVipObj;
				UIEventListener.Get (Find ("bottom/vipContainer/chongzhiBtn",Vip.transform).gameObject).onClick = ChangeShopPanel;
			}
		});
	}//createVip

	void CreatVipItem(DropItemModel prize){
		DropItem d = DropItem.Create(vipGrid.gameObject, prize, new Vector2(),new Vector2());
		d.depth = 5;
	}

	/// <summary>
	/// Like ChangeToShop, but it switches to the shop without closing this popup.
	/// </summary>
	void ChangeShopPanel(GameObject s){
		Shop_Jiuguan.defaultTab = 2; //2元宝界面
		GameApplication.instance.SetController (ControllerId.Shop,false,true);
	}

	/// <summary>
	/// The claim button is disabled before the request. It stays disabled with the claimed label on
	/// success, and is enabled again with the server message on failure.
	/// </summary>
	void GetVipObj(GameObject p){
		vipGet.isEnabled = false;
		NetworkManager.request ("player.playerHandler.vipDayPrize", (PomeloResponse obj) => {
			if(obj.isOk()){
				SuccessPanel sp = Util.CreateView<SuccessPanel> ();
				sp.models = vipModels;
				sp.Show (View.AnimatorType.Scale);
				vipGet.isEnabled = false;
				Find<UILabel> ("Label",vipGet.transform).text = "已领取";
			}else{
				vipGet.isEnabled = true;
				MessageBox.alert(obj.getErr(), 1.0f);
			}

		});
	}

	/// <summary>
	/// Each case resets the background sprites and hides every panel before showing its own. It
	/// then calls the tab's Creat method; those methods guard themselves against repeated loading.
	/// </summary>
	void CheckTable(GameObject obj)
	{
		switch (obj.name) 
		{
		case "btn0":
			ShowSprites(0);
			PanelRezero ();
			leichongPanel.gameObject.SetActive (true);
			CreatLeijiChongz ();
			leijiGrid.repositionNow = true;
			leichongPanel.ResetPosition ();
			break;
		case "btn1":
			ShowSprites (1);
			PanelRezero ();
			Find ("btn1/light", btns).gameObject.SetActive (false);
			CreatBaozi ();
			// ShowSprites has just hidden baozi_bg, so it must be turned back on here after that
			// call.
			Find ("baozi_bg").gameObject.SetActive (true);
			break;
		case "btn2":
			ShowSprites (2);
			PanelRezero ();
			liquanPanel.SetActive (true);
			break;
		case "btn3":
			ShowSprites (3);
			PanelRezero ();
			Find ("btn3/light", btns).gameObject.SetActive (false);
			CreatPlanLevel ();
			planPanel.gameObject.SetActive (true);
			planGrid.repositionNow = true;
			planPanel.ResetPosition ();
			break;
		case "btn4":
			ShowSprites (4);
			PanelRezero ();
			Find ("btn4/light", btns).gameObject.SetActive (false);
			CreateLevelData ();
			levelPanel.gameObject.SetActive (true);
			levelGrid.repositionNow = true;
			levelPanel.ResetPosition ();
			break;
		case "btn5":
			ShowSprites (5);
			PanelRezero ();
			Find ("btn5/light", btns).gameObject.SetActive (false);
			CreatYuekaData();
			yuePanel.gameObject.SetActive (true);
			break;
		case "btn6":
			ShowSprites (6);
			PanelRezero ();
			libaoPanel.gameObject.SetActive (true);
			libaoGrid.repositionNow = true;
			libaoPanel.ResetPosition ();
			break;
		case "btn7":
			ShowSprites (7);
			PanelRezero ();
			Find ("btn7/light", btns).gameObject.SetActive (false);
			CreatCostPanel ();
			xiaofeiPanel.gameObject.SetActive (true);
			xiaofeiGrid.repositionNow = true;
			xiaofeiPanel.ResetPosition ();
			break;
		case "btn8":
			ShowSprites (8);
			PanelRezero ();
			CreatLuckTimePanel ();
			LuckPanel.GetComponent<UIScrollView>().ResetPosition();
			LuckPanel.SetActive (true);
			break;
		case "btn9":
			ShowSprites (9);
			PanelRezero ();
			CaipiaoPanel.gameObject.SetActive (true);
			CreatCaiPiaoInfo ();
			break;
		case "btn10":
			ShowSprites (10);
			PanelRezero ();
			Find ("btn10/light", btns).gameObject.SetActive (false);
			Vip.gameObject.SetActive(true);
			CreatVip();
			break;
		default:
			break;
		}//swtich

		//light移动动画
		TweenPosition tp = light.GetComponent<TweenPosition> ();

		Vector3 v1 = light.localPosition;

		Vector3 v2 = obj.transform.localPosition;
		Vector3 v2_1 = btns.transform.localPosition;

		// The target is the button position plus the column position, which puts it in the
		// coordinate space that the light and btns share as siblings.
		Vector3 v3 = new Vector3 (0, 0, 0);
		v3.x = v2.x + v2_1.x;
		v3.y = v2.y + v2_1.y;
		v3.z = v2.z + v2_1.z;

		tp.from = v1;
		tp.to = v3;

		tp.duration = 0.25f;

		// Resetting first makes the 0.25 second tween start from the highlight's current position
		// on every click, even if a previous tween is still running.
		tp.ResetToBeginning ();
		tp.Play ();
	}//changeTable

	/// <summary>
	/// The search button is disabled during the request and enabled again on either outcome. A vip
	/// object in the reply opens the VipTequanDesc list view.
	/// </summary>
	void SearchVipTq()
	{
		vipSearch.isEnabled = false;
		NetworkManager.request ("player.shopHandler.purList", new JsonObject{{"pur_flag","gemIOS"}},(PomeloResponse cb) => {
			if(cb.isOk()){
				if(this==null){
					return;
				}
				JsonObject obj = cb.getData<JsonObject>();
				JsonObject vip = (JsonObject) obj["vip"];
				if(vip != null){
					VipTequanDesc vp = Util.CreateListView<VipTequanDesc>();
					vp.displayVipProperty(vip);
				}
				vipSearch.isEnabled = true;
			}else{
				vipSearch.isEnabled = true;
			}
		});
	}

	/// <summary>
	/// Hides every background sprite and enables all tab buttons, then disables the selected one so
	/// it reads as the current tab. Only tabs 0, 1, 4, 7 and 9 have an sp background that gets
	/// shown.
	/// </summary>
	void ShowSprites(int i)
	{
		Transform tr = Find ("Container/mainPanel/bg/spts");

		foreach (Transform transforms in tr)
		{
			transforms.gameObject.SetActive (false);
		}

		foreach (Transform transforms1 in btns) 
		{
			transforms1.GetComponent<UIButton> ().isEnabled = true;
		}

		//此处根据表现层需求这么做-3和4；
		btns.Find ("btn"+i.ToString ()).GetComponent<UIButton> ().isEnabled = false;
		if (i == 0 || i == 1 || i == 4 || i == 7 || i == 9) {
			Find ("Container/mainPanel/bg/spts/sp" + i.ToString ()).gameObject.SetActive (true);
		}
		Find ("baozi_bg").gameObject.SetActive (false);
	}

	/// <summary>
	/// Hides every content panel, including yiyuanPanel, which has no tab case in CheckTable.
	/// </summary>
	void PanelRezero()
	{
		levelPanel.gameObject.SetActive (false);
		leichongPanel.gameObject.SetActive (false);
		planPanel.gameObject.SetActive (false);
		yuePanel.gameObject.SetActive (false);
		yiyuanPanel.gameObject.SetActive (false);
		libaoPanel.gameObject.SetActive (false);
		xiaofeiPanel.gameObject.SetActive (false);
		LuckPanel.SetActive (false);
		CaipiaoPanel.gameObject.SetActive (false);
		Vip.gameObject.SetActive(false);
		liquanPanel.SetActive (false);
	}

	/// <summary>
	/// Closes the popup with no animation.
	/// </summary>
	void Btnclose(GameObject s){
		Close (View.AnimatorType.None);
	}//btnClose

	//public
	public static void CreateHuoDongPanel()
	{
		// Creates the popup only while no instance is recorded. The new object is parented under
		// the application root and attached to the current controller.
		if (instance == null) {
			GameObject prefab = Resources.Load ("prefab2/mainActivity/jingcaihuodong_Panel") as GameObject;
			GameObject go = NGUITools.AddChild (GameApplication.instance.gameObject, prefab);
			GameApplication.instance.CurrentController.AttachObject (go);
			instance = go.GetComponent<JingCaiHuoDong> ();
		}
	}//CreateHuoDongPanel
}
