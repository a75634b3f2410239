/*
 * Shows the gem price and the gold and wood costs for finishing a building's upgrade at once, then
 * checks the player can pay and asks the Player to upgrade immediately. The building must be set
 * before Start runs, or only the gem count is filled in.
 */
using UnityEngine;


public class FastUpgrade : CityView
{
	public Building building;
	private Player player;
	private UIButton btnBuy;
	private UIButton close;
	
	void Start()
	{
		MessageShow();
	}
	
	void Awake()
	{
		close = Find<UIButton>("close");
		EventDelegate.Add(close.onClick, CloseTankuang);
		btnBuy = Find<UIButton>("Button");
		EventDelegate.Add(btnBuy.onClick,SendBuyMessage);
	}
	
	private void MessageShow()
	{
		player = Player.instance();
		
		Find<UILabel>("Sprite/Sprite1/Label").text = player.gem.ToString();
		if (building != null) {
			// One price step per 1800 units of upgrade_time, plus one, times 10. For example,
			// upgrade_time 4000 gives floor(4000 / 1800) = 2, then (2 + 1) × 10 = 30 gems.
			int price = System.Convert.ToInt32(Mathf.Floor(building.upgrade_time/(30 * 60)) + 1) * 10;
			Find<UILabel>("Sprite/Sprite2/Label").text = price.ToString();
			
			Find<UILabel>("need/need1/Label").text = building.upgradeGold.ToString();
			Find<UILabel>("need/need2/Label").text = building.upgradeWood.ToString();
		}
		
		
	}
	
	private void SendBuyMessage()
	{
		// The dialog closes before the checks, so a shortfall opens the gem tip or the shop on its
		// own.
		Close(AnimatorType.None);
		if (building == null) {
			return;
		}
		int price = System.Convert.ToInt32(Mathf.Floor(building.upgrade_time/(30 * 60)) + 1) * 10;
		Find<UILabel>("Sprite/Sprite2/Label").text = price.ToString();
		// Checks run in order gem, gold, wood, and only the first shortfall is reported.
		if (!player.hasEnoughGem(price)) {
			MessageBox.GemTips(price);
			return;
		}
		if (!player.hasEnoughGold(building.upgradeGold)) {
			MessageBox.ChangeToShop("金币", "招财符", "goldPk", (ShopBuyTanKuang cf) => { }, true);
			return;
		}
		if (!player.hasEnoughWood(building.upgradeWood)) {
			MessageBox.ChangeToShop("木材", "伐木令", "stockPk", (ShopBuyTanKuang cf) => { }, true);
			return;
		}
		Player.instance().UpgradeBuildImmediate(building);
	}
	
	void CloseTankuang()
	{
		Close(AnimatorType.None);
	}
}
