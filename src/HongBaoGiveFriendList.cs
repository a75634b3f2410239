/*
 * Friend list for sending one MyHongBaoModel. Start draws the daily count and then runs the base
 * list start, whose Query fetches friends for model.pur_id; rows are built from the prefab path. A
 * row's give click starts doGive, which sends to that friend and marks the row as sent. model must
 * be set before Start, since Start and Query read it.
 */
using UnityEngine;
using System.Collections;


/**
 * 红包 给好友界面 。
 */
public class HongBaoGiveFriendList : ListView<BasePlayerModel , HongBaoGiveFriendItem> {

	protected override string prefab_item_path {
		get {
			return "prefab2/HongBao/HongBaoFriendListItem";
		}
	}

	private UILabel lbCountLeft;
	public MyHongBaoModel model{
		get;
		set;
	}


	protected void Start () {
		lbCountLeft = Util.Find<UILabel>(cacheTran , "Container/Label2");
		UpdateLeftCount();
		StartCoroutine(base.Start());
	}

	void UpdateLeftCount(){
		// Day values wrapped in NGUI colour tags; the tags are closed by the two [-] markers.
		lbCountLeft.text = string.Format("[000000]\u0008今日可发送红包：[ab3e3e]{0} / {1}[-][-]" , model.day_left , model.day_max);
	}

	protected override PomeloRequest Query(){
		return NetworkManager.instance.Request("player.redHandler.toFriendList", new SimpleJson.JsonObject
			{
				{"pur_id" , model.pur_id},
			}
		);
	}

	public void ItemGive(HongBaoGiveFriendItem item){
		StartCoroutine(doGive(item));
	}

	System.Collections.IEnumerator doGive(HongBaoGiveFriendItem item){
		PomeloRequest req = NetworkManager.instance.Request("player.redHandler.sendToPlayer", new SimpleJson.JsonObject{
			{"pur_id",model.pur_id},
			{"tid",item.model.pid}
		});
		// Polls once per frame until the send request completes.
		while(!req.IsDone){
			yield return null;
		}
		PomeloResponse resp = req.Response;
		// On failure the error is shown, but the row is still switched to its sent state.
		if(!resp.IsOk){
			MessageBox.alert(resp.getErr());
			item.transform.Find("btnGive").gameObject.SetActive(false);
			item.transform.Find("got").gameObject.SetActive(true);
			yield break;
		}
		MessageBox.alert("红包已发送！");

		// count is lowered, yet the label is redrawn from day_left and day_max.
		model.count--;
		UpdateLeftCount();

		// Unity's null check skips a row destroyed while waiting for the reply.
		if(item != null){
			item.transform.Find("btnGive").gameObject.SetActive(false);
			item.transform.Find("got").gameObject.SetActive(true);
		}
	}
}
