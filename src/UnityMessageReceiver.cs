/*
 * Forwards the SDK's string messages to the game's SdkApadter. The adapter is looked up in Start,
 * so messages that arrive before then are dropped by the null checks.
 */
using UnityEngine;
using System.Collections;
using SimpleJson;

public class UnityMessageReceiver : MonoBehaviour
{
    private SdkApadter sdkApadter;

    void Start()
    {
        sdkApadter = GameApplication.instance.sdkApadter;
    }

    public void OnSdkInitDone(string msg)
    {
        if (sdkApadter != null)
        {
            sdkApadter.OnSdkInitDone(msg);
        }
    }

    public void OnSdkLoginDone(string msg)
    {
        if (sdkApadter != null)
        {
            sdkApadter.OnSdkLoginDone(msg);
        }
    }

    public void OnSdkBindAccountDone(string str)
    {
        // Does nothing unless a bind callback is waiting.
        if (sdkApadter != null && sdkApadter.OnBindAccountDone != null)
        {
            JsonObject jo = null;
            object temp = null;
            if (SimpleJson.SimpleJson.TryDeserializeObject(str, out temp))
            {
                jo = temp as JsonObject;
            }
            // An unparsable reply reaches the callback as null; the callback is then cleared so it
            // runs once.
            sdkApadter.OnBindAccountDone(jo);
            sdkApadter.OnBindAccountDone = null;
            // Only a reply with code 1 triggers the game check request.
            if (jo != null && Util.GetInt(jo["code"]) == 1)
            {
                StartCoroutine(CallGameCheck());
            }
        }
    }

    IEnumerator CallGameCheck()
    {
        string url = GameApplication.instance.gameCheckUrl;
        // The response is awaited and then discarded.
        yield return new WWW(url);
    }

    public void OnSdkLogoutDone(string msg)
    {
        if (sdkApadter != null)
        {
            sdkApadter.OnSdkLogoutDone(msg);
        }
    }

    public void OnSwitchingAccount(string info)
    {
        if (sdkApadter != null)
        {
            sdkApadter.OnSwitchingAccount(info);
        }
    }

	public void OnSdkPayDone(string msg)
	{
		if (sdkApadter != null)
		{
			sdkApadter.OnSdkPayDone(msg);
		}
	}

}
