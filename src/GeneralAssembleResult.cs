/*
 * Draws model once in Start, after the OK button is hooked to close the popup with a scale
 * animation, so the caller sets model before the first frame; a later change of model is not
 * drawn.
 */
using UnityEngine;

/// <summary>
/// Shows the hero just merged from fragments (prefab2/main/SuiPianMerry): head, coloured name,
/// stars and base stats.
/// </summary>
public class GeneralAssembleResult : PopupView
{
    public GeneralModel model;

    protected override void Start()
    {
        base.Start();
        EventDelegate.Add(Find<UIButton>("Container/btnOk").onClick, OnOkClick);
        ShowResult();
    }

    void ShowResult()
    {
        // With no model nothing is filled in and only the OK button works.
        if (model == null) return;
        Find<GeneralHead>("Container/GeneralHead").general = model;
        FindLabel("Container/name").text = model.colorName;
        Find<UISprite>("Container/star").spriteName = model.starSpriteName;
        FindLabel("Container/wuli/num").text = model.wuli.ToString();
        FindLabel("Container/zhili/num").text = model.zhili.ToString();
        FindLabel("Container/tipo/num").text = model.tipo.ToString();
        FindLabel("Container/grow/num").text = model.grow.ToString();
    }

    void OnOkClick()
    {
        Close(AnimatorType.Scale);
    }
}
