using UnityEngine;

/// <summary>
/// "Purchase succeeded" popup of the activity hub (month card, growth plan, gift pack); the hub
/// writes its icon and texts, the OK button closes it.
/// </summary>
public class BuyTanKuang : View
{
    void Start()
    {
        EventDelegate.Add(Find<UIButton>("Container/bg/btnOk").onClick, OnOkClick);
    }

    void OnOkClick()
    {
        Close(AnimatorType.Scale);
    }
}
