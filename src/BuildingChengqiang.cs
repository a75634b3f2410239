/*
 * Purchase dialog for the Chengqiang item: it shows the player's gem count, shrinks the
 * description sprite to fit, and the buy button calls Player.buildShield. The dialog closes
 * whatever the response is; a failed response also shows an alert, with a separate message when
 * the error code is 500.
 */
using UnityEngine;
public class BuildingChengqiang : View
{
    public Building build;
    public UIButton btn;
    public UIButton close;
    private Player player;
    private void Start()
    {
        MessageShow();
    }

    protected override void Awake()
    {
        base.Awake();
        player = Player.instance();
        btn = Find<UIButton>("Button");
        EventDelegate.Add(btn.onClick, new EventDelegate.Callback(SendBuyMessage));
        close = Find<UIButton>("close");
        EventDelegate.Add(close.onClick, new EventDelegate.Callback(Close));
    }

    private void MessageShow()
    {
        player = Player.instance();
        Find<UILabel>("Sprite/Sprite1/Label").text = player.gem.ToString();

        var sp = Find<UI2DSprite>("shuoming/2D Sprite");
        // Sprites wider than 200 are scaled uniformly to 180 wide; for example, a width of 360
        // gives f = 0.5.
        if (sp.width > 200)
        {
            float f = 180f / sp.width;
            sp.transform.localScale = new Vector3(f, f, 1);
        }
        sp.enabled = true;
    }

    private void SendBuyMessage()
    {
        player.buildShield((PomeloResponse cb) =>
        {
            if (cb.isOk())
            {
                Close(View.AnimatorType.None, null, true);
            }
            else
            {
                Close(View.AnimatorType.None, null, true);
                if(cb.getCode() == 500)
                {
                    MessageBox.alert("您的元宝不足，无法购买城墙！");
                }
                else
                {
                    MessageBox.alert("购买城墙失败，请重试！");
                }
            }
        });
    }
}
