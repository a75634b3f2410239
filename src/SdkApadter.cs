/*
 * Bridges the game to a native Android SDK through the current Unity activity: most methods here
 * call named Java methods, and the On methods are called from UnityMessageReceiver with the SDK's
 * reply strings. Callbacks passed to login, bind and pay are stored in fields and invoked from
 * those replies. SdkInit must run first; OnSdkInitDone then requests the app config and sets
 * IsInitDone, which ShowExit checks. Login and switch-account replies can end in GameApplication
 * logging out with the new token.
 */
using UnityEngine;
using System;
using SimpleJson;

public class SdkApadter : MonoBehaviour
{
	public class SdkCfg
	{
		public bool userCenterEnabled;
		public bool switchAccountEnabled;
		public bool logoutEnabled = true;
		public bool toolsEnabled;
		public SdkCfg() {}
		/// <summary>
		/// A key counts as enabled only when its value reads exactly Enabled; null data or a
		/// missing key gives false, so this overrides logoutEnabled's default of true. toolsEnabled
		/// is not read from the data.
		/// </summary>
		public SdkCfg(JsonObject data)
		{
			userCenterEnabled = isEnabled(data, "UserCenter");
			switchAccountEnabled = isEnabled(data, "SwitchAccount");
			logoutEnabled = isEnabled(data, "Logout");
		}
		static private bool isEnabled(JsonObject data, string key)
		{
			if (data == null || !data.ContainsKey (key))
				return false;
			return Convert.ToString (data[key]) == "Enabled";
		}
	}

	#region 对象成员
	public Action< string > onLoginCallback;
	public Action<JsonObject> OnBindAccountDone;

	private Action<string> payCallBack;
	#endregion

	#region 静态成员
	/// <summary>
	/// Static, so every adapter instance sees the same settings.
	/// </summary>
	public static SdkCfg cfg = new SdkCfg ();

	//通知iOS，就算没有退出界面，也弹该UI，默认开，SKD要关闭改成false
	public static bool HasExitUI = true;
	#endregion
	#region 静态成员
	private static System.Action<AndroidJavaObject> abd ;
	private static System.Action<AndroidJavaObject> abe ;
	#endregion

	#region 私有成员
	// 防止SDK重复初始化，一定要检查下这个标志位
	static bool mSdkInited = false;
	#endregion

	#region 成员方法

