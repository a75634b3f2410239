/*
 * One row in the general list with an extra apply button: clicks go to the enclosing
 * BigBrotherGeneralList, and UpdateBtn redraws the button from model.applyed.
 */
using UnityEngine;

public class BigBrotherGeneralItem : BrotherGeneralListItem
{
	UIButton btnApply;
	void Start()
	{
		Transform tran = transform;
		btnApply = Util.Find<UIButton>(tran, "up_button");
		EventDelegate.Add(btnApply.onClick, OnApplyClick);
		// The base Start must run before UpdateContent so that the inherited label fields are
		// found first.
		base.Start();
		UpdateContent();
		UpdateBtn();
	}

	void OnApplyClick()
	{
		BigBrotherGeneralList list = NGUITools.FindInParents<BigBrotherGeneralList>(transform);
		if (list != null)
		{
			list.Apply(this);
		}
	}

	public void UpdateBtn()
	{
		UILabel label = Util.Find<UILabel>(btnApply.transform, "Label");
		if (model.applyed)
		{
			btnApply.isEnabled = false;
			label.text = "已申请";
		}
		else
		{
			btnApply.isEnabled = true;
			label.text = "申请使用";
		}
	}
}
