/*
 * Drives the chapter screen: it loads the chapter list from the server, shows one chapter's
 * missions, background and star reward box, and switches to a detail view for a chosen mission.
 * Start calls OnInit to bind UI parts, waits on LoadFbList, then shows a chapter through
 * doShowChapter. doShowChapter fetches and caches the chapter detail through LoadFbInfo, rebuilds
 * the mission grid and may play the chapter's intro or ending story. State shared across these
 * steps sits in loadState, fbList, the fbInfo cache, currFbNode and currFbDetail. Methods that
 * touch UI references need OnInit to have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FbPanel : View {
	public FbPanel() {}
	/// <summary>
	/// Index of the last chapter shown; it is static, so the value carries over to the next panel
	/// instance, and Start reopens that chapter when it is above -1.
	/// </summary>
	public static int ChapterToShow = -1 ; 
	public static bool checkAutoPlayStory = true ; 
	/// <summary>
	/// Set false while a chapter is being rebuilt and true once doShowChapter ends;
	/// FbInfoClickHandler ignores clicks while it is false.
	/// </summary>
	private bool mInfoReady = false ; 
	public bool isInfoReady {
		get { return mInfoReady ; }
	}
	public static FbPanel instance ; 
	private TableLoadingPanel loading ; 
	protected override void Awake() {
		base.Awake() ; 
		instance = this ; 
	}
	/// <summary>
	/// Runs as a coroutine, so the auto-show waits until LoadFbList has succeeded; the wait retries
	/// until the list loads.
	/// </summary>
	private IEnumerator Start() {
		OnInit() ; 
		yield return StartCoroutine(LoadFbList()) ; 
		// mAutoShow is cleared by ShowChapter, so an outside call made before the list loads keeps
		// Start from showing a second chapter.
		if( mAutoShow ) {
			if( ChapterToShow > -1 ) {
				ShowChapter( ChapterToShow ) ; 
			}else {
				ShowLastestChapter() ; 
			}
		}
		if (OpenFbreward)
		{
			// The flag is cleared before opening so the reward panel opens only once per request.
			OpenFbreward = false;
			StartCoroutine ( OpenReward () );
		}
	}
	
	private void ShowLoading() {
		loading.Show() ; 
	}
	private bool mInited = false ; 
	private bool mAutoShow = true ; 
	/// <summary>
	/// Binds every UI reference; the mInited guard makes repeat calls harmless, which lets
	/// UpdateTitle and ShowChapter call it before Start has run.
	/// </summary>
	private void OnInit() {
		if( mInited ) return ; 
		mInited = true ;
		
		//  Right Part 
		buttonsContainer = Find("Panel/buttonsContainer" ) ; 
		btnPrev = Find<UIButton>("btnPrev", buttonsContainer) ; 
		btnNext = Find<UIButton>("btnNext", buttonsContainer) ; 
		lbTitle = Find<UILabel>("Panel/title/text" ) ; 
		btnRewardBtn = Find("Panel/title/box").gameObject ; 
		UIEventListener.Get(btnRewardBtn).onClick = RewardBtnClickHandler ; 
		fbPanelPanel = Find ("Panel").gameObject;
		btnEndingBtn = Find("Panel/buttonsContainer/btnEnding").gameObject ; 
		//  Left Part 
		fbBg      = Find<UITexture>("Container/bgTop") ; 
		fbDown = Find ("Container/bgDown").gameObject;
		grid      = Find<UIGrid>("Container/Scroll View/Grid") ; 
		scrollView = Find<UIScrollView>("Container/Scroll View" ) ; 
		loading = TableLoadingPanel.Create(scrollView.gameObject) ; 
		loading.Hide( View.AnimatorType.None ) ; 
		
		// Every child of buttonsContainer with a UIButton goes to btnClickHandler, which tells
		// them apart by GameObject name.
		foreach( Transform child in buttonsContainer ) {
			UIButton btn = child.GetComponent<UIButton>() ; 
			if( btn != null ) {
				EventDelegate.Add( btn.onClick, btnClickHandler ) ; 
			}
		}
		grid.onReposition += OnGridRepositioned ; 
		
		itemPrefab = Resources.Load("prefab2/fb/fbMissionNode" ) as GameObject ;
	}
	/// <summary>
	/// Called after each grid reposition so the scroll view snaps back to its start when the
	/// mission list changes.
	/// </summary>
	private void OnGridRepositioned() {
		scrollView.ResetPosition() ; 
	}
	private void UpdateBg(FbNodeDetail detail) {
		// The texture comes from Resources under the chapter's bgId; both alpha tweens are reset
		// and replayed so the new background fades in.
		Texture2D tex = Resources.Load("UI/bg_fb/" + detail.bgId, typeof(Texture2D)) as Texture2D ; 
		fbBg.mainTexture = tex ; 
		fbBg.GetComponent<TweenAlpha>().ResetToBeginning() ; 
		fbBg.GetComponent<TweenAlpha>().Play() ; 
		fbDown.GetComponent<TweenAlpha>().ResetToBeginning() ; 
		fbDown.GetComponent<TweenAlpha>().Play() ; 
	}
	private void UpdateTitle( FbNode node ) {
		OnInit() ; 
		// Formats the chapter number in Chinese numerals followed by the chapter name.
		string content = string.Format("第{0}章 {1}", Util.NumToChinese(node.id), node.name ) ; 
		lbTitle.text = content ; 
	}
	private void UpdateTitle( FbInfo info ) {
		OnInit() ; 
		string content = string.Format("{0}", info.name ) ; 
		lbTitle.text = content ; 
	}
	/// <summary>
	/// Dispatches on UIButton.current, the button that raised the event; intro and ending do
	/// nothing until a chapter detail is loaded.
	/// </summary>
	private void btnClickHandler() {
		UIButton btn = UIButton.current ; 
		switch( btn.gameObject.name ) {
		case "btnPrev" :
			ShowPrev () ; 
			break ; 
		case "btnNext" :
			ShowNext () ; 
			break ; 
		case "btnIntro" :
			if( currFbDetail != null ) {
				PlayFbStory( currFbDetail.introId ) ; 
			}
			break ; 
		case "btnEnding" : 
			if( currFbDetail != null ) {
				PlayFbStory( currFbDetail.endId ) ; 
			}
			break; 
		}
	}
	/// <summary>
	/// Hides the list before playing; when onEnd is given it replaces displayFbList, so that caller
	/// must restore the list itself.
	/// </summary>
	private void PlayFbStory( int storyId , Action onEnd = null ) {
		hideFbList ();
		if( onEnd != null ) {
			FbStoryPlayer.PlayStory( storyId , onEnd ) ; 
		}else {
			FbStoryPlayer.PlayStory( storyId ,displayFbList ) ; 
		}
	}
	public void hideFbList()
	{
		GameApplication.instance.uiMain.Hide();

		fbDown.gameObject.SetActive (false);
		scrollView.gameObject.SetActive (false);
		fbPanelPanel.SetActive (false);
	}
	public void displayFbList()
	{
		GameApplication.instance.uiMain.Show();
		fbDown.gameObject.SetActive (true);
		scrollView.gameObject.SetActive (true);
		fbPanelPanel.SetActive (true);
	}
	/// <summary>
	/// Clears mAutoShow so Start will not show another chapter, and returns the coroutine so
	/// callers can yield on it; -1 means the latest chapter.
	/// </summary>
	public Coroutine ShowChapter( int index = -1 ) {
		mAutoShow = false ; 
		OnInit() ; 
		return StartCoroutine(doShowChapter( index ) ) ; 
	}
	/// <summary>
	/// currentChapter is only updated once a chapter's detail loads, so next and previous step from
	/// the last chapter that was fully shown.
	/// </summary>
	public void ShowNext() {
		ShowChapter( currentChapter + 1 ) ; 
	}
	
	public void ShowPrev() {
		ShowChapter( currentChapter - 1 ) ; 
	}
	
	/// <summary>
	/// The previous button hides on the first chapter and the next button on the last, using the
	/// neighbours of currFbNode.
	/// </summary>
	private void UpdateBtnDisplay() {
		btnPrev.gameObject.SetActive( this.getPrevFbNode() != null ) ; 
		btnNext.gameObject.SetActive( this.getNextFbNode() != null ) ; 
		buttonsContainer.gameObject.SetActive(true);
	}
	/// <summary>
	/// Looks up currFbNode by reference; if the node is not in fbList, for example after LoadFbList
	/// rebuilt the list with new objects, it returns null.
	/// </summary>
	private FbNode getNextFbNode() {
		if( fbList != null && currFbNode != null ) {
			int currIndex = fbList.IndexOf( currFbNode ) ; 
			if( currIndex > -1 ) {
				int nextIndex = currIndex + 1 ; 
				if( nextIndex >= 0 && nextIndex < fbList.Count ) {
					return fbList[ nextIndex ] ; 
				}
			}
		}
		return null ; 
	}
	/// <summary>
	/// Returns null for an empty list or an index outside 0..Count-1.
	/// </summary>
	private FbNode getFbNodeByIndex(int index)
	{
		if ( fbList.Count > 0 && index > -1 && index < fbList.Count ) {
			return fbList[ index ] ; 
		}
		return null;
	}
	private FbNode getPrevFbNode() {
		if( fbList != null && currFbNode != null ) {
			int currIndex = fbList.IndexOf( currFbNode ) ; 
			if( currIndex > -1 ) {
				int prevIndex = currIndex - 1 ; 
				if( prevIndex >= 0 && prevIndex < fbList.Count ) {
					return fbList[ prevIndex ] ; 
				}
			}
		}
		return null ; 
	}
	
	private int currentChapter = -1 ; 
	/// <summary>
	/// Waits for the chapter list before it clamps the index.
	/// </summary>
	private IEnumerator doShowChapter( int index ) {
		
		while( loadState != LoadState.LOAD_SUCCESS ) {
			yield return null ; 
		}
		
		//  State Check 
		int maxIndex = fbList.Count - 1 ; 
		// Clamping example with 5 chapters (maxIndex 4): 7 or -1 become 4, -3 becomes 0, 2 stays
		// 2. With an empty list maxIndex is -1 and the lookup below returns null.
		if( index > maxIndex || index == -1 ) {
			index = maxIndex ; 
		}else if( index < 0 ) {
			index = 0 ; 
		}
		
		ChapterToShow = index; 
		FbPanel.FbNode tmpNode = getFbNodeByIndex (index);
		// An empty list ends the coroutine here, before mInfoReady is changed.
		if ( tmpNode == null ) {
			yield break ; 
		}

		this.mInfoReady = false ; 
		UpdateTitle( tmpNode  ) ; 
		
		currFbNode = tmpNode ; 
		int id = tmpNode.id ; 
		yield return StartCoroutine(LoadFbInfo(id)) ; 
		// If the detail request failed, nothing is cached, the grid and buttons keep their old
		// content, and mInfoReady is still set true at the end.
		if( fbInfo.ContainsKey(id) ) {
			FbPanel.FbNodeDetail detail = fbInfo[id] ; 
			UpdateBg(detail) ; 
			FindLabel ("Label",btnRewardBtn.transform).text = detail.curStar.ToString () + " / " + detail.maxStar.ToString ();
			btnRewardBtn.gameObject.SetActive( true ) ; 
			GameObject boxSprite = Find("boxSprite",btnRewardBtn.transform).gameObject;
			GameObject boxSpriteEmpty = Find("boxSpriteEmpty",btnRewardBtn.transform).gameObject;
			GameObject boxSpriteFull = Find("boxSpriteFull",btnRewardBtn.transform).gameObject;
			// prize_state 1 shows the full box, 2 the empty box, and any other value the plain
			// box.
			if (detail.prize_state == 1) {
				boxSprite.SetActive(false);
				boxSpriteEmpty.SetActive(false);
				boxSpriteFull.SetActive(true);
			}else if (detail.prize_state == 2)
			{
				boxSprite.SetActive(false);
				boxSpriteEmpty.SetActive(true);
				boxSpriteFull.SetActive(false);
			}else
			{
				boxSprite.SetActive(true);
				boxSpriteEmpty.SetActive(false);
				boxSpriteFull.SetActive(false);
			}
			// The children are copied into a list first so they can be destroyed without changing
			// the transform being enumerated.
			List<GameObject> childs = new List<GameObject>() ; 
			foreach( Transform child in grid.transform) {
				childs.Add(child.gameObject) ; 
			}
			childs.ForEach((GameObject c) => {
				UIEventListener.Get(c.gameObject).onClick += FbInfoClickHandler ; 
				NGUITools.Destroy(c) ; 
			}) ; 
			
			// Collected in detail.list order, which the guide pointer below uses to find the first
			// uncleared mission.
			List<FbMissionItem> missionItemList = new List<FbMissionItem>() ; 
			foreach( FbInfo info in  detail.list ) {
				
				GameObject item = NGUITools.AddChild(grid.gameObject, itemPrefab) ; 
				FbMissionItem tmpItem = item.GetComponent<FbMissionItem>() ; 
				tmpItem.info = info ; 
				
				UIEventListener.Get(item).onClick += FbInfoClickHandler ; 
				
				missionItemList.Add(tmpItem) ; 
			}
			
			// sortByName orders items by mission id, ascending, before the grid lays them out.
			grid.onCustomSort = sortByName ; 
			grid.Reposition();
			
			currentChapter = index ; 
			currFbDetail = detail ; 
			// The ending button appears only once the chapter's final mission, end_fb_id, is
			// cleared.
			btnEndingBtn.SetActive( detail.isCleared ) ; 
			UpdateBtnDisplay() ; 
			// Story playback and the half-second pause happen before unlock checks and guide
			// pointers, so those show only after the story ends.
			if( checkAutoPlayStory ) {
				yield return StartCoroutine(CheckAndPlayStory()) ; 
				yield return new UnityEngine.WaitForSeconds(0.5f) ; 
			}
			if( UnlockChecker.instance != null ) {
				yield return UnlockChecker.instance.StartCheckAndShow( new Player.LockType[] { Player.LockType.Fight_PvP , Player.LockType.Acitvity_Normal 
				                                                      , Player.LockType.Activity_Exp , Player.LockType.Activity_Merge_Material 
				                                                      , Player.LockType.Activity_Resource } , 0f ) ; 
			}
			Player player = Player.instance() ; 
			MissionModel m = player.mainMission ; 
			// For a player past the guide, a pointer marks the first uncleared mission when this
			// is index 1 and the chapter is not cleared, or when the main mission is an unfinished
			// Fb mission.
			if( player.HasOverGuide ) {
				if( ( index == 1 && !currFbNode.isCleared ) 
					|| ( m != null && !m.isCompleted && m.type == MissionModel.Type.Fb ) ) {
					FbMissionItem tmpItem = missionItemList.Find((FbMissionItem it) => {
						return it.info.cleared == false ; 
					}) ; 
					if( tmpItem != null ) {
						GuidePointer.Create( tmpItem.transform , GuidePointer.Direction.Down , "开始挑战" , new Vector3(0, -50 , 0 ) ) ; 
					}
				}
			}
			// A completed main mission opens MissionPanel after the chapter has loaded.
			if (player.HasOverGuide && m != null && m.isCompleted) {
				MissionPanel.Open();
			}
		}
		this.mInfoReady = true ; 
	}
	/// <summary>
	/// Plays the ending for a cleared chapter or the intro for an uncleared one, only if the server
	/// flag says it has not been shown, then waits for the story callback.
	/// </summary>
	private IEnumerator CheckAndPlayStory() {
		FbNodeDetail detail = currFbDetail ;
		bool storyIsEnd = true;
		Player player = Player.instance ();
		bool hasShowed = false ; 
		// Each branch sets the shown flag on the cached detail and tells the server, so revisiting
		// the chapter in this session or later does not replay it; the ending reports the last
		// mission id with type 2, the intro the first with type 1.
		if( detail.isCleared ) {
			hasShowed = detail.isEndShowed ; 
			if( !hasShowed ) {
				UpdateBg(detail) ; 
				storyIsEnd = false ; 
				PlayFbStory( detail.endId , delegate {
					storyIsEnd = true ; 
				}) ; 
				detail.isEndShowed = true ; 
				NetworkManager.instance.Request("player.warHandler.showedStory" , new SimpleJson.JsonObject(){
					{ "fbid" , detail.list.Last().id } , 
					{ "type" ,  2 } , 
				}) ; 
			}
		}else {
			hasShowed = detail.isIntroShowed ; 
			if( !hasShowed ) {
				UpdateBg(detail) ; 
				storyIsEnd = false ; 
				detail.isIntroShowed = true ; 
				PlayFbStory( detail.introId , delegate {
					storyIsEnd = true ; 
				} ) ;
				NetworkManager.instance.Request("player.warHandler.showedStory" , new SimpleJson.JsonObject(){
					{ "fbid" , detail.list.First().id } , 
					{ "type" ,  1 } , 
				}) ; 
			}
		}
		// storyIsEnd starts true, so no wait happens when no story was played.
		while( storyIsEnd == false ) {
			yield return null ; 
		}

		// The story callbacks passed above replace displayFbList, so the list is restored here
		// once the story ends.
		displayFbList ();

		fbPanelPanel.SetActive (true);
		scrollView.gameObject.SetActive (true);
		fbDown.SetActive (true);
	}
	private void playLastIntroStory() {
		StartCoroutine(playLastIntroStory1()) ; 
	}
	/// <summary>
	/// Loads the detail of the last chapter in fbList, plays its intro, and stores a PlayerPrefs
	/// flag keyed by player pid and intro story id.
	/// </summary>
	private IEnumerator playLastIntroStory1() {
		FbNode node = fbList[ fbList.Count - 1 ] ; 
		int fbId = node.id ; 
		yield return StartCoroutine(LoadFbInfo(fbId) ) ; 
		if( fbInfo.ContainsKey( fbId ) ) {
			FbNodeDetail detail = fbInfo[ fbId ] ; 
			UpdateBg( detail ) ; 
			PlayFbStory( detail.introId ) ; 
			PlayerPrefs.SetInt( string.Format("FB_STORY_STORY_ID_{0}_{1}" , Player.instance().pid , detail.introId) , 1 ) ; 
		}
	}
	
	/// <summary>
	/// Returns the first argument's mission id minus the second's, so smaller ids come first; ids 3
	/// and 5 give -2, placing 3 before 5.
	/// </summary>
	protected int sortByName(Transform s2, Transform s1) {
		FbMissionItem missionItem1 = s1.GetComponent<FbMissionItem>();
		FbMissionItem missionItem2 = s2.GetComponent<FbMissionItem>();
		return missionItem2.info.id - missionItem1.info.id;
	}

	public static bool OpenFbreward = false;

	/// <summary>
	/// Waits half a second so doShowChapter has a chance to load the detail; nothing opens if
	/// currFbDetail is still null or the panel was destroyed.
	/// </summary>
	private IEnumerator OpenReward()
	{
		yield return new UnityEngine.WaitForSeconds(0.5f);
		{
			if (this != null && currFbDetail != null) {
				FbReward.Open( currFbDetail , delegate(bool isScuues) {
					if (isScuues) {
						referRewardBox();
					}
				});
			}
		}
	}
	
	private void RewardBtnClickHandler( GameObject go ) {
		FbReward.Open( currFbDetail , delegate(bool isScuues) {
			if (isScuues) {
				referRewardBox();
			}
		});
	}
	/// <summary>
	/// Switches the box to the empty sprite, matching prize_state 2, after the reward panel reports
	/// a successful claim.
	/// </summary>
	private void referRewardBox()
	{
		GameObject boxSprite = Find("boxSprite",btnRewardBtn.transform).gameObject;
		GameObject boxSpriteEmpty = Find("boxSpriteEmpty",btnRewardBtn.transform).gameObject;
		GameObject boxSpriteFull = Find("boxSpriteFull",btnRewardBtn.transform).gameObject;
		
		boxSprite.SetActive(false);
		boxSpriteEmpty.SetActive(true);
		boxSpriteFull.SetActive(false);
	}
	/// <summary>
	/// Ignored until doShowChapter has finished, so clicks on a grid being rebuilt do nothing.
	/// </summary>
	private void FbInfoClickHandler( GameObject go ) {
		if( this.mInfoReady == false )  {
			return ; 
		}
		FbMissionItem missionItem = go.GetComponent<FbMissionItem>();
		if( missionItem.info != null ) {
			// Compares the mission's food cost with the player's food: cost 60 with maxFood 50
			// shows an alert; cost 10 with food 6 and maxFood 50 opens BuyFood, and a successful
			// purchase reruns this check and refreshes the item food states.
			if( missionItem.info.food > Player.instance().food || missionItem.info.food > Player.instance().maxFood) {
				if( missionItem.info.food > Player.instance().maxFood) {
					MessageBox.alert("粮草总量不足，请先升级农田！" , 3) ; 
				}else {
					BuyFood.Open(delegate(bool isScuues) {
						if (isScuues) {
							FbInfoClickHandler(go);
							referList();
						}
					}) ; 
				}

			}else {
				StartCoroutine(ShowFbDetail( missionItem.info ) ) ; 
			}
		}
	}
	/// <summary>
	/// Lets each mission item recompare its food cost after the player's food has changed.
	/// </summary>
	private void referList()
	{
		foreach( Transform child in grid.transform) {
			FbMissionItem c = child.GetComponent<FbMissionItem>();
			if (c != null) {
				c.checkFood(c.info.food);
			}
		}
	}
	public FbDetail fbDetail ; 
	/// <summary>
	/// Finds and links the detail view on first use, hides the list and buttons, then waits 0.2
	/// seconds before filling the detail.
	/// </summary>
	private IEnumerator ShowFbDetail( FbInfo info ) {
		if( fbDetail == null ) {
			fbDetail = Find<FbDetail>("Container/FbDetail") ; 
			fbDetail.fbPanel = this ; 
		}
		Find("Container/Scroll View").gameObject.SetActive(false) ; 
		buttonsContainer.gameObject.SetActive(false);
		yield return new UnityEngine.WaitForSeconds(0.2f) ; 
		fbDetail.info = info ; 
		fbDetail.Show() ; 
		
		UpdateTitle( info ) ; 
		UpdateEnemyInfo( info ) ; 
		UpdateWinConditions( info ) ; 
		UpdateDrops( info ) ; 
		btnRewardBtn.gameObject.SetActive(false);
	}
	public void UpdateEnemyInfo( FbInfo info ) {
		//  enemy team related information 
		this.Find<UILabel>("armyName", fbDetail.transform).text = info.generalName != null && info.generalName.Length > 0 ? info.generalName : "枪骑兵"; 
		if (info.generalSkillName != null && info.generalSkillName.Length > 0) {
			this.Find<UILabel>("skillLabel/name", fbDetail.transform).text = info.generalSkillName ; 
			Find("skillLabel", fbDetail.transform).gameObject.SetActive(true) ; 
		}else {
			Find("skillLabel", fbDetail.transform).gameObject.SetActive(false) ; 
		}
		// The face texture loads asynchronously; the callback checks that the panel still exists
		// and that a texture arrived before swapping the placeholder for the face.
		if (info.generalFace != null && info.generalFace.Length > 0) {
			GeneralTextureManager.getTexture (info.generalFace, "small" ,false , (Texture2D tex) => {
				if( this == null || tex == null ) return ; 
				this.Find<UITexture>("faceborder/face", fbDetail.transform).mainTexture = tex ; 
				Find ("faceborder/face",fbDetail.transform).gameObject.SetActive (true);
				Find ("faceborder/facenull",fbDetail.transform).gameObject.SetActive (false);
			});
		} else {
			Find ("faceborder/face",fbDetail.transform).gameObject.SetActive (false);
			Find ("faceborder/facenull",fbDetail.transform).gameObject.SetActive (true);
		}
		// The stat array is read in reverse: armyTeam1 shows stat[2] and armyTeam3 shows stat[0].
		this.Find<UILabel>("armyTeam1/num", fbDetail.transform).text = "X" + Convert.ToString(info.stat[2]) ; 
		this.Find<UILabel>("armyTeam2/num", fbDetail.transform).text = "X" + Convert.ToString(info.stat[1]) ; 
		this.Find<UILabel>("armyTeam3/num", fbDetail.transform).text = "X" + Convert.ToString(info.stat[0]) ; 
	}
	/// <summary>
	/// Each winStar id fills labels star1, star2 and on in order, with text looked up by id in
	/// config/win_star; the star is lit when the id is in star_get. With winStar [4,7] and star_get
	/// ["7"], star1 is unlit and star2 lit.
	/// </summary>
	public void UpdateWinConditions( FbInfo info ) {
		if( info.winStar.Count > 0 ) {
			SimpleJson.JsonObject obj = Util.loadJson<SimpleJson.JsonObject>("config/win_star" ) ; 
			int index = 1 ; 
			foreach( object obj1 in info.winStar ) {
				int i = Convert.ToInt32( obj1 );
				string value = ((object)obj[i.ToString()]).ToString();
				this.Find<UILabel>("star" + index + "/Label", fbDetail.transform).text = value ; 
				int r = System.Array.IndexOf( info.star_get , i.ToString()) ; 
				if( r == -1 ) {
					this.Find<UISprite>("star"+index+"/Sprite", fbDetail.transform).spriteName = "icon_star_02" ; 
				}else {
					this.Find<UISprite>("star"+index+"/Sprite", fbDetail.transform).spriteName = "icon_star_01" ; 
				}
				++index ; 
			}
		}
	}
	/// <summary>
	/// Clears the detail view's drop grid and repositions it before adding one DropItem per drop
	/// model, then repositions again so the new items are laid out.
	/// </summary>
	public void UpdateDrops( FbInfo info ) {
		UIGrid grid = fbDetail.transform.FindChild("Scroll View/Grid").GetComponent<UIGrid>() ; 
		List<GameObject> childs = new List<GameObject>() ; 
		foreach( Transform child in grid.transform) {
			childs.Add(child.gameObject) ; 
		}
		childs.ForEach((GameObject child) => {
			NGUITools.Destroy(child) ; 
		}) ; 
		
		grid.Reposition() ; 
		if( info.dropItems.Count > 0 ) {
			GameObject parentGo = grid.gameObject ; 
			foreach( object obj in info.dropItems ) {
				DropItemModel model = (DropItemModel)obj ; 
				DropItem.Create( parentGo , model , new Vector2() , new Vector2() ) ; 
			}
			grid.Reposition() ; 
		}
	}
	public void ReturnToFbList() {
		StartCoroutine(doReturnToFbList()) ; 
	}
	/// <summary>
	/// Hides the detail view and waits 0.4 seconds in total before restoring the list, buttons and
	/// chapter title.
	/// </summary>
	private IEnumerator doReturnToFbList() {
		
		fbDetail.Hide() ; 
		btnRewardBtn.gameObject.SetActive( true ) ;
		yield return new UnityEngine.WaitForSeconds(0.2f) ; 
		yield return new UnityEngine.WaitForSeconds(0.2f) ; 
		buttonsContainer.gameObject.SetActive(true);
		Find("Container/Scroll View").gameObject.SetActive(true) ; 
		
		UpdateTitle( currFbNode ) ; 
	}
	/// <summary>
	/// Retries every three seconds until the server answers OK; on success the list is cleared and
	/// refilled in server order and the loading overlay hidden.
	/// </summary>
	public IEnumerator LoadFbList() {
		while( loadState != LoadState.LOAD_SUCCESS ) {
			ShowLoading() ; 
			loadState = LoadState.LOADING ; 
			PomeloRequest req = NetworkManager.instance.Request("player.warHandler.fbList") ; 
			while( req.isDone == false ) {
				yield return null ; 
			}
			PomeloResponse resp = req.response ; 
			if( resp.isOk() ) {
				fbList.Clear() ; 
				List<object> data = resp.getData<List<object>>() ; 
				if( data.Count > 0 ) {
					data.ForEach((object dat) => {
						fbList.Add( new FbNode((SimpleJson.JsonObject)dat )) ; 
					}) ; 
				}
				loadState = LoadState.LOAD_SUCCESS ; 
				loading.Hide(View.AnimatorType.None) ; 
				yield break ; 
			}
			loadState = LoadState.LOAD_FAIL ; 
			yield return new WaitForSeconds(3) ; 
		}
	}
	public void ShowLastestChapter() {
		ShowChapter(-1) ; 
	}
	/// <summary>
	/// Returns at once when the chapter id is already cached, so each chapter's detail is fetched
	/// at most once unless a request fails.
	/// </summary>
	private IEnumerator LoadFbInfo( int fbId ) {
		if( fbInfo.ContainsKey(fbId) ) {
			yield break ; 
		}
		PomeloRequest req = NetworkManager.instance.Request("player.warHandler.fbInfo" , new SimpleJson.JsonObject(){
			{ "cid" , fbId }
		}) ; 
		while( req.isDone == false  ) {
			yield return null ; 
		}
		PomeloResponse resp = req.response ; 
		
		// The reply is parsed only when isOk; otherwise nothing is cached.
		if( !resp.isOk() ) {
			yield break ; 
		}
		SimpleJson.JsonObject data = resp.getData<SimpleJson.JsonObject>() ; 
		FbNodeDetail detail = new FbNodeDetail(data) ; 
		// Handles a cache entry added while this request was waiting, replacing it instead of
		// adding a duplicate key.
		if( fbInfo.ContainsKey(fbId) ) {
			fbInfo[ fbId ] = detail ; 
		}else {
			fbInfo.Add( fbId ,  detail ) ; 
		}
	}

	/// <summary>
	/// One chapter entry of the list reply; isCleared is true only when the clear field equals 1.
	/// </summary>
	public class FbNode {
		public FbNode( SimpleJson.JsonObject node ) {
			id = Convert.ToInt32( node["cid"] ) ; 
			name = Convert.ToString( node["name"] ) ; 
			isCleared = Convert.ToInt32( node["clear"]) == 1 ; 
		}
		public int id ; 
		public string name ; 
		public bool isCleared ; 
	}
	/// <summary>
	/// A chapter's full detail: story ids and shown flags, background id, star totals, prize state
	/// and its missions.
	/// </summary>
	public class FbNodeDetail {
		public FbNodeDetail( SimpleJson.JsonObject detail )  {
			id = Convert.ToInt32( detail["cid"]) ; 
			bgId = Convert.ToString( detail["bgId"]) ; 
			introId = Convert.ToInt32( detail["start"] ) ; 
			isIntroShowed = Convert.ToInt32( detail["showedS"] ) == 1 ; 
			endId = Convert.ToInt32( detail["end"] ) ; 
			isEndShowed = Convert.ToInt32( detail["showedE"] ) == 1 ; 	
			end_fb_id = Convert.ToInt32( detail["endId"]) ; 
			maxStar   = Convert.ToInt32( detail["maxStar"]) ; 
			curStar   = Convert.ToInt32( detail["curStar"]) ; 
			prize_state = Convert.ToInt32 (detail["prize_state"]);
			prize = (List<object>)detail["prize"] ;
			//  更新可以打的战斗信息 
			List<object> fbList = (List<object>)detail["list"] ; 
	
			// Copies missions in reply order; the chapter counts as cleared only when the mission
			// whose id equals end_fb_id is cleared.
			FbInfo[] tmpList = new FbInfo[fbList.Count] ; 
			isCleared = false ; 
			int i = 0 ; 
			fbList.ForEach((object dat) => {
				FbInfo info = new FbInfo((SimpleJson.JsonObject)dat) ; 
				tmpList[ i ++ ] = info ; 
				if( info.cleared && info.id == end_fb_id ) {
					isCleared = true ; 
				}
			}) ; 
			this.list = tmpList ; 
		}
		public int id ; 
		public FbInfo[] list ; 
		public int introId ; 
		public bool isIntroShowed ; 
		public int endId ; 
		public bool isEndShowed ;
		public int end_fb_id ;
		public string bgId ; 
		public bool isCleared = false; 
		public int maxStar ; 
		public int curStar ; 
		public int prize_state;
		public List<object> prize ;

	}

	/// <summary>
	/// One mission: a mission counts as cleared when its star count is above zero, star_get
	/// defaults to an empty array, and generalFrame stays null when the reply has no main entry.
	/// </summary>
	public class FbInfo {
		public FbInfo( SimpleJson.JsonObject info ) {
			id   = Convert.ToInt32( info["id"] ) ; 
			name = Convert.ToString( info["name"] ) ; 
			food = Convert.ToInt32( info["food"] ) ; 
			star = Convert.ToInt32( info["star"] ) ;
			winStar = info["win_star"] as SimpleJson.JsonArray ; 
			if (info.ContainsKey ("star_get")) {
				// star_get arrives as a comma-separated string; its parts are kept as strings and
				// compared with winStar ids turned into strings.
				star_get = Convert.ToString( info["star_get"] ).Split(',');
			}
			win  = Convert.ToString( info["win"] ) ; 
			stat = info["stat"] as SimpleJson.JsonArray ; 
			cleared = star > 0 ; 
			if( info.ContainsKey("drop") ) {
				List<object> array = (List<object>)info ["drop"] ; 
				array.ForEach(it => {
					dropItems.Add(new DropItemModel((SimpleJson.JsonObject)it)) ; 
				}) ; 
			}
			if( info.ContainsKey( "main" ) ) {
				SimpleJson.JsonObject temp = (SimpleJson.JsonObject)info["main"] ; 
				if( temp.ContainsKey("name")) {
					generalName = Convert.ToString(temp["name"]) ; 
				}
				if( temp.ContainsKey("skill_name") ) {
					generalSkillName = Convert.ToString( temp["skill_name"] ) ; 
				}
				if( temp.ContainsKey("pic") ) {
					generalFace = Convert.ToString( temp["pic"] ) ; 
				}
				// Maps the general's rate from kind and evo to a head frame sprite; unlisted rates
				// and missing kind or evo fall back to the green frame.
				if( temp.ContainsKey("kind") && temp.ContainsKey("evo") ) {
					string kind = Convert.ToString( temp["kind"] ) ; 
					int evo = Convert.ToInt32( temp["evo"] ) ; 
					GeneralRate rate = GeneralModel.getRate( Convert.ToString( kind) , evo) ; 
					switch( rate ){
					case GeneralRate.SR2 :
						generalFrame = "outbox_head_purple_03"; 
						break ; 
					case GeneralRate.SR1 :
						generalFrame = "outbox_head_purple_02"; 
						break ; 
					case GeneralRate.SR :
						generalFrame = "outbox_head_purple"; 
						break ; 
					case GeneralRate.R1 :
						generalFrame = "outbox_head_blue_02"; 
						break ;
					case GeneralRate.R :
						generalFrame = "outbox_head_blue"; 
						break ; 
					case GeneralRate.N1 :
						generalFrame = "outbox_head_green_02"; 
						break ; 
					default :
						generalFrame = "outbox_head_green"; 
						break ; 
					}
				}else {
					generalFrame = "outbox_head_green" ; 
				}
			}
		}
		public int id ; 
		public string name ; 
		public int food ; 
		public int star ; 
		public string[] star_get = new string[0];
		public string win ; 
		public SimpleJson.JsonArray winStar ; 
		public SimpleJson.JsonArray stat ; 
		public bool cleared ; 
		public string generalName ; 
		public string generalSkillName ; 
		public string generalFace ; 
		public string generalFrame ; 
		public List<DropItemModel> dropItems = new List<DropItemModel>() ; 
	}
	private  GameObject itemPrefab ; 
	public UIGrid grid ; 
	enum LoadState {
		NOT_LOAD , 
		LOADING , 
		LOAD_FAIL , 
		LOAD_SUCCESS
	}
	private Transform buttonsContainer ; 
	private UIScrollView scrollView ; 
	private UITexture fbBg ; 
	private GameObject fbDown ; 
	private GameObject fbPanelPanel ; 
	private GameObject  btnEndingBtn ; 
	private GameObject btnRewardBtn ; 
	/// <summary>
	/// Only LoadFbList writes this; doShowChapter polls it until it reads LOAD_SUCCESS.
	/// </summary>
	LoadState loadState = LoadState.NOT_LOAD ; 
	public FbNode  currFbNode = null ; 
	public FbNodeDetail currFbDetail = null ; 
	private List<FbNode>  fbList = new List<FbNode>() ; 
	/// <summary>
	/// Cache of chapter details keyed by chapter id, filled by LoadFbInfo; the story shown flags
	/// set in CheckAndPlayStory live on these cached objects.
	/// </summary>
	private Dictionary<int , FbNodeDetail> fbInfo = new Dictionary<int, FbNodeDetail>() ; 
	private UIButton btnPrev ; 
	private UIButton btnNext ; 
	private UILabel lbTitle ; 
	private static Dictionary<string , int> all = null ; 
	private static Action<GameObject> alm = null ; 
}
