/*
 * Shows the arena map. parseData fetches or reuses the arena reply, builds the player list and
 * counts, and initMap places a city item for each player at the fixed position its idx selects in
 * map. A one-second timer counts down to the reply's end time and returns to RankIndex when it
 * runs out. A sixty-second timer refetches the data and updates city power, and a PVP change event
 * rebuilds every city. Four cloud sprites loop through random drifts and fades, and
 * RankStart.oldIdx links a finished battle back to the city to highlight.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SimpleJson;

public class RankMap : PopupView {
	
	public List<RankPlayerModel> playerList = new List<RankPlayerModel>();
	public List<GameObject> playerListGameObject = new List<GameObject>();
	public JsonObject json;
	private UILabel lbGet;
	private int beforeTime = 0;
	
	private UILabel lbLose;

	private int getCnt;
	private int loseCnt;

	private int food;

	private UILabel leftTime;
	/// <summary>
	/// Fixed layout of the 20 cities, keyed by the idx each player entry carries. Every idx the
	/// server sends must be one of these keys, or the lookups in initMap throw.
	/// </summary>
	private Dictionary<int, RankCity> map = new Dictionary<int, RankCity>() {
		{10, new RankCity(new Vector3(351, -442, 0), RankCity.CityType.big)},
		{18, new RankCity(new Vector3(236, -764, 0), RankCity.CityType.small)},
		{4 , new RankCity(new Vector3(602, -491, 0), RankCity.CityType.big)},
		{17, new RankCity(new Vector3(523, -625, 0), RankCity.CityType.small)},
		{5 , new RankCity(new Vector3(459, -830, 0), RankCity.CityType.big)},
		{16, new RankCity(new Vector3(738, -406, 0), RankCity.CityType.small)},
		{2 , new RankCity(new Vector3(717, -752, 0), RankCity.CityType.big)},
		{6 , new RankCity(new Vector3(609, -963, 0), RankCity.CityType.big)},
		{15, new RankCity(new Vector3(1024, -463, 0),RankCity.CityType.small)},
		{0 , new RankCity(new Vector3(905, -612, 0), RankCity.CityType.big)},
		{12, new RankCity(new Vector3(980, -751, 0), RankCity.CityType.small)},
		{11, new RankCity(new Vector3(810, -900, 0), RankCity.CityType.big)},
		{19, new RankCity(new Vector3(845, -1048, 0),RankCity.CityType.small)},
		{3 , new RankCity(new Vector3(1215, -473, 0),RankCity.CityType.big)},
		{1 , new RankCity(new Vector3(1125, -633, 0),RankCity.CityType.big)},
		{14, new RankCity(new Vector3(1345, -562, 0),RankCity.CityType.small)},
		{13, new RankCity(new Vector3(1235, -782, 0),RankCity.CityType.small)},
		{7 , new RankCity(new Vector3(1164, -932, 0),RankCity.CityType.big)},
		{9 , new RankCity(new Vector3(1509, -458, 0),RankCity.CityType.big)},
		{8 , new RankCity(new Vector3(1484, -693, 0),RankCity.CityType.big)},
	};
	
	public List<MapCityItem> items;
	private UITexture smPic;
	private GameObject smLoad;
	private bool bShow = false;
	DateTime  EndTime;
	void Start () {
		SoundManager.PlayBgm("bgm/04");
		base.Start();
		
		lbGet = Find<UILabel>("btnPanel/Current/lbGet");
		lbLose = Find<UILabel>("btnPanel/Current/lbLose");
		leftTime = Find<UILabel>("btnPanel/Current/lbTime");
		
		smPic 	= Find<UITexture>("RankSmTwo/Container/back_title/View/Texture");
		smLoad	= Find("RankSmTwo/loading").gameObject;

		StartCoroutine(initMap());
		
		// RefrushTime does nothing until parseData has filled json, so the countdown starts
		// showing only once the data has loaded.
		InvokeRepeating("RefrushTime", 1f, 1f);
		
		Player.instance().OnPvpChange += OnRankPvpChange;
		
		YunStart();
		
		InvokeRepeating ("RefreshData", 60, 60);
	}
	
	protected override void OnDestroy ()
	{
		// Removes the handler added in Start so the player object stops calling into this view,
		// then restores the current controller's music.
		Player.instance().OnPvpChange -= OnRankPvpChange;
		
		base.OnDestroy();
		SoundManager.PlayBgm(app.CurrentController.bgm);
	}

	private void OnRankPvpChange()
	{
		// Clearing json forces parseData to refetch, and the old city objects are destroyed before
		// initMap creates new ones.
		json 	= null;
		Util.DestroyList (playerListGameObject);
		StartCoroutine(initMap());
	}
	
	void YunStart() {
		Transform yuan = transform.FindChild("Container/map/Texture");
		YunReset (yuan.FindChild ("Sprite1").gameObject);
		YunReset (yuan.FindChild ("Sprite2").gameObject);
		YunReset (yuan.FindChild ("Sprite3").gameObject);
		YunReset (yuan.FindChild ("Sprite4").gameObject);
	}
	
	/// <summary>
	/// Gives a cloud a random scale from 0.6 to 1.4 and a horizontal drift that always crosses
	/// x=900. A start of 1100 picks an end between 304 and 900, and a start of 600 picks one
	/// between 900 and 1400. The second duration assignment, 10 to 30 seconds, is the one that
	/// takes effect. The one-shot onFinished handler calls YunReset again, so each cloud loops with
	/// new random values.
	/// </summary>
	void YunReset(GameObject go) {
		float s = UnityEngine.Random.Range (0.6f, 1.4f);
		go.transform.localScale = new Vector3 (s,s, 0);
		
		TweenPosition tp = go.GetComponent<TweenPosition> ();

		float delay = UnityEngine.Random.Range (0, 20f);
		Vector3 v3 = go.transform.localPosition;
		tp.duration = UnityEngine.Random.Range (20f, 40f);

		float xp1 = UnityEngine.Random.Range (304f, 1400f);
		float xp2 = xp1 > 900f ? UnityEngine.Random.Range (304f, 900f) : UnityEngine.Random.Range (900f, 1400f);
		float yp = UnityEngine.Random.Range (-50f, 50f);

		tp.from = new Vector3 (xp1, v3.y + yp, 0);
		tp.to = new Vector3 (xp2, v3.y + yp, 0);
		tp.delay = delay;
		tp.duration = UnityEngine.Random.Range (10f, 30f);
		tp.ResetToBeginning();
		tp.PlayForward();
		
		float to = UnityEngine.Random.Range (0.3f, 0.8f);
		// The fade-in shares the drift's delay, so it begins when the cloud begins to move.
		YunAlpth (go, 0, to, delay);
		EventDelegate.Add(tp.onFinished, () => {
			YunReset(go);
		}, true);
	}
	
	void YunAlpth(GameObject go,float from,float to, float delay = 0) {
		TweenAlpha alpha = go.GetComponent<TweenAlpha> ();
		alpha.duration = UnityEngine.Random.Range (0.4f, 1f);
		alpha.from = from;
		alpha.to = to;
		// This overwrites the random duration, so every fade lasts one second.
		alpha.duration = 1f;
		alpha.delay = delay;
		alpha.ResetToBeginning();
		alpha.PlayForward();
	}
	
	/// <summary>
	/// Shows the time left until EndTime. When that time has passed it closes the map, reopens
	/// RankIndex and stops this timer. Nothing updates while json is cleared for a refetch.
	/// </summary>
	void RefrushTime() {
		if(json != null)
		{
			string timeStr = Util.ClearTimeSpanToStr(EndTime - DateTime.UtcNow);
			if ((EndTime - DateTime.UtcNow).TotalSeconds > 0)
			{
				leftTime.text = timeStr;
			} 
			else 
			{
				leftTime.text = "0:00:00";
				Close();
				Util.CreateView<RankIndex>();
				this.CancelInvoke("RefrushTime");
			}
		}
	}
	
	#region 点击行为
	public void ShowSmInfo(){
		Find ("RankSmTwo").gameObject.SetActive(true);
		
		// After one successful load bShow is set, and later calls only show the panel again.
		if (bShow)
		{
			return ;
		}
		
		smLoad.SetActive (true);
		
		// When pvprankPic is empty the load is skipped and the loading indicator stays on.
		// Otherwise the texture named by pvprankPicTwo is fetched.
		if(string.IsNullOrEmpty(ServerCfg.Instance.pvprankPic))
		{
			return ;
		}
		
		string pvprankPicTwo = ServerCfg.Instance.pvprankPicTwo;
		NetworkResourceLoader.Instance.GetResource (pvprankPicTwo, (tex) => {
			// this is compared with null because Unity reports a destroyed view as null, and the
			// view may be gone when the texture arrives.
			if (this != null && tex != null) {
				smLoad.SetActive (false);
				smPic.mainTexture = tex;
				smPic.width = tex.width;
				smPic.height = tex.height;
				smLoad.SetActive (false);
				bShow = true;
			}
		});
		
	}

	public void CloseSmInfo(){
		Find ("RankSmTwo").gameObject.SetActive(false);
	}
	
	#endregion
	IEnumerator initMap() {
		yield return StartCoroutine(parseData());
		
		ResourceRequest req = Resources.LoadAsync<GameObject>("prefab2/fight/MapCityItem");
		yield return req;
		GameObject item = req.asset as GameObject;
		
		playerList.ForEach (p => {
			GameObject obj = NGUITools.AddChild(transform.FindChild("Container/map/Texture").gameObject, item);
			obj.transform.localPosition = map[p.idx].pos;
			MapCityItem cityItem = obj.transform.GetComponent<MapCityItem>();
			cityItem.cityType = map[p.idx].cityType;
			cityItem.model = p;
			// Naming the object after idx lets doRefreshData find it by path later.
			obj.name = p.idx.ToString();
			playerListGameObject.Add (cityItem.gameObject);
			items.Add(cityItem);
		});
		
		// RankStart sets oldIdx when a battle starts. If that city now belongs to the player, the
		// flash is placed beside it and oldIdx is cleared so the flash shows once. The scroll bar
		// is then set to (x - 320) / 1160, so city 0 at x 905 gives about 0.50.
		if(RankStart.oldIdx != -1 && IsWin()) {
			Transform flash = transform.FindChild("Container/map/Texture/RankBattleBack");
			flash.gameObject.SetActive(true);
			Vector3 pos = map[RankStart.oldIdx].pos; 
			flash.transform.localPosition = new Vector3(pos.x - 20, pos.y + 10, 0);
			RankStart.oldIdx = -1;
			UIScrollBar bar = Util.Find<UIScrollBar>(transform, "Container/map");
			float value = (pos.x - 320) / 1160;
			bar.value = value;
			Debug.LogError(bar.value);
		}
		
		_isReady = true;
		beforeTime = Util.now();
		// If the first item belongs to another player, a PVPFight action is queued.
		if(items.Count > 0){
			MapCityItem mci = items[0];
			if(mci.model.pid != Player.instance().pid){
				app.actionQueueManager.AddAction(new ActionData(ActionData.ActionType.PVPFight,1));
			}
		}
	}
	
	/// <summary>
	/// With force false, a reply already in json, such as the one passed from RankIndex, is reused.
	/// On a request error it alerts and ends before playerList is replaced.
	/// </summary>
	IEnumerator parseData(bool force = false) {
		if(force || json == null) {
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
		}
		
		JsonObject data = json;
		playerList = new List<RankPlayerModel>();

		if (data.ContainsKey("list")) {
			List<object> tmpList = (List<object>)data["list"];
			getCnt = 0;
			tmpList.ForEach (m => {
				JsonObject job = (JsonObject)m;
				if (Convert.ToInt32(job["occupy"]) == 1) {
					getCnt ++;
				}
				playerList.Add(new RankPlayerModel(job));
			});
			
			// Entries not occupied by the player count as lost, so 20 entries with 7 occupied show
			// 7 and 13.
			loseCnt = tmpList.Count - getCnt;
			lbGet.text = getCnt+"";
			lbLose.text = loseCnt+"";
		}
		
		if (data.ContainsKey("my")) {
			JsonObject my = (JsonObject)data["my"];
			if (my.ContainsKey("food")) {
				food = Convert.ToInt32(my["food"]);
			}
		}
		// left_time is read whether or not the list was present.
		EndTime = DateTime.UtcNow.AddSeconds(Convert.ToInt32(data["left_time"]));
	}

	void RefreshData()
	{
		StartCoroutine (doRefreshData ());
	}

	/// <summary>
	/// Only cities already on the map get their power updated, and entries with no matching object
	/// are skipped.
	/// </summary>
	IEnumerator doRefreshData()
	{
		yield return StartCoroutine(parseData(true));
		
		playerList.ForEach (p => {
			MapCityItem cityItem = Util.Find<MapCityItem>(transform, string.Format("Container/map/Texture/{0}", p.idx));
			if(cityItem != null) {
				cityItem.UpdatePower(p.power);
			}
		});
	}

	/// <summary>
	/// True only when the city recorded in oldIdx is now occupied by this player.
	/// </summary>
	bool IsWin() {
		bool w = false;
		playerList.ForEach (m => {
			if(m.idx == RankStart.oldIdx
			   && m.occupy == RankPlayerModel.OccupyType.my) {
				w= true;
			}
		});
		return w;
	}
	
	public void OpenRankStart(RankPlayerModel m, Vector3 v) {
		RankStart start = Util.CreateView<RankStart>();
		start.model = m;
		start.food = food;
	}
}

public class RankCity {
	public enum CityType {
		big = 0,
		small = 1,
	}
	
	/// <summary>
	/// Holds a city's map position and its big or small type. Outside code can only set them
	/// through this constructor.
	/// </summary>
	public RankCity(Vector3 p, CityType t = CityType.big) {
		pos = p; 
		cityType = t;
	}
	
	public Vector3 pos { get; protected set; }
	public CityType cityType { get; protected set; }
}
