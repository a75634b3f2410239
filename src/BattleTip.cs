/*
 * Sets a tip's background by style: Normal uses the blue warning sprite and Warnning the red one.
 * It runs in edit mode too, and LateUpdate re-applies the sprite whenever style differs from the
 * last applied value.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BattleTip : MonoBehaviour
{
    private TipStyle mStyle = TipStyle.Normal;
    public TipStyle style = TipStyle.Normal;

    private UISprite bg;

	// Use this for initialization
	void Start () {
        bg = transform.FindChild("bg").GetComponent<UISprite>();
        UpdateStyle();
	}

    void UpdateStyle()
    {
        switch (style)
        {
            case TipStyle.Normal:
                bg.spriteName = "bg_warning_blue";
                break;
            case TipStyle.Warnning:
                bg.spriteName = "bg_warning_red";
                break;
            default:
                break;
        }

        // Remembered so LateUpdate reassigns the sprite only when style changes.
        mStyle = style;
    }

	// Update is called once per frame
	void LateUpdate () {
        if (mStyle != style)
            UpdateStyle();
	}

    public enum TipStyle
    {
        Normal,
        Warnning
    }

}
