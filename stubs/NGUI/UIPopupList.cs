// Stand-in of NGUI's UIPopupList: items and the chosen value; setting value runs onChange, and Start picks the
// first item when none is chosen, as in NGUI. A click opens the list as a child "Drop-down List" holding one
// clickable label per item (named after the item); clicking one chooses it.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : UIWidgetContainer
{
	static UIPopupList current;

	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] string mSelectedItem;
	GameObject mChild;

	public string value
	{
		get { return mSelectedItem; }
		set
		{
			mSelectedItem = value;
			if (mSelectedItem == null || current == this) return;
			UIPopupList old = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = old; }
		}
	}

	protected void Start()
	{
		if (string.IsNullOrEmpty(mSelectedItem))
		{
			if (items.Count > 0) value = items[0];
		}
		else
		{
			string s = mSelectedItem;
			mSelectedItem = null;
			value = s;
		}
	}

	protected void OnClick()
	{
		if (!enabled) return;
		if (mChild != null) Close();
		else if (items.Count > 0) Show();
	}

	protected void OnSelect(bool selected)
	{
		if (selected || mChild == null) return;
		GameObject sel = UICamera.selectedObject;
		if (sel == null || !sel.transform.IsChildOf(mChild.transform)) Close();
	}

	void Show()
	{
		mChild = new GameObject("Drop-down List");
		mChild.layer = gameObject.layer;
		mChild.transform.parent = transform;
		mChild.transform.localPosition = Vector3.zero;
		mChild.transform.localScale = Vector3.one;
		for (int i = 0; i < items.Count; ++i)
		{
			string item = items[i];
			UILabel lbl = NGUITools.AddChild<UILabel>(mChild);
			lbl.name = item;
			lbl.text = item;
			lbl.transform.localPosition = new Vector3(0f, -i * lbl.height, 0f);
			UIEventListener.Get(lbl.gameObject).onClick = go =>
			{
				Close();
				value = item;
			};
		}
	}

	void Close()
	{
		if (mChild == null) return;
		NGUITools.Destroy(mChild);
		mChild = null;
	}
}
