/*
 * Popup whose close button is at Container/btnClose and which adds a HongBaoGiveFriendList to
 * itself in Awake.
 */
using UnityEngine;

public class HongBaoGiveFriendPanel: PopupView {

	protected override string btn_close_path {get{return "Container/btnClose";}}

	// Use this for initialization
	void Awake () {
		base.Awake ();
		NGUITools.AddMissingComponent<HongBaoGiveFriendList>(gameObject);
	}
	
}
