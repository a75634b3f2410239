/*
 * Confirms a red-envelope action and lists the items it yielded. The creator sets prize, type and
 * cnt before Start runs. Type 1 or 2 picks the title and tip text, which show cnt as the total
 * value, and each prize entry becomes a DropItem in the grid.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJson;

public class HongbMPrize : View {

	public List<JsonObject> prize;
	public int type = 1;//为1时是发放奖励，为2时是存入
	public int cnt;
	UILabel lbTitle;
	UILabel lbTip;
	
	UIGrid uGrid;
	UIButton uBtn;
	void Start () {
		lbTitle = Find<UILabel> ("Container/bgTitle/Label");
		lbTip = Find<UILabel> ("Container/tip");
		uGrid = Find<UIGrid> ("Container/ContentPanel/Grid");
		uBtn = Find<UIButton> ("Container/btn");
		EventDelegate.Add(uBtn.onClick, ClosePanel);

		
		// An empty prize list leaves the title, tip and grid untouched.
		if(prize.Count >0){
			ShowInfo();
		}
	}
	
	void ShowInfo(){
		if(type == 1){
			lbTitle.text = "发放成功";
			lbTip.text = string.Format("[78523a]恭喜您! 成功发放[ab3e3e]总价值{0}的红包![-]\n获得了以下物品:[-]",cnt);
		}
		if(type == 2){
			lbTitle.text = "存入成功";
			lbTip.text = string.Format("[78523a]恭喜您! 存入军团[ab3e3e]总价值{0}的红包![-]\n获得了以下物品:[-]",cnt);
		}
		prize.ForEach((JsonObject pItem) => {
			DropItemModel model = new DropItemModel(pItem);
			DropItem dropItem = DropItem.Create(uGrid.gameObject,model);
			dropItem.depth = 5;
		});
		uGrid.Reposition ();
	}
	
	void ClosePanel(){
		Close (View.AnimatorType.None);
	}
}
