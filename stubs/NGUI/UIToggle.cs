// Stand-in of NGUI's UIToggle: a checkbox/radio value. A click flips it; turning one of a group on turns the
// others of that group off; a group's only "on" toggle can't be turned off unless optionCanBeNone. onChange
// runs on each change and once at Start, as in NGUI.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
	static List<UIToggle> list = new List<UIToggle>();
	static UIToggle current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	// NGUI's settings, kept at their defaults (no prefab sets them here).
	[SerializeField] int group;
	[SerializeField] bool startsActive;
	[SerializeField] bool optionCanBeNone;

	bool mIsActive = true;
	bool mStarted;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else if (group == 0 || value || optionCanBeNone) Set(value);
		}
	}

	protected void OnEnable() { if (!list.Contains(this)) list.Add(this); }
	protected void OnDisable() { list.Remove(this); }

	protected void Start()
	{
		mIsActive = !startsActive;
		mStarted = true;
		Set(startsActive);
	}

	protected void OnClick()
	{
		if (enabled && UICamera.HasEnabledCollider(gameObject)) value = !value;
	}

	void Set(bool state)
	{
		if (!mStarted)
		{
			mIsActive = state;
			startsActive = state;
			return;
		}
		if (mIsActive == state) return;
		if (group != 0 && state)
		{
			foreach (UIToggle cb in list.ToArray())
				if (cb != this && cb.group == group) cb.Set(false);
		}
		mIsActive = state;
		if (current == null)
		{
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = null; }
		}
	}
}
