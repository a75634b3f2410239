/*
 * Runs the startup login flow. Start wires the buttons, waits until btnStart is active, then shows
 * the SDK login button. That button starts the SDK, whose callback stores the token and runs
 * checkAppUpgrade. The check loads the server lists and preselects a server that Start can log
 * into. Login chains AccountLogin, which gets host, port and token over HTTP, and
 * ConnectGameServer, which connects, enters and sets up the player. Each step reports failure
 * through mLoginError or mConnectError, which Login shows in an alert that calls ResetLogin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

public class WelcomeView : View {
	private GameObject btnStart;
	private GameObject btnStartContainer;
	private GameObject sdkLoginBtn;
	private UIProgressBar progressBar;
	private Transform tranServer;
	private Transform tranServerLoading;
	private GameObject btnServer;
	/// <summary>
	/// Filled by checkAppUpgrade from the join and left lists; joined servers come first, both in
	/// the chooser and when picking the recommended server.
	/// </summary>
	private List<JsonObject> joinedServers = new List<JsonObject>();
	private List<JsonObject> otherServers = new List<JsonObject>();
	private UILabel lbLoadText;
	
	/// <summary>
	/// Starts empty. When set, AccountLogin sends it in place of playerSerial; a successful gate
	/// login replaces it, and ConnectGameServer hands it to the network manager.
	/// </summary>
	private string token = string.Empty;
	private string host = string.Empty;
	private string serverUrl;
	private string serverAreaId;
	
	public bool isSwitchAccount;
	
	private bool mLogined;
	private JsonObject loginData;

	private ChooseServers chooseServer;
	private int port;
	/// <summary>
	/// Set by AccountLogin and ConnectGameServer and checked by Login after each step; ResetLogin
	/// clears both, so a retry starts with no stale error.
	/// </summary>
	private string mLoginError;
	private string mConnectError;
	private bool isNewPlayer;
	/// <summary>
	/// Cleared when login starts, so the server chooser will not open during login; ResetLogin sets
	/// it again.
	/// </summary>
	private bool mCanSelectServer = true;

	IEnumerator Start() {
		base.Start();
		Transform viewTran = cacheTran;
		GameObject loadText = viewTran.FindChild("bottom/bottom/loadtext").gameObject;
		lbLoadText = loadText.GetComponent<UILabel>();
		btnStartContainer = viewTran.FindChild ("bottom/bottom/StartButton").gameObject;
		btnStart = btnStartContainer.transform.FindChild ("StartBtn").gameObject;
		sdkLoginBtn = viewTran.FindChild ("bottom/bottom/SdkLoginBtn").gameObject;
		
		tranServer = viewTran.FindChild ("bottom/bottom/Server");
		tranServerLoading = viewTran.FindChild ("bottom/bottom/ServerLoading");
		btnServer = tranServer.transform.FindChild("choose").gameObject;

		UIEventListener.Get(btnStart).onClick = StartLogin;
		UIEventListener.Get(btnServer).onClick = OpenServers;

		loadText.SetActive (false);
		// Start stays disabled and hidden until checkAppUpgrade finds a server to recommend.
		btnStart.GetComponent<UIButton>().isEnabled = false;
		btnStartContainer.SetActive (false);
		
		progressBar = cacheTran.FindChild("bottom/bottom/Progress Bar").GetComponent<UIProgressBar>();

		// activeSelf reads only btnStart's own flag, so this loop ends once btnStart itself is
		// active, whatever state its container is in.
		while (!btnStart.activeSelf) {
			yield return null;
		}

		// Uses the device id as the player identity when none is stored yet.
		if (string.IsNullOrEmpty(app.playerSerial)) {
			app.playerSerial = app.deviceId;
		}
		sdkLoginBtn.SetActive (true);
		UIEventListener.Get(sdkLoginBtn).onClick = InitSdk;
	}
	
	public void PlayMusic(string music) {
		SoundManager.PlaySound(music, false);
	}
	
	void InitSdk(GameObject go) {
		StartCoroutine(_InitSdk(go));
	}
	
	IEnumerator _InitSdk(GameObject go) {
		var sdk = app.sdkApadter;

		app.sdkApadter.SdkInit();
		// Polls once per frame until the SDK reports that initialization is done.
		while(!sdk.IsInitDone) {
			yield return null;
		}
		
		// When switching accounts, the stored playerSerial is reused as the token instead of
		// running the SDK login again.
		if (isSwitchAccount) {
			onSdkLoginCallback(app.playerSerial);
		} else {
			app.sdkApadter.SdkLogin(onSdkLoginCallback);
		}
		GameApplication.instance.InitStatistics();
		yield break;
	}
	
	void OnContainerClick(GameObject go) {
		if(!mLogined && app.sdkApadter.IsInitDone) {
			app.sdkApadter.SdkLogin(onSdkLoginCallback);
		}
	}
	
	void onSdkLoginCallback(string tokenId) {
		mLogined = true;
		object objJson;
		// The token may itself be JSON. If it parses, the object is kept as loginData; otherwise
		// loginData is left as it was.
		if(SimpleJson.SimpleJson.TryDeserializeObject(tokenId, out objJson)) {
			loginData = objJson as JsonObject;
		}
		
		// An empty token shows an alert and stops here, so the SDK login button stays visible for
		// another try.
		if(string.IsNullOrEmpty(tokenId)) {
			MessageBox.alert("登录失败!", 2f);
			return;
		}
		
		sdkLoginBtn.gameObject.SetActive(false);
		app.playerSerial = tokenId;
		
		StartCoroutine(checkAppUpgrade());
	}
	
	void OpenServers(GameObject s) {
		if(!mCanSelectServer) {
			return;
		}
		if(chooseServer == null) {
			chooseServer = Util.CreateView<ChooseServers>(string.Empty);
			chooseServer.onChoose = ShowCurrentServer;
		}
		
		List<JsonObject> data = new List<JsonObject>();
		data.AddRange(joinedServers);
		data.AddRange(otherServers);
		chooseServer.list = data;
		chooseServer.Show(View.AnimatorType.None, null);
	}
	
	void StartLogin(GameObject go) {
		// Locks server selection and hides Start while login runs; ResetLogin undoes both after a
		// failure.
		mCanSelectServer = false;
		btnStartContainer.SetActive(false);
		
		StartCoroutine(Login());
	}
	
	void setProgressBar(float val) {
		progressBar.value = val;
		// A value of 0 hides the bar, which ResetLogin relies on.
		NGUITools.SetActive(progressBar.gameObject, val > 0);
	}
	
	void setLoadText(string text) {
		lbLoadText.text = text;
		// Empty text hides the label.
		lbLoadText.gameObject.SetActive(!string.IsNullOrEmpty(text));
	}
	
	IEnumerator AccountLogin() {
		setProgressBar(0.1f);
		setLoadText("正在登录...");
		
		string loginUrl = GameApplication.GateUrl + "game.login";
		Dictionary<string, object> formData = new Dictionary<string, object>();
		// A token from an earlier successful gate login is sent in place of the player serial.
		if(!string.IsNullOrEmpty(token)) {
			formData.Add("token", token);
		} else {
			formData.Add("thuid", app.playerSerial);
		}
		
		formData.Add("area_id", serverAreaId);
		formData.Add("ver", app.config.AppVersion);
		formData.Add("build", 2015051501);
		formData.Add("acc_flag", app.config.AccountFlag);
		formData.Add("app_flag", app.config.AppFlag);
		formData.Add("stat_flag", app.config.AppPackageFlag);
		formData.Add("os", SystemInfo.operatingSystem);
		
		WWWForm form = Util.DictToForm(formData, "ENCODE_KEY_PLACEHOLDER");
		
		WWW www = new WWW(loginUrl, form);
		Util.Log("[Welcome]Login url:{0}", www.url);
		
		// Yielding the WWW resumes this coroutine once the request has finished.
		yield return www;

		if(!string.IsNullOrEmpty(www.error)) {
			Util.Log("[Welcome]Login error:{0}", www.error);
			mLoginError = "服务异常，请稍候再试";
			yield break;
		} 

		Util.Log("[Welcome]Login result length:{0}", www.text.Length);
		object objJson;
		if(SimpleJson.SimpleJson.TryDeserializeObject(www.text, out objJson)) {
			JsonObject json = objJson as JsonObject;
			// Success needs code 200 with both host and port. Anything else falls through to the
			// generic message at the end, unless it has a non-200 code with an error: a 200
			// without them, a body that does not parse, or a missing code. For example,
			// {"code":500,"error":"x"} sets mLoginError to x.
			if(json != null  && json.ContainsKey("code")) {
				int code = Util.GetInt(json["code"]);
				if(code == 200) {
					if(json.ContainsKey("host") && json.ContainsKey("port")) {
						host = Util.GetString(json["host"]);
						port = Util.GetInt(json["port"]);
						if(json.ContainsKey("token")) {
							token = Util.GetString(json["token"]);
						}
						if(json.ContainsKey("isNew")) {
							isNewPlayer = Util.GetInt(json["isNew"]) == 1;
						}
						
						// Returning here leaves mLoginError null, which Login reads as success.
						yield break;
					}
				} else if(json.ContainsKey("error")) {
					mLoginError = Util.GetString(json["error"]);
					yield break;
				}
				
			}
		}
		mLoginError = "服务异常，请稍候再试";
	}
	
	void ResetLogin() {
		setProgressBar(0);
		setLoadText(string.Empty);

		btnStart.SetActive(true);
		btnStartContainer.SetActive(true);

		btnServer.SetActive(true);
		btnStart.GetComponent<UIButton>().isEnabled = true;
		mCanSelectServer = true;
		mLoginError = null;
		mConnectError = null;
	}
	
	IEnumerator Login() {
		// Yielding the nested coroutine waits for it to finish before its error field is checked.
		yield return StartCoroutine(AccountLogin());
		if(!string.IsNullOrEmpty(mLoginError)) {
			MessageBox.alert(mLoginError, 3f, ResetLogin);
			yield break;
		}
		
		yield return StartCoroutine(ConnectGameServer());
		if(!string.IsNullOrEmpty(mConnectError)) {
			MessageBox.alert(mConnectError, 3f, ResetLogin);
			yield break;
		}
	}

	IEnumerator ConnectGameServer() {
		setProgressBar(0.3f);
		setLoadText("正在连接游戏服务器...");

		NetworkManager nm = NetworkManager.instance;
		nm.host = host;
		nm.port = port;
		nm.token = token;
		bool done = false;
		// The callback only sets a flag that the loop below polls each frame; IsConnected decides
		// success afterwards.
		nm.Connect(() => {
			done = true;
		});
		while(!done) {
			yield return null;
		}

		if(!nm.IsConnected) {
			// Uses the network manager's own error message when there is one, otherwise the
			// generic text.
			if(nm.Error != null) {
				mConnectError = nm.Error.Message;
			} else {
				mConnectError = "连接服务失败，请检查你的网络是否正常。";
			}
			yield break;
		}

		setProgressBar(0.5f);
		setLoadText("正在验证用户身份...");

		JsonObject entryParams = new JsonObject();
		entryParams.Add("acc_flag", app.config.AccountFlag);
		entryParams.Add("app_flag", app.config.AppFlag);
		entryParams.Add("stat_flag", app.config.AppPackageFlag);
		entryParams.Add("app_version", app.config.AppVersion);
		entryParams.Add("device_id", app.deviceId);
		// The entry parameters are set on the manager before Entry is called.
		nm.entryParams = entryParams;

		PomeloRequest reqEntry = nm.Entry(null);
		while(!reqEntry.IsDone) {
			yield return null;
		}
		PomeloResponse respEntry = reqEntry.Response;
		if(!respEntry.IsOk) {
			mConnectError = respEntry.getErr();
			// A failed entry disconnects, so a retry after ResetLogin connects from scratch.
			nm.Disconnect();
			yield break;
		}

		JsonObject data = respEntry.getData();
		// The player is built from the entry response and attached to the app before the push
		// alias reads it back through Player.instance.
		Player newPlayer = Player.InitPlayer(data);
		if(data.ContainsKey("InReview")) {
			Defines.InReview = Util.GetInt(data["InReview"]) == 1;
		}
		app.AttachPlayer(newPlayer);
		app.sdkApadter.SdkSyncPlayerInfo(isNewPlayer);

		setProgressBar(0.8f);
		setLoadText("正在加载游戏..");
		btnStartContainer.SetActive(false);

		Player player = Player.instance();
		// A failure while setting the push alias is logged and does not stop the login.
		try {
			JPush.JPushBinding.setAlias(player.pushAliasId);
		} catch(Exception e) {
			Debug.LogException(e);
		}

		setProgressBar(0.93f);
		// Waits for the next fixed update before switching screens.
		yield return new WaitForFixedUpdate();

		// A player who has not finished the guide gets the guide component instead of the city
		// home controller.
		if(!Player.instance().HasOverGuide) {
			app.gameObject.AddComponent<NewPlayerGuider>();
		} else {
			app.SetController(ControllerId.CityHome, false, true);
		}
	}
	
	private bool versionCheckPassed;
	private bool isVersionChecking;
	private GameObject prefabCheckFail;
	private GameObject goCheckFail;
	/// <summary>
	/// Shows the server-loading indicator and calls the gate's check endpoint with the app version,
	/// flags, device id and player serial, each URL-escaped.
	/// </summary>
	IEnumerator checkAppUpgrade() {
		tranServerLoading.gameObject.SetActive(true);
		setLoadText("正在获取服务器列表...");
		btnStartContainer.SetActive(false);
		
		string checkUrl = string.Format("{0}game.check?ver={1}&acc_flag={2}&buildcode={3}&app_flag={4}&deviceId={5}&token={6}&stat_flag={7}"
			, GameApplication.GateUrl
			, Uri.EscapeDataString(app.config.AppVersion)
			, Uri.EscapeDataString(app.config.AccountFlag)
			, 2015051501
			, Uri.EscapeDataString(app.config.AppFlag)
			, Uri.EscapeDataString(app.deviceId)
			, Uri.EscapeDataString(app.playerSerial)
			, Uri.EscapeDataString(app.config.AppPackageFlag)
		);

		Util.Log("[Welcome]Game check url:{0}", GameApplication.GateUrl + "game.check");
		float s1 = Time.time;
		WWW www = new WWW(checkUrl);

		yield return www;
        
		bool isOk = false;
		bool needUpgrade = false;
		string err = string.Empty;
		string upgradeText = string.Empty;
		string upgradeUrl = string.Empty;

		string msg = string.Empty;
		string www_error = www.error;
		// A transport error switches GateUrl to the backup gate when one is defined, so the retry
		// from the fail box and the later AccountLogin both use it.
		if(!string.IsNullOrEmpty(www_error)) {
			Util.LogError("[Welcome]Game check error:{0}", www_error);
			isOk = false;
			err = www_error;

			if(!string.IsNullOrEmpty(Defines.HTTP_GATE_URL_BACKUP)) {
				GameApplication.GateUrl = Defines.HTTP_GATE_URL_BACKUP;
			}
		} else {
			Util.Log("[Welcome]Game check\nresult:{0}", www.text);
			object jsonObj = null;
			if(SimpleJson.SimpleJson.TryDeserializeObject(www.text, out jsonObj)) {
				JsonObject json = (JsonObject)jsonObj;
				isOk = true;
				int code = -1;
				string tmpErr = string.Empty;
				if(json.ContainsKey("code")) {
					code = Util.GetInt(json["code"]);
				}
				if(json.ContainsKey("error")) {
					tmpErr = Util.GetString(json["error"]);
				}

				// Code 200 passes and fills the server lists, 2010 with a url asks for an upgrade,
				// and 9000 fails with the server's error text. Any other code, including a missing
				// one, still counts as ok but adds no servers, so no server is recommended and
				// Start stays hidden.
				switch (code) {
					case 200:
						versionCheckPassed = true;

						if(json.ContainsKey("join")) {
							var joinList = json["join"] as List<object>;
							// Each entry is cast with as, so an entry that is not an object is
							// stored as null.
							foreach(object obj in joinList) {
								joinedServers.Add(obj as JsonObject);
							}
						}
						if(json.ContainsKey("left")) {
							var leftList = json["left"] as List<object>;
							foreach(object obj in leftList) {
								otherServers.Add(obj as JsonObject);
							}
						}
						break;
					case 2010:
						if(json.ContainsKey("url")) {
							needUpgrade = true;
							upgradeUrl = Convert.ToString(json["url"]);
							upgradeText = tmpErr;
						}
						break;
					case 9000:
						isOk = false;
						err = tmpErr;
						break;
				}
				// The notice is shown whatever the code was.
				if(json.ContainsKey("notice")) {
					msg = Util.GetString(json["notice"]);
				}
			} else {
				isOk = false;
				err = "服务状态异常，请稍候再试。";
			}
		}
		tranServerLoading.gameObject.SetActive(false);
		setLoadText(string.Empty);
		
		if(!string.IsNullOrEmpty(msg)) {
			MessageBox.WelcomeTip(msg);
		}
		
		// On failure, waits one second and then shows the retry box, whose button runs this check
		// again.
		if(!isOk) {
			yield return new WaitForSeconds(1f);

			ShowGameCheckFail();
			yield break;
		} else if(needUpgrade) {
			AppUpgrade upgradeView = AppUpgrade.Create(upgradeUrl, upgradeText);
			upgradeView.Show(View.AnimatorType.None, null);
		}
		
		yield return null;
		// versionCheckPassed stays true only when the check was ok and no upgrade is needed. The
		// first joined server is recommended, else the first other server, and only then does
		// Start appear.
		if(!isOk || needUpgrade) {
			versionCheckPassed = false;
		} else {
			JsonObject recommend_server = null;
			if(joinedServers.Count > 0) {
				recommend_server = joinedServers[0];
			} else if(otherServers.Count > 0) {
				recommend_server = otherServers[0];
			}
			if(recommend_server != null) {
				tranServer.gameObject.SetActive(true);
				ShowCurrentServer(recommend_server);
				btnStartContainer.SetActive(true);
				btnStart.GetComponent<UIButton>().isEnabled = true;
			}
		}
		isVersionChecking = false;
	}

	void ShowGameCheckFail() {
		// The fail box is built once and reused; later failures only reactivate it, so its retry
		// handler is attached only once.
		if(prefabCheckFail == null) {
			prefabCheckFail = Resources.Load<GameObject>("prefab2/common/ConfirmBox");
		}
		if(goCheckFail == null) {
			GameObject go = NGUITools.AddChild(app.gameObject, prefabCheckFail);
			app.CurrentController.AttachObject(go);
			Transform goTransform = go.transform;
			UILabel lbMessage = Util.Find<UILabel>(goTransform, "Label");
			lbMessage.text = "[000000]连接服务器失败，请重试！[-]";
			
			UIButton btnTrue = Util.Find<UIButton>(goTransform, "Button_true");
			Transform btnTransfom = btnTrue.transform;
			// Centers the retry button and hides the close button, leaving retry as the only
			// choice.
			btnTransfom.localPosition = new Vector3(0, -66);
			goTransform.FindChild("Button_close").gameObject.SetActive(false);
			Util.Find<UILabel>(btnTransfom, "Label").text = "重试";
			goCheckFail = go;
	        EventDelegate.Add(btnTrue.onClick, () => {
	           		goCheckFail.SetActive(false);
					StartCoroutine(checkAppUpgrade());
	           });
		} else {
			goCheckFail.SetActive(true);
		}
	}
	
	public void ShowCurrentServer(JsonObject server) {
		app.currServer = new ChooseServers.GameServerInfo(server);
		
		// server must have url, id, name and tag entries; tag 1 selects the new-server icon and
		// any other value the hot one.
		serverUrl = Util.GetString(server["url"]);
		serverAreaId = Util.GetString(server["id"]);
		string serverName = Util.GetString(server["name"]);
		string serverTag = Util.GetInt(server["tag"]) == 1 ? "icon_sever_new" : "icon_sever_hot";
		
		tranServer.FindChild("sever/Label").GetComponent<UILabel>().text = serverName;
		// The area id goes on the sever label and the server name on its child label.
		tranServer.FindChild("sever").GetComponent<UILabel>().text = serverAreaId;
		tranServer.FindChild("type").GetComponent<UISprite>().spriteName = serverTag;
	}
}
