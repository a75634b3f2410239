/*
 * One prop row in the bag list. Start caches the labels and the button, fills them through
 * UpdateContent and builds an icon with DropItem. A click forwards the row to the enclosing
 * BagPropList, which performs the use.
 */
using UnityEngine;

public class BagPropItem : ListItem<PropModel> {

	private UILabel lbName;
	private UILabel lbDesc;
	private UILabel lbCount;
	private UIButton btn;

	void Start() {
		Transform cacheTran = transform;

		lbName = Util.Find<UILabel>(cacheTran, "ItemName");
		lbDesc = Util.Find<UILabel>(cacheTran, "itemDesc");
		lbCount = Util.Find<UILabel>(cacheTran, "NumLabel");
		btn = Util.Find<UIButton>(cacheTran, "btn");

		EventDelegate.Add(btn.onClick, OnBtnClick);
		
		UpdateContent();

        var it = DropItem.Create(cacheTran.FindChild("item").gameObject, model,  new Vector2(110f, 110f), new Vector2(0f, -12f));
		// The icon's own name and count are turned off because the row's labels already show them.
		it.name_enabled = false;
		it.num_enabled = false;
		it.depth = 1;
	}

	public override void UpdateContent() {
		lbName.text = model.name;
		lbDesc.text = model.desc;
		lbCount.text = string.Format("{0}", model.count);

		UILabel lbLabel = Util.Find<UILabel>(btn.transform, "Label");

		// A usable prop shows the use label and is clickable only while its count is above zero.
		// Any other prop shows the go-to label with the button active.
		if (model.useable == true) {
			lbLabel.text = "使用";
            btn.isEnabled = model.count > 0;
            
		}
		else
		{
            btn.gameObject.SetActive(true);
            lbLabel.text = "前往";
		}
        // The rename item shows the use label whatever its useable flag says.
        if (model.prop_id == GameItemType.ChgName)
        {
            lbLabel.text = "使用";
        }
	}

	private void OnBtnClick() {
		UseProp();
	}

	private void UseProp() {
		BagPropList list = NGUITools.FindInParents<BagPropList>(transform);
		if (list != null) {
			list.UseProp(this);
		}
	}

}
