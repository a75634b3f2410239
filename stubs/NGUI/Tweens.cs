// Stand-in of NGUI's UITweener, TweenPosition, TweenAlpha, TweenScale, TweenHeight, TweenWidth, TweenRotation,
// TweenColor, TweenTransform and SpringPosition: each runs frame by frame in Update over its duration (after
// its delay, in scaled or unscaled time), sets its value, then disables itself and fires onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	static UITweener current;

	public bool ignoreTimeScale = true;
	public float delay;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	bool mStarted;
	float mStartTime;
	float mDuration;
	float mAmountPerDelta = 1000f;
	float mFactor;

	float amountPerDelta
	{
		get
		{
			if (mDuration != duration)
			{
				mDuration = duration;
				mAmountPerDelta = Mathf.Abs(duration > 0f ? 1f / duration : 1000f) * Mathf.Sign(mAmountPerDelta);
			}
			return mAmountPerDelta;
		}
	}

	protected virtual void Start() { Update(); }

	protected void Update()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		float time = ignoreTimeScale ? Time.realtimeSinceStartup : Time.time;
		if (!mStarted)
		{
			mStarted = true;
			mStartTime = time + delay;
		}
		if (time < mStartTime) return;
		mFactor += amountPerDelta * delta;
		// Linear, played once (NGUI's defaults; no prefab sets another style here).
		if (duration == 0f || mFactor > 1f || mFactor < 0f)
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			if (current != this)
			{
				UITweener before = current;
				current = this;
				// One-shot callbacks go; the others stay for the next run.
				List<EventDelegate> fired = onFinished;
				onFinished = new List<EventDelegate>();
				EventDelegate.Execute(fired);
				foreach (EventDelegate ed in fired)
					if (ed != null && !ed.oneShot && !onFinished.Contains(ed)) onFinished.Add(ed);
				current = before;
			}
		}
		else Sample(mFactor, false);
	}

	protected void OnDisable() { mStarted = false; }

	public void SetOnFinished(EventDelegate.Callback del)
	{
		onFinished.Clear();
		EventDelegate.Add(onFinished, del);
	}

	protected void Sample(float factor, bool isFinished)
	{
		OnUpdate(Mathf.Clamp01(factor), isFinished);
	}

	// Starts (or turns) the tween and takes its first step at once, as NGUI does.
	public void Play(bool forward = true)
	{
		mAmountPerDelta = Mathf.Abs(amountPerDelta);
		if (!forward) mAmountPerDelta = -mAmountPerDelta;
		enabled = true;
		Update();
	}

	public void PlayForward() { Play(true); }
	public void PlayReverse() { Play(false); }

	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = amountPerDelta < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	protected static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = NGUITools.AddMissingComponent<T>(go);
		comp.mStarted = false;
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mAmountPerDelta = Mathf.Abs(comp.amountPerDelta);
		comp.enabled = true;
		return comp;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Vector3 value
	{
		get { return transform.localPosition; }
		set { transform.localPosition = value; }
	}

	/// <summary>
	/// Always the local position here; NGUI's TweenPosition can also tween the world position
	/// (worldSpace).
	/// </summary>
	protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

	public void SetStartToCurrentValue() { from = value; }
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float factor, bool isFinished) { transform.localScale = from * (1f - factor) + to * factor; }
}

public class TweenRotation : UITweener
{
	[SerializeField] Vector3 from;
	[SerializeField] Vector3 to;

	/// <summary>
	/// Each Euler angle is lerped on its own here; NGUI can also lerp between quaternions
	/// (quaternionLerp).
	/// </summary>
	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localRotation = Quaternion.Euler(new Vector3(Mathf.Lerp(from.x, to.x, factor), Mathf.Lerp(from.y, to.y, factor), Mathf.Lerp(from.z, to.z, factor)));
	}
}

