/*
 * Opens the team screen, selects the general named by the action's gid, and points at the
 * auto-change equipment button. It finishes when the team controller is left, or at once if the
 * button is missing.
 */
using UnityEngine;
using System.Collections;

public class ActionGuideChangeEquipment : ActionGuide 
{
	private ActionDataGeneral model
	{
		get { return (ActionDataGeneral)data; }
	}

	/// <summary>
	/// Returns the slot index of the general whose id equals gid, counting null slots. It returns 0
	/// if gid is not positive or nothing matches; for example, ids [3, null, 7] with gid 7 give 2.
	/// </summary>
	private int FindGeneralIndex(GeneralModel[] arrTeam)
	{
		int gid = model.gid;
		int index = 0;
		if (gid > 0) {
			foreach (GeneralModel g in arrTeam) {
				if (g != null && g.id == gid) {
					return index;
				}
				index++;
			}
		}
		return 0;
	}

	protected override IEnumerator Execute ()
	{

		yield return app.SetController (ControllerId.Team, true, false);

		TeamView tv = TeamView.instance;
		while (!tv.isReady)
		{
			yield return null;
		}

        int index = this.FindGeneralIndex(tv.arrTeam);

        Debug.LogError("FindGeneralIndex(tv.arrTeam):" + this.FindGeneralIndex(tv.arrTeam));
		tv.ShowMember (index);
        
		yield return ShowDialog("主公，您的包裹中有更强力的装备哦，快给武将穿上吧。");

		Transform btn = tv.info.FindChild ("btnAutoChange");
		if (btn != null) {
			yield return guider.MoveCursorAndWaitClick(btn);
			guider.BlockInput(false);
            while (app.CurrentCtrlId == ControllerId.Team)
            {
                yield return null;
            }
		}
		
		Finish(true);
	}
}
