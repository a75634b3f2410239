/*
 * Holds one pending named notification at a time and passes it to the single observer registered
 * under that name. Delivery happens on the next Update of a live instance, which survives scene
 * loads.
 */
using UnityEngine;
using System.Collections.Generic;

public class Notification : MonoBehaviour
{
    private static Dictionary<string, System.Action<object>> mObservers = new Dictionary<string, System.Action<object>>();
    private static string mNotifyName = null;
    private static object mParam = null;

    void Awake()
    {
        DontDestroyOnLoad(this);
    }

    void Update()
    {
        // A notification with no observer stays pending until one registers or a later SendNotify
        // overwrites it.
        if (mNotifyName != null && mObservers.ContainsKey(mNotifyName))
        {
            mObservers[mNotifyName](mParam);
            mNotifyName = null;
            mParam = null;
        }
    }

    public static void AddObserver(string notifyName, System.Action<object> action)
    {
        if (mObservers.ContainsKey(notifyName))
        {
            mObservers.Remove(notifyName);
        }
        mObservers.Add(notifyName, action);
    }

    public static void RemoveObserver(string notifyName)
    {
        if (mObservers.ContainsKey(notifyName))
        {
            mObservers.Remove(notifyName);
        }
    }

    public static void SendNotify(string notifyName, object param)
    {
        mNotifyName = notifyName;
        mParam = param;
    }
}
