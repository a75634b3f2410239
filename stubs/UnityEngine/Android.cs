// Stand-in of Unity's Android bridge (AndroidJavaObject, AndroidJavaClass) and, behind
// UnityPlayer.currentActivity, of the game's SDK activity. Sign-in and billing are hosts that are
// not rebuilt: the activity answers as the Java side does, through UnitySendMessage to the scene
// object that holds UnityMessageReceiver, on the next frame.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public virtual void Call(string methodName, params object[] args) { }
		public virtual T Call<T>(string methodName, params object[] args) { return default(T); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		readonly string className;
		public AndroidJavaClass(string className) { this.className = className; }

		public T GetStatic<T>(string fieldName)
		{
			if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
				return (T)(object)SdkActivity.current;
			return default(T);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			if (typeof(T) == typeof(AndroidJavaObject))
				return (T)(object)new AndroidJavaObject();
			return default(T);
		}
	}

	/// The SDK activity: InitSdk, SdkLogin (with the account the player was started with), SdkPay
	/// (always unpaid unless a test's own call sets paid), SdkLogout, BindAccount (binds that account to the
	/// partner platform: code 1), SkdExit (the SDK's exit box, taken as confirmed: the app closes), GetAppConfig,
	/// getServiceId.
	public class SdkActivity : AndroidJavaObject
	{
		public static readonly SdkActivity current = new SdkActivity();
		public static string account = "player";
		static bool paid;

		public static void SetPaidForTest(bool value) { paid = value; }

		public override void Call(string methodName, params object[] args)
		{
			switch (methodName)
			{
			case "InitSdk": Send("OnSdkInitDone", string.Empty); break;
			case "SdkLogin": Send("OnSdkLoginDone", account); break;
			case "SdkLogout": Send("OnSdkLogoutDone", string.Empty); break;
			case "SdkPay": Send("OnSdkPayDone", paid ? "true" : "false"); break;
			case "BindAccount": Send("OnSdkBindAccountDone", "{\"code\":1}"); break;
			case "SkdExit": EngineHost.NextFrame(Application.Quit); break;
			}
		}

		public override T Call<T>(string methodName, params object[] args)
		{
			if (methodName == "GetAppConfig")
				return (T)(object)string.Empty;
			if (methodName == "getServiceId")
				return (T)(object)"100000000001";
			return default(T);
		}

		static void Send(string methodName, string message)
		{
			EngineHost.NextFrame(() => {
				foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>())
				{
					if (mb.GetType().Name == "UnityMessageReceiver")
					{
						mb.gameObject.SendMessage(methodName, message);
						return;
					}
				}
			});
		}
	}
}
