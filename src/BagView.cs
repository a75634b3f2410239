/*
 * Bag screen deriving from View, with the same tab handling as BagPanel. Start hides the
 * red-envelope tab while Defines.InReview is set, pairs each tab button with its list and opens
 * tab_on_start. Unlike BagPanel, it neither records a static instance nor resets tab_on_start, so
 * a chosen start tab stays in effect for later openings.
 */
using UnityEngine;
using System.Collections.Generic;

public class BagView : View {

	public enum TabId {
		Prop = 0,
		HongBao = 1,
	}

	private Dictionary<UIButton, MonoBehaviour> tabButtons = new Dictionary<UIButton, MonoBehaviour>();

	public static TabId tab_on_start = TabId.Prop;

	void Start() {
		base.Start();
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

		

	}

	private void OnTabButtonClick() {
		UIButton cur = UIButton.current;
		if (cur == null) {
			return;
		}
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
	/// Each button's GameObject name is compared with the tab id. For example, hongbao disables
	/// that button, enables BagHongBaoList, disables BagPropList, shows only hongbaoBar and
	/// repositions the hongbao grid.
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
