/*
 * Waits for the team-limit unlock panel to close. If the player is not on the team screen, it
 * points a GuidePointer at the bottom bar's Team button, waits for the pointer to vanish plus half
 * a second, then waits while the team screen is open.
 */
using UnityEngine;
using System.Collections;

public class ActionGuideTeamLimit : ActionGuide 
{
    protected override IEnumerator Execute()
    {
	    var up = UnlockPanel.Create(Player.LockType.TeamLimit, null);
	    while (up != null)
	    {
		    yield return null;
	    }

	    if (app.CurrentCtrlId != ControllerId.Team)
	    {
		    BottomBar bb = app.FindView<BottomBar>();
		    Transform btn = bb.FindBtn (ControllerId.Team);
		    GuidePointer p = GuidePointer.Create (btn, GuidePointer.Direction.Down, "可以上阵更多武将了");
		    
		    while (p != null)
		    {
			    yield return null;
		    }
		    yield return new WaitForSeconds (0.5f);

		    while (app.CurrentCtrlId == ControllerId.Team) { yield return null; }
	    }

	    Finish(true);
    }
}
