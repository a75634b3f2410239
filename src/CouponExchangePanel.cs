/*
 * Popup that attaches a CouponExchangeList to itself in Awake.
 */
using UnityEngine;

public class CouponExchangePanel : PopupView
{
	void Awake ()
	{
		base.Awake ();
        NGUITools.AddMissingComponent<CouponExchangeList>(gameObject);
	}
}
