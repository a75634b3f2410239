/*
 * General row whose up_button opens the ClanXDShare view for this general's id. It wires the
 * button, runs the base Start, then fills the content.
 */
using UnityEngine;

public class BrotherShareGeneralItem : BrotherGeneralListItem
{
	UIButton btnShare;
	void Start()
	{
		Transform tran = transform;
		btnShare = Util.Find<UIButton>(tran, "up_button");
		EventDelegate.Add(btnShare.onClick, OnShareClick);
		base.Start();
		UpdateContent();
	}

	void OnShareClick()
	{
		ClanXDShare.Open(model.id);
	}
}
