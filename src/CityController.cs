/*
 * Builds and runs the city home screen. InitController loads the map root and city UI prefabs one
 * after the other, instantiates them, adds both to objects and leaves them inactive. Start then
 * wires the UI panel and the map's HomeController to this instance and, for players past the
 * guide, runs one chain of startup prompts: broadcast, ad popup, sign-in prize, new-general hint,
 * unlock check, then a battlefield or main-mission pointer. Each prompt waits for the previous one
 * to close. Only at the end of the chain does it subscribe to player changes, and OnDestroy
 * removes that subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CityController : Controller
{
	public override ControllerId cid { get { return ControllerId.CityHome; } }

	public override string bgm
	{
		get
		{
			return "bgm/01";
		}
	}

	/// <summary>
	/// Set by checkNewGeneralToTeam itself, so the team hint is checked at most once while this
	/// static keeps its value, even if the city screen is entered again.
	/// </summary>
	public static bool hasCheckNewGeneralToTeam = false;
	GameObject mPrefabMapRoot;
	GameObject mPrefabUi;

	GameObject mapRoot;
	GameObject cityUIPanel;
	public HomeController homeController;

	/// <summary>
	/// Static, so the ad popup and the broadcast panel each appear at most once across every
	/// CityController instance.
	/// </summary>
	static bool AdPopuped = false;
	static bool hasBroadPopuped = false;

	public static CityController instance = null;

	private CityUIPanel cityUI;

	protected override void Awake ()
	{
		base.Awake ();
		instance = this;
	}

	public override IEnumerator InitController(GameApplication app, ControllerId fromId)
	{
		yield return StartCoroutine (base.InitController (app, fromId));

		// The map prefab is awaited before the UI prefab is requested, so the two loads run one
		// after the other.
		var rqMap = Resources.LoadAsync<GameObject>("prefab2/main/Map Root");
		yield return rqMap;
		var mapPrefab = rqMap.asset as GameObject;
		
		var rq = Resources.LoadAsync<GameObject>("prefab2/main/cityUIPanel");
		
		yield return rq;
		var cityUIPrefab = rq.asset as GameObject;

		mapRoot = GameObject.Instantiate(mapPrefab) as GameObject;
		cityUIPanel = NGUITools.AddChild(gameObject, cityUIPrefab);

		objects.Add (mapRoot);
		objects.Add (cityUIPanel);

		// Both instances start inactive here; Start relies on mapRoot and cityUIPanel having been
		// set by this method.
		objects.ForEach(delegate(GameObject go) {
			go.SetActive(false);
		});
	}

	protected override IEnumerator Start ()
	{
		yield return StartCoroutine (base.Start ());

		InitCityUIHandle (mapRoot, cityUIPanel);
		app.displayMainUI (true);
		OnInited (true);
		
		Player player = Player.instance();
		// Players who have not finished the guide get none of the prompts below and never get the
		// onChange subscription at the end.
		if (!player.HasOverGuide) yield break;

		// 检查公告面板
		// 广告弹窗

		
		// 因为要确保游戏广播的弹出在自动战斗之后, 所以等待引导结束
		do {
			// The do-while yields at least one frame before checking the action queue.
			yield return null;
		} while(app.actionQueueManager.inProgress);
		if (!hasBroadPopuped && !Defines.InReview) {
			hasBroadPopuped = true;
			var bp = Util.CreateView<BroadPanel>(string.Empty);
			while (bp != null && !bp.isClosed) {
				yield return null;
			}
		}

		List<ServerCfg.AdPopupElement> adPopups = ServerCfg.Instance.adPopups;
		// An empty ad list leaves AdPopuped false, so a later visit can still show ads once the
		// list has entries.
		if (!AdPopuped && adPopups.Count > 0 && !Defines.InReview) {
			AdPopuped = true;
			var adPopup = Util.CreateView<AdPopup>(string.Empty);
			adPopup.adPopups = adPopups;
			adPopup.Show();
			while (!adPopup.isClosed) {
				yield return null;
			}
		}
		
		
		// 检查签到, 补领
		float start_time = Time.time;
		// -1 means the unread count is not known yet. The loop polls each frame for up to 3
		// seconds; if it is still -1 after that, the test below fails and the sign-in prize is
		// skipped.
		int unreadSign = -1;
		do {
			unreadSign = player.GetUnread(Player.UnreadMsgType.SignMission);
			if (Time.time - start_time > 3) break;
			yield return null;
		} while (unreadSign == -1);

		if (unreadSign > 0) {
			// Waits briefly, then for any open popup, so the prize view does not open on top of
			// another one.
			yield return new WaitForSeconds(0.1f);
			while (PopupView.HasPopup) {
				yield return null;
			}
			if (Defines.InReview) yield break; //部分玩家可能会通过补签两天赚的钻石, 所以不允许
			var dpview = DayPrizeView.Open();
			bool dpviewClosed = false;
			// The closure sets a local flag that ends the wait loop. The handler is removed
			// afterwards so the view does not keep a reference to this coroutine.
			View.OnClosedDelegate del = delegate (bool h) {
				dpviewClosed = true;
			};
			dpview.onClosed += del;
			while (!dpviewClosed) {
				yield return null;
			}
			if (dpview != null) {
				dpview.onClosed -= del;
			}
		}

		// 新武将上阵
		if (!hasCheckNewGeneralToTeam) {
			yield return StartCoroutine(checkNewGeneralToTeam());
		}
		
		// 首次解锁提示
		yield return UnlockChecker.instance.StartCheckAndShow ();

		// With 0, 1 or 2 fights today, the battlefield pointer is shown and the mission guide is
		// skipped; with 3 or more, only the mission guide runs.
		if (RankStart.TodayFightCount < 3) {
			// 解锁战场
			var sb = app.FindView<SecondBar>();
			if (sb != null) {
				Transform tran_btn_pvp = sb.Find("buttons/0");
				if (tran_btn_pvp != null) {
					var gp = GuidePointer.Create(tran_btn_pvp, GuidePointer.Direction.Down, "跨服战场已开启！", new Vector3(0, -30));
					// Blocks the rest of the chain until gp compares equal to null.
					while (gp != null) {
						yield return null;
					}
				}
			}
		} else {
			// 主线任务指引
			yield return StartCoroutine(missionGuide());
		}

		// Reached only when no earlier yield break ran, so the mission-completion handler is
		// registered only after the full startup chain.
		player.onChange += this.OnPlayerDataChange;
	}

	void InitCityUIHandle(GameObject mapRoot, GameObject cityUIPanel) {
		cityUI = cityUIPanel.GetComponent<CityUIPanel>();
		cityUI.cityController = this;
		
		// Looks up the child named "HomeController" under the map root; selection events from it
		// drive BuildingSelectChangeHandle.
		homeController = mapRoot.transform.FindChild("HomeController").GetComponent<HomeController>();
		homeController.onBuildingSelectChange += this.BuildingSelectChangeHandle;
	}

	/// <summary>
	/// Reacts only to the "mainMission" key with a completed MissionModel, opening the mission
	/// panel after a delay.
	/// </summary>
	void OnPlayerDataChange (string key, object val)
	{
		if (key == "mainMission") {
			var mission = val as MissionModel;
			if (mission == null) return;
			if (mission.isCompleted) {
				StartCoroutine(delayOpenMissionPanel());
			}
		}
	}

	/// <summary>
	/// Waits delay seconds (1 by default), then for popups to close. It opens nothing if the action
	/// queue is still busy at that point.
	/// </summary>
	IEnumerator delayOpenMissionPanel(float delay = 1)
	{
		yield return new WaitForSeconds(delay);
		while(PopupView.HasPopup) {
			yield return null;
		}
		if (app.actionQueueManager.inProgress) {
			yield break;
		}
		MissionPanel.Open();
	}

	/// <summary>
	/// Checks run in order: a pending building closes the menu, an empty slot that is not under
	/// construction opens the build list, and otherwise the selection state shows or hides the
	/// building menu.
	/// </summary>
	void BuildingSelectChangeHandle (BuildingController bController)
	{
		var building = bController.dataSource;
		if (building.pending) {
			hideBuildingMenu();
			return;
		}
		if (building.isSpace() && !building.isBuilding()) {
			cityUI.showBuildList(bController);
			return;
		} 
		if (bController.isSelected) {
			showBuildingMenu(bController);
		} else {
			hideBuildingMenu();
		}
	}

	void showBuildingMenu (BuildingController bController)
	{
		cityUI.showBuildingMenu (bController);
	}

	public void hideBuildingMenu()
	{
		// Hiding the menu also clears the map's selection, so the two stay in step.
		cityUI.hideBuildingMenu();
		homeController.CancelSelectBuilding ();
	}

	public void cancelSelectBuilding()
	{
		if (homeController != null) {
			homeController.CancelSelectBuilding ();
		}
	}
	
	void showBuildingDetail(Building building) {
		
	}
	
	void showBuildingUpgrade(Building building) {
		
	}
	
	void showBuildList(Building building) {
		
	}
	
	IEnumerator checkNewGeneralToTeam()
	{
		hasCheckNewGeneralToTeam = true;
		var player = Player.instance();
		var teamLoaded = false;
		// CopyTo needs the team list to fit into these five slots; empty slots stay null for
		// CanGeneralJoinTeam.
		GeneralModel[] arrTeam = new GeneralModel[5];
		int teamMemberCount = 0;
		player.getTeam(delegate(List<GeneralModel> list){
			teamMemberCount = list.Count;
			list.CopyTo(arrTeam);
			teamLoaded = true;
		});
		while (!teamLoaded) {
			yield return null;
		}
		// A team that is already at player.teamSize needs no hint, so the general list is never
		// requested.
		if (teamMemberCount >= player.teamSize) yield break;
		
		var generalLoaded = false;
		Dictionary<int, GeneralModel> generals = null;
		player.getGenerals(delegate(Dictionary<int, GeneralModel> list){
			generals = list;
			generalLoaded = true;
		});
		while (!generalLoaded) {
			yield return null;
		}
		if (generals == null) yield break;
		
		bool showGuide = false;
		// Stops at the first general that can join; one match is enough to show the hint.
		foreach (var gen in generals.Values) {
			if (TeamPanel.CanGeneralJoinTeam(arrTeam, null, gen)) {
				showGuide = true;
				break;
			}
		}
		
		if (showGuide) {
			var bb = app.FindView<BottomBar>();
			// The team button is child 8 under the bottom bar's buttons node.
			var teamTran = bb.Find(string.Format("buttons/{0}", 8));
			if (teamTran != null) {
				while(PopupView.HasPopup) {
					yield return null;
				}
				var p = GuidePointer.Create(teamTran, GuidePointer.Direction.Down, "可上阵新武将");
				p.Show();
				while(p != null) {
					yield return null;
				}
			}
		}
	}

	/// <summary>
	/// Polls player.mainMission each frame for up to about 3 seconds. A completed mission opens the
	/// mission panel and waits for it to close. A Build or Upgrade mission that is not in progress
	/// points at the mission button, and an Fb mission points at bottom-bar button 2; neither
	/// pointer is waited on.
	/// </summary>
	IEnumerator missionGuide()
	{
		Player player = Player.instance();
		MissionModel m = null;
		float start_time = Time.time;
		do {
			m = player.mainMission;
			yield return null;
		} while(m == null && Time.time - start_time <= 3);
		
		if (m == null) yield break;
		if (m.isCompleted) {
			yield return new WaitForSeconds(0.5f);
			bool mpClosed = false;
			View.OnClosedDelegate del = delegate (bool h) {
				mpClosed = true;
			};
			var mp = MissionPanel.Open();
			mp.onClosed += del;
			while (!mpClosed) {
				yield return null;
			}
			if (mp != null) {
				mp.onClosed -= del;
			}
		} else if (m.type == MissionModel.Type.Build || m.type == MissionModel.Type.Upgrade) {
			while(PopupView.HasPopup) {
				yield return null;
			}
			if (!MissionPanel.isInProgress(m)) {
				var cityPanel = CityUIPanel.instance;
				if (cityPanel != null) {
					GuidePointer.Create(cityPanel.Find("buttons/3BtnMission"), GuidePointer.Direction.Up, m.name, new Vector3(0, 30, 0));
				}
			}
		} else if (m.type == MissionModel.Type.Fb) {
			yield return new WaitForSeconds(0.5f);
			while(PopupView.HasPopup) {
				yield return null;
			}
			BottomBar bb = UIMain.instance.bottomBar;
			GuidePointer.Create(bb.Find("buttons/2"), GuidePointer.Direction.Down, "攻打副本完成任务", new Vector3(0, -15, 0));
		}
	}

	protected override void OnDestroy ()
	{
		Player player = Player.instance();
		if (player != null) {
			// Removes the handler added at the end of Start; removing one that was never added has
			// no effect.
			player.onChange -= this.OnPlayerDataChange;
		}
		base.OnDestroy ();
	}
}
