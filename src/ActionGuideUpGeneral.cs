/*
 * Puts another general into the team. It steers the player to the team screen, optionally shows
 * dialog_first, and clicks into the empty Add slot. When force is set it also points at the first
 * list entry's up button, and it shows dialog_end once ChangeGeneral closes. Without an Add slot
 * it finishes straight away.
 */
using UnityEngine;
using System.Collections;

public class ActionGuideUpGeneral : ActionGuide 
{
	private ActionDataUpGeneral model;

	protected override void Start()
	{
		// model is cast before base.Start, because that call starts Execute and the coroutine runs
		// up to its first yield right away.
		model = (ActionDataUpGeneral)data;

		base.Start();
	}
	
	protected override IEnumerator Execute()
	{
        if (app.CurrentCtrlId != ControllerId.Team)
	    {
		    BottomBar bb = app.FindView<BottomBar>();
		    if (bb != null)
		    {
			    // Bottom bar buttons are named by their numeric ControllerId, so Team is found
			    // under buttons/ plus its int value.
			    Transform btn = bb.Find(string.Format("buttons/{0}", ((int)ControllerId.Team)));
			    if (btn != null && btn.gameObject.activeInHierarchy)
			    {
				    yield return guider.MoveCursorAndWaitClick(btn,default(Vector2),false);
				    guider.SetCursorActive(false);
			    }
		    }
	    }
        
		yield return app.SetController (ControllerId.Team, true, false);

		TeamView tv = TeamView.instance;
		while (!tv.isReady)
		{
			yield return null;
		}
		
		if (!string.IsNullOrEmpty(model.dialog_first))
		{
			yield return ShowDialog(model.dialog_first);
		}
		
		// The Add slot is the team face whose TeamFaceItem style is Add; if there is none, the
		// guide skips to Finish.
		Transform addBtn = tv.teamTran.Find(btn => { return btn.GetComponent<TeamFaceItem>().style == TeamFaceItem.Style.Add; });
		
		if (addBtn != null) {
			if (!string.IsNullOrEmpty(model.sorter))
			{
				var player = Player.instance();
				// Stores sorter as the player's general sort preference before the list opens.
				player[Defines.PlayerPrefType.General_Sort_Key] = model.sorter;
			}
			
			yield return guider.MoveCursorAndWaitClick(addBtn,default(Vector2),false);
			// OnClick is also sent to the slot by SendMessage, with no error if no receiver
			// exists.
			addBtn.gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			guider.BlockInput(false);

			ChangeGeneral cg = app.FindView<ChangeGeneral>();

			if (model.force)
			{
				GeneralListView genlist = app.FindView<GeneralListView>();
				while (!genlist.isReady)
				{
					yield return null;
				}
				
				GeneralListItem item = genlist.GetItem(0);
				if (item != null)
				{
					Transform up_btn = item.transform.FindChild("up_button");
					yield return guider.MoveCursorAndWaitClick(up_btn);
				}
			}
			
			while(cg!=null)
			{
				yield return null;
			}
			
			if (!string.IsNullOrEmpty(model.dialog_end))
			{
				yield return ShowDialog(model.dialog_end);
			}
		}

		Finish(true);
    }
}
