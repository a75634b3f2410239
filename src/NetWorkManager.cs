/*
 * Runs a Pomelo connection on a background thread and hands its results back to the Unity main
 * thread. Callers queue PomeloRequest objects through Request, and the connection thread drains
 * sendQueue. Each response marks its request done and puts it on doneQueue, while server pushes go
 * on notifyQueue. LateUpdate empties both queues on the main thread. Once the entry response has
 * arrived, it also watches for the connection dropping so it can raise onDisconnect with the
 * stored kick message.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using SimpleJson;
using System.Net.Sockets;
using System.Threading;
using Pomelo.DotNetClient;

public class NetworkManager : MonoBehaviour {
    #region 对外接口

    /// <summary>
    /// Set to the most recently awakened instance. The static request helpers and
    /// PomeloRequest.waitDone both go through it.
    /// </summary>
    public static NetworkManager instance;

    [System.NonSerialized]
    public int port;
    [System.NonSerialized]
    public string host = string.Empty;
    
    public string token;

    Thread mThread;

    #region 对外属性
    public JsonObject kickMsg = null;

    /// <summary>
    /// 连接回调函数
    /// </summary>
    public Action<SimpleJson.JsonObject> onNotify = null;
    
    public int pid { get; private set; }

	public bool IsEntryed {get;private set;}
	public bool IsConnected {get{if(conn != null) {return conn.connected;} else {return false;}}}

	/// <summary>
	/// sendQueue is shared with the connection thread and is locked on every access from either
	/// side. doneQueue and notifyQueue are filled from the network thread and locked on every Enqueue and Dequeue.
	/// </summary>
	Queue<PomeloRequest> sendQueue = new Queue<PomeloRequest>();
    Queue<PomeloRequest> doneQueue = new Queue<PomeloRequest>();
    Queue<SimpleJson.JsonObject> notifyQueue = new Queue<JsonObject>();

    PomeloRequest mCurrentReqCallbackPending = null;
    Action<PomeloResponse> mCurrentCallback = null;

    /// <summary>
    /// Armed when the entry response arrives and cleared when a drop is reported, so onDisconnect
    /// fires at most once per entry.
    /// </summary>
    bool mCheckIsConnect = false;
    #endregion

    #region Unity Props
    void Awake()
    {
        instance = this;
    }

    IEnumerator Start()
    {
        yield return null;
    }

    void LateUpdate()
    {        
        // Callbacks run here on the main thread. The lock covers only the Dequeue, so the network
        // thread is not held up while a callback runs.
        if(doneQueue.Count > 0)
        {
            while (doneQueue.Count > 0)
            {
                lock (doneQueue)
                {
                    mCurrentReqCallbackPending = doneQueue.Dequeue();
                }
                mCurrentCallback = mCurrentReqCallbackPending.callback;
                // Requests without a callback are still dequeued; their result is read through
                // IsDone and Response instead.
                if(mCurrentCallback != null)
                    mCurrentCallback.Invoke(mCurrentReqCallbackPending.Response);
            }

            mCurrentReqCallbackPending = null;
            mCurrentCallback = null;
        }
       
        JsonObject jsonObj = null;
        // Server pushes are delivered in arrival order. With no onNotify handler they are dequeued
        // and dropped.
        while (notifyQueue.Count > 0)
        {
            lock (notifyQueue)
            {
                jsonObj = notifyQueue.Dequeue();
            }
            if(onNotify != null)
                onNotify(jsonObj);
        }

        // Checked every frame after entry. When the thread's connected flag goes false,
        // onDisconnect receives whatever kickMsg the thread stored.
        if(mCheckIsConnect && !IsConnected)
        {
            mCheckIsConnect = false;
            if(onDisconnect != null)
            {
                onDisconnect(kickMsg);
            }
        }
    }

    void OnDisable()
    {
        
    }

    void OnDestroy()
    {
        // Stops the connection thread by setting its stop flag and waking it from its wait. The
        // thread's finally block then closes the client.
        if (conn != null)
        {
            conn.shouldStop = true;
            conn.sendSignal.Set();
            conn = null;
        }

        if (mThread != null)
        {
            mThread = null;
        }
    }
    #endregion

    public Coroutine WaitDone(PomeloRequest req)
    {
        return StartCoroutine(doWaitDone(req));
    }

    IEnumerator doWaitDone(PomeloRequest req)
    {
        while (!req.IsDone)
        {
            yield return null;
        }
    }
    
    PomeloConnectionThread conn = null;
    Action onConnect = null;

    /// <summary>
    /// Disables any NetworkStateWatcher on this object first. It then asks the thread to stop and
    /// wakes it, so the thread exits without sitting out its one-second wait. Connect must have
    /// been called before, because conn is used directly.
    /// </summary>
    public void Disconnect()
    {
        NetworkStateWatcher watcher = GetComponent<NetworkStateWatcher>();
        if (watcher != null)
        {
            watcher.enabled = false;
        }
        conn.shouldStop = true;
        conn.sendSignal.Set();
    }

    /// <summary>
    /// The callback runs on the background thread after the connect attempt finishes, whether it
    /// succeeded or failed.
    /// </summary>
    public void Connect(Action cb = null)
    {
        onConnect = cb;
        initThread();
    }

    public Exception Error 
    {
        get 
        {
            if (conn != null)
                return conn.connectException;
            return null;
        }
    }

    /// <summary>
    /// Each call creates a new connection object, which copies host and port at construction, and
    /// replaces conn. The loop below spins until the new thread is alive or has already stopped.
    /// </summary>
    void initThread()
    {
        conn = new PomeloConnectionThread(this);
        conn.onConnect = onConnect;
        mThread =  new Thread(conn.Connect);
        mThread.IsBackground = true;
        mThread.Start();
        while (!mThread.IsAlive && (mThread.ThreadState & ThreadState.Stopped) == 0) ;
    }

    public PomeloRequest StoryDetail(int storyID, Action<PomeloResponse> cb = null)
    {
        JsonObject msg = new JsonObject();
        msg["sid"] = storyID;
        return Request("player.warHandler.fbStory", msg, cb);
    }

    public PomeloRequest Build(int bid, BuildTypes kind, Action<PomeloResponse> cb)
    {
        JsonObject msg = new JsonObject();
        msg["bid"] = bid;
        msg["kind"] = kind;
        return Request("player.buildHandler.build", msg, cb);
    }

    public PomeloRequest ReBuild(int spaceId, int keepBuildingIdx, Action<PomeloResponse> cb)
    {
        JsonObject msg = new JsonObject();
        msg["bid"] = spaceId;
        msg["idx"] = keepBuildingIdx;
        return Request("player.buildHandler.buildKeep", msg, cb);
    }

    public PomeloRequest Upgrade(int bid, Action<PomeloResponse> cb)
    {
        JsonObject msg = new JsonObject()
        {
            {"bid", bid}
        };
        return Request("player.buildHandler.upgrade", msg, cb);
    }

    public PomeloRequest Finish(int bid, bool useGem, Action<PomeloResponse> cb = null)
    {
        string route = string.Empty;
        if (useGem)
        {
            route = "player.buildHandler.finishByGem";
        }
        else
            route = "player.buildHandler.finish";

        JsonObject msg = new JsonObject()
        {
            {"bid", bid}
        };
        return Request(route, msg, cb);
    }

    public PomeloRequest Request(string route, Action<PomeloResponse> cb = null)
    {
        return Request(route, null, cb);
    }

    public PomeloRequest Request(string route, SimpleJson.JsonObject msg, 
        Action<PomeloResponse> cb = null)
    {
        PomeloRequest req = new PomeloRequest(false, route, msg, cb);

        // Enqueueing and signalling share the lock the thread holds while sending. Requests made
        // before Connect stay queued and are sent once the dispatch loop starts, because the loop
        // checks the queue before its first wait.
        lock (sendQueue)
        {
            sendQueue.Enqueue(req);
            if (conn != null)
            {
                conn.sendSignal.Set();
            }
        }

        return req;
    }

    public static PomeloRequest request(string route, Action<PomeloResponse> cb = null)
    {
        return instance.Request(route, null, cb);
    }

    public static PomeloRequest request(string route, SimpleJson.JsonObject msg,
        Action<PomeloResponse> cb = null)
    {
        return instance.Request(route, msg, cb);
    }

    /// <summary>
    /// Called on the network thread by the client's notify handler. It only enqueues the message
    /// and leaves delivery to LateUpdate.
    /// </summary>
    public void OnNotify(SimpleJson.JsonObject msg)
    {
        lock (notifyQueue)
        {
            notifyQueue.Enqueue(msg);
        }
    }

    /// <summary>
    /// Runs on the network thread. Response and IsDone are set under the request's own lock, which
    /// Send also takes, before the request is queued for its callback. Pollers watching IsDone can
    /// therefore see it before LateUpdate has run the callback.
    /// </summary>
    void OnResponseDone(PomeloRequest req, PomeloResponse resp)
    {
        lock (req)
        {
            req.Response = resp;
            req.IsDone = true;
        }

        lock (doneQueue)
        {
            doneQueue.Enqueue(req);
        }
    }

    #endregion
    #region 私有方法
    
    #region 与服务端交互
    /// <summary>
    /// Owns the PomeloClient for one connection and runs on its own thread: it connects, then loops
    /// sending queued requests until shouldStop is set.
    /// </summary>
    private class PomeloConnectionThread
    {
        PomeloClient pc;

        public volatile bool shouldStop = false;
        public PomeloConnectionThread(NetworkManager pManager) 
        { 
            manager = pManager;
            host = pManager.host;
            port = pManager.port;
        }

        public string host { get; private set; }
        public int port { get; private set; }
        //线程控制读写状态控制
        ManualResetEvent sendEvent = new ManualResetEvent(false);

        public bool connected { get; private set; }

        public Action onConnect { get; set; }

        public ManualResetEvent sendSignal { get { return sendEvent; } }

        public Exception connectException { get; private set; }

        /// <summary>
        /// Handles the client's disconnect event. It marks the connection down, stops the loop and
        /// wakes it, and stores the message for the main thread.
        /// </summary>
        void OnDisconnect(JsonObject msg)
        {
            this.connected = false;
            shouldStop = true;
            sendEvent.Set();
            manager.kickMsg = msg;
        }

        public void Connect()
        {
            bool connectFailed = false;
            Action connectOkCallback = onConnect;
            try
            {
                pc = new PomeloClient(host, port);
                // The handlers are registered inside the connect callback, which also sets
                // connected. The wait below ends on that flag or on a thrown exception.
                pc.connect(null, (obj) => {
                    this.connected = true;
                    pc.on("notify", manager.OnNotify);
                    pc.on("disconnect", OnDisconnect);
                }, true);
            }
            catch (Exception e)
            {
                connectFailed = true;
                Debug.LogException(e);
                this.connectException = e;
            }
            while (!connectFailed && !this.connected)
            {
                Thread.Sleep(10);
            }
            // onConnect runs whether or not the connection succeeded; callers can tell which
            // through IsConnected or Error.
            if (connectOkCallback != null)
                connectOkCallback();
          
            if (!connected) {                
                return;
            }

            //Dispatch Request 
            Queue<PomeloRequest> sendQueue = manager.sendQueue;
            PomeloRequest req = null;
            try
            {
                // Each pass clears the event before sending, so a signal set during the pass is
                // kept and cuts the next wait short. The wait lasts at most one second, so the
                // queue is rechecked even without a signal.
                while (!shouldStop)
                {
                    //如果请求队列是空，等待，直到SendSignal
                    sendEvent.Reset();
                    //发送请求队列中所有的请求，如果分发失败，不移除请求
                    while (sendQueue.Count > 0 && !shouldStop)
                    {
                        // The send happens while sendQueue is locked, so a Request call on the
                        // main thread blocks until this send returns.
                        lock (sendQueue)
                        {
                            req = sendQueue.Peek();
                            // A request that fails with a SocketException stays at the head of the
                            // queue and is retried. A failed send ends this pass, so the retry
                            // waits for the next signal or the one-second timeout.
                            if (req != null && Send(req))
                                sendQueue.Dequeue();
                            else
                                break;
                        }
                    }
                    req = null;
                    sendEvent.WaitOne(1000);
                }
            }
            catch (ThreadAbortException e)
            {
                Debug.LogException(e);
            }
            finally
            {
                if (pc != null)
                {
                    if (connected)
                    {
                        pc.disconnect();
                    }

                    pc = null;
                }
                
            }
        }

        /// <summary>
        /// Called from the client's response callback. It wraps the raw data, completes the request
        /// through the manager and logs a failure whenever the code is not 200.
        /// </summary>
        void OnResponse(PomeloRequest req, JsonObject data)
        {
            //下面代码解析response或者分配response监听和交互
            PomeloResponse resp = new PomeloResponse(data);
            manager.OnResponseDone(req, resp);

            Util.Log("[NetworkManager]Response {0} {1} {2}\n{3}", 
                req.id, req.route, resp.Code, data); 

            if (!resp.IsOk)
            {
                Util.LogRequestError(req);
            }
        }

        /// <summary>
        /// Holds the request's lock while sending; the response path takes the same lock before
        /// marking the request done. Only a SocketException returns false and keeps the request
        /// queued. Other exceptions leave the dispatch loop and end the connection thread.
        /// </summary>
        bool Send(PomeloRequest req)
        {
            try
            {
                Monitor.Enter(req);
                if (req.isNotify)
                    pc.notify(req.route, req.msg);
                else
                {
                    if (req.msg == null)
                        pc.request(req.route, getResponseCallback(req));
                    else
                        pc.request(req.route, req.msg, getResponseCallback(req));
                }
                req.IsSent = true;
				Util.Log("[NetworkManager]Send {0} {1}\n{2}", req.id, req.route, req.msg);

                return true;
            }
            catch (SocketException e)
            {
                Util.LogException(e);
                return false;
            }
            finally
            {
                Monitor.Exit(req);
            }
        }

        Action<JsonObject> getResponseCallback(PomeloRequest req)
        {
            return (data) =>
            {
                OnResponse(req, data);
            };
        }

        void OnEntry(JsonObject msg)
        {
            
        }
        #endregion

        NetworkManager manager;
    }

    #endregion

    #region 与服务端交流常用请求
    #region 玩家账号
    /// <summary>
    /// Copies entryParams into the message first and writes token last, so a 'token' key in
    /// entryParams is overwritten. The callback loads the server config from 'cfg' when that field
    /// is present. It then marks the manager entered even on error, which arms the disconnect
    /// check, and finally calls cb.
    /// </summary>
    public PomeloRequest Entry(Action<PomeloResponse> cb = null)
    {
        JsonObject msg = new JsonObject();
        if(entryParams != null)
        {
            foreach(var k in entryParams)
            {
                msg[k.Key] = k.Value;
            }
        }
        msg["token"] = token;

        mEntryReq = Request("connector.entryHandler.entry", msg, (resp) =>
        {
			if (resp.IsOk) 
			{
				JsonObject data = resp.getData();

				if (data.ContainsKey("cfg"))
				{
					ServerCfg.Init(data["cfg"] as JsonObject);
				}
			}

			OnEntryed();
		
			if(cb != null) cb(resp);
        });
		return mEntryReq;
    }
   
    public JsonObject entryParams;

    #endregion

    #region 配置
    public delegate void DisconnectDelegate(JsonObject msg);

    PomeloRequest mEntryReq;
    #endregion
    #endregion

    #region 交互方法
    public enum SendType { 
        Request,
        Notify
    }

    public DisconnectDelegate onDisconnect;

    void OnEntryed()
    {
        IsEntryed = true;
        mCheckIsConnect = true;
    }
    #endregion
}
