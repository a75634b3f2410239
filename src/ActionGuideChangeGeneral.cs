/*
 * Opens the team screen, shows the weakest general, points at the change button, and then waits
 * for the ChangeGeneral view to close.
 */
using UnityEngine;
using System.Collections;

public class ActionGuideChangeGeneral : ActionGuide 
{
	protected override IEnumerator Execute()
	{

		yield return app.SetController (ControllerId.Team, true, false);
		
		TeamView tv = TeamView.instance;
		while (!tv.isReady)
		{
			yield return null;
		}
		
		int min_power = int.MaxValue;
		int min_index = 0;
		int index = 0;

		// Picks the lowest power among non-null slots, keeping the first on ties, or 0 if every
		// slot is empty; powers [500, null, 300] select slot 2.
		foreach (GeneralModel g in tv.arrTeam) {
			if (g != null && g.power < min_power) {
				min_index = index;
				min_power = g.power;
			}
			index++;
		}
		
		tv.ShowMember (min_index);
		
		yield return ShowDialog("主公，您有更加厉害的武将可以上阵哦，通过更换武将看看吧。");

		Transform btn = tv.info.FindChild ("btnChange");
		if (btn != null) {
			yield return guider.MoveCursorAndWaitClick(btn);
			guider.BlockInput(false);
			ChangeGeneral cg = app.FindView<ChangeGeneral>();
			while (cg != null)
			{
				yield return null;
			}
		}
		
		Finish(true);
	}
}
