/*
 * Base class for short-lived popup screens. The static ViewList tracks enabled popups in enable
 * order: OnEnable adds the view and OnDisable removes it, so HasPopup and isTop reflect what is
 * active, and the last entry is the topmost. Start wires an optional close button to CloseHandler,
 * which closes with animation_close, and OnDestroy unhooks it. Back presses and finish go through
 * pvm.finishPopup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 一般模块的短暂页面
/// </summary>
public class PopupView : View
{
    public Intent intent;
    public PopupViewManager pvm;

    AnimatorType mAnimationClose;

    [NonSerialized]
    protected UIButton btnClose;
    protected bool finishOnBackPressed = true;
    bool mFinishing;
    [NonSerialized]
    bool mStarted;

    bool mClosed;


    #region Stat
    /// <summary>
    /// Kept in enable order, so the last entry is the most recently enabled popup.
    /// </summary>
    public static List<PopupView> ViewList = new List<PopupView>();

    public static bool HasPopup
    {
        get
        {
            return ViewList.Count > 0;
        }
    }

    #endregion

    #region 属性

    protected virtual string btn_close_path
    {
        get
        {
            return "Container/btnClose";
        }
    }
    protected virtual AnimatorType animation_close
    {
        get { return mAnimationClose; }
        set { mAnimationClose = value; }
    }

    public bool started
    {
        get
        {
            return mStarted;
        }
    }

    public bool closed
    {
        get
        {
            return mClosed;
        }
    }

    /// <summary>
    /// True when this view is the last entry in ViewList.
    /// </summary>
    public bool isTop
    {
        get
        {
            PopupView top_window = ViewList.Last();
            return top_window == this;
        }
    }
    #endregion

    #region MonoBehaviour life cycle
    protected override void Start()
    {
        mStarted = true;
        base.Start();

        if (!string.IsNullOrEmpty(btn_close_path))
        {
            btnClose = Util.Find<UIButton>(cacheTran, btn_close_path);
            if (btnClose != null)
            {
                EventDelegate.Add(btnClose.onClick, CloseHandler);
            }
        }
    }

    #endregion


    /// <summary>
    /// Returns a coroutine that finishes once ViewState reaches Showed, checking every frame.
    /// </summary>
    protected Coroutine WaitDispaled()
    {
        return StartCoroutine(doWaitState(State.Showed));
    }

    protected IEnumerator doWaitState(State waitState)
    {
        while (ViewState != waitState)
        {
            yield return null;
        }
    }

    protected virtual void SetDepth(int depth)
    {
        UIPanel panel = GetComponent<UIPanel>();
        panel.depth = depth;
    }



    protected virtual void CloseHandler()
    {
        Close(animation_close);
    }

    protected virtual void OnEnable()
    {
        if (!ViewList.Contains(this))
        {
            ViewList.Add(this);
        }
        // Enabling a popup also removes every guide pointer.
        GuidePointer.DestroyAll();
    }

    protected virtual void OnDisable()
    {
        if (ViewList.Contains(this))
        {
            ViewList.Remove(this);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (btnClose != null)
        {
            EventDelegate.Remove(btnClose.onClick, CloseHandler);
        }
    }

    #region 从原来的类里面抄的代码
    protected virtual void onResume()
    {

    }

    public virtual void OnPopupResult(Intent intent)
    {

    }




    /// <summary>
    /// Closes through finish only while finishOnBackPressed is true.
    /// </summary>
    public virtual void onBackPressed()
    {
        if(finishOnBackPressed){
            finish();
        }
    }

    public void performResume()
    {
        onResume();
    }

    public void performDestroy()
    {
        Destroy(gameObject);
    }

    public void finish(Intent intent = null)
    {
        pvm.finishPopup(this);
    }
    #endregion


    /// <summary>
    /// Iterates over a copy, so ViewList may change during the loop; each view closes with the
    /// scale animation.
    /// </summary>
    public static void CloseAll()
    {
        var ss = new List<PopupView>(ViewList);
        ss.ForEach((PopupView v) =>
        {
            v.Close(AnimatorType.Scale);
        });
    }
}
