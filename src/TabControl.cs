/*
 * Links tab buttons to the content objects they show. Clicking a button selects the tab with that
 * button's name. Selection activates each matching content object and hides the others. It also
 * disables the chosen button so it cannot be clicked again, and raises onSelect for each match.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 选项卡控制器
/// </summary>
public class TabControl : MonoBehaviour {

	public delegate void SelectDelegate(string name,GameObject go); //选中事件

	public SelectDelegate onSelect; //选中事件

	/// <summary>
	/// 当前选择的tab
	/// </summary>
	private UIButton mCurrentSelectBtn;

	/// <summary>
	/// 当前选择tab的主体
	/// </summary>
	public GameObject CurrentActiveObject{
		get{
			if(mCurrentSelectBtn!=null)
				return tabs[mCurrentSelectBtn];
			else
				return null;
		}
	}


	/// <summary>
	/// tab集合
	/// </summary>
	protected Dictionary<UIButton, GameObject> tabs = new Dictionary<UIButton, GameObject>();

	/// <summary>
	/// 添加一个tab
	/// </summary>
	/// <param name="btn"></param>
	/// <param name="go">tab的主体</param>
	public void AddTab(UIButton btn, GameObject go)
	{
		// Dictionary.Add throws if the same button is added twice.
		tabs.Add(btn, go);
		EventDelegate.Add(btn.onClick,BtnClickHandler);
	}

	//tab点击事件
	protected void BtnClickHandler(){
		// UIButton.current is the button whose onClick is being handled, so its GameObject name is
		// the tab name.
		OnTabClick (UIButton.current.name);
	}


	//tab点击
	protected virtual void OnTabClick(string tabName)
	{
		SelectTab(tabName);
	}

	//tab选择
	protected virtual void OnTabSelect(string tabName,GameObject go)
	{
		if(onSelect!=null)
			onSelect(tabName,go);
	}

	/// <summary>
	/// 选择一个Tab 使名为name的选项卡主体显示
	/// </summary>
	public void SelectTab(string tabName)
	{
		string key_temp = string.Empty;
		foreach (var entry in tabs)
		{
			GameObject go = entry.Value;
			UIButton btn = entry.Key;
			key_temp = btn.name;
			// Tabs are matched by button name. If two buttons share a name, both are shown and the
			// last one becomes current. A name with no match hides every tab, and
			// mCurrentSelectBtn keeps its old value.
			bool is_active = key_temp == tabName;
			btn.isEnabled = !is_active;
			go.SetActive(is_active);
			if(is_active){
				mCurrentSelectBtn = btn;
				OnTabSelect(key_temp,go);
			}
		}
	}
}
