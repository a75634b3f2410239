/*
 * Ranking popup with two tabs, one per scroll container; selecting a tab also swaps which of two
 * title labels is visible. The last selected tab is kept in a static field, so it carries over
 * between instances of the popup.
 */
using System.ComponentModel;
using SimpleJson;
using UnityEngine;


public class RankBang : PopupView {

    public enum TabId {
        None,
		champion,
        winning
    }

	TabControl tab;
	ChampionView champView;

	/// <summary>
	/// Starts as champion and becomes None only if a tab with an unexpected name is selected.
	/// </summary>
	static TabId tab_on_show = TabId.champion;

	void Start ()
	{
		base .Start ();

        tab = GetComponent<TabControl>();
        tab.onSelect += OnTabSelected;
        Transform root = cacheTran.FindChild("Container");
        Transform container = root.FindChild("back_title/ScrollView");
        Transform container2 = root.FindChild("back_title/SpecialView");
        tab.AddTab(Util.Find<UIButton>(root, "back_title/normalBtn"), container.gameObject);
        tab.AddTab(Util.Find<UIButton>(root, "back_title/SpecialBtn"), container2.gameObject);
        champView = container.GetComponent<ChampionView>();

        // Whenever the remembered tab is not None, the first tab is selected, whichever tab was
        // remembered.
        if (tab_on_show != TabId.None)
        {
            tab.SelectTab("normalBtn");
        }
	}
	
    public void OnEquipmentMade()
    {
        if (champView != null)
        {
            // Only flags the champion view, and does nothing before Start has found it.
            champView.ReloadNow = true;
        }
    }

    void OnTabSelected(string name, GameObject go)
    {
        tab_on_show = getTabId(name); 
        switch (name)
        {
            case "normalBtn":
                 Find("Container/back_title/lbPaim").gameObject.SetActive(true);
                 Find("Container/back_title/lbSpPaim").gameObject.SetActive(false);
                break;
            case "SpecialBtn":
                 Find("Container/back_title/lbPaim").gameObject.SetActive(false);
                 Find("Container/back_title/lbSpPaim").gameObject.SetActive(true);
                break;

            
            default:
                break;
        }
    }

    /// <summary>
    /// Maps a tab button name to its TabId; any other name gives None.
    /// </summary>
    static TabId getTabId(string name)
    {
        switch (name)
        {
            case "normalBtn":
                return TabId.champion;
            case "SpecialBtn":
                return TabId.winning;
            default:
                break;
        }
        return TabId.None;
    }
	public void ClosePanel()
	{
		this.Close (View.AnimatorType.None, null, true, 0.2f, 0f);
	}
}
