/*
 * One row of the clan exchange list, bound to a ClanShopModel by the ListItem base. Start finds
 * the labels, fixes the countdown end time, fills the row and starts a once-per-second countdown.
 * The buy button checks level, remaining count and clan score locally, then sends
 * "player.playerHandler.clanExch" and updates the count and the shown score on success.
 */
using UnityEngine;
using System;
using SimpleJson;

public class clanShopItem : ListItem<ClanShopModel>{
	UILabel name;
	UILabel desc;
	UILabel power;
	UILabel needCost;
	
	UILabel currentNum;
	UILabel lefttime;
	UILabel needLevel;
	UIButton btn;

	/// <summary>
	/// Awake overwrites this with each new row, so it holds the most recently created item.
	/// </summary>
	public static clanShopItem instance;
	int nowCnt;
	DateTime endTime;
	void Start () {
		Transform parent = transform;
		name = Util.Find<UILabel> (parent, "name");
		desc = Util.Find<UILabel> (parent, "note");
		power = Util.Find<UILabel> (parent, "power/Label");
		needCost = Util.Find<UILabel> (parent, "fp");
		lefttime = Util.Find<UILabel> (parent, "lefttime");
		needLevel = Util.Find<UILabel> (parent, "plevel");
		currentNum = Util.Find<UILabel> (parent, "cishu/num");
		btn = Util.Find<UIButton> (parent, "btn");

		// The end time is fixed once from the server's remaining seconds, e.g. lefttime 90 gives
		// now plus 90 s, so the countdown keeps running without new server data.
		endTime = DateTime.UtcNow.AddSeconds (Util.GetInt(model.lefttime));
		UpdateContent ();
		InvokeRepeating ("ShowInvoInfo",0.5f,1f);
	}
	void Awake(){
		instance = this;
	}
	void UpdateContent(){
		DropItemModel item = new DropItemModel (model.prize);

		DropItem dropItem = DropItem.Create (gameObject, item, new Vector2 (110, 110),new Vector2(-210f,-15f));
		
		
			dropItem.name_enabled = false;
		dropItem.num_enabled = false;
		dropItem.labelColor = "78523a";
		dropItem.GetComponent<UIWidget>().depth = 20;


		nowCnt = model.Nowcnt;
		int cnt = Convert.ToInt32(model.prize["cnt"]);
		// A count above 1 appends the amount, e.g. cnt 3 shows the item label followed by X3.
		if(cnt>1)
		{
			name.text = string.Format("{0}[78523a]X{1}",dropItem.GetComponent<DropItem>().getLabelText(),cnt);
		}
		else
			name.text =dropItem.GetComponent<DropItem>().getLabelText();
		// A Nowcnt of -1 hides the count row, and because OnBtnClick only decrements positive
		// counts, such an item is never blocked by the count check.
		if (model.Nowcnt == -1) {
			currentNum.parent.gameObject.SetActive(false);
		}else{
			currentNum.parent.gameObject.SetActive(true);		
			currentNum.text = string.Format ("{0}/{1}", model.Nowcnt, model.maxCnt);
		}
		if (model.type == "general" || model.type == "genSp") {
			power.parent.gameObject.SetActive (true);	
			power.text = model.power.ToString ();		
		}else{
			desc.gameObject.SetActive (true);	
			desc.text = model.desc;
		}
		needCost.text = model.needCost.ToString ();
		if(model.needLevel > 0){
			needLevel.text = string.Format("需要国力等级:{0}",model.needLevel);	
			needLevel.gameObject.SetActive (true);
		}

		EventDelegate.Add(btn.onClick, OnBtnClick);

		
	}
	void ShowInvoInfo(){
		

		if(model.lefttime > 0){
			lefttime.gameObject.SetActive (true);
			string text = Util.ClearTimeSpanToStr(endTime - DateTime.UtcNow);
			lefttime.text = string.Format("倒计时:{0}",text);
		}else {
			lefttime.gameObject.SetActive (false);
		}
	}
	
	void OnBtnClick() {
	
		// The checks run in the order level, count, score, so only the first unmet one is
		// reported.
		if (Player.instance ().level < model.needLevel) {
			MessageBox.alert("国力等级不足，不能兑换",1f,null);
			return;
		}
		if(nowCnt==0){
			MessageBox.alert ("今日兑换次数已用完", 1f);
			return;
		}
		if(Player.instance().clan_score <  model.needCost)
		{
			MessageBox.alert ("军团贡献值不足", 1f);
			return;
		}
	


		string route = "player.playerHandler.clanExch";
		JsonObject msg = new JsonObject();
		msg.Add("idx", model.idx);
		NetworkManager.request(route, msg, (PomeloResponse cb) =>{
			if(this == null){return;}
			if(cb.isOk()){

				 
				// Only positive counts are decremented; when the count reaches zero, the button is
				// hidden and the getDown object plays its animation.
				if(nowCnt >0){
					nowCnt-- ;	
					currentNum.text = string.Format ("{0}/{1}", nowCnt, model.maxCnt);
				}

				if(nowCnt == 0)
				{
					btn.gameObject.SetActive(false);
					GameObject getDown = transform.FindChild("getDown").gameObject;
					MoveSpritePanel.GetDown(getDown,0.2f,2.5f);
				}
				MessageBox.alert("兑换成功", 1f);
				FpChange(model.needCost);
			}else{
				MessageBox.alert(cb.getErr(), 1f);
			}
		});
	}

	/// <summary>
	/// Subtracts num from the score label three parents up (bg/bgdi/num in the shop). It reads the
	/// label text, not Player.clan_score, e.g. a shown 500 minus a cost of 120 leaves 380.
	/// </summary>
	public void FpChange(int num){
		int fp = Convert.ToInt32(gameObject.transform.parent.parent.parent.FindChild("bg/bgdi/num").GetComponent<UILabel>().text);
		gameObject.transform.parent.parent.parent.FindChild("bg/bgdi/num").GetComponent<UILabel>().text = (fp - num).ToString();
	}
}
