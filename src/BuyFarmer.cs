/*
 * Dialog for hiring an extra farmer with gems. MessageShow displays the player's gems and the
 * price for the current farmer count. The buy button closes the dialog, then calls
 * Player.buyFarmer if the player has enough gems, or shows GemTips if not.
 */
using UnityEngine;
using SimpleJson;
public class BuyFarmer : CityView
{
    public Building building;
    private Player player;
    private UIButton btnBuy;
    private UIButton close;
    private void Start()
    {
        MessageShow();
    }

    private void Awake()
    {
        close = Find<UIButton>("close");
        EventDelegate.Add(close.onClick, new EventDelegate.Callback(CloseTankuang));
        btnBuy = Find<UIButton>("Button");
        EventDelegate.Add(btnBuy.onClick, new EventDelegate.Callback(SendBuyMessage));
    }

    private void MessageShow()
    {
        player = Player.instance();
        Find<UILabel>("Sprite/Sprite1/Label").text = player.gem.ToString();
        // The price depends on the current farmer count: 2 costs 250, 3 costs 500 and 4 costs
        // 1000; any other count leaves the price label unchanged.
        switch (player.farmer)
        {
            case 2:
                Find<UILabel>("Sprite/Sprite2/Label").text = "250";
                break;
            case 3:
                Find<UILabel>("Sprite/Sprite2/Label").text = "500";
                break;
            case 4:
                Find<UILabel>("Sprite/Sprite2/Label").text = "1000";
                break;
        }
    }

    private void SendBuyMessage()
    {
        Close(View.AnimatorType.None, null, true);
        // Uses the same price table as MessageShow. For example, with 3 farmers and 400 gems,
        // needGem is 500, which exceeds gem, so GemTips is shown and no request is sent.
        int needGem = 0;
        switch (player.farmer)
        {
            case 2:
                needGem = 250;
                break;
            case 3:
                needGem = 500;
                break;
            case 4:
                needGem = 1000;
                break;
        }
        if (needGem > player.gem)
        {
            MessageBox.GemTips(needGem);
        }
        else
            player.buyFarmer((PomeloResponse cb) =>
            {
                if (cb.isOk())
                {
                    MessageBox.alert("恭喜您，雇佣农民成功！");
                }
                else
                    MessageBox.GemTips(needGem);
            });
    }


    private void CloseTankuang()
    {
        Close(View.AnimatorType.None, null, true);
    }
}
