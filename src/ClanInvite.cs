/*
 * On Awake, attaches a ClanInviteList so this popup hosts the player search list.
 */
using UnityEngine;

public class ClanInvite : PopupView
{
		protected void Awake() {
				base.Awake();
				this.gameObject.AddComponent<ClanInviteList>();
		}
}