// Tweens the alpha of the object's UIRect (or the first one below it).
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	UIRect mRect;
	float mAlpha = 1f;

	UIRect rect
	{
		get
		{
			if (mRect == null)
			{
				mRect = NGUITools.GetExisting<UIRect>(gameObject);
				if (mRect == null) mRect = GetComponentInChildren<UIRect>();
			}
			return mRect;
		}
	}

	public float value
	{
		get { return rect != null ? rect.alpha : mAlpha; }
		set { mAlpha = value; if (rect != null) rect.alpha = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }
}

// Tweens the colour of the object's UIWidget.
public class TweenColor : UITweener
{
	[SerializeField] Color from = Color.white;
	[SerializeField] Color to = Color.white;

	/// <summary>
	/// Only a UIWidget on this object is coloured here; NGUI's TweenColor also colours a Light or a
	/// renderer's material.
	/// </summary>
	protected override void OnUpdate(float factor, bool isFinished)
	{
		UIWidget w = NGUITools.GetExisting<UIWidget>(gameObject);
		if (w != null) w.color = Color.Lerp(from, to, factor);
	}
}

public class TweenWidth : UITweener
{
	[SerializeField] int from = 100;
	public int to = 100;

	UIWidget mWidget;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (mWidget == null) mWidget = GetComponent<UIWidget>();
		if (mWidget != null) mWidget.width = Mathf.RoundToInt(from * (1f - factor) + to * factor);
	}

	public static TweenWidth Begin(UIWidget widget, float duration, int width)
	{
		TweenWidth comp = UITweener.Begin<TweenWidth>(widget.gameObject, duration);
		comp.from = widget.width;
		comp.to = width;
		if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
		return comp;
	}
}

public class TweenHeight : UITweener
{
	public int from = 100;
	public int to = 100;

	UIWidget mWidget;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (mWidget == null) mWidget = GetComponent<UIWidget>();
		if (mWidget != null) mWidget.height = Mathf.RoundToInt(from * (1f - factor) + to * factor);
	}

	public static TweenHeight Begin(UIWidget widget, float duration, int height)
	{
		TweenHeight comp = UITweener.Begin<TweenHeight>(widget.gameObject, duration);
		comp.from = widget.height;
		comp.to = height;
		if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
		return comp;
	}
}

// Moves (and scales/rotates) the object from one transform to another.
public class TweenTransform : UITweener
{
	public Transform from;
	public Transform to;

	Vector3 mPos;
	Quaternion mRot;
	Vector3 mScale;
	bool mCached;

	/// <summary>
	/// NGUI's TweenTransform can also reparent the object to the target when it finishes
	/// (parentWhenFinished); this stub never reparents.
	/// </summary>
	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (to == null) return;
		Transform t = transform;
		if (!mCached)
		{
			mCached = true;
			mPos = t.position;
			mRot = t.rotation;
			mScale = t.localScale;
		}
		if (from != null)
		{
			t.position = from.position * (1f - factor) + to.position * factor;
			t.localScale = from.localScale * (1f - factor) + to.localScale * factor;
			t.rotation = Quaternion.Slerp(from.rotation, to.rotation, factor);
		}
		else
		{
			t.position = mPos * (1f - factor) + to.position * factor;
			t.localScale = mScale * (1f - factor) + to.localScale * factor;
			t.rotation = Quaternion.Slerp(mRot, to.rotation, factor);
		}
	}
}

// Springs the object's local position to target, then disables itself.
public class SpringPosition : MonoBehaviour
{
	Vector3 target;
	float strength = 10f;

	/// <summary>
	/// This stub always uses scaled time and a fixed finish distance of 0.1 units; NGUI's
	/// SpringPosition can ignore the time scale, sizes its threshold from the starting distance and
	/// fires onFinished.
	/// </summary>
	protected void Update()
	{
		Vector3 next = NGUIMath.SpringLerp(transform.localPosition, target, strength, Time.deltaTime);
		if ((next - target).sqrMagnitude < 0.01f)
		{
			next = target;
			enabled = false;
		}
		transform.localPosition = next;
	}

	public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPosition sp = NGUITools.AddMissingComponent<SpringPosition>(go);
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}
}
