/*
 * Shows the arena entry popup. Start requests arena data, fills the prize and exchange grids from
 * the reply, and starts a one-second countdown when the reply has no player list. A coroutine
 * meanwhile checks whether the team has empty slots. The go button leads through GoRankMap, which
 * may first offer the team screen, and OpenRankMap hands the stored reply to a new RankMap.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SimpleJson;

public class RankIndex : PopupView {

	private JsonObject json;

	private UIButton leftButton;
	private UIButton rightButton;
	
	private UIScrollBar scrollBar;
	
	private UIScrollView exchScroll;
	private UIGrid exchGrid;
	private UIPanel exchPanel;
	
	private float init_x;

	private List<DropItemModel> prizeList = new List<DropItemModel>();
	private List<DropItemModel> exchList = new List<DropItemModel>();
	
	private bool isFull = true;
	
	private bool bMapOpened = false;
	private bool bOpen = true;
	
	private DateTime  endTime ;
	
	/// <summary>
	/// Polls the request once per frame. On an error it alerts and stops, which leaves the grids
	/// empty and the go button unwired.
	/// </summary>
	IEnumerator Start () {
		base.Start ();
		SoundManager.PlayBgm("bgm/04");
		PomeloRequest req = NetworkManager.instance.Request ("player.arena2Handler.random", null);
		while (!req.IsDone) {
			yield return null;
		}
		PomeloResponse resp = req.Response;
		if (!resp.IsOk) { 
			MessageBox.alert(resp.getErr(), 1);
			yield break;
		}
		
		json = resp.getData();
		if (json.ContainsKey("prize")) {
			List<object> tmpList = (List<object>)json["prize"];
			tmpList.ForEach (m => {
				prizeList.Add(new DropItemModel((JsonObject)m));
			});
		}
		
		if (json.ContainsKey("exch")) {
			List<object> exList = (List<object>)json["exch"];
			exList.ForEach (m => {
				JsonObject obj = (JsonObject)m;
				// Exchange entries without a prize key are skipped.
				if (obj.ContainsKey("prize")) {
					exchList.Add(new DropItemModel((JsonObject)obj["prize"]));
				}
			});
		}
		
		// A reply without "list" means the arena is not open. endTime becomes now plus left_time
		// seconds, and bOpen stays false until RefrushTime sees that time pass.
		if (!json.ContainsKey("list")) {
			endTime = DateTime.UtcNow.AddSeconds(Convert.ToInt32(json["left_time"]));
			InvokeRepeating("RefrushTime", 1f, 1f);
			bOpen = false;
		}

		Transform listTrans = transform.FindChild ("Container/not_open/Panel/Container/Container");
		UIGrid prizeGrid = Util.Find<UIGrid>(listTrans, "prize");
		GameObject prefab = Resources.Load<GameObject> ("prefab2/fb/DropItemGeneral");
		prizeList.ForEach (m => {
			DropItem item = DropItem.Create(prizeGrid.gameObject, m, Vector2.zero, Vector2.zero);
			item.labelColor = "78523a";
			item.num_enabled = false;
			item.depth = 5;
		});
		prizeGrid.repositionNow = true;
		
		exchGrid = Util.Find<UIGrid>(listTrans, "exch/Grid");
		exchScroll = Util.Find<UIScrollView>(listTrans, "exch");
		exchPanel = exchScroll.transform.GetComponent<UIPanel>();
		exchList.ForEach(m => {
			DropItem item = DropItem.Create(exchGrid.gameObject, m, Vector2.zero, Vector2.zero);
			item.depth = 5;
			item.num_enabled = false;
		});
		exchGrid.repositionNow = true;
		exchScroll.ResetPosition();
		EventDelegate.Add(Find<UIButton>("Container/not_open/btnGo").onClick, GoRankMap);
		
		// isFull stays true until this check finishes, so a click before then opens the map
		// without the team prompt.
		StartCoroutine(GeneralToTeam());
	}
	
	public void ShowTxt2(){
		Transform txt2Trans = this.transform.FindChild("Container/txt2");
		txt2Trans.gameObject.SetActive(true);
	}
	
	public void GoRankMap() {
		if (!bOpen) {
			MessageBox.alert("奖励结算中，请稍后再进入战场");
			return;
		}
		// With empty slots, the first choice of the confirm dialog switches to the team controller
		// and the other choice opens the map. The popup closes either way.
		if (!isFull) {
			MessageBox.confirm("[78523a]您有多余的武将栏没有上阵武将，前往阵容上阵更多武将可以提高战斗力哦。[-]",  is_go => {
				if (is_go) {
					app.SetController(ControllerId.Team, false, true);
        } else {
				  	OpenRankMap();
				}
				Close ();
			}, "阵 容", "继 续");
		} else {
			OpenRankMap();
			Close();
		}
		
	}
	
	void OpenRankMap() {
		bMapOpened = true;
		RankMap rankMap = Util.CreateView<RankMap>();
		rankMap.json = json;
	}
	
	/// <summary>
	/// RankMap plays its own music and restores the controller's music when it is destroyed, so
	/// this only restores the music when no map was opened.
	/// </summary>
	protected override void CloseHandler () {
		if(!bMapOpened) {
			SoundManager.PlayBgm(app.CurrentController.bgm);
		}
		base.CloseHandler ();
	}
	
	/// <summary>
	/// Once the countdown passes zero the arena counts as open and json is cleared, so the next
	/// RankMap fetches fresh data in its parseData.
	/// </summary>
	void RefrushTime() {
		string timeStr = Util.ClearTimeSpanToStr(endTime - DateTime.UtcNow);
		if ((endTime - DateTime.UtcNow).TotalSeconds <= 0) {
			bOpen = true;
			json = null;
			this.CancelInvoke("RefrushTime");
		}
	}
	
	/// <summary>
	/// Waits for the player's team list and sets isFull when the list size reaches player.teamSize.
	/// For example, 4 members with a team size of 5 gives false.
	/// </summary>
	IEnumerator GeneralToTeam() {
		Player player = Player.instance();
		bool teamLoaded = false;
		GeneralModel[] arrTeam = new GeneralModel[5];
		int teamMemberCount = 0;
		player.getTeam((list)=>{
			teamMemberCount = list.Count;
			list.CopyTo(arrTeam);
			teamLoaded = true;
		}, false);
		while(!teamLoaded){
			yield return null;
		}
		if (teamMemberCount >= player.teamSize) {
			isFull = true;
		}else{
			isFull = false;
		}
	}
	
	/// <summary>
	/// Only creates the view; its Start does all the loading.
	/// </summary>
	public static RankIndex Open() {
		RankIndex obj = Util.CreateView<RankIndex>();
		return obj;
	}
}
