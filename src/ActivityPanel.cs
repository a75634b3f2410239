/*
 * Shows a two-level activity menu. It fetches the activity list from the server once and caches it
 * in fbList, then builds one first-level item per activity. Picking an unlocked activity hides
 * that level and fills the mission list from the activity's story array. Entering an activity may
 * first play its intro or ending story, with the list hidden until playback calls back. Clicking
 * an affordable mission scales the background up and fills the FbDetail view, and ReturnToFbList
 * reverses the steps. OnInit must run before any lookup field is used, and its guard makes
 * repeated calls harmless.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using SimpleJson;
using System;

public class ActivityPanel : View
{
    /// <summary>
    /// Set in Awake before base.Awake, so other code can reach the live panel as soon as it exists.
    /// </summary>
    public static ActivityPanel instance;

    private UITexture lbTitle;
    private UITexture lbRole;
    private UIGrid grid;
    private Transform buttonsContainer;
    public GameObject titleObj;
    private GameObject itemPrefab;
    private GameObject FirstPanel;
    private GameObject FirstGrid;
    private GameObject FirstItem;
    private UIScrollView scrollView;
    private UITexture fbBg;
    private GameObject fbDown;
    private GameObject fbPanelPanel;
    private GameObject btnEndingBtn;
    private UIButton backbtn;
    /// <summary>
    /// The activity whose mission list is on show; it is set at the end of ShowFbList and read by
    /// the story buttons and by the detail view.
    /// </summary>
    private WzNode currWzNode;

    /// <summary>
    /// One activity entry built from the server list reply.
    /// </summary>
    public class WzNode
    {
        public int id;
        public string gid;
        public string name;
        public string pic;
        public string bgid;
        public JsonArray story;
        //剧情开始需要读取的剧情ID
        public int introId;
        //是否已播放完
        public bool isIntroShowed;
        //剧情结束需要读取的剧情ID
        public int endId;
        //是否已播放完
        public bool isEndShowed;
        //WZPic
        public string head;
        public string title;
        public string text;

        /// <summary>
        /// Keeps the type's default unless the reply has a "type" key; it drives the lock check and
        /// the description text.
        /// </summary>
        public Player.LockType lockType;

        public WzNode(JsonObject node)
        {
			// head, title, text, wzid, name, start, showedS, end and showedE are read without a
			// presence check, while gid, bgid, story and type are optional. head and title are
			// later parsed to ints to fetch pictures.
			head = node["head"].ToString();
			title = node["title"].ToString();
			text = node["text"].ToString();
            id = Convert.ToInt32(node["wzid"]);
            name = Convert.ToString(node["name"]);
            if (node.ContainsKey("gid"))
            {
                gid = Convert.ToString(node["gid"]);
            }
            introId = Convert.ToInt32(node["start"]);
            // The flag is true only when the value is exactly 1; any other number gives false.
            isIntroShowed = Convert.ToInt32(node["showedS"]) == 1;
            endId = Convert.ToInt32(node["end"]);
            isEndShowed = Convert.ToInt32(node["showedE"]) == 1;
            if (node.ContainsKey("bgid"))
            {
                bgid = Convert.ToString(node["bgid"]);
            }
            if (node.ContainsKey("story"))
            {
                story = (JsonArray)node["story"];
            }
            if(node.ContainsKey("type")){
                lockType = Player.GetLockTypeByName(Convert.ToString(node["type"]));
            }
        }

    }
    /// <summary>
    /// Detail data for one mission, built from the mission's JSON object when it is clicked and
    /// linked to its parent activity node.
    /// </summary>
    public class WzInfo 
    {
		public int id;
		public int food;	
        public JsonArray stat;
		public JsonArray winStar = null;
		public string generalName;
		public string generalSkillName;
		public string generalFace;
		public string generalFrame;
        public WzNode node = null;
		public List<DropItemModel> dropItems = new List<DropItemModel>();

        public WzInfo(JsonObject info, WzNode pNode = null)
        {
            node = pNode;
			id = Convert.ToInt32(info["id"]);
			food = Convert.ToInt32(info["food"]);
			stat = info["stat"] as JsonArray;
			// winStar stays null when absent, which UpdateWinConditions checks before use.
			if (info.ContainsKey("win_star"))
			{
				winStar = info["win_star"] as JsonArray;
			}

			if (info.ContainsKey("drop"))
			{
				// The drop list is cast to List<object>, and each element is then cast to
				// JsonObject for DropItemModel.
				List<object> list = (List<object>)info["drop"];
				list.ForEach(it => {
					dropItems.Add(new DropItemModel((JsonObject)it));
				});
			}

			if (info.ContainsKey("main"))
			{
				JsonObject genrel = (JsonObject)info["main"];
				if (genrel.ContainsKey("name"))
				{
					generalName = Convert.ToString(genrel["name"]);
				}
				if (genrel.ContainsKey("skill_name"))
				{
					generalSkillName = Convert.ToString(genrel["skill_name"]);
				}
				if (genrel.ContainsKey("pic"))
				{
					generalFace = Convert.ToString(genrel["pic"]);
				}
				// The frame sprite is fixed and set only when a "main" object exists; without it
				// all general fields stay null.
				generalFrame = "outbox_head_purple_03";
			}
        }
    }

	/// <summary>
	/// Filled once by LoadFbList. Because LoadFbList returns early when this list is non-empty,
	/// later calls reuse it and do not request again.
	/// </summary>
	List<WzNode> fbList = new List<WzNode>();	//副本列表 缓存
	
	void Start ()
	{
		OnInit();
		// The loading marker on the first level stays visible until LoadFbList has built at least
		// one item.
		Find("FirstPanel/loading").gameObject.SetActive(true);
	}

	protected override void Awake()
	{
		instance = this;
		base.Awake();
	}

	bool mInited = false;
	void OnInit()
	{
		// OnInit is also called from UpdateTitle and ShowFbList, so the guard stops the lookups
		// and handler registration from running twice.
		if (mInited) return;
		mInited = true;

		// 一级菜单相关
		FirstPanel = Find("FirstPanel").gameObject;
		FirstPanel.SetActive(true);
		FirstGrid = Find("FirstPanel/Scroll View/grid").gameObject;
		FirstGrid.GetComponent<UIGrid>().onReposition = OneGridReposition;
		FirstItem = Resources.Load("prefab2/activity/ActivityItem") as GameObject;

		buttonsContainer = Find("Panel/buttonsContainer");
		backbtn = Find<UIButton>("Panel/buttonsContainer/backbtn");
		EventDelegate.Add(backbtn.onClick, btnClickHandler);

		titleObj = Find("Panel/title").gameObject;
		lbTitle = Find<UITexture>("Panel/title/title");
		lbRole = Find<UITexture>("Container/role");
		fbPanelPanel = Find("Panel").gameObject;
		btnEndingBtn = Find("Panel/buttonsContainer/btnEnding").gameObject;
		fbBg = Find<UITexture>("Container/bgTop");
		fbDown = Find("fbDown", fbBg.transform).gameObject;
		grid = Find<UIGrid>("Panel/title/Scroll View/Grid");
		grid.onReposition = TwoGridReposition;
		
		scrollView = Find<UIScrollView>("Panel/title/Scroll View");
        // The width (z) of the panel's final clip region is compared against 960. Any excess
        // widens the inner scroll panel and lowers its centre by half the excess. For example, z =
        // 1136 gives more = 176 and offset = 88, so the inner region gets y = 15 − 88 = −73 and
        // width 375 + 176 = 551.
        var rg = GetComponent<UIPanel>().finalClipRegion;
        if (rg.z > 960 )
        {
            var more = rg.z - 960;
            var offset = more / 2;
            var spanel = scrollView.GetComponent<UIPanel>();
            var rg2 = spanel.baseClipRegion;
            rg2.y = 15 - offset;
            rg2.z = 375 + more;
            spanel.baseClipRegion = rg2;

            
        }
        // Every UIButton directly under buttonsContainer is sent to btnClickHandler, which tells
        // them apart by GameObject name.
        foreach (Transform tran in this.buttonsContainer)
        {
            UIButton btn = tran.GetComponent<UIButton>();
            if (btn != null)
            {
                EventDelegate.Add(btn.onClick, btnClickHandler);
            }
        }
		// TwoGridReposition was assigned above, so both handlers run after each reposition of the
		// mission grid.
		grid.onReposition += OnGridRepositioned;

		itemPrefab = Resources.Load("prefab2/activity/wzMissionNode") as GameObject;
	}

	void OnGridRepositioned()
	{
		scrollView.ResetPosition();
	}

	void UpdateBg(WzNode node)
	{
		// Loads the background from Resources by bgid and restarts its fade-in from the start.
		Texture2D tex = Resources.Load("UI/bg_fb/" + node.bgid, typeof(Texture2D)) as Texture2D;
		fbBg.mainTexture = tex;
		fbBg.GetComponent<TweenAlpha>().ResetToBeginning();
		fbBg.GetComponent<TweenAlpha>().Play();
		fbDown.SetActive(true);
	}

	void UpdateTitle(WzNode node)
	{
		OnInit();
		// The title stays transparent until the async picture arrives. The callback returns early
		// when the panel has been destroyed or no texture came back.
		lbTitle.alpha = 0;
		NetworkResourceLoader.Instance.GetWzPic(Convert.ToInt32(node.head), "head", 0, (tex)=>{
            if(this == null || tex == null){ return;}
			lbTitle.mainTexture = tex;
			lbTitle.width = tex.width;
			lbTitle.height = tex.height;
			lbTitle.alpha = 1;
		});
		if (!string.IsNullOrEmpty(node.gid))
		{
			lbRole.alpha = 0;
			GeneralTextureManager.getTexture (node.gid, "png", false, (tex)=>{

                if (this == null || tex == null) { return; }
				lbRole.mainTexture = tex;
				lbRole.alpha = 1;
			});
		}
	}

	/// <summary>
	/// Only ensures initialisation for the detail view; the title itself is left unchanged.
	/// </summary>
	void UpdateTitle(WzInfo info)
	{
		OnInit();
	}

	void btnClickHandler()
	{
		var btn = (UIButton)UIButton.current;
		// Dispatches on the name of the button that fired. Names not listed here do nothing.
		switch (btn.gameObject.name)
		{
		case "backbtn":
				FirstPanel.SetActive(true);
				fbPanelPanel.SetActive(false);
				break;
		case "btnIntro":
			if (fbList != null)
			{
				PlayFbStory(currWzNode.introId);
			}
			break;
		case "btnEnding":
			if (fbList != null)
			{
				PlayFbStory(currWzNode.endId);
			}
			break;
		}
	}
	
	void PlayFbStory(int storyId)
	{	
		hideFbList();
		// The list is hidden first, and displayFbList is passed as the callback that restores it
		// when the story finishes.
		FbStoryPlayer.PlayStory(storyId, displayFbList);

	}

	//切换副本页面
	public void hideFbList()
	{
		GameApplication.instance.uiMain.Hide();

		// 隐藏背景、副本列表、副本详情
		fbDown.gameObject.SetActive(false);
		scrollView.gameObject.SetActive(false);
		fbPanelPanel.SetActive(false);

		//隐藏主角
		lbRole.gameObject.SetActive(false);

	}

	//显示副本页面
	public void displayFbList()
	{
		GameApplication.instance.uiMain.Show();
		
		// 显示背景、副本列表、副本详情
		fbDown.gameObject.SetActive(true);
		scrollView.gameObject.SetActive(true);
		fbPanelPanel.SetActive(true);

		//显示主角
		lbRole.gameObject.SetActive(true);
	}

	public bool large = false;
	private bool mLarge = false;
	/// <summary>
	/// Reacts only when large changes. It plays the fbDown scale tween forward when large becomes
	/// true and backward when it becomes false, and mLarge stores the last state played.
	/// </summary>
	void Update()
	{
		if (large != mLarge)
		{
			Find<TweenScale>("Container/bgTop/fbDown").Play(large);
			mLarge = large;
		}

	}

	//显示一级菜单
	public void ShowFirstPanel()
	{
        // Starts the coroutine; if the list is already cached it ends without rebuilding the
        // items.
        StartCoroutine(LoadFbList());
	}

	void UpdateBtnDisplay()
	{
		buttonsContainer.gameObject.SetActive(true);
	}

	void UpdateActivyNote(Player.LockType lktype)
	{
		//显示信息
		switch(lktype){
		case Player.LockType.Acitvity_Normal:
			Find<UILabel>("Container/FbDetail/bg3/Label2").text="[78523a]三英战吕布活动描述：\n[ab3e3e]胜利后可以获得稀有武将[-]";
			break;
		case Player.LockType.Activity_Resource:
			Find<UILabel>("Container/FbDetail/bg3/Label2").text="[78523a]金币活动描述：\n[ab3e3e]胜利后可以获得大量的金币[-]";
			break;
		case Player.LockType.Activity_Exp:
			Find<UILabel>("Container/FbDetail/bg3/Label2").text="[78523a]经验活动描述：\n[ab3e3e]胜利后可以获得大量的经验[-]";
			break;
		case Player.LockType.Activity_Merge_Material:
			Find<UILabel>("Container/FbDetail/bg3/Label2").text="[78523a]武魂活动描述：\n[ab3e3e]胜利后可以获得大量的武魂[-]";
			break;
		}
	}
    //获取下一个副本
    WzNode getNextFbNode()
    {
        // Returns the activity after the current one, or null when there is no current one or it
        // is the last. With three activities and the current one at index 2, newIdx is 3, which
        // fails the bound check and gives null.
        if (fbList != null && currWzNode != null)
        {
            var idx = fbList.IndexOf(currWzNode);
            if (idx > -1)
            {
                var newIdx = idx + 1;
                if (newIdx >= 0 && newIdx < fbList.Count)
                {
                    return fbList[newIdx];
                }
            }
        }

        return null;
    }
    //获取前一个副本
    WzNode getPrevFbNode()
    {
        // Mirror of getNextFbNode: the current one at index 0 gives newIdx −1 and null.
        if (fbList != null && currWzNode != null)
        {
            var idx = fbList.IndexOf(currWzNode);
            if (idx > -1)
            {
                var newIdx = idx - 1;
                if (newIdx >= 0 && newIdx < fbList.Count)
                {
                    return fbList[newIdx];
                }
            }
        }

        return null;
    }

	//副本列表
	void ShowFbList(WzNode tmpNode = null)
	{
		OnInit();
		// The loading overlay is closed only inside the non-empty branch below.
		var loadTabel = TableLoadingPanel.Create(scrollView.gameObject);
		loadTabel.Show(AnimatorType.Fade, null, null, 0.3f, 1);
        if (fbList.Count > 0)
        {
            if (tmpNode == null)
            {
                // With no node given, the first cached activity is shown.
                tmpNode = fbList[0];
            }

			OnInit();
            UpdateTitle(tmpNode);
			UpdateActivyNote(tmpNode.lockType);
            UpdateBg(tmpNode);

            // Old mission items are collected first and then destroyed, which keeps the destroy
            // step out of the enumeration of the grid's own transform.
            List<GameObject> children = new List<GameObject>();
            foreach (Transform child in grid.transform)
            {
                children.Add(child.gameObject);
            }
            children.ForEach(child => NGUITools.Destroy(child));

            // A node without a story array builds an empty list instead of failing.
            foreach (JsonObject fb in tmpNode.story ?? new JsonArray())
            {
                var go = NGUITools.AddChild(grid.gameObject, itemPrefab);
                go.GetComponent<wzMissionItem>().info = fb;
                go.GetComponent<wzMissionItem>().wzNode = tmpNode;
                var food = Convert.ToInt32(fb["food"]);
                // A mission is tinted below full white when its food cost exceeds either current
                // food or maximum food. For example, cost 30 with food 20 and max 100 gets the
                // tint. ChoosePicState repeats this rule.
                if (food > Player.instance().food || food > Player.instance().maxFood)
                {
					Find<UITexture>("wzlist",go.transform).color =new Color(0.6901961f, 0.6313726f, 0.6313726f);
                }
                else
                {
					Find<UITexture>("wzlist",go.transform).color = new Color(1f,1f,1f);
                }
                UIEventListener.Get(go).parameter = fb;
                UIEventListener.Get(go).onClick += FbInfoClickHandler;
            }

            grid.repositionNow = true;
			scrollView.gameObject.SetActive(true);
            btnEndingBtn.SetActive(tmpNode.isEndShowed);

            // PlayerPrefs keeps a per-player, per-story flag. GetInt returns 0 when the key is
            // absent, so a story plays when the server says it is unseen and no local flag exists.
            // The flag is set to 1 right after playback starts.
            var shared_story_shown_s = PlayerPrefs.GetInt("WZ_STORY_STORY_ID_" + Player.instance().pid + "_" + tmpNode.introId);
            var shared_story_shown_e = PlayerPrefs.GetInt("WZ_STORY_STORY_ID_" + Player.instance().pid + "_" + tmpNode.endId);


            // The intro has priority. The ending is considered only when the intro needs no
            // playback, and neither story means the list panel is shown directly.
            if (tmpNode.isIntroShowed == false && shared_story_shown_s <= 0)
            {
                PlayFbStory(tmpNode.introId);
                PlayerPrefs.SetInt("WZ_STORY_STORY_ID_" + Player.instance().pid + "_" + tmpNode.introId, 1);
                
            }
            else if (tmpNode.isEndShowed && shared_story_shown_e <= 0)
            {
                PlayFbStory(tmpNode.endId);
                PlayerPrefs.SetInt("WZ_STORY_STORY_ID_" + Player.instance().pid + "_" + tmpNode.endId, 1);
                btnEndingBtn.SetActive(true);
            }
            else
            {
				fbPanelPanel.SetActive(true);
				scrollView.gameObject.SetActive(true);
            }


            // Assigned after any story playback starts, so the story buttons act on this node from
            // then on.
            currWzNode = tmpNode;

            UpdateBtnDisplay();
            titleObj.gameObject.SetActive(true);
			loadTabel.Close(AnimatorType.None);
        }

	}

	/// <summary>
	/// Re-tints the existing mission items after food changes, using the same rule as ShowFbList
	/// without rebuilding them.
	/// </summary>
	void ChoosePicState()
	{
		foreach (Transform child in grid.transform)
		{
			JsonObject fb = child.GetComponent<wzMissionItem>().info;
			var food = Convert.ToInt32(fb["food"]);		
			if (food > Player.instance().food || food > Player.instance().maxFood){
				Find<UITexture>("wzlist",child.transform).color =new Color(0.6901961f,0.6313726f,0.6313726f);
			}else{
				Find<UITexture>("wzlist",child.transform).color = new Color(1f,1f,1f);
			}
		}
	}

    void FbInfoClickHandler(GameObject go)
    {
        var node = go.GetComponent<wzMissionItem>();
        if (node != null)
        {
            var food = Convert.ToInt32(node.info["food"]);
            // A cost above max food cannot be fixed by buying and ends with an alert. A cost above
            // only current food opens the purchase and retries the click on success. For example,
            // cost 120 with max 100 alerts, while cost 30 with food 20 and max 100 opens BuyFood.
            if (food > Player.instance().food || food > Player.instance().maxFood)
            {
                if (food > Player.instance().maxFood)
                {
                    MessageBox.alert("粮草总量不足，请先升级农田！");
                    return;
                }
                BuyFood.Open((isScuues) =>
                {
                    if (isScuues)
                    {
                        FbInfoClickHandler(go);
						ChoosePicState();
                    }
                });
            }
            else
            {
                titleObj.gameObject.SetActive(false);
				// The WzInfo is built from the item's JSON object and linked to the current
				// activity for the detail view.
				var info = new WzInfo(node.info,currWzNode);
	
				Find<UITexture>("wzlist",go.transform).color = new Color(255f,255f,255f);
                StartCoroutine(ShowFbDetail(info));
				Find<UITexture>("wzlist",go.transform).color = new Color(255f,255f,255f);
            }
			return;
        }
    }
	FbDetail fbDetail;

	/// <summary>
	/// The list and buttons are hidden and large is set, so Update starts the scale-up. The 0.2 s
	/// wait lets that run before the detail fields are filled. fbDetail is looked up on first use
	/// and given a back reference to this panel.
	/// </summary>
	IEnumerator ShowFbDetail(WzInfo info)
	{

		if (fbDetail == null)
		{
			fbDetail = Find<FbDetail>("Container/FbDetail");
			fbDetail.wzPanel = this;
		}

        scrollView.gameObject.SetActive(false);
        buttonsContainer.gameObject.SetActive(false);
		large = true;
        yield return new WaitForSeconds(0.2f);

        fbDetail.wzinfo = info;
        fbDetail.wznode = currWzNode;
        fbDetail.Show();

        

		UpdateTitle(info);
        
		UpdateEnemyInfo(info);
		UpdateWinConditions(info);
		UpdateDrops(info);
	}

	public void UpdateEnemyInfo(WzInfo info)
	{
		Find<UILabel>("armyName",fbDetail.transform).text = info.generalName;
		Find<UILabel>("skillLabel/name",fbDetail.transform).text = info.generalSkillName;
		Find<UISprite>("faceborder",fbDetail.transform).spriteName = info.generalFrame;

		GeneralTextureManager.getTexture(info.generalFace, "small", false, (tex)=>{
            if(this == null || tex == null){ return;}
			Find<UITexture>("faceborder/face",fbDetail.transform).mainTexture = tex;
			Find("faceborder/face",fbDetail.transform).gameObject.SetActive(true);

		});

		// The army counts map in reverse: team 1 shows stat[2] and team 3 shows stat[0]. A stat
		// array with fewer than three entries cannot fill them.
		Find<UILabel>("armyTeam1/num",fbDetail.transform).text = "X" + Convert.ToString(info.stat[2]);
		Find<UILabel>("armyTeam2/num",fbDetail.transform).text = "X" + Convert.ToString(info.stat[1]);
		Find<UILabel>("armyTeam3/num",fbDetail.transform).text = "X" + Convert.ToString(info.stat[0]);
	}

	public void UpdateWinConditions(WzInfo info)
	{

		if (info.winStar != null && info.winStar.Count > 0)
		{
			// Each win-star id is looked up as a string key in the win_star config. Results go to
			// labels star1, star2 and so on in array order.
			JsonObject dict = Util.loadJson<JsonObject>("config/win_star");

			int idx = 1;
			foreach (var it in info.winStar)
			{
				var key = Convert.ToInt32(it);
				var win = dict[key.ToString()].ToString();
				Find<UILabel>("star"+idx+"/Label",fbDetail.transform).text = win;
				++idx;
			}
		}

	}

	public void UpdateDrops(WzInfo info)
	{
		var grid = fbDetail.transform.FindChild("Grid").GetComponent<UIGrid>();
		List<GameObject> children = new List<UnityEngine.GameObject>();
		foreach (Transform child in grid.transform){
			children.Add(child.gameObject);
		}
		children.ForEach(child => NGUITools.Destroy(child));

		// Repositioning after the clear and again after adding keeps the grid laid out in both the
		// empty and the filled case.
		grid.Reposition();

		if (info.dropItems.Count > 0)
		{
			var itemGrid = grid.gameObject;
			foreach (var item in info.dropItems)
			{
				DropItem.Create(itemGrid, item, default(Vector2), default(Vector2));
			}
			grid.Reposition();

		}
	}

	public void ReturnToFbList()
	{
		StartCoroutine(doReturnToFbList());
	}

	public bool isReady = false;

	/// <summary>
	/// Undoes ShowFbDetail in reverse order. The detail hides first, then the background scales
	/// back after 0.2 s, and after another 0.2 s the buttons and mission list return.
	/// </summary>
	IEnumerator doReturnToFbList()
	{
		fbDetail.Hide();
		yield return new WaitForSeconds(0.2f);
		large = false;
		yield return new WaitForSeconds(0.2f);
		buttonsContainer.gameObject.SetActive(true);
		Find("Panel/title/Scroll View").gameObject.SetActive(true);
	}
	//网络状态
    IEnumerator LoadFbList()
    {
        if (fbList.Count > 0)
        {
            yield break;
        }
        // Polls the request once per frame until done, then turns each entry of the reply's "list"
        // into a WzNode.
        PomeloRequest req = NetworkManager.instance.Request("player.wzHandler.list");
        while (!req.isDone)
        {
            yield return null;
        }
        PomeloResponse pRep = req.response;
        JsonObject resp = req.response.getData<JsonObject>();
        List<object> list = (List<object>)resp["list"];

        if (list.Count > 0)
        {
            list.ForEach(dat => fbList.Add(new WzNode((JsonObject)dat)));
        }
		// The loading hide sits inside the loop, so it runs only when at least one activity
		// exists.
		fbList.ForEach(item=>{
			ShowFirstItem(item);
			Find("FirstPanel/loading").gameObject.SetActive(false);
		});
		FirstGrid.GetComponent<UIGrid>().Reposition();
		// Marks the first level as built; LoadFbList does not read this flag itself.
		isReady = true;
    }

	//显示第一个
	void ShowFirstItem(WzNode node){
		var first = NGUITools.AddChild(FirstGrid.gameObject, FirstItem);
		Find<UILabel>("bg/Label", first.transform).text = node.text;
		NetworkResourceLoader.Instance.GetWzPic(Convert.ToInt32(node.title), "title", 0,(tex)=>{
			if(tex == null || this == null){return;}
			Find<UITexture>("bg/title", first.transform).mainTexture = tex;
			Find("load",first.transform).gameObject.SetActive(false);
		});
		// Locked activities get a mask and tip text. If Defines has no tip for the lock type,
		// TryGetValue sets name to null.
		if(!Player.instance().isUnlock(node.lockType,false)){
			string name = string.Empty;
			Defines.ActivityLockTips.TryGetValue(node.lockType,out name);
			Find<UILabel>("bg/lock", first.transform).text = name;
			Find("mask",first.transform).gameObject.SetActive(true);
			Find("bg/lock",first.transform).gameObject.SetActive(true);
		}
		// The node is stored as the click parameter so InCurrientActivity can recover which
		// activity was picked.
		UIEventListener.Get(first).parameter = node;
		UIEventListener.Get(first).onClick += InCurrientActivity;

	}

	//进入活动
	public void InCurrientActivity(GameObject s){
		var info = UIEventListener.Get(s).parameter as WzNode;
		if(info != null){
			// Unlock is checked again on click, this time with true as the second argument; a
			// locked activity leaves the first level open.
			if(!Player.instance().isUnlock(info.lockType, true)){
				return;
			}
			FirstPanel.SetActive(false);
			ShowFbList(info);
		}
	}
	//刷新第一层
	void OneGridReposition()
	{
		// Repositioning the first-level grid resets its scroll view to the start.
		UIScrollView scrollView = Find<UIScrollView>("FirstPanel/Scroll View");
		scrollView.ResetPosition();
	}
	//刷新第二层
	void TwoGridReposition()
	{
		UIScrollView scrollView = Find<UIScrollView>("Panel/title/Scroll View");
		scrollView.ResetPosition();
	}

}
