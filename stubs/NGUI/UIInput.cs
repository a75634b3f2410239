// Stand-in of NGUI's UIInput: holds the typed value (cut to characterLimit), shows it on its label (the default
// text when empty and not selected), runs onChange on each change and onSubmit on Submit or on the Return key while
// selected; selection follows UICamera.selectedObject (a click selects it). There is no keyboard.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public enum OnReturnKey { Default, Submit, NewLine }

	static UIInput selection;

	public OnReturnKey onReturnKey = OnReturnKey.Default;
	public int characterLimit;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] string mValue = "";
	string mDefaultText = "";
	UILabel mLabel;

	// The label under the input, found when first needed; its text at that time is the default text.
	UILabel FindLabel()
	{
		if (mLabel == null)
		{
			UILabel[] labels = GetComponentsInChildren<UILabel>(true);
			mLabel = labels.Length > 0 ? labels[0] : null;
			if (mLabel != null) mDefaultText = mLabel.text;
		}
		return mLabel;
	}

	public string defaultText
	{
		get { FindLabel(); return mDefaultText; }
	}

	public string value
	{
		get { return mValue; }
		set
		{
			if (value == null) value = "";
			if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
			if (mValue == value) return;
			mValue = value;
			UpdateLabel();
			EventDelegate.Execute(onChange);
		}
	}

	bool isSelected { get { return selection == this; } }

	public void RemoveFocus() { if (isSelected) UICamera.selectedObject = null; }

	public void Submit()
	{
		if (NGUITools.GetActive(this)) EventDelegate.Execute(onSubmit);
	}

	// the Return key submits the selected input, as on a keyboard (an input for several lines takes it as a new line)
	void Update()
	{
		if (isSelected && onReturnKey != OnReturnKey.NewLine && Input.GetKeyDown(KeyCode.Return)) Submit();
	}

	void UpdateLabel()
	{
		UILabel l = FindLabel();
		if (l != null) l.text = string.IsNullOrEmpty(mValue) && !isSelected ? mDefaultText : mValue;
	}

	protected void Start()
	{
		UpdateLabel();
	}

	protected void OnSelect(bool selected)
	{
		if (selected)
		{
			selection = this;
			UpdateLabel();
		}
		else if (selection == this)
		{
			selection = null;
			UpdateLabel();
		}
	}
}
