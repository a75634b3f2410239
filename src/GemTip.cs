/*
 * Recharge tip popup. On Start it asks the server for the next recharge reward, shows the
 * remaining amount and one DropItem per prize in a grid, and wires up the close and recharge
 * buttons. The recharge button closes this popup and any open BuyFood panel, then switches to the
 * shop with tab 2 selected.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJson;

public class GemTip : View {
	

	void Start () 
	{
		ShowTip();
		Init();
	}

    void Init()
	{
		if(this != null) {
			
			EventDelegate.Add( Find<UIButton>("Container/back_title/CloseBtn").onClick, CloseObj );
			EventDelegate.Add( Find<UIButton>("Container/back_title/ChongBtn").onClick, ChangeTab );
		}
	}
	
	void ShowTip()
	{
		GameObject grid = Find("Container/LibaoItem/grid").gameObject;

		NetworkManager.request("player.playerHandler.nextMoneyPrize",(cb)=>{

			// The response can arrive after the popup is destroyed; Unity's overloaded == treats a
			// destroyed component as null.
			if(this == null) return;

			if(cb.isOk())
			{
				SimpleJson.JsonObject data = cb.getData();

				Find<UILabel>("Container/LibaoItem/title/name").text = string.Format("再充值 {0} 元,即可获得",data["money"].ToString());

				List<object> prize = (List<object>)data["prize"];
				foreach (JsonObject item in prize)
				{
					DropItemModel _item = new DropItemModel(item);
					var _itemComp = DropItem.Create(grid,_item);

					// Each cell's widget depth is forced to 20. Reposition runs once, after every
					// prize cell has been added.
					_itemComp.GetComponent<UIWidget>().depth = 20;

				}
				grid.GetComponent<UIGrid>().Reposition();
			}

		});


	}

	void CloseObj()
	{
		Close(View.AnimatorType.None,null,true,0.2f,0f);
	} 
	
	void ChangeTab()
	{

        if(BuyFood.instance!=null)
		BuyFood.instance.Delete ();

		Close(View.AnimatorType.None,null,true,0.2f,0f);  
		// defaultTab is a static, set before switching to the shop controller.
		Shop_Jiuguan.defaultTab = 2;
		GameApplication.instance.SetController(ControllerId.Shop ,false,true);
		
	}
}
