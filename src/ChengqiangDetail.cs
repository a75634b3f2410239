/*
 * Shows the level and remaining expire time of the Chengqiang building held in build. Start fills
 * both once, and Awake schedules ShowTime to run again every 5 seconds after a 20-second delay.
 */
using UnityEngine;
public class ChengqiangDetail : View
{
    public Building build;
    private UIButton close;

    private void Start()
    {
        ShowTanKuang();
        ShowTime();
    }

    protected override void Awake()
    {
        base.Awake();
        close = Find<UIButton>("close");
        EventDelegate.Add(close.onClick, new EventDelegate.Callback(Close));
        InvokeRepeating("ShowTime", 20, 5);
    }

    private void ShowTime()
    {
        // The time label is rewritten only while more than 10 remains; below that it keeps its
        // last text.
        if (build.getExpireTime() > 10)
        {
		    Find<UILabel>("back/time").text = Util.TimeSpanToStr(build.getExpireTime());
        }
    }

    private void ShowTanKuang()
    {
        Find<UILabel>("Label/num").text = string.Format("Lv{0}", build.level);
        var btn = Find<UI2DSprite>("shuoming/2D Sprite");
        if (btn.width > 200)
        {
            float f = 180f / btn.width;
            btn.transform.localScale = new Vector3(f, f, 1);
        }
        btn.enabled = true;
    }
}
