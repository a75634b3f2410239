/*
 * Confirmation dialog for cancelling a building action: its "Button" closes the dialog and then
 * calls CityUIPanel.doBuildingCancel, while "close" only closes it.
 */
using UnityEngine;
public class BuildingCancelConfirm : View
{
    private UIButton btnBuy;
    private UIButton close;
    private void Start()
    {
        MessageShow();
    }

    protected override void Awake()
    {
        base.Awake();
        close = Find<UIButton>("close");
        EventDelegate.Add(close.onClick, new EventDelegate.Callback(CloseTankuang));
        btnBuy = Find<UIButton>("Button");
        EventDelegate.Add(btnBuy.onClick, new EventDelegate.Callback(SendBuyMessage));
    }

    private void MessageShow()
    {
    }

    private void SendBuyMessage()
    {
        Close(View.AnimatorType.None, null, true);
        CityUIPanel.instance.doBuildingCancel();
    }
    private void CloseTankuang()
    {
        Close(View.AnimatorType.None, null, true);
    }
}
