// Stand-in of NGUI's UIWidgetContainer, UIButton and UIEventListener. They react to the input messages
// (OnClick, OnSelect, OnDrag) that UICamera sends, as NGUI's do; a button shows its disabled sprite while
// disabled and its normal sprite otherwise.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour { }

public class UIButton : UIWidgetContainer
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	[SerializeField] string mNormalSprite = "";
	[SerializeField] string mDisabledSprite = "";
	bool mDisabled;
	bool mInit;
	UISprite mSprite;

	// Enabled, and its collider (when it has one) enabled too.
	public bool isEnabled
	{
		get { return enabled && UICamera.HasEnabledCollider(gameObject); }
		set
		{
			if (isEnabled == value) return;
			Collider[] cols = gameObject.GetComponents<Collider>();
			if (cols.Length > 0) foreach (Collider c in cols) c.enabled = value;
			else enabled = value;
			SetState(!value);
		}
	}

	// The normal sprite starts as the object's sprite name, as in NGUI.
	void Init()
	{
		if (mInit) return;
		mInit = true;
		mSprite = NGUITools.GetExisting<UISprite>(gameObject);
		if (mSprite != null) mNormalSprite = mSprite.spriteName;
	}

	public string normalSprite
	{
		get { Init(); return mNormalSprite; }
		set
		{
			Init();
			bool shown = mSprite != null && !string.IsNullOrEmpty(mNormalSprite) && mNormalSprite == mSprite.spriteName;
			mNormalSprite = value;
			if (shown || !mDisabled) SetSprite(value);
		}
	}

	public string disabledSprite
	{
		get { return mDisabledSprite; }
		set
		{
			mDisabledSprite = value;
			if (mDisabled) SetSprite(value);
		}
	}

	void SetSprite(string sp)
	{
		Init();
		if (mSprite != null && !string.IsNullOrEmpty(sp) && mSprite.spriteName != sp) mSprite.spriteName = sp;
	}

	void SetState(bool disabled)
	{
		mDisabled = disabled;
		SetSprite(disabled ? mDisabledSprite : mNormalSprite);
	}

	protected void OnEnable()
	{
		if (mInit) SetState(!isEnabled);
	}

	// Runs onClick with UIButton.current set, when enabled.
	void OnClick()
	{
		if (current == null && isEnabled && gameObject.activeInHierarchy)
		{
			current = this;
			try { EventDelegate.Execute(onClick); }
			finally { current = null; }
		}
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);

	public object parameter;
	public VoidDelegate onClick;
	public BoolDelegate onSelect;
	public VectorDelegate onDrag;

	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnSelect(bool selected) { if (onSelect != null) onSelect(gameObject, selected); }
	void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }

	// The object's listener, added when it has none.
	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = NGUITools.GetExisting<UIEventListener>(go);
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}
