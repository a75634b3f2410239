/*
 * Row showing a player who can be invited, with level, name, power, note and head. Its button asks
 * the enclosing BrotherInvitePlayerList to invite this row's player.
 */
using UnityEngine;

public class BrotherInvitePlayerItem : ListItem<BasePlayerModel>
{
	UIButton btn;
	void Start()
	{
		btn = Util.Find<UIButton>(transform, "btn");
		UpdateContent();
		EventDelegate.Add(btn.onClick, OnBtnClick);
	}

	public override void UpdateContent()
	{
		// Each child is looked up again on every call rather than cached in a field.
		Transform tran = transform;
		Util.Find<UILabel>(tran, "guoli_label/num").text = string.Format("{0}", model.level);
		Util.Find<UILabel>(tran, "name").text = string.Format("{0}", model.name);
		Util.Find<UILabel>(tran, "shuxing1_sprite/wood_number").text = string.Format("{0}", model.power);
		Util.Find<UILabel>(tran, "noteLabel").text = string.Format("{0}", model.note);
		Util.Find<GeneralHead>(tran, "GeneralHead").playerModel = model;
	}

	void OnBtnClick()
	{
		BrotherInvitePlayerList list = NGUITools.FindInParents<BrotherInvitePlayerList>(transform);
		if (list != null)
		{
			list.Invite(this);
		}
	}
}
