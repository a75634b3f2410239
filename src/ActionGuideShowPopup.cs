/*
 * Shows the popup described by an ActionDataPopup, switching controller first when ctrlId is set,
 * and finishes once that popup is gone.
 */
using System;
using UnityEngine;
using System.Collections;

public class ActionGuideShowPopup : ActionGuide 
{
	protected override IEnumerator Execute ()
	{
		var ad = data as ActionDataPopup;
		if (ad != null && ad.ctrlId != ControllerId.None) {
			yield return app.SetController (ad.ctrlId, true, false);	
		}
				
		PopupView pv = null;

        // ext is read as a System.Type. Three types get their own creation, with HongBaoOpener
        // taking ext1 as its model, and any other type goes to Util.CreatePopupView.
        System.Type type = data.ext as System.Type;
		if (type == typeof (HongBaoOpener)) {	//红包
			HongBaoOpener hb = Util.CreateView<HongBaoOpener>(string.Empty);
			hb.model = data.ext1 as MyHongBaoModel;
			hb.is_grab = true;
			pv = hb;
		} else if (type == typeof (ClanInvitationOpen)) {	//派系邀请
			pv = Util.CreateView<ClanInvitationOpen>(string.Empty);
		} else if (type == typeof (QiangHbPanel)) {	//强红包
			pv = Util.CreateView<QiangHbPanel>(string.Empty);
		} else {
			pv = Util.CreatePopupView(type);
		}

		if (pv != null) {
			pv.Show(View.AnimatorType.None);
		}

		// If no popup was created, this wait is skipped and the guide finishes at once.
		while (pv != null) {
			yield return null;
		}

        Finish (true);
	}
}
