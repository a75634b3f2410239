/*
 * Opens the city home, shows a hint, and finishes once the player leaves that controller.
 */
using UnityEngine;
using System.Collections;

public class ActionGuideBuildCity : ActionGuide 
{
	protected override IEnumerator Execute ()
	{
		yield return app.SetController (ControllerId.CityHome, true, false);
		yield return ShowDialog ("主公，提升国力可以上阵更多的武将，也可以进阶更高的等级哦。");
		while (app.CurrentCtrlId == ControllerId.CityHome)
		{
			yield return null;
		}

		Finish(true);
	}
}
