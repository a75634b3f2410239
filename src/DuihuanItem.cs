/*
 * One exchange entry whose Start shows the level requirement, refreshes a countdown every second
 * and wires the button to SendDuihuanData. That method checks level, needFp and the remaining
 * count locally, then fetches the roster to test the general limit before sending the exchange
 * request with idx. cnt is decremented only after a server success, and at zero the button is
 * hidden.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJson;
using System;

public class DuihuanItem : View {
	public int lefttime = 0;
	public int cnt = 0;
	public int maxCnt = 0;
	public int idx = 0;
	public int needFp = 0;
	public int needLevel = 0; //兑换需要的君主等级
	/// <summary>
	/// UTC moment the countdown ends, fixed in Start as now plus lefttime seconds; each tick
	/// recomputes the shown span from it.
	/// </summary>
	DateTime endTime;
	UIButton btn;

	void Start(){

		if (needLevel > 0){
			Find<UILabel>("plevel").text = string.Format("需要国力等级:{0}",needLevel);
			Find("plevel").gameObject.SetActive(true);
		}

		endTime = System.DateTime.UtcNow.AddSeconds (Util.GetInt(lefttime));

		// First refresh after half a second, then one every second.
		InvokeRepeating ("ShowInvoInfo", 0.5f, 1.0f);

		btn = Find<UIButton>("btn");

		UIEventListener.Get(btn.gameObject).onClick = SendDuihuanData;
	}

	/// <summary>
	/// 显示倒计时
	/// </summary>
	void ShowInvoInfo()
	{
		// When lefttime is 0 the label stays hidden; with lefttime 90 the end is 90 seconds after
		// Start, so the shown span drops by about a second per tick.
		if (gameObject != null && lefttime > 0) {
			Find("lefttime").gameObject.SetActive(true);
			string timeStr = Util.ClearTimeSpanToStr((endTime-DateTime.UtcNow));
			Find<UILabel>("lefttime").text = string.Format("倒计时:{0}", timeStr);
		} else {
			Find("lefttime").gameObject.SetActive(false);
		}
	}

	void SendDuihuanData(GameObject s){

		if (Player.instance ().level < needLevel) {
			MessageBox.alert("国力等级不足，不能兑换",1,null);
			return;
		}
		if (Player.instance().fp < needFp) {
			MessageBox.alert("声望不足 不能兑换",1,null);
			return;
		}
		if (cnt==0) {
			MessageBox.alert("今日兑换次数已用完",1,null);
			return;
		}
		Dictionary<int, GeneralModel> list = new Dictionary<int, GeneralModel>();
		Player.instance().getGenerals(delegate(Dictionary<int, GeneralModel> obj) {
			list = new Dictionary<int, GeneralModel> (obj);
			// A full roster opens a confirm box that can jump to the decompose view, and the
			// exchange is not sent.
			if (list.Count >= Player.instance().maxGen) {
				MessageBox.confirm ("[78523a][ab3e3e]您的武将数已达上限[-]\n建议分解品质较差的武将!", delegate(bool is_go) {
					if (is_go) {
						var panel = GeneralPopupPanel.Open();
						panel.Show();
						panel.ToFenjie();
					}
				}, "分  解");
				return;
			}
			string k = "player.playerHandler.exchange";
			JsonObject jsonData = new JsonObject();
			jsonData.Add("idx",idx);
			NetworkManager.request(k, jsonData, delegate(PomeloResponse cb) {
				// Unity's overloaded null check skips the UI work if this item was destroyed while
				// the request was pending.
				if(this == null)
					return;
				if(cb.isOk()){
					if (cnt > 0)
					{
						cnt--;
						Find<UILabel>("cishu/num").text = string.Format("{0}/{1}",cnt,maxCnt);
					}
					// At zero the button s is hidden and its sibling getDown is animated in.
					if(cnt == 0){
						s.SetActive(false);
						GameObject over = s.transform.parent.FindChild("getDown").gameObject;
						MoveSpritePanel.GetDown(over,0.2f,2.5f);
					}

					MessageBox.alert("兑换成功",1,null);
					rankPanel.instance.FpChange(needFp);
					Player.instance().clearCache(String.Empty);
					
				}else{
					MessageBox.alert("声望不足 不能兑换",1,null);
				}
			});
		}, false);

	}

}
