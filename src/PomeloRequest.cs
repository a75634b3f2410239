/*
 * Describes one outgoing request or notify and carries its result. The manager queues it, the
 * connection thread sends it and sets Response and IsDone, and the manager later invokes callback
 * on the main thread.
 */
using UnityEngine;
using SimpleJson;

public class PomeloRequest  
{
    //生成Request或者Notify的Request对象
    public PomeloRequest(bool pIsNotify, string route, JsonObject msg = null, System.Action<PomeloResponse> cb = null)
    {
        mRoute = route;
        mMsg = msg;
        mIsNotify = pIsNotify;
        callback = cb;

        // Ids come from a static counter that starts at 1: the first request gets 1, the next gets
        // 2, and so on.
        mId = nextId++;
    }

    static int nextId = 1;

    string mRoute = string.Empty;
    int mId = 0;
    JsonObject mMsg = null;
    bool mIsNotify = false;

    public int id { get { return mId; } }
    public string route { get { return mRoute; } }
    public JsonObject msg { get { return mMsg; } }
    public bool isNotify { get { return mIsNotify; } }

    public bool IsSent { get; set; }
    /// <summary>
    /// IsDone and Response wrap the public fields isDone and response, so each pair of names reads
    /// and writes the same value.
    /// </summary>
    public bool IsDone { get { return isDone; } set { isDone = value; } }
    public bool isDone = false;
    public void abort()
    {

    }

    public PomeloResponse response;
    public PomeloResponse Response { get { return response; } set { response = value; } }

    public System.Action<PomeloResponse> callback { get; private set; }

    // For `yield return req.waitDone(cb)`: cb runs inside the waiting coroutine, before the code after the yield.
    public Coroutine waitDone(System.Action<PomeloResponse> cb) { return NetworkManager.instance.StartCoroutine(doWaitDone(cb)); }
    System.Collections.IEnumerator doWaitDone(System.Action<PomeloResponse> cb) { while (!IsDone) yield return null; cb(Response); }
}
