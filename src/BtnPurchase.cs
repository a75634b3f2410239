/*
 * Opens the shop controller on click; any object not named btnShop first sets the shop's default
 * tab to 2.
 */
using UnityEngine;
public class BtnPurchase : MonoBehaviour {
	void OnClick()
	{
		
		ControllerId 	id = ControllerId.None;
		switch (this.name)
		{
			case "btnShop":
				id = ControllerId.Shop;
				break;
			default:
				Shop_Jiuguan.defaultTab = 2;
				id = ControllerId.Shop;
				break;
		}
		if(id != ControllerId.None) 
			GameApplication.instance.SetController(id,false,true);
	}
}
