/*
 * Popup that attaches a ClanHongbaoList to itself after the base Awake setup.
 */
using UnityEngine;

public class ClanHongbao : PopupView
{
	void Awake()
	{
		base.Awake ();
        NGUITools.AddMissingComponent<ClanHongbaoList> (this.gameObject);
    }
}
