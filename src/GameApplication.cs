/*
 * Acts as the persistent root component of the game: a lazily created singleton that survives
 * scene loads, sizes the NGUI root to the screen in Awake, and installs the Welcome controller in
 * Start. Screens are swapped one at a time by the doChangeController coroutine. It builds the new
 * controller from the static id-to-type table, waits for its initialization, destroys the old one
 * and raises onControllerChange. The navigation helpers GoTo, gotoFb and doStartBattle run that
 * switch and then wait for the controller's inited flag before acting. Popup show and close events
 * toggle the broadcast bar, and the back key drives the quit confirmation.
 */
using UnityEngine;
using System.Collections;
using SimpleJson;
using System.Collections.Generic;

public class GameApplication : MonoBehaviour {
	
	private ViewManagerService mViewManagerService = new ViewManagerService();
	/// <summary>
	/// Raised after each completed switch with the previous id (None on the first switch) and the
	/// new controller's id.
	/// </summary>
	public delegate void ControllerChangeDelegate(ControllerId org_id, ControllerId new_id);
	public ControllerChangeDelegate onControllerChange;
	private static GameApplication _instance;
	/// <summary>
	/// Base address placed at the front of gameCheckUrl; being static, it is shared by every
	/// instance.
	/// </summary>
	public static string GateUrl = Defines.HTTP_GATE_URL;

	public string playerSerial = string.Empty;
	[System.NonSerialized]
	public string deviceId = string.Empty;

	/// <summary>
	/// Maps each navigable id to the Controller subclass that doChangeController adds; switching to
	/// an id missing here throws KeyNotFoundException.
	/// </summary>
	public static Dictionary<ControllerId, System.Type>  controllers;

	public GameApplicationConfig config = new GameApplicationConfig();
	public ChooseServers.GameServerInfo currServer;

	public Player player;

	public ActionQueueManager actionQueueManager;

	public NetworkStateWatcher networkWatcher;
	public BroadcastTop broadcastTop;
	private NetworkManager networkManager;

	private bool mStarted = false;

	private Transform mTran;
	private GameObject mObject;

	private Controller currCtrl;

	static GameApplication() {
		controllers = new Dictionary<ControllerId, System.Type>();
		controllers.Add(ControllerId.Welcome, typeof(WelcomeController));
		controllers.Add(ControllerId.CityHome, typeof(CityController));
		controllers.Add(ControllerId.Fb, typeof(FbController));
		controllers.Add(ControllerId.Activity, typeof(ActivityController));
		controllers.Add(ControllerId.Fight, typeof(FightController));
		controllers.Add(ControllerId.Rank, typeof(RankController));
		controllers.Add(ControllerId.clan, typeof(ClanController));
		controllers.Add(ControllerId.Shop, typeof(ShopController));
		controllers.Add(ControllerId.Team, typeof(TeamController));
		controllers.Add(ControllerId.Bag, typeof(BagController));
	}

	public string gameCheckUrl {
		get {
			// Builds the version-check request from the gate address and the config; AppFlag and
			// the player token are percent-escaped, and the other values are inserted as they are.
			return string.Format("{0}game.check?ver={1}&acc_flag={2}&buildcode={3}&app_flag={4}&deviceId={5}&token={6}",
			                     GateUrl, config.AppVersion, config.AccountFlag, 2015051501, System.Uri.EscapeDataString(config.AppFlag),
			                     deviceId, System.Uri.EscapeDataString(playerSerial));
		}
	}

