/*
 * Shows a popup that lists server-configured ad entries in a scrolling grid, where each entry is a
 * clickable item that loads its own picture. Start resolves its child objects by path and starts
 * LoadInfo. LoadInfo fills and lays out the grid, then after one second shows a hint sprite if
 * there are more than three entries. Clicking an item disables every item, closes the popup and
 * opens the screen that matches the entry's key. OnMoveFinished replays the hint sprite a limited
 * number of times, counted in moveLength.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdPopup : PopupView {
	public string picUrl = string.Empty;
	/// <summary>
	/// Must be assigned before Start runs, because LoadInfo enumerates it to build the items.
	/// </summary>
	public List<ServerCfg.AdPopupElement> adPopups;
	
	private UITexture mTexture;
	private GameObject loading;
	private UIWidget contentWidget;
	private GameObject back;
	private UIScrollView view;
	private UIGrid grid;
	
	private GameObject itemPrefab;
	/// <summary>
	/// Counts how many times the hint sprite has played. LoadInfo takes it from 0 to 1, and
	/// OnMoveFinished replays while it is below 3, so the sprite plays three times in all (1 → 2 →
	/// 3), then is only hidden.
	/// </summary>
	private int moveLength;
	
	/// <summary>
	/// Holds the rank view so the "rank" key creates one only while none is held yet.
	/// </summary>
	private RankIndex rkIdx;
	
	
	void Start () {
		base.Start();
		mTexture = Util.Find<UITexture>(cacheTran, "Container/Texture");
		loading = cacheTran.FindChild("Container/loading").gameObject;
		contentWidget = Util.Find<UIWidget>(cacheTran, "Container");
		
		back = cacheTran.FindChild("back").gameObject;
		view = Util.Find<UIScrollView>(cacheTran, "back/View");
		grid = Util.Find<UIGrid>(cacheTran, "back/View/Grid");
		itemPrefab = Resources.Load("prefab2/common/adpopItem") as GameObject;
		StartCoroutine(LoadInfo());
	}
	
	IEnumerator LoadInfo() {
		// Activating back and waiting one frame lets its components start up before the grid is
		// filled.
		back.SetActive(true);
		yield return null;
		
		foreach(ServerCfg.AdPopupElement item in adPopups) 
		{
			AddItem(item);
		}
		// Reposition lays out the newly added children, and ResetPosition returns the scroll view
		// to its start. Both need every item to be added first.
		grid.Reposition();
		view.ResetPosition();
		GameObject sp = transform.FindChild("back/Sprite/Sprite").gameObject;
		yield return new WaitForSeconds(1);
		// For example, 4 entries show the sprite and set moveLength to 1. With 3 or fewer, the
		// sprite never appears and moveLength stays 0.
		if(adPopups.Count > 3) 
		{
			moveLength++;
			sp.SetActive(true);
		}
	}
	
	/// <summary>
	/// Hides the hint sprite. While moveLength is below 3, it restarts the scale, position and
	/// alpha tweens from their beginning, shows the sprite again and counts the play.
	/// </summary>
	public void OnMoveFinished() 
	{
		Transform sp = transform.FindChild("back/Sprite/Sprite");
		sp.gameObject.SetActive(false);
		TweenScale ts = sp.GetComponent<TweenScale>();
		TweenPosition tp = sp.GetComponent<TweenPosition>();
		TweenAlpha ta = sp.GetComponent<TweenAlpha>();
		if(moveLength < 3) 
		{
			ts.ResetToBeginning();
			ts.PlayForward();
			tp.ResetToBeginning();
			tp.PlayForward();
			ta.ResetToBeginning();
			ta.PlayForward();
			sp.gameObject.SetActive(true);
			moveLength++;
		}
	}
	
	void AddItem(ServerCfg.AdPopupElement item) 
	{
		// Each item is instantiated under the grid, and its picUrl is set here, before its own
		// Start reads it to load the picture.
		GameObject go = NGUITools.AddChild(grid.gameObject, itemPrefab);
		go.GetComponent<AdpopItem>().picUrl = item.pic;
		// The entry key rides on the listener's parameter, and BtnOnclick reads it back to choose
		// the target screen.
		UIEventListener.Get(go.gameObject).parameter = item.key;
		UIEventListener.Get(go.gameObject).onClick = BtnOnclick;
	}
	
	public void BtnOnclick(GameObject s) 
	{
		// Disabling every item first keeps a second click from opening another screen while the
		// popup closes.
		foreach(Transform t in grid.transform) 
		{
			t.GetComponent<UIButton>().isEnabled = false;
		}
		string key = UIEventListener.Get(s).parameter.ToString();
		// The popup closes before the switch, so a key that matches no case only closes it.
		Close();
		switch(key) 
		{
			case "hongBao":
				// A clan_id of 0 selects the ClanHongbao prefab; any other value opens
				// ClanHongBaoPanel.
				if(Player.instance().clan_id == 0) 
				{
					ClanHongbao cs = Util.CreateView<ClanHongbao>("prefab2/Clan/Hongbao");
				}else 
				{
					ClanHongBaoPanel chb = Util.CreateView<ClanHongBaoPanel>(string.Empty);
				}
			break;
			case "rank":
				if(rkIdx == null) 
				{
					rkIdx = Util.CreateView<RankIndex>(string.Empty);
				}
			break;
			case "clanFight":
				if(Player.instance().clan_id == 0) 
				{
					GameObject clonePrefab = Resources.Load("prefab2/Clan/NoClanFight") as GameObject;
					GameObject clonedObj = NGUITools.AddChild(GameApplication.instance.gameObject, clonePrefab);
				}else 
				{
					ClanFight clanFight = Util.CreateView<ClanFight>(string.Empty);
				}
			break;
			case "upLevel":
				chongji.Open();
			break;
			case "jchd":
				JingCaiHuoDong.CreateHuoDongPanel ();
			break;
			case "fb":
				GameApplication.instance.SetController(ControllerId.Fb,false,true);
			break;
			case "shop":
				// "shop" and "pur" both open the Shop controller and differ only in the defaultTab
				// set beforehand (3 versus 2).
				Shop_Jiuguan.defaultTab = 3;
				GameApplication.instance.SetController(ControllerId.Shop,false,true);
			break;
			case "pur":
				Shop_Jiuguan.defaultTab = 2;
				GameApplication.instance.SetController(ControllerId.Shop,false,true);
			break;
			case "activity":
				GameApplication.instance.SetController(ControllerId.Activity,false,true);
			break;
			case "clan":
				// A clan_id of 0 instantiates Clan_Panel, otherwise MyClan, in both cases under
				// GameApplication's object.
				if(Player.instance().clan_id == 0) 
				{
					GameObject clonePrefab = Resources.Load("prefab2/Clan/Clan_Panel") as GameObject;
					GameObject clonedObj = NGUITools.AddChild(GameApplication.instance.gameObject, clonePrefab);
				}else 
				{
					GameObject clonePrefab = Resources.Load("prefab2/Clan/MyClan") as GameObject;
					GameObject clonedObj = NGUITools.AddChild(GameApplication.instance.gameObject, clonePrefab);
				}
			break;
					
		}
	}
}
