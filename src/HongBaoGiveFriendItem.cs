/*
 * List row for one BasePlayerModel. Start finds its child widgets, binds the give button and draws
 * the row; a click hands the row to the nearest HongBaoGiveFriendList above it, which makes the
 * request.
 */
using UnityEngine;

/**
 * 红包 给好友的 item
 */
public class HongBaoGiveFriendItem : ListItem<BasePlayerModel> {

	private UIButton btnGive;
	private GeneralHead head;
	private UILabel lbName;
	private UILabel lbNote;
	private UILabel tip;

	// Use this for initialization
	void Start () {
		Transform trans= this.transform;
		
		btnGive = Util.Find<UIButton>(trans, "btnGive");
		lbName = Util.Find<UILabel>(trans, "LabelName");
		lbNote = Util.Find<UILabel>(trans, "LabelContent");
		head = Util.Find<GeneralHead>(trans, "GeneralHead");
		
		EventDelegate.Add(btnGive.onClick, Give);
		UpdateContent();
	}

	public override void UpdateContent(){
		// Level comes first, then the name, after a fixed prefix.
		lbName.text = string.Format("国力: {0} {1}" , model.level , model.name);
		lbNote.text = model.note;
		head.playerModel = model;
	}

	void Give(){

		// Searches up the hierarchy, so a row outside such a list does nothing on click.
		HongBaoGiveFriendList list = NGUITools.FindInParents<HongBaoGiveFriendList>(transform);
		if(list != null){
			list.ItemGive(this);
		}
	}
}