	/// <summary>
	/// Records the most recent instance so the instance getter returns it instead of creating a new
	/// object.
	/// </summary>
	public GameApplication() {
		_instance = this;
	}
	public static GameApplication instance {
		get {
			// With no instance yet, a new GameObject is created and the component is added to it,
			// which also runs the constructor above.
			if (_instance == null)
			{
				GameObject g = new GameObject(){name = "_GameApplication"};
				_instance = g.AddComponent<GameApplication>(); 
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Depends on networkWatcher having been created in Start, where it is left disabled; this
	/// turns it on together with the UnlockChecker on the same object.
	/// </summary>
	public void AttachPlayer(Player p) {
		player = p;
		GetComponent<UnlockChecker>().enabled = true;
		networkWatcher.enabled = true;
	}
	/// <summary>
	/// Instantiates the shared panel prefab under this object and makes sure it carries a UIPanel;
	/// the name is applied only when it is not empty.
	/// </summary>
	public UIPanel createPanel(string name = "")
	{
		GameObject prefab = Resources.Load("prefab2/ui/common/panel") as GameObject;
		GameObject obj = NGUITools.AddChild(gameObject, prefab);

		if (!string.IsNullOrEmpty(name))
			obj.name = name;
		return NGUITools.AddMissingComponent<UIPanel>(obj);
	}

	public ViewManagerService viewManagerService { get { return mViewManagerService; } }

	/// <summary>
	/// Searches the loaded objects for an active T, so the result is null when none is present.
	/// </summary>
	public T FindView<T>() where T : View
	{
		return GameObject.FindObjectOfType<T>();
	}
	
	// ------------------@ 控制器管理 -------
	public ControllerId CurrentCtrlId { get {if (currCtrl != null) return currCtrl.cid; return ControllerId.None; } }

	public Controller CurrentController { get { return currCtrl; } }

	public void PopupTest()
	{
		var ctrl = currCtrl;
		ctrl.Open<MenuList>(null);

	}

	// Use this for initialization
	void Awake () {
		deviceId = SystemInfo.deviceUniqueIdentifier;
		mTran = transform;
		mObject = gameObject;
		NGUITools.AddMissingComponent<GameEventManager>(gameObject);
		sdkApadter = GetComponent<SdkApadter>();

		// Kept across scene loads so the current controller and OnLevelWasLoaded keep working
		// after level changes.
		GameObject.DontDestroyOnLoad(gameObject);

		Transform mainPanel = transform.FindChild("mainPanel");
		if (mainPanel != null)
		{
			mainPanel.gameObject.SetActive(false);
		}
		NetworkResourceLoader.cacheDir = Application.persistentDataPath;

		UIRoot ui_root = GetComponent<UIRoot>();
		int wi = Screen.width;
		int hi = Screen.height;

		// Width-to-height ratio of the screen, for example 480/800 = 0.6 on a portrait 480x800
		// display.
		float radio = (float)wi / (float)hi;
		
		Debug.LogWarning("radio:" + radio + " " + wi + " / " + hi);
		int minimumHeight = -1;

		// An exact 4:3 ratio (768x1024 gives 0.75) caps the UI height at 1024. Screens narrower
		// than 640 pin both minimum and maximum height so that the width spans 640 units: 480x800
		// gives ceil(640/480*800) = ceil(1066.67) = 1067.
		if (radio == 0.75f) {
			ui_root.maximumHeight = 1024;
		} else if (wi < 640) {
			minimumHeight = Mathf.CeilToInt(640f / wi * hi);
		}
		if (minimumHeight > 0) {
			ui_root.minimumHeight = minimumHeight;
			ui_root.maximumHeight = minimumHeight;
		}
	}

	private void HandleLogEntry(string logEntry, string stackTrace, LogType logType) {
		switch (logType)
		{
			case LogType.Warning:
				break;
			case LogType.Exception:
				System.Console.WriteLine("caught an exception:" + logEntry);
				break;
		}
	}
	private void OnLevelWasLoaded()
	{
		// Reacts only when level index 2 loads while the fight controller is current. Pending
		// queued actions resume first; otherwise the controller goes to its to target, then its
		// from origin, then the city home.
		if (Application.loadedLevel == 2 && currCtrl.GetType() == typeof(FightController))
		{
			if (actionQueueManager.hasAction)
			{
				actionQueueManager.enabled = true;
			}
			else if (currCtrl.to != ControllerId.None)
			{
				SetController(currCtrl.to);
			}
			else if (currCtrl.from != ControllerId.None)
			{
				SetController(currCtrl.from);
			}
			else
			{
				SetController(ControllerId.CityHome);
			}
		}
	}

	void OnApplicationQuit() {
		// Skipped while a level is loading; otherwise the network manager component is destroyed
		// and preferences are flushed.
		if ( ! Application.isLoadingLevel ){
			Destroy(GetComponent<NetworkManager>());
			PlayerPrefs.Save();
		}
	}

	void OnApplicationPause(bool isPause) 
	{
		// Preferences are saved only when pausing, but the SDK adapter is told about both pause
		// and resume.
		if(isPause==true)
		{
			PlayerPrefs.Save();
		}
		sdkApadter.GamePause(isPause);
	}

	/// <summary>
	/// Tears down the session in order: stop the network watcher, hide and destroy the main UI,
	/// disconnect, start the switch back to Welcome, then store the new token and clear the current
	/// player.
	/// </summary>
	public void Logout(bool isSwitchAccount = false, string new_token = "") {
		networkWatcher.enabled = false;
		displayMainUI(false);
		Destroy(uiMain.gameObject);
		networkManager.Disconnect();

		SetController(ControllerId.Welcome, false, true);
		playerSerial = new_token;
		Player.current = null;
	}

	public void ReceiveMsg(string str) {
		Debug.LogError("xxx on app: " + str);
	}

	// Use this for initialization
	void Start () {
		mStarted = true;
		Application.targetFrameRate = 60;
		networkManager = GetComponent<NetworkManager>();

		// An ActionQueueManager is added only if none was assigned, and it starts disabled;
		// doChangeController enables it on entering any screen other than Fight or Welcome.
		if (actionQueueManager == null)
		{
			actionQueueManager = NGUITools.AddMissingComponent<ActionQueueManager>(gameObject);
			actionQueueManager.enabled = false;
		}
		SetController(ControllerId.Welcome, false, true);

		networkWatcher = gameObject.AddComponent<NetworkStateWatcher>();
		networkWatcher.enabled = false;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		View.onPostClose += OnViewClose;
		View.onPostShow += OnViewShow;
				
	}

	void OnViewShow(View view)
	{
		if (view is PopupView) {
			// Cancelling a pending DelayViewClose stops a close that happened just before this
			// show from turning the bar back on.
			CancelInvoke ();
			DelayViewShow();
		}
	}

	void DelayViewShow()
	{
		if (broadcastTop != null && PopupView.ViewList.Count > 0) {
			broadcastTop.enabled = false;
		} 
	}

	void OnViewClose(View view)
	{
		if (view is PopupView ) {
			CancelInvoke ();
			// Turning the bar back on is delayed by 0.3 seconds and checked again then, so closing
			// one popup and opening another within that time keeps the bar hidden.
			Invoke("DelayViewClose",0.3f);
		}
	}

	void DelayViewClose()
	{
		if (broadcastTop != null &&PopupView.ViewList.Count == 0) {
			broadcastTop.enabled = true;
		}
	}

	// -------@popup manager
	public T ShowPopup<T>(Intent intent = null) where T : PopupView {
		
		var view = Util.CreateView<T>();
		return view;
	}

	public T CreateObject<T>(GameObject prefab) where T : MonoBehaviour
	{
		if (prefab == null)
		{
			throw new System.NullReferenceException();
		}
		// Throws for a null prefab; otherwise the instance is parented under this object and T is
		// added if the prefab lacks it.
		GameObject goHandle = NGUITools.AddChild(gameObject, prefab);
		var obj =  NGUITools.AddMissingComponent<T>(goHandle);
		return obj;
	}

	public UIMain uiMain;
	public UICamera uiCamera;

	public void InitStatistics()
	{
	}
	public void displayMainUI( bool display )
	{
		if (display)
		{
			// The main panel prefab is loaded once and then reused; hiding only deactivates it,
			// and hiding before it exists does nothing.
			if (uiMain == null) {
				GameObject prefab = Resources.Load("prefab2/main/mainPanel") as GameObject;
				uiMain = NGUITools.AddChild(gameObject, prefab).GetComponent<UIMain>(); 

			}
			uiMain.gameObject.SetActive(true);
		}
		else if (uiMain != null)
		{
			uiMain.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Returns the coroutine so callers can yield on it and continue only after the switch finishes
	/// or is dropped.
	/// </summary>
	public Coroutine SetController(ControllerId sceneId, bool wait_inited = false, bool reloadWhenSame = true) {
		return StartCoroutine(doChangeController(sceneId,  wait_inited , reloadWhenSame));
	}

	/// <summary>
	/// Set for the whole switch; a request that arrives meanwhile ends at once and is not queued.
	/// </summary>
	bool mLoadingController = false;                   
	IEnumerator doChangeController(ControllerId sceneId, bool wait_inited = false, bool reloadWhenSame = true) 
	{
		if (mLoadingController) {
			yield break;
		}

		// With reloadWhenSame false, asking for the current id keeps the existing controller and
		// can wait for it to finish initializing.
		if (currCtrl != null && currCtrl.cid == sceneId && !reloadWhenSame) {
			if (wait_inited) {
				while( ! currCtrl.inited) {
					yield return null;
				}
			}
			yield break;
		}

		mLoadingController = true;
		ControllerId lastId = ControllerId.None;
		if (currCtrl != null) {
			lastId = currCtrl.cid;
		}

		var ControllType = controllers[sceneId];
			
		// Input through the UI camera stays off until the new controller is enabled.
		uiCamera.enabled = false;

		// The new controller is added disabled so its Update does not run during InitController,
		// which receives the previous id.
		Controller new_ctrl = mObject.AddComponent(ControllType) as Controller;
		new_ctrl.enabled = false;
		yield return StartCoroutine(new_ctrl.InitController(this, lastId));
		
		// The old controller is destroyed only after the new one has initialized, and the code
		// waits for the end of the frame so the destruction has taken effect before currCtrl
		// changes.
		if (currCtrl != null) {
			Destroy(currCtrl);
			yield return new WaitForEndOfFrame();
		}
		currCtrl = new_ctrl;
		
		new_ctrl.enabled = true;
		uiCamera.enabled = true;
		mLoadingController = false;
		if (onControllerChange != null) {
			onControllerChange(lastId, currCtrl.cid);
		}
		
		if (sceneId != ControllerId.Fight && sceneId != ControllerId.Welcome) {
			actionQueueManager.enabled = true;
		}
		
		if (wait_inited) {
			while( ! new_ctrl.inited) {
				yield return null;
			}
		}

		// Each completed switch schedules, via doGC, an unused-asset unload and a garbage
		// collection one second later.
		StartCoroutine(doGC());
	}

	IEnumerator doGC() {
		yield return new WaitForSeconds(1);
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}

	/// <summary>
	/// Only the "fb" target is handled; any other string is ignored.
	/// </summary>
	public void GoTo(string to, object param) {
		if (to == "fb") {
			StartCoroutine(gotoFb(param));
		}
	}

	public void GoTo(ControllerId id, System.Action cb = null, System.Func<bool> condition = null) {
		StartCoroutine(doGoTo(id, cb, condition));

	}

	IEnumerator doGoTo(ControllerId id, System.Action cb, System.Func<bool> condition) {
		
		// Open popups are closed and given 0.2 seconds before the switch. The callback runs only
		// after the target controller is inited and the optional condition returns true, both
		// checked once per frame.
		if(PopupView.ViewList.Count > 0) {
			PopupView.CloseAll();
			yield return new WaitForSeconds(0.2f);
		}
		if(CurrentCtrlId != id) {
			yield return SetController(id);
		}
		while( ! currCtrl.inited ) {
			yield return null;
		}
		if(condition != null) {
			while(!condition()) {
				yield return null;
			}
		}
		if(cb != null) {
			cb();
		}
	}

	public void Popup<T>(Intent intent = null) where T : PopupView {
		if(currCtrl != null) {
			currCtrl.Open<T>(intent);
		}
	}

	IEnumerator gotoFb(object param) {
		yield return new WaitForSeconds(0.2f);
		JsonObject data = (JsonObject)param;
		// When the chapter screen is already current, this returns without calling ShowChapter.
		if (CurrentCtrlId == ControllerId.Fb) {
			yield break;
		}

		yield return SetController(ControllerId.Fb);

		while (!currCtrl.inited) {
			yield return null;
		}
		// 任务指定的章节 (ext.cid; chapters are listed from cid 1), else the latest.
		FbPanel.instance.ShowChapter(data != null && data.ContainsKey("cid") ? System.Convert.ToInt32(data["cid"]) - 1 : -1);
	}

	void UpdateBottomBar() {
		if(uiMain != null && uiMain.gameObject.activeSelf) {
			// The numeric value of the controller id is used as the bottom bar button index.
			uiMain.bottomBar.SetButtonActive((int)CurrentCtrlId);
		}
	}

	void OnControllerInited() {
		UpdateBottomBar();
	}

	void Update ()
	{
		KeyHandle();
	}
	private ConfirmBox exitConfirm;

	private void ShowQuitConfirm() {
		if (exitConfirm == null) {
			// The box is built once and raised to panel depth 30, and the application quits only
			// on confirm; later calls just show it again.
			exitConfirm = MessageBox.confirm("[78523a]确定要关闭游戏吗？[-]", (isConfirm)=> {
				if (isConfirm) {
					Application.Quit();
				}
			});
			exitConfirm.panel.depth = 30;
		} else {
			exitConfirm.Show();
		}
	}

	public void ConfirmQuit(){
		OnBackKey();
	}

	private void OnBackKey() {
		// An exit UI from the SDK takes precedence. Otherwise the back key creates the confirm box
		// the first time and then toggles whether it is shown.
		if(sdkApadter != null && SdkApadter.HasExitUI)
		{
			sdkApadter.ShowExit(true);
		}
		else if (exitConfirm == null) {
			ShowQuitConfirm();
		} else if (exitConfirm.isDisplay) {
			exitConfirm.Hide();
		} else {
			exitConfirm.Show();
		} 
	}

	private void KeyHandle() {
		// Escape and Backspace both count as the back key, checked each frame from Update.
		if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Backspace)) {
			OnBackKey();
		}
	}

	public SdkApadter sdkApadter;	

   	private static System.Action<bool> akd;


	// ------BattleController---------------
	public Coroutine StartBattle(Defines.BattleType type, JsonObject data, BattleLoading.Type loading_style = BattleLoading.Type.Normal)
	{
		return StartCoroutine(doStartBattle(type, data, loading_style));
	}

	IEnumerator doStartBattle(Defines.BattleType type, JsonObject data, BattleLoading.Type loading_style)
	{
		// Building sprite textures are released only when a switch into Fight is needed; the
		// battle starts once the fight controller reports inited.
		if (CurrentCtrlId != ControllerId.Fight) {
			BuildingSpriteCache.ReleaseTextureCache();
			yield return SetController(ControllerId.Fight, false, true);
		}

		FightController ctrl = currCtrl as FightController;
		while(! ctrl.inited)
		{
			yield return null;
		}

		yield return ctrl.StartBattleFight(type, data, loading_style);
	}
}
