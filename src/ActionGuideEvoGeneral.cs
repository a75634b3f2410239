/*
 * Guides the player toward advancing a general. If isUnlock is set, it first waits for the unlock
 * panel to go. It then opens the team screen, selects the lowest-rate general, shows the action's
 * dialog, points at the evolve button and waits for GeneralAdvance to close.
 */
using UnityEngine;
using System.Collections;

public class ActionGuideEvoGeneral : ActionGuide 
{
	protected override IEnumerator Execute()
	{
        ActionDataGeneral model = (ActionDataGeneral)data;

	    if (model.isUnlock)
	    {
            var up = UnlockPanel.Create(Player.LockType.GeneralMerge, null);
            while (up != null)
            {
                yield return null;
            }
        }
        
		yield return app.SetController (ControllerId.Team, true, false);
		
		TeamView tv = TeamView.instance;
		while (!tv.isReady)
		{
			yield return null;
		}
		
		int min_evo = int.MaxValue;
		int min_index = 0;
		int index = 0;
		
		foreach (GeneralModel g in tv.arrTeam) {
            if (g != null) {
				// rate is truncated to int and ties keep the first slot, so rates [2, 1, 1] pick
				// slot 1.
				int evo = (int)g.rate;
				if (evo < min_evo) {
					min_index = index;
					min_evo = evo;
				}
			}
			index++;
		}

		tv.ShowMember (min_index);

		yield return ShowDialog(model.dialog);

		Transform btn = tv.info.FindChild ("btnEvo");
		if (btn != null) {
			yield return guider.MoveCursorAndWaitClick(btn);
			guider.BlockInput(false);

            GeneralAdvance cg = app.FindView<GeneralAdvance>();
			while (cg != null)
			{
				yield return null;
			}
		}
		
		Finish(true);
	}
}
