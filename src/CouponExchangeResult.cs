/*
 * Result popup that closes through Container/btn; tapping the common-style label calls the SDK
 * adapter's OpenWeibo, and any UnityException from that call is logged instead of propagating.
 */
using UnityEngine;

public class CouponExchangeResult : PopupView {
    protected override string btn_close_path
    {
        get
        {
            return "Container/btn";
        }
    }

    UILabel lbText;
    void Start()
    {
        lbText = Util.Find<UILabel>(cacheTran, "Container/styleCommon/Label");
        UIEventListener.Get(lbText.gameObject).onClick += OnLabelClick;

        base.Start();
    }


    void OnLabelClick(GameObject go)
    {
        try
        {
            app.sdkApadter.OpenWeibo();
        }
        catch (UnityException e)
        {
            Util.LogException(e);
        }

    }

    void OnDestroy()
    {
        // Removes the handler that Start added; lbText is only assigned in Start.
        UIEventListener.Get(lbText.gameObject).onClick -= OnLabelClick;
        base.OnDestroy();
    }
}
