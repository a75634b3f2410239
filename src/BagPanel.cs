/*
 * Popup bag window with a props tab and a red-envelope tab. Start records itself as the static
 * instance and hides the red-envelope tab while Defines.InReview is set. It then maps each tab
 * button to its list component and opens tab_on_start, which it resets to Prop so that later
 * openings default to props. ChangeTab matches tabs by the button's GameObject name.
 */
using UnityEngine;
using System.Collections.Generic;

public class BagPanel : PopupView {

	public enum TabId {
		Prop = 0,
		HongBao = 1,
	}

	/// <summary>
	/// Keys are the tab buttons, values the list components toggled with them. Button names must be
	/// prop or hongbao for ChangeTab to match.
	/// </summary>
	private Dictionary<UIButton, MonoBehaviour> tabButtons = new Dictionary<UIButton, MonoBehaviour>();

    public static BagPanel instance;

    protected override string btn_close_path
    {
        get
        {
            return "Container/btnClose";
        }
    }

	public static TabId tab_on_start = TabId.Prop;

	void Start() {
        base.Start();

        instance = this;

		Transform contents = cacheTran.FindChild("Container/contents");

        //审核期屏蔽红包
        if (Defines.InReview)
        {
            Find("Container/tabs/hongbao").gameObject.SetActive(false);
        }
        else
        {
            Find("Container/tabs/hongbao").gameObject.SetActive(true);
        }
        
		tabButtons.Add(Util.Find<UIButton>(cacheTran, "Container/tabs/prop"), contents.GetComponent<BagPropList>());
		tabButtons.Add(Util.Find<UIButton>(cacheTran, "Container/tabs/hongbao"), contents.GetComponent<BagHongBaoList>());

		foreach (UIButton btn in tabButtons.Keys) {
			EventDelegate.Add(btn.onClick, OnTabButtonClick);
		}

		ChangeTab(tab_on_start);
		// Resetting here means a caller that sets tab_on_start affects only this one opening.
		tab_on_start = TabId.Prop;

		

	}

	private void OnTabButtonClick() {
		UIButton cur = UIButton.current;
        if (cur == null) {
			return;
		}
		// The clicked button's object name serves as the tab id, so renaming those objects changes
		// which tab is selected.
		string tabId = cur.name;
		ChangeTab(tabId);
	}

	public void ChangeTab(TabId tabId) {
		switch (tabId) {
			case TabId.Prop:
				ChangeTab("prop");
				break;
			case TabId.HongBao:
				ChangeTab("hongbao");
				break;
		}
	}

	/// <summary>
	/// The chosen button is disabled as the selection marker, and only its list is enabled. An id
	/// matching neither tab hides both bars, enables every button, disables every list and
	/// repositions no grid.
	/// </summary>
	public void ChangeTab(string tabId) {
		UIButton btn = null;
		MonoBehaviour list = null;

		Find("Container/contents/propBar").gameObject.SetActive(tabId == "prop");
		Find("Container/contents/hongbaoBar").gameObject.SetActive(tabId == "hongbao");

		foreach (KeyValuePair<UIButton, MonoBehaviour> pair in tabButtons) {
			btn = pair.Key;
			list = pair.Value;
			if (btn.name == tabId) {
				btn.isEnabled = false;
				list.enabled = true;
			} else {
				btn.isEnabled = true;
				list.enabled = false;
			}
		}

		if (tabId == "prop") {
			Find<UIGrid>("Container/contents/propPanel/Grid").Reposition();
		} else if (tabId == "hongbao") {
			Find<UIGrid>("Container/contents/hongbaoPanel/Grid").Reposition();
		}
	}
    

}
