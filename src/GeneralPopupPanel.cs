/*
 * A popup with a generals tab and a fragments tab, both built by TabControl from child containers.
 * Start registers the tabs and lights the fragment tab's marker when there are unread fragment
 * notices. It subscribes to unread changes and unsubscribes in OnDestroy. Clicking the generals
 * tab refreshes the general count.
 */
using UnityEngine;
using SimpleJson;

public class GeneralPopupPanel : PopupView
{
    TabControl tab;
    UIButton tabBtnGeneral;
    UIButton tabBtnPiece;
    bool mStarted;
    public int tab_to_show = 1;

    void Start()
    {
        mStarted = true;
        base.Start();
        tab = GetComponent<TabControl>();
        Transform tran_general = cacheTran.FindChild("Container/Generals");
        Transform tran_piece = cacheTran.FindChild("Container/Pieces");
        tabBtnGeneral = Util.Find<UIButton>(cacheTran, "Container/title/btnGeneralTab");
        tabBtnPiece = Util.Find<UIButton>(cacheTran, "Container/title/btnPieceTab");
        tab.AddTab(tabBtnGeneral, tran_general.gameObject);
        tab.AddTab(tabBtnPiece, tran_piece.gameObject);
        if (Player.instance().GetUnread(Player.UnreadMsgType.GenSp)>0)
        {
            tabBtnPiece.transform.FindChild("light").gameObject.SetActive(true);
        }
        
        UIEventListener.Get(tabBtnGeneral.gameObject).onClick+=RefrushGeneralNum;
        Player.instance().onUnreadChange += OnPlayerChange;
        SelectTab(tab_to_show);
    }

    /// <summary>
    /// Before Start has run, the choice is stored in tab_to_show and applied by Start. Afterwards
    /// the tab is switched directly.
    /// </summary>
    public void ToFenjie()
    {
        if (!mStarted)
        {
            tab_to_show = 1;
        }
        else
        {
            SelectTab(1);
        }
    }

    void OnPlayerChange(Player.UnreadMsgType type, int count)
    {
        if (type == Player.UnreadMsgType.GenSp)
        {
            tabBtnPiece.transform.FindChild("light").gameObject.SetActive(count > 0);
        }
    }

    protected override void OnDestroy()
    {
        Player.instance().onUnreadChange -= OnPlayerChange;
        base.OnDestroy();
    }

    void SelectTab(int t)
    {
        // 1 selects the generals tab; any other value selects the fragment tab.
        tab.SelectTab(t == 1 ? "btnGeneralTab" : "btnPieceTab");
    }

    public static GeneralPopupPanel Open()
    {
        return Util.CreateView<GeneralPopupPanel>();
    }

    public void RefrushGeneralNum(GameObject s)
    {
        GeneralList list = this.Find<GeneralList>("Container/Generals");
        list.UpdateGeneralCount();
    }
}
