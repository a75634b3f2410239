/*
 * Popup with two switches. Each one closes this popup, destroys the object held in parent, and
 * opens either the ClanFight view or the ClanHongBaoList view.
 */
using UnityEngine;

public class ClanBree : PopupView
{
    public GameObject parent;

    void Start()
    {
        base.Start();
    }

    public static ClanBree Open()
    {
        var panel = Util.CreateView<ClanBree>();
        return panel;
    }
    public void ClosePanel()
    {
        Close();
    }

    public void ChangeToFight()
    {
        Close();
        GameObject.Destroy(parent);
        var panel = Util.CreateView<ClanFight>();
    }
    public void ChangeToHongbao()
    {
        Close();
        GameObject.Destroy(parent);
        var panel = Util.CreateView<ClanHongBaoList>();
    }
}
