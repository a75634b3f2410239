/*
 * First cross-server battle guide, run only while a RankMap view is open. With input blocked, it
 * points at the first map city and then at the prize button on the start view. It then waits for
 * the battle to be created and exited, returns home with a fresh RankMap, and shows two closing
 * hints.
 */
using UnityEngine;
using System.Collections;

public class ActionGuidePvpFight : ActionGuide 
{
	protected override IEnumerator Execute()
	{
		guider.BlockInput (true);

		RankMap rm = app.FindView<RankMap> ();
		if (rm != null) {
			yield return ShowDialog("主公，我们来到了[ff0000]跨服战场[-]，这里有许多跟主公一样，渴望统一天下的诸侯，主公需要一一打败他们。方能实现我们的目标。");
			while(!rm.isReady)
			{
				yield return null;
			}
		
			var items = rm.items;
			var item = items[0];

			// Shown without waiting for a click, so the text stays up while the cursor points; it
			// is hidden after the prize button is clicked.
			yield return ShowDialog("征战天下必须要有一处根据地，我们先[ff0000]攻下此城[-]吧。",false);
			
			yield return guider.MoveCursorAndWaitClick(item.transform);
			yield return new WaitForSeconds(0.5f);
			
			RankStart rs = app.FindView<RankStart>();
			Transform btn = rs.Find("Container/btnPrize");
			
			yield return ShowDialog("这是斥候侦查回来的消息。知己知彼，方能百战百胜。");
			yield return ShowDialog("主公，只要战胜此人便可以占领城市，还可以获得[ff0000]武魂，强化石[-]等稀有材料，快去消灭他吧。");
			yield return guider.MoveCursorAndWaitClick(btn);
			
			dialog.Hide (View.AnimatorType.None);
			
			guider.BlockInput(false);

			BattleMain bm = null;
			// BattleMain.instance is polled every half second until a battle exists.
			do
			{
				bm = BattleMain.instance;
				yield return new WaitForSeconds(0.5f);
			}
			while(bm==null);
			
			while(!bm.isExited)
			{
				yield return null;
			}
            yield return app.SetController(ControllerId.CityHome, false, false);
            rm = Util.CreateView<RankMap>(string.Empty);

			yield return ShowDialog("恭喜主公获得了胜利并占领了敌方的城市。但是主公千万不可掉以轻心。敌方[ff0000]随时都可能攻打回来[-]。");
			yield return ShowDialog("主公，乘现在士气高涨，我们多去攻几座城吧。");
		}
		
		Finish(true);
	}
}
