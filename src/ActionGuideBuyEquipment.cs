/*
 * Guides the player into the shop. After a hint it points the cursor at a top category button and
 * then at an equipment sub-tab, each only if found. It finishes once the player leaves the shop.
 */
using UnityEngine;
using System.Collections;

public class ActionGuideBuyEquipment : ActionGuide 
{
	protected override IEnumerator Execute()
	{
		yield return app.SetController(ControllerId.Shop, true, false);
		yield return ShowDialog("主公，装备商店有许多稀有的装备可以购买哦~赶快武装一下自己吧。");

		Shop_Jiuguan jg = app.FindView<Shop_Jiuguan>();

		Transform btn_shop = jg.Find("Container/back_texture1/sprite1/btn3");
		Debug.LogError ("btn_shop:"+btn_shop);
		if (btn_shop != null) {		//四个大分类
			yield return guider.MoveCursorAndWaitClick(btn_shop);
			yield return new WaitForSeconds(0.5f);
			Transform btn_eq = jg.Find("Container/back_texture1/shopTips/blueBtn");	//装备子分类
			if (btn_eq!=null) {
				yield return guider.MoveCursorAndWaitClick(btn_eq);
			}
            
			// Input is unblocked after the cursor steps so the player can browse freely.
			guider.BlockInput(false);
		}

		while (app.CurrentCtrlId == ControllerId.Shop)
		{
			yield return null;
		}
		
		Finish(true);
	}
}
