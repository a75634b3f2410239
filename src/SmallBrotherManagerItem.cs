/*
 * A row for one brother in the manager list. Its button asks the nearest SmallBrotherManagerList
 * parent to kick that brother.
 */
using UnityEngine;
using SimpleJson;

public class SmallBrotherManagerItem : ListItem<SmallBrotherManagerModel.SmallBrother> {

    UIButton btn;
	
    void Start()
    {
        Transform node = this.transform;
        this.btn = Util.Find<UIButton>(node, "btn");
        EventDelegate.Add(this.btn.onClick, this.OnBtnClick);
    }

    private void OnBtnClick()
    {
        // Without such a parent the click is ignored.
        SmallBrotherManagerList slist = NGUITools.FindInParents<SmallBrotherManagerList>(transform);
        if (slist != null)
            slist.KickBrother(this);
    }
    
}
