/*
 * One row for a group that can be followed. It shows the invite marker, name, member count and
 * head, and passes the join click to the enclosing BigBrotherView.
 */
using UnityEngine;

public class BigBrotherListItem : ListItem<BrotherGroupModel>
{
	UIButton btnFollow;
	void Start()
	{
		Transform tran = transform;
		btnFollow = Util.Find<UIButton>(tran, "join_button");
		EventDelegate.Add(btnFollow.onClick, OnFollowClick);
		UpdateContent();
	}

	public override void UpdateContent()
	{
		transform.FindChild ("isInvition").gameObject.SetActive (model.Invite);
		Util.Find<UILabel>(transform, "name_label").text = model.Pname.ToString();
		// Shows the count over the limit. For example, a count of 3 and a limit of 5 give "3/5".
		Util.Find<UILabel>(transform, "XDNum/Value").text = model.Count + "/" + model.MemberLimit;
		GeneralHead generalHead = Util.Find<GeneralHead>(transform, "GeneralHead");
		generalHead.playerModel = model;
	}
	
	void OnFollowClick()
	{
		BigBrotherView view = NGUITools.FindInParents<BigBrotherView>(transform);
		if (view != null)
		{
			view.Follow(model);
		}
	}
}