	public void ShowExit(bool usetip = true)
	{
		// Does nothing until OnSdkInitDone has set IsInitDone.
		if (!IsInitDone)
				return;
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				jo.Call("SkdExit", "exit");
			}
		}
	}

	string getSdkServiceId(){
		string sid = string.Empty;
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				sid = jo.Call<string>("getServiceId");
			}
		}
		return sid;
	}

	public void UpdateStatPlatformId(){
		string serviceId = getSdkServiceId ();
		int len = serviceId.Length;
		// Keeps at most the last 11 characters of the service id behind an a: a 15-character id
		// abcdefghijklmno gives aefghijklmno, while 12345 gives a12345.
		Defines.STATISTICS_PLATFORM = string.Format ("a{0}", len > 11 ? serviceId.Substring (len - 11) : serviceId);
		Debug.LogError ("Defines.STATISTICS_PLATFORM : " + Defines.STATISTICS_PLATFORM);
	}

	void Start()
	{
	}
		
	void getSdkSetting()
	{
		Util.androidCall ((AndroidJavaObject obj) => {
			string jsonstr = obj.Call<string>("GetAppConfig");
			object jsonData = null;
			// An empty or unparsable config string leaves the game config unchanged.
			if (!string.IsNullOrEmpty(jsonstr) && SimpleJson.SimpleJson.TryDeserializeObject(jsonstr,out jsonData))
			{
				GameApplication.instance.config.UpdateData(jsonData as JsonObject);
			}
		});

	}

	public bool IsInitDone {get;private set;}

	public void ReceiveMsg(string str)
	{
		Debug.LogError ("xxx: " + str);
	}
		
	public void SdkInit()
	{
		// The flag is static and set before the Java call, so later calls from any instance return
		// early, even if that call fails.
		if (mSdkInited) {
			return;
		}

		mSdkInited = true;

		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				jo.Call("InitSdk");
			}
		}
	}
	public void BindAccount(Action<JsonObject> cb)
	{
		// Kept until UnityMessageReceiver invokes and clears it on the bind reply.
		OnBindAccountDone = cb;
		Util.androidCall ((AndroidJavaObject obj) => {
			obj.Call("BindAccount");
		});
	}
	public void SdkLogin(Action<string> cb = null)
	{
		onLoginCallback = cb;
		Debug.LogError ("try sdk login");
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				jo.Call("SdkLogin", "login");
			}
		}
	}

	public void SdkLogout()
	{
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				jo.Call("SdkLogout");
			}
		}
	}

	public void SdkSyncPlayerInfo(bool onCreate)
	{
		Player player = Player.instance ();
		if (player == null) {
			return;
		}
		// Requires a GameApplication on the same object.
		ChooseServers.GameServerInfo currServer = GetComponent<GameApplication>().currServer;
		Debug.LogError ("SdkSyncPlayerInfo isCreate:" + (onCreate ? "0" : "1"));
		Util.androidCall ((AndroidJavaObject jo) => {
			Debug.LogError("Call SetGameInfo");
			try
			{
				jo.Call("SetGameInfo",
				        (onCreate ? 1 : 2), 							//类型，1=创建角色，2=登录
				        currServer.name,								//服务器名称
				        currServer.id,									//服务器ID
				        player.name,									//玩家名称
				        "1",											//玩家ID
				        player.level.ToString(),						//角色等级
				        string.Empty);
			}
			catch (Exception e)
			{
				// Exceptions from the Java call are caught and logged here rather than passed on.
				Debug.LogException(e);
			}
			
		});
	}

	public void SdkPay(JsonObject goodsInfo,Action<string> cb)
	{
		// Overwritten by each pay call and not cleared after use, so every pay reply goes to the
		// latest callback.
		payCallBack = cb;
		Debug.LogError ("try sdk pay");
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				jo.Call("SdkPay", goodsInfo.ToString());
			}
		}
	}

	public void OnSdkPayDone(string str)
	{
		Debug.LogError("OnSdkPayDone,result:" + str);
		if (payCallBack != null)
		{
			payCallBack(str);
		}
	}

	public void OpenWeibo()
	{
		Debug.LogError ("try open weibo");
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				jo.Call("OpenWeibo", string.Empty);
			}
		}
	}

	public void GamePause(bool isPause)
	{
	}

	public void OnSdkInitDone(string str)
	{
		Debug.LogWarning ("OnSdkInitDone: " + str);
		getSdkSetting();
		// Set after the config read is requested; ShowExit works from this point.
		IsInitDone = true;
	}

	public  void OnSdkLogoutDone(string str = "")
	{
		Debug.LogWarning ("OnSdkLogoutDone:"+str);
		object jobj;
		JsonObject jo = null;
		if (!string.IsNullOrEmpty(str) && SimpleJson.SimpleJson.TryDeserializeObject(str, out jobj))
			jo = jobj as JsonObject;

		JsonObject obj = jo as JsonObject;
		bool isSwitchAccount = false;
		// Only a Type of SwitchAccount marks an account switch; empty, unparsable or typeless
		// replies are a plain logout.
		if (obj != null && obj.ContainsKey ("Type"))
			isSwitchAccount = Convert.ToString (obj ["Type"]) == "SwitchAccount";

		Debug.LogWarning ("isSwitchAccount : " + isSwitchAccount);
		GameApplication.instance.Logout (isSwitchAccount, string.Empty);
	}

	public void OnSdkLoginDone(string tokenId) 
	{
		Debug.LogWarning ("sdk apadter OnSdkLoginDone");
		if (onLoginCallback != null)
		{
			onLoginCallback(tokenId);
			// Cleared so each login callback fires once.
			onLoginCallback = null;
		}

		GameApplication app = GameApplication.instance;

		// A login arriving while a controller other than Welcome is active is treated as an account
		// switch, using the new token.
		if (app.CurrentCtrlId != ControllerId.Welcome)
		{
			app.Logout (true, tokenId);
		}
	}

	JsonObject parseLoginData(string str)
	{
		object jsonData;
		if (SimpleJson.SimpleJson.TryDeserializeObject(str, out jsonData))
			return jsonData as JsonObject;
		return null;
	}

	public  void OnSwitchingAccount(string info)
	{
		Debug.LogError ("OnSwitchingAccount");
		try
		{
			var jsonObj = SimpleJson.SimpleJson.DeserializeObject< JsonObject>(info);
			// Logs out with the new token only when both keys exist and success is 1; malformed
			// JSON throws and is logged.
			if (jsonObj.ContainsKey("success") && jsonObj.ContainsKey("token")
				&& Convert.ToInt32(jsonObj["success"]) == 1)
			{
				GameApplication.instance.Logout(true, Convert.ToString(jsonObj["token"]));
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}
	#endregion
}
