using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Main-screen tab bar. Its buttons are children "buttons/{(int)ControllerId}"; a tap switches the
/// application to that controller and the current controller's button is marked. The PvP button
/// sits at the Fight id (4) and opens the Rank screen.
/// </summary>
public class BottomBar : View
{
    /// <summary>
    /// Controllers reachable from the bar, in button order.
    /// </summary>
    static ControllerId[] BarIds = new ControllerId[]
    {
        ControllerId.CityHome,
        ControllerId.Fb,
        ControllerId.Activity,
        ControllerId.Fight,
        ControllerId.clan,
        ControllerId.Shop,
        ControllerId.Team,
        ControllerId.Bag,
    };

    private Dictionary<ControllerId, Transform> buttons = new Dictionary<ControllerId, Transform>();
    private bool mInited = false;

    protected override void Start()
    {
        base.Start();
        Init();
        if (app != null)
        {
            SetButtonActive((int)app.CurrentCtrlId);
        }
    }

    void Init()
    {
        if (mInited) return;
        foreach (ControllerId id in BarIds)
        {
            Transform btn = Find(string.Format("buttons/{0}", (int)id));
            if (btn == null) continue;
            buttons[id] = btn;
            UIEventListener.Get(btn.gameObject).onClick += OnBtnClick;
        }
        mInited = true;
    }

    void OnEnable()
    {
        if (app != null)
        {
            app.onControllerChange += OnControllerChange;
            if (mInited) SetButtonActive((int)app.CurrentCtrlId);
        }
    }

    void OnDisable()
    {
        if (app != null)
        {
            app.onControllerChange -= OnControllerChange;
        }
    }

    void OnControllerChange(ControllerId oid, ControllerId nid)
    {
        SetButtonActive((int)nid);
    }

    /// <summary>
    /// The controller a button leads to; the PvP button (Fight id) leads to Rank.
    /// </summary>
    static ControllerId TargetOf(ControllerId btnId)
    {
        return btnId == ControllerId.Fight ? ControllerId.Rank : btnId;
    }

    /// <summary>
    /// The button that stands for a controller; Rank (and a fight) is shown on the PvP button.
    /// </summary>
    static ControllerId ButtonOf(ControllerId ctrlId)
    {
        return ctrlId == ControllerId.Rank ? ControllerId.Fight : ctrlId;
    }

    public Transform FindBtn(ControllerId id)
    {
        Init();
        Transform btn;
        if (buttons.TryGetValue(ButtonOf(id), out btn))
        {
            return btn;
        }
        return Find(string.Format("buttons/{0}", (int)id));
    }

    /// <summary>
    /// Marks the button of ctrlId as current (its "selected" child shown) and clears the others.
    /// An id without a button clears them all; a tap on the current button does nothing.
    /// </summary>
    public void SetButtonActive(int ctrlId)
    {
        Init();
        ControllerId current = ButtonOf((ControllerId)ctrlId);
        foreach (KeyValuePair<ControllerId, Transform> kv in buttons)
        {
            bool on = kv.Key == current;
            Transform sel = kv.Value.FindChild("selected");
            if (sel != null)
            {
                sel.gameObject.SetActive(on);
            }
        }
    }

    void OnBtnClick(GameObject go)
    {
        ControllerId target = TargetOf((ControllerId)int.Parse(go.name));
        if (app == null || app.CurrentCtrlId == target) return;

        Player player = Player.instance();
        if (player != null)
        {
            // Locked screens show their unlock tip instead of opening.
            if (target == ControllerId.Rank && !player.isUnlock(Player.LockType.Fight_PvP, true)) return;
            if (target == ControllerId.Activity && !player.isUnlock(Player.LockType.Acitvity_Normal, true)) return;
        }
        if (target == ControllerId.CityHome || app.CurrentCtrlId == ControllerId.CityHome)
        {
            CityView.CloseAll();
        }
        app.GoTo(target);
    }
}
