/*
 * Popup that attaches a ClanHongBaoList to itself after the base Awake setup.
 */
using UnityEngine;


public class ClanHongBaoPanel : PopupView
{
	void Awake()
	{
		base.Awake ();
		NGUITools.AddMissingComponent<ClanHongBaoList> (this.gameObject);
    }
}
