/*
 * Popup for choosing a quantity from 1 to MaxCount. The caller must set MaxCount, desc and
 * spriteName before Start runs, because Start reads them only once, into the title, description
 * and icon. Each button under "Container/quantity" steps the count. The OK button sets is_confirm
 * and closes the popup.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 数量选择
/// </summary>
public class QuantityChoose : PopupView
{
	protected override string btn_close_path { get { return "Container/btnClose"; } }
	private UILabel lbCount;
	private UILabel lbDesc;
	private UILabel lbTitle;
	private UIButton btnPut;
	private UISprite spIcon;
	static Dictionary<string, int> quantityMap;
	public bool is_confirm { get; protected set; }

	public string desc { get; set; }

	public string spriteName { get; set; }

	public int count { get; protected set; }

	public int MaxCount { get; set; }

	protected override void Start()
	{
		base.Start();

		lbCount = Util.Find<UILabel>(cacheTran, "Container/quantity/Label");
		lbTitle = Util.Find<UILabel>(cacheTran, "Container/Label2");
		lbDesc = Util.Find<UILabel>(cacheTran, "Container/Label3");
		btnPut = Util.Find<UIButton>(cacheTran, "Container/btnPut");
		spIcon = Util.Find<UISprite>(cacheTran, "Container/bg_di/Sprite/hbSprite");

		UIButton[] btns = cacheTran.FindChild("Container/quantity").GetComponentsInChildren<UIButton>();
		foreach (var btn in btns)
		{
			EventDelegate.Add(btn.onClick, OnQuantityBtnClick);
		}

		// Every popup opens at 1, whatever count held before.
		count = 1;
		lbTitle.text = string.Format("[673d3d]共可使用 [ab3e3e]{0}[-] 个[-]", MaxCount);
		lbDesc.text = desc;
		spIcon.spriteName = spriteName;
		spIcon.enabled = true;
			
		UpdateCount();
		EventDelegate.Add(btnPut.onClick, OnOkClick);
	}

	void OnOkClick()
	{
		is_confirm = true;
		Close();
	}


	void OnQuantityBtnClick()
	{
		UIButton btn = UIButton.current;
		int num = 0;
		// The step comes from the clicked button's name. Any other button name adds 0 and only
		// re-clamps the count.
		switch (btn.name)
		{
			case "btn1":
				num = -10;
				break;
			case "btn2":
				num = -1;
				break;
			case "btn3":
				num = 1;
				break;
			case "btn4":
				num = 10;
				break;
		}
		// The count is clamped to at least 1, then to at most MaxCount. For example, with count 3
		// and MaxCount 8, "btn4" gives max(13, 1) = 13, then min(13, 8) = 8. If MaxCount is below
		// 1, the result is MaxCount itself.
		count = Mathf.Min(Mathf.Max(count + num, 1), MaxCount);
		UpdateCount();
	}

	void UpdateCount()
	{
		lbCount.text = string.Format("{0}", count);
	}
}
