// Stand-in of NGUI's UIProgressBar and UIScrollBar: a value kept in 0..1; onChange runs when it changes while
// active, and once at Start, as in NGUI.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
	static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mValue == val) return;
			mValue = val;
			if (current == null && NGUITools.GetActive(this) && EventDelegate.IsValid(onChange)) Notify();
		}
	}

	void Notify()
	{
		current = this;
		try { EventDelegate.Execute(onChange); }
		finally { current = null; }
	}

	protected void Start()
	{
		if (current == null && onChange != null) Notify();
	}
}

public class UIScrollBar : UIProgressBar { }
