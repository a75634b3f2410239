/*
 * Tracks popup navigation as a stack. StartView pushes the current popup, then finds or builds a
 * view of the requested type and activates it. OnViewFinished either closes everything stacked or
 * pops and reshows the previous popup, optionally passing it a result intent. Views keep a
 * reference back to this manager through pvm.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupViewManager
{
	private PopupView mCurrent;

	public PopupView current { get { return mCurrent; } }

	private Stack<PopupView> mStack = new Stack<PopupView>();

	private List<PopupView> mViews = new List<PopupView>();

	public GameApplication app;

	public PopupViewManager(GameApplication theApp)
	{
		app = theApp;
	}
	
	private T createPopup<T>(Intent intent) where T : PopupView
	{
		var prefab = ViewPrefabs.GetPrefab(typeof(T));
		// The clone is deactivated before the component is added, so intent and pvm are already
		// set when the view's Start runs on activation.
		var obj = NGUITools.AddChild(GameApplication.instance.gameObject, prefab);
		obj.SetActive(false);
		var view = NGUITools.AddMissingComponent<T>(obj);
		view.intent = intent;
		view.pvm = this;
		return view;
	}

	public void StartView<T>(Intent intent) where T : PopupView
	{
		if (mCurrent != null)
		{
			mStack.Push(mCurrent);
			mCurrent = null;
		}
		// FindLast picks the last listed view of exactly type T; a new one is created with the
		// given intent only when none matches.
		var view = mViews.FindLast(v => v.GetType() == typeof(T)) as T;
		if (view == null)
			view = createPopup<T>(intent);

		prepearViewResume(view);					
	}

	private void prepearViewResume(PopupView view)
	{
		if (view.started)
		{
			performViewResume(view);
		}
		else
		{
			view.gameObject.SetActive(true);
		}		
	}

	private void performViewResume(PopupView view)
	{
		if (!view.started)
			return;
	}
	public void resumePopup(PopupView view)
	{
		performViewResume(view);
	}
	public void finishPopup(PopupView view)
	{

	}
	
	public void OnViewClosed()
	{
	}

	/// <summary>
	/// 进入其他界面后返回时执行
	/// </summary>
	public void OnViewFinished(PopupView v, Intent intent = null)
	{

		// FLAG_CLEAN_ALL closes every stacked popup with no animation. Otherwise the previous
		// popup is shown again and, if the finishing view's intent asked for a result, it is
		// handed this intent.
		if (intent !=null && intent.hasFlag(Intent.FLAG_CLEAN_ALL))
		{
			CleanAll();
		}
		else 
		{
			if (mStack.Count > 0)
			{
				PopupView next = PopView();
				if (v.intent.return_result) {
					next.OnPopupResult(intent);
				}
			}
		}
	}

	private void CleanAll()
	{
		PopupView lastView = null;
		while(mStack.Count > 0)
		{
			lastView = mStack.Pop();
			lastView.Close(View.AnimatorType.None, null, true);
		}
		mCurrent = null;
	}

	PopupView PopView()
	{
		PopupView v = mStack.Pop();
		mCurrent = v;
		v.Show();
		return v;
	}
}
