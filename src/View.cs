/*
 * Base class for UI panels. It tracks a lifecycle through State and animates entry and exit with
 * NGUI tweens. Show and Close each return early when the view is already in, or moving to, their
 * target phase. Otherwise they fire the shared static pre-delegate and the BeforeShow or
 * BeforeClose hook, then either play a tween or finish at once. Each path ends in OnTweenFinished,
 * which moves Showing to Showed or Closing to Closed, then runs OnShow, or destroys or deactivates
 * the object and runs OnClose. Hide is Close without destruction, so a hidden view can be shown
 * again.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class View : MonoBehaviour
{
    public enum State
    {
        Inited,
        Showing,
        Showed,
        Closing,
        Closed,
    }
    public enum AnimatorType
    {
        None,
        Fade,
        Move,
        Scale,
        Delay,
    }

    /// <summary>
    /// These are static, so they are shared by all views and fire for every view shown or closed.
    /// </summary>
    public static ShowDelegate onPreShow;
    public static ShowDelegate onPostShow;
    public static ShowDelegate onPreClose;
    public static ShowDelegate onPostClose;

    [System.NonSerialized]
    private bool mStarted = false;

    public delegate void OnClosedDelegate(bool isHide);
    public delegate void ShowDelegate(View view);

    /// <summary>
    /// Per-instance callbacks. OnDestroy clears them.
    /// </summary>
    public OnClosedDelegate onClosed;
    public System.Action onShowed;

	[HideInInspector]
    View.State viewState = View.State.Inited;
    protected GameApplication app;
    protected bool _isReady = false;
    protected Transform cacheTran;

    protected AnimatorType animatorType;
    UITweener tweener;
    bool destroyOnClosed;
    AnimatorType closeType;

	/// <summary>
	/// Both isDisplay and isAlive turn false as soon as closing starts. isClosed turns true only
	/// once the close has finished.
	/// </summary>
	public bool isDisplay {
		get {
			return viewState == State.Showing || viewState == State.Showed;
		}
	}
	
	public bool isClosed {
		get {
			return viewState == State.Closed;
		}
	}
	
	protected virtual void Start()
	{
		mStarted = true;
		
		if (tweener != null)
		{
			tweener.ResetToBeginning();
			tweener.PlayForward();
		}
    }
    public State ViewState
    {
        get { return viewState; }
    }

    public bool isAlive
    {
        get { return viewState != State.Closing && viewState != State.Closed; }
    }

    public bool isReady
    {
        get { return _isReady; }
    }

    void InvokeShowDelegate(ShowDelegate del)
    {
        if (del != null)
            del(this);
    }

    protected virtual void Awake()
    {
        app = GameApplication.instance;
        cacheTran = transform;
    }

    /// <summary>
    /// FindChild takes a slash-separated path relative to parentTran, which defaults to this view's
    /// transform, and returns null when nothing matches.
    /// </summary>
    public Transform Find(string path, Transform parentTran = null)
    {
        if (parentTran == null)
        {
            parentTran = this.transform;
        }
        return parentTran.FindChild(path);
    }

    public T Find<T>(string path, Transform parentTran = null)
        where T : MonoBehaviour
    {
        Transform item = Find(path, parentTran);
        if (item != null)
        {
            return item.GetComponent<T>();
        }
        // A missing path gives null rather than an exception, so callers only notice the failure
        // when they use the result.
        return default(T);
    }

    public UILabel FindLabel(string path, Transform parent = null)
    {
        return Find<UILabel>(path, parent);
    }

    public void Show(AnimatorType type = AnimatorType.None, object pFrom = null, object pTo = null, float duration = 0.2f, float delay = 0f)
    {
        // A view that is Inited, Closing or Closed can be shown. Closed is what lets a hidden view
        // come back.
        if (viewState == State.Showing || viewState == State.Showed)
        {
            return;
        }
        InvokeShowDelegate(onPreShow);
        BeforeShow();

        // The z and w of finalClipRegion hold the panel's width and height, which serve as
        // off-screen distances below.
        Vector4 clip = GameApplication.instance.GetComponent<UIPanel>().finalClipRegion;

        viewState = State.Showing;

        switch (type)
        {
            case AnimatorType.Move:
                {
                    gameObject.SetActive(true);
                    Vector3 from = transform.localPosition;
                    Vector3 to = Vector3.zero;
                    Vector3 vpFrom = new Vector3();
                    Vector3 vpTo = new Vector3();
                    if (pFrom != null)
                    {
						vpFrom = (Vector3) pFrom;
                    }
                    if (pTo != null)
                    {
                        vpTo = (Vector3) pTo;
                    }
					// A direction vector picks a start one clip size off-screen. With clip.z 1280
					// and pFrom Vector3.right, the view slides in from (1280, 0). Any other value
					// is used as the start position itself, and a null pFrom starts at the origin.
					if (vpFrom == Vector3.right)
					{
						from = new Vector3 (clip.z, 0f);
					}
					else if (vpFrom == Vector3.left)
					{
						from = new Vector3 (-clip.z, 0f);
					}
					else if (vpFrom == Vector3.up)
					{
						from = new Vector3 (0f, clip.w);
					}
					else if (vpFrom == Vector3.down)
					{
						from = new Vector3 (0f, -clip.w);
					}
					else
					{
                       	from = vpFrom;
					}
                    // A null or zero pTo leaves the target at the origin.
                    if (vpTo != new Vector3())
                    {
                        to = vpTo;
                    }
                    PlayTween(type, from, to, duration, delay);
                }
                break;
            case AnimatorType.Scale:
                {
                    gameObject.SetActive(true);
                    // Scale always runs from 0.3 to full size over 0.2 seconds and ignores
                    // duration and delay.
                    PlayTween(type, Vector3.one * 0.3f, Vector3.one, 0.2f, 0f);
                }
                break;
            case AnimatorType.Fade:
                {
                    gameObject.SetActive(true);
                    // Fade runs from 0 to 1 unless values are given. They are converted to float
                    // because PlayTween unboxes them as float.
                    PlayTween(type, pFrom == null ? 0 : Convert.ToSingle(pFrom), pTo == null ? 1 : Convert.ToSingle(pTo), duration, delay);
                }
                break;
            // onPostShow fires from OnTweenFinished once the view reaches Showed.
            default:
                {
                    gameObject.SetActive(true);
                    OnTweenFinished();
                    break;
                }
        }
    }

    UITweener getTweener(AnimatorType type)
    {
        switch (type)
        {
            case AnimatorType.Move:
                {
                    // AddMissingComponent reuses a tween already on the object, so repeated shows
                    // and closes share one component per type. None and Delay get null.
                    return NGUITools.AddMissingComponent<TweenPosition>(gameObject); 
                }
            case AnimatorType.Scale:
                {
                    return NGUITools.AddMissingComponent<TweenScale>(gameObject); 
                }
            case AnimatorType.Fade:
                {
                    return NGUITools.AddMissingComponent<TweenAlpha>(gameObject); 
                }
        }
        return null;
    }

    void PlayTween(AnimatorType type, object from, object to, float duration = 0.2f, float delay = 0f)
    {
        UITweener tweens = getTweener(type);
        tweens.ignoreTimeScale = false;
        tweens.duration = duration;
        tweens.delay = delay;

        // The handler is added as one-shot, so a reused tween doesn't gather a new handler on
        // every play.
        EventDelegate.Add(tweens.onFinished, OnTweenFinished, true);
        switch (type)
        {
            case AnimatorType.Move:
                {
                    TweenPosition tween = (TweenPosition) tweens;
                    tween.from = (Vector3) from;
                    tween.to = (Vector3) to;
                    break;
                }
            case AnimatorType.Scale:
                {
                    TweenScale tween = (TweenScale) tweens;
                    tween.from = (Vector3) from;
                    tween.to = (Vector3) to;
                    break;
                }
            case AnimatorType.Fade:
                {
                    TweenAlpha tween = (TweenAlpha) tweens;
                    tween.from = (float) from;
                    tween.to = (float) to;
                    break;
                }
        }
        // The tween is reset before playing, so a reused component starts from the from value just
        // set.
        tweens.ResetToBeginning();
        tweens.PlayForward();
    }

    void OnTweenFinished()
    {
        if (viewState == State.Showing)
        {
            viewState = State.Showed;
            OnShowTweenFinished();
        }
        else if (viewState == State.Closing)
        {
            viewState = State.Closed;
            // When the object is destroyed, OnClose below still runs, because Destroy takes effect
            // at the end of the frame.
            if (destroyOnClosed)
            {
                Destroy(this.gameObject);
            }
            else
            {
                // Resetting a Scale or Fade tween restores its from value, which is the size or
                // full alpha the view had when closing began. A hidden view therefore reappears at
                // normal size and opacity. Move is not reset, because Show sets its start anyway.
                if (closeType == AnimatorType.Scale || closeType == AnimatorType.Fade)
                    getTweener(closeType).ResetToBeginning();
                this.gameObject.SetActive(false);
            }

            // isHide is true when the object was only deactivated.
            OnClose(!destroyOnClosed);
        }
    }

    /// <summary>
    /// Completes a show: notifies onPostShow, then runs OnShow.
    /// </summary>
    void OnShowTweenFinished()
    {
        InvokeShowDelegate(onPostShow);
        OnShow();
    }

    public void Close() { Close(AnimatorType.None); }   // parameterless, so it can be an EventDelegate.Callback

    public void Close(AnimatorType type = AnimatorType.None, object pTo = null, bool bDestroyIt = true, float duration = 0.2f, float delay = 0f)
    {
        if (viewState == State.Closing || viewState == State.Closed)
        {
            return;
        }
        InvokeShowDelegate(onPreClose);
        BeforeClose();
        // These are stored before the tween starts because OnTweenFinished reads them when the
        // tween ends.
        destroyOnClosed = bDestroyIt;
        closeType = type;
        Vector3 loc = gameObject.transform.localPosition;
        Vector4 clip = GameApplication.instance.GetComponent<UIPanel>().finalClipRegion;

        viewState = State.Closing;
        switch (type)
        {
            case AnimatorType.Scale:
                {
                    PlayTween(type, gameObject.transform.localScale, Vector3.zero, duration, delay);
                    break;
                }
            case AnimatorType.Move:
                {
                    // Here from holds the end position: loc shifted one clip size toward pTo. For
                    // example, loc.x 0, clip.z 1280 and Vector3.left end at -1280. Any other pTo
                    // keeps loc, so the tween runs for its duration without moving.
                    Vector3 from = new Vector3(loc.x, loc.y, loc.z);
                    Vector3 to = pTo == null ? new Vector3() : (Vector3) pTo;
                    if (to == Vector3.left)
                    {
						from.x -= clip.z;
                    }
                    else if (to == Vector3.right)
                    {
						from.x += clip.z;
                    }
                    else if (to == Vector3.down)
                    {
						from.y -= clip.w;
                    }
                    else if (to == Vector3.up)
                    {
						from.y += clip.w;
                    }
                    PlayTween(type, loc, from, duration, delay);
                    break;
                }
            case AnimatorType.Fade:
                {
                    PlayTween(type, 1f, pTo == null ? 0 : System.Convert.ToSingle(pTo), duration, delay);
                    break;
                }
            case AnimatorType.Delay:
                {
                    // Delay waits duration seconds and then finishes the close with no tween.
                    StartCoroutine(delayHide(duration));
                    break;
                }
            default:
                {
                    OnTweenFinished();
                    break;
                }
        }
    }

    IEnumerator delayHide(float delay)
    {
        yield return new WaitForSeconds(delay);
        OnTweenFinished();
    }

    public void Hide(AnimatorType type = AnimatorType.None, object to = null, float duration = 0.2f, float delay = 0f)
    {
        Close(type, to, false, duration, delay);
    }

    protected virtual void BeforeShow()
    {} 
    
    protected virtual void BeforeClose()
    {} 

    protected virtual void OnShow()
    {
        if (onShowed != null)
            onShowed();
    }

    protected virtual void OnClose(bool isHide = false)
    {
        if (onClosed != null)
            onClosed.Invoke(isHide);
        InvokeShowDelegate(onPostClose);
    }

    /// <summary>
    /// Only the per-instance callbacks are cleared. The static hooks stay in place for other views.
    /// </summary>
    protected virtual void OnDestroy()
    {
        onClosed = null;
        onShowed = null;
    }
}
