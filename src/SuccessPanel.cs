/*
 * Popup that lists reward items in a table, with an optional title and button label. The caller
 * fills models, title and btnlabel before Start runs. Start is a coroutine: it builds the list and
 * then waits one frame so the layout settles before the scroll view is reset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SuccessPanel : PopupView {

	public List<DropItemModel> models = new List<DropItemModel>();
	public string title = string.Empty;
	public string btnlabel = string.Empty;
	UIGrid grid;
	GameObject goGrid;
	UIScrollView scrollView;

	IEnumerator Start () {
		base.Start();

		// An empty title or label keeps the text already set on the label.
		if (!string.IsNullOrEmpty(title))
			this.Find < UILabel > ("Container/bgTitle/Label").text = title;
		if (!string.IsNullOrEmpty(btnlabel))
			this.Find < UILabel > ("Container/btn/Label").text = btnlabel;
		
		Transform tran = transform;
		Transform tran_grid = tran.FindChild("Container/ContentPanel/Grid");
		goGrid = tran_grid.gameObject; 
		
		scrollView=Util.Find<UIScrollView>(tran,"Container/ContentPanel");

		if (models.Count > 0) {
			ShowGrid();
		}
		
		yield return null;
		scrollView.ResetPosition();
	}

	/// <summary>
	/// 显示掉落物品
	/// </summary>
	void ShowGrid()
	{
		foreach (DropItemModel model in models){
			DropItem di = DropItem.Create(goGrid,model);
		}

		goGrid.GetComponent<UITable>().Reposition();
		// With more than five items, the container is made 400 units high.
		if (models.Count > 5) {
			Transform tran = transform.FindChild ("Container");
			tran.GetComponent<UIWidget> ().height = 400;
		}
	}

	public void ClosePanel(){
		Close();
	}
}
