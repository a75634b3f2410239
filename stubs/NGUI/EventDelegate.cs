// Stand-in of NGUI's EventDelegate: a callback kept as target + method name (what Unity serializes, so a copied
// object calls its own copy) or as a raw delegate (lambdas, not serialized), and the list helpers.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[NonSerialized] Callback mCachedCallback;
	[NonSerialized] bool mRawDelegate;

	internal bool oneShot;

	/// <summary>
	/// Private here, so a list gets entries only through Add; NGUI's EventDelegate has public
	/// constructors, including one that takes a target and a method name.
	/// </summary>
	EventDelegate(Callback call) { Set(call); }

	bool isValid
	{
		get { return (mRawDelegate && mCachedCallback != null) || (mTarget != null && !string.IsNullOrEmpty(mMethodName)); }
	}

	void Set(Callback call)
	{
		if (call == null) return;
		mTarget = call.Target as MonoBehaviour;
		if (mTarget == null)
		{
			mRawDelegate = true;
			mCachedCallback = call;
			mMethodName = null;
		}
		else
		{
			mMethodName = call.Method.Name;
			mCachedCallback = call;
			mRawDelegate = false;
		}
	}

	Callback Resolve()
	{
		if (mRawDelegate) return mCachedCallback;
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return null;
		if (mCachedCallback != null && ReferenceEquals(mCachedCallback.Target, mTarget)) return mCachedCallback;
		for (Type t = mTarget.GetType(); t != null; t = t.BaseType)
		{
			// Only a method with no parameters is bound here; NGUI also binds methods that take
			// parameters and fills them from its parameter list.
			MethodInfo mi = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (mi != null && mi.ReturnType == typeof(void))
				return mCachedCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), mTarget, mi);
		}
		return null;
	}

	bool Execute()
	{
		Callback call = Resolve();
		// A destroyed target's method is not called.
		if (call == null) return false;
		call();
		return true;
	}

	bool Equals(Callback callback)
	{
		if (callback == null) return false;
		if (mRawDelegate) return callback.Equals(mCachedCallback);
		return ReferenceEquals(callback.Target, mTarget) && mMethodName == callback.Method.Name;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				try { del.Execute(); }
				catch (Exception ex) { Debug.LogException(ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex); }
				if (i >= list.Count) break;
				if (list[i] != del) continue;
				if (del.oneShot)
				{
					list.RemoveAt(i);
					continue;
				}
			}
			++i;
		}
	}

	public static bool IsValid(List<EventDelegate> list)
	{
		if (list == null) return false;
		foreach (EventDelegate del in list) if (del != null && del.isValid) return true;
		return false;
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		return Add(list, callback, false);
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null)
		{
			Debug.LogWarning("Attempting to add a callback to a list that's null");
			return null;
		}
		foreach (EventDelegate del in list) if (del != null && del.Equals(callback)) return del;
		EventDelegate ed = new EventDelegate(callback);
		ed.oneShot = oneShot;
		list.Add(ed);
		return ed;
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate del = list[i];
			if (del != null && del.Equals(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}
