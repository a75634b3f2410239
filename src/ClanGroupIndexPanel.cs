/*
 * Two-tab popup. Start maps each tab button to its content object and selects the BigBrother tab.
 * It then routes four header buttons through one click handler that dispatches on the clicked
 * GameObject's name, while the shuoming button opens its own view. ChangeTab keeps the chosen
 * tab's button disabled and only its content visible. The quit button sends a server request in a
 * coroutine and closes the panel only on success. A separate group of methods toggles four other
 * content panels through the panels list.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class ClanGroupIndexPanel : PopupView
{
    UIButton menuBtn1;
    UIButton menuBtn2;
    UIButton shouhuoBtn;
    UIButton tuichuBtn;
    UIButton shuomingBtn;

    /// <summary>
    /// Assigned in AwakeBak and toggled by menuBtnClicked; panels holds the same four so
    /// hideAllPanels can switch them all off.
    /// </summary>
    GameObject nullDg;
    GameObject hasDg;
    GameObject nullXd;
    GameObject hasXd;
    List<GameObject> panels = new List<GameObject>();

    /// <summary>
    /// ChangeTab looks content up here by button, so every button in tabButtons must also be a key
    /// in this map.
    /// </summary>
    Dictionary<UIButton, GameObject> tabs = new Dictionary<UIButton, GameObject>();
    Dictionary<TabId,UIButton> tabButtons = new Dictionary<TabId,UIButton>();
    void Start()
    {
        base.Start();
        this.menuBtn1 = this.Find<UIButton>("Container/headContainer/baidage_table");
        this.menuBtn2 = this.Find<UIButton>("Container/headContainer/shouxiaodi_table");
        // tabs must be filled before the ChangeTab call below, because it indexes this map by
        // button.
        this.tabs.Add(menuBtn1, cacheTran.FindChild("Container/BigBrother").gameObject);
        this.tabs.Add(menuBtn2, cacheTran.FindChild("Container/SmallBrother").gameObject);
        shouhuoBtn = Find<UIButton>("Container/headContainer/shouhuo_button");
        shuomingBtn = Find<UIButton>("Container/headContainer/shuoming_button");

        
        tuichuBtn = Find<UIButton>("Container/headContainer/tuichu_button");

        tabButtons.Add(TabId.BigBrother, menuBtn1);
        tabButtons.Add(TabId.SmallBrother, menuBtn2);
        shouhuoBtn = Find<UIButton>("Container/headContainer/shouhuo_button");
        shuomingBtn = Find<UIButton>("Container/headContainer/shuoming_button");
        // Sets the initial state: the BigBrother button is disabled and its content shown, and the
        // SmallBrother content is hidden.
        ChangeTab(TabId.BigBrother);

        // All four buttons share OnMenuBtnClick, which tells them apart only by GameObject name.
        EventDelegate.Add(menuBtn1.onClick, OnMenuBtnClick);
        EventDelegate.Add(menuBtn2.onClick, OnMenuBtnClick);
        EventDelegate.Add(shouhuoBtn.onClick, OnMenuBtnClick);
        EventDelegate.Add(tuichuBtn.onClick, OnMenuBtnClick);
        EventDelegate.Add(shuomingBtn.onClick, openShuoming);
    }

    void OnMenuBtnClick()
    {
        UIButton current = UIButton.current;
        // Dispatch depends on the GameObject names in the prefab, so a renamed button falls to
        // default and does nothing.
        switch (current.name)
        {
            case "baidage_table":
                ChangeTab(TabId.BigBrother);
                break;
            case "shouxiaodi_table":
                ChangeTab(TabId.SmallBrother);
                break;
            case "tuichu_button":
                UnFollow();
                break;
            case "shouhuo_button":
                openShouhuo();
                break;
            default:
                break;
        }
    }
    public void setTuichuBtnActive(bool isActive)
    {
        tuichuBtn.gameObject.SetActive(isActive);
    }
    public void setShouhuoBtnActive(bool isActive)
    {
        shouhuoBtn.gameObject.SetActive(isActive);
    }
    public void UnFollow()
    {
        StartCoroutine(doUnFollow());
    }

    /// <summary>
    /// Polls the request once per frame until it is done; on failure it stops silently and the
    /// panel stays open.
    /// </summary>
    IEnumerator doUnFollow()
    {
        PomeloRequest req = NetworkManager.instance.Request("player.brotherHandler.quit");
        while (!req.IsDone)
        {
            yield return null;
        }

        PomeloResponse resp = req.Response;
        if (!resp.IsOk)
        {
            yield break;
        }

        // The panel closes without animation before the alert is shown.
        this.Close(View.AnimatorType.None, null, true,0.2f,0);
        MessageBox.alert("您已与大哥决裂，同时“大哥卡”已锁定。",0.5f);
    }

    /// <summary>
    /// Walks both registered tabs. The chosen one gets its button disabled, so it can't be clicked
    /// again, and its content shown; every other tab is re-enabled and hidden. With TabId.None no
    /// key matches, so all contents hide and both buttons stay enabled.
    /// </summary>
    void ChangeTab(TabId tabId)
    {
        GameObject tabContent = null;
        UIButton tabButton = null;
        bool isBigBrother = (tabId == TabId.BigBrother);
        foreach (var item in tabButtons)
        {
            tabButton = item.Value;
            tabContent = tabs[tabButton];
            if (item.Key == tabId)
            {
                tabButton.isEnabled = false;
                tabContent.SetActive(true);
            }
            else
            {
                tabButton.isEnabled = true;
                tabContent.SetActive(false);
            }
        }
    }

    void AwakeBak()
    {
        base.Awake();
        UIEventListener.Get(menuBtn1.gameObject).onClick = menuBtnClicked;
        UIEventListener.Get(menuBtn2.gameObject).onClick = menuBtnClicked;

        nullDg = Find("Container/NullDgContentPanel").gameObject;
        hasDg = Find("Container/HasDgContentPanel").gameObject;
        nullXd = Find("Container/NullXDContentPanel").gameObject;
        hasXd = Find("Container/HasXDContentPanel").gameObject;

        panels.Add(nullDg);
        panels.Add(hasDg);
        panels.Add(nullXd);
        panels.Add(hasXd);

        hideAllPanels();
        menuBtnClicked(menuBtn1.gameObject);
    }

    public void tempOpenShare(GameObject obj)
    {
        Debug.LogError("tempOpenShare");
        ClanXDShare pane = Util.CreateListView<ClanXDShare>();
    }

    void openShouhuo()
    {
        ClanXDShouhuo1 pane = Util.CreateListView<ClanXDShouhuo1>();
    }

    void openShuoming()
    {
        ClanXDShuoming pane = Util.CreateListView<ClanXDShuoming>();
    }

    /// <summary>
    /// Hides all four panels, then shows nullDg for menuBtn1 or hasXd for any other object,
    /// disabling the clicked button and enabling the other.
    /// </summary>
    void menuBtnClicked(GameObject obj)
    {
        hideAllPanels();
        if (obj == menuBtn1.gameObject)
        {
            nullDg.gameObject.SetActive(true);
            menuBtn1.isEnabled = false;
           menuBtn2.isEnabled = true;
        }
        else
        {
            hasXd.gameObject.SetActive(true);
            menuBtn2.isEnabled = false;
            menuBtn1.isEnabled = true;
        }
    }

    void hideAllPanels()
    {
        panels.ForEach((obj) =>
        {
            obj.SetActive(false);
        });
    }

    public enum TabId
    {
        None,
        BigBrother,
        SmallBrother
    }
}
