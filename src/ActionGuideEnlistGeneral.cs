/*
 * Opens the shop, shows the recruitment hint, and points the cursor at the team3 recruitment entry
 * with a fixed offset. It finishes after the player leaves the shop, or at once if the entry is
 * missing.
 */
using UnityEngine;
using System.Collections;

public class ActionGuideEnlistGeneral : ActionGuide
{
	protected override void Start()
	{
		base.Start();
	}

	protected override IEnumerator Execute()
    {
		yield return app.SetController (ControllerId.Shop, true, false);

		yield return ShowDialog("主公，神将招募可以获得十分稀有的武将哦，千军易得，一将难求啊！");

		Shop_Jiuguan jg = app.FindView<Shop_Jiuguan> ();
		
		Transform btn = jg.Find ("Container/jiuguan/team3");
		if (btn != null) {
            Vector2 offset = new Vector2(232f, 534f);
			yield return guider.MoveCursorAndWaitClick(btn,offset);
			guider.BlockInput(false);
			
			while (app.CurrentCtrlId == ControllerId.Shop)
			{
				yield return null;
			}
		}
		
		Finish(true);
	}
}
