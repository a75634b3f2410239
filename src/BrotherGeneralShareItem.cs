/*
 * Row for sharing a general with one player. A click recycles the share when model.shared is set
 * and shares it otherwise, both through the enclosing ClanXDShare. UpdateBtn switches the label
 * and sprite to match.
 */
using UnityEngine;

public class BrotherGeneralShareItem : ListItem<BrotherGeneralShareModel>
{
	void Start()
	{
		Transform tran = transform;
		btn = Util.Find<UIButton>(tran, "btn");
		lbName = Util.Find<UILabel>(tran, "name");
		lbLevel = Util.Find<UILabel>(tran, "guoli_label/num");
		Transform is_sq = tran.FindChild("is_sq");
		goTip = is_sq.gameObject;
		lbTip = Util.Find<UILabel>(is_sq, "label");
		EventDelegate.Add(btn.onClick, OnBtnClick);
		head = Util.Find<GeneralHead>(tran, "GeneralHead");
		UpdateContent();
	}

	void OnBtnClick()
	{
		ClanXDShare view = NGUITools.FindInParents<ClanXDShare>(transform);
		if (view != null)
		{
			if (model.shared) view.Recycle(this); else view.Share(this);
		}
	}

	public override void UpdateContent()
	{
		// The tip object is only switched on here, never off, so an empty tips value keeps
		// whatever state the prefab had.
		if (!string.IsNullOrEmpty(model.tips))
		{
			lbTip.text = model.tips;
			goTip.SetActive(true);
		}

		head.playerModel = model;
		lbName.text = model.name;
		lbLevel.text = string.Format("{0}", model.level);
		UpdateBtn();
	}

	void UpdateBtn()
	{
		// Both branches set the label text and the normal sprite: btn_04 goes with shared and
		// btn_01 with not shared.
		UILabel label = Util.Find<UILabel>(btn.transform, "Label");
		if (model.shared)
		{
			label.text = "收回";
			btn.normalSprite = "btn_04";
		}
		else
		{
			label.text = "分享";
			btn.normalSprite = "btn_01";
		}
	}

	UIButton btn;

	UILabel lbTip;
	GameObject goTip;

	GeneralHead head;
	UILabel lbLevel;
	UILabel lbName;
}
