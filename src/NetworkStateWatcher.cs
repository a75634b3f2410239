/*
 * Watches the NetworkManager on the same object for disconnects, shows a status bar and retries
 * until it reconnects. Start loads the status bar prefab asynchronously and attaches it hidden
 * before subscribing. OnEnable and OnDisable re-subscribe only after Start, and state_listenning
 * keeps the handler from being added twice. A disconnect whose reason is "kick" shows an alert
 * that quits the application. Any other disconnect starts TryReconnect, which connects, waits 2
 * seconds and calls Entry. Any failure calls OnDisconnect(null) again, so the attempts repeat
 * every 3 seconds until one succeeds.
 */
using UnityEngine;
using System.Collections;


public class NetworkStateWatcher : MonoBehaviour
{

    bool state_listenning = false;

    StatusBarScript statusBar;
    NetworkManager networkManager;
    bool mStarted;
    /// <summary>
    /// mStarted is set last, so no disconnect is handled before statusBar exists.
    /// </summary>
    IEnumerator Start()
    {
		networkManager = GetComponent<NetworkManager>();

        ResourceRequest req = Resources.LoadAsync<GameObject>("prefab2/common/StatusBar");
        yield return req;
        GameObject go = NGUITools.AddChild(gameObject, req.asset as GameObject);
        statusBar = go.GetComponent<StatusBarScript>();
        statusBar.Hide(View.AnimatorType.None);
        ListenNetworkState();
        mStarted = true;
    }

    void OnEnable()
    {
        if (mStarted)
        {
            ListenNetworkState();
        }
    }

    void OnDisable()
    {
        if (mStarted)
        {
            UnListenNetworkState();
        }
    }

    void ListenNetworkState()
    {
        if (state_listenning)
        {
            return;
        }
        state_listenning = true;

        networkManager.onDisconnect += OnDisconnect;
    
    }

    void UnListenNetworkState()
    {
        if (state_listenning)
        {
            networkManager.onDisconnect -= OnDisconnect;
         
            state_listenning = false;
        }
    }

    /// <summary>
    /// A null message, as passed after a failed retry, skips the kick check and goes straight to
    /// reconnecting.
    /// </summary>
    void OnDisconnect(SimpleJson.JsonObject msg)
    {
        if (msg != null && msg.ContainsKey("reason") && Util.GetString(msg["reason"]) == "kick")
        {
            AlertBox alert = MessageBox.AlertBox(); 
            alert.title = "提示";
            alert.content = "您的帐号在别处登录，点击确定退出游戏。";
            alert.onClosed = delegate {
                Application.Quit();
            };
            alert.Show();
            return;
        }
        statusBar.setText("网络异常，准备尝试重新连接").setLoadingState(true).setDotState(true).Show();

        StartCoroutine(TryReconnect(3f));

    }

    IEnumerator TryReconnect(float delay)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        statusBar.setText("正常尝试重新连接，请稍候").setLoadingState(true).setDotState(true).Show();
        Debug.LogError("try connect");

		bool done = false;
		networkManager.Connect(() =>
		{
			done = true;
		});

		while (!done)
		{
			yield return null;
		}
		if (networkManager.IsConnected)
		{
			#region relogin

			yield return new WaitForSeconds(2);

			done = false;
			bool entry_succ = false;

			networkManager.Entry((PomeloResponse resp) =>
			{
				entry_succ = resp.isOk();
				done = true;
			});

			while (!done)
			{
				yield return null;
			}

			if (entry_succ)
			{
			    OnConnected();
				yield break;
			}
			#endregion
		}

        OnDisconnect(null);
    }

    void OnConnected() {
        if (statusBar != null) {
            statusBar.setText("连接成功").Hide(View.AnimatorType.Delay,null,1f);
        }
    }

    void OnDestroy()
    {
        UnListenNetworkState();
    }
}
