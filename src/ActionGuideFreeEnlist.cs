/*
 * Scripted free recruitment after the team limit rises. It waits for the unlock panel, shows a
 * hint, opens the shop, and walks the cursor through the recruit entry, the normal recruit button
 * and the result's close button. On a full run it queues an UpGeneral action so the new general
 * gets placed next.
 */
using UnityEngine;
using System.Collections;

public class ActionGuideFreeEnlist : ActionGuide 
{
	protected override IEnumerator Execute()
	{
		var up = UnlockPanel.Create(Player.LockType.TeamLimit, null);
		while (up != null)
		{
			yield return null;
		}

		yield return ShowDialog("恭喜主公，国力上升至5级，可以上阵更多的武将了。我们先去酒馆看看是否有合适的武将可招募吧。");
		guider.BlockInput (true);
		
		yield return app.SetController (ControllerId.Shop, true, false);
		
		Shop_Jiuguan jg = app.FindView<Shop_Jiuguan> ();
		
		Transform btn = jg.Find ("Container/jiuguan/Grid/team1");
		// Cleared once the recruit result is dismissed, so the last loop skips waiting for the
		// player to leave the shop; on any shorter path that wait still applies.
		bool wait_controller_change = true;
		if (btn != null) {
            Vector2 offset = new Vector2(232f, 534f);
            yield return guider.MoveCursorAndWaitClick(btn,offset);

            yield return new WaitForSeconds(0.1f);
            Zhaomu_tk zm = app.FindView<Zhaomu_tk>();
			if(zm != null){
				Transform zm_btn = zm.Find("Container/Container/normalBtn");
				yield return guider.MoveCursorAndWaitClick(zm_btn);
				yield return new WaitForSeconds(0.1f);
				// Waits for the shop to finish the enlist before looking for the result views.
				while(jg.isEnlisting){
					yield return null;
				}
				WuJiangOneAni wja = app.FindView<WuJiangOneAni>();
				WuJiangOne wjo = app.FindView<WuJiangOne>();
				if (wja != null && wjo != null) {
					//等待卡牌翻完
					while(!wja.isFinished){
						yield return null;
					}
					yield return new WaitForSeconds(1f);
					Transform btn_ok = wjo.Find("GeneralEnlist/Container/title/back/Sprite/btnClose");
					yield return guider.MoveCursorAndWaitClick(btn_ok);

					// Queued to run after this guide so the new general gets placed, with
					// dialog_end shown once that is done.
					app.actionQueueManager.AddAction (new ActionDataUpGeneral (new SimpleJson.JsonObject {
						{ "type", (int)ActionData.ActionType.UpGeneral },
						{ "force", 1 },
						{ "dialog_first", null },
						{ "dialog_end", "主公，您现在可以同时使用三个武将了。" }
					}));
                    
					yield return ShowDialog("恭喜主公喜得良将，快去让他上阵吧。");
					wait_controller_change = false;
				}
			}
			
			while (wait_controller_change && app.CurrentCtrlId == ControllerId.Shop)
			{
				yield return null;
			}
		}
		
		Finish(true);
	}
}
