/*
 * Shows one player found by the invite search, with head, name, power, level and note, and sends a
 * clan invite when its add button is pressed.
 */
using UnityEngine;
using System.Collections;
using SimpleJson;

public class ClanInvitePlayerItem : ListItem<BasePlayerModel> {
		
		private UILabel name;
		
		private UILabel power;
		
		private UILabel level;
		
		private UILabel note;
		
		private GeneralHead head;
		
		private GameObject addBtn;
		
		private GameObject getDown;
		
		private GameObject loading;
		// Use this for initialization
		private void Start () {
				name = Util.Find<UILabel>(transform, "name_label");
				level = Util.Find<UILabel>(transform, "guoli_label/guoli_number");
				note = Util.Find<UILabel>(transform, "talk_back/Label");
				head = Util.Find<GeneralHead>(transform, "GeneralHead");
				power = Util.Find<UILabel>(this.transform, "power/num");
				
				getDown = transform.Find("getDown").gameObject;
				addBtn = transform.Find("addBtn").gameObject;
				loading = transform.Find("loading").gameObject;
				addBtn.SetActive(true);
				getDown.SetActive(false);
				loading.SetActive(false);
				// Assigning onClick replaces any earlier handler on the button instead of adding
				// one.
				UIEventListener.Get(addBtn).onClick = AddPlayer;
				ShowItemInfo();
		}
	
		protected void ShowItemInfo()
		{		
				name.text = model.name;
				power.text = model.power.ToString();
				level.text = model.level.ToString();
				note.text = model.note;
				head.pic = model.gpic;
				head.rate = model.rate;
				head.grow = model.grow;
				// VIP is left unset on the head while in review mode.
				if(!Defines.InReview){
					head.vip = model.vip;
				}
		}
		
		void AddPlayer(GameObject s){
				//先禁用按钮
				//点击后马上显示等待按钮
				s.GetComponent<UIButton>().isEnabled = false;
				// The button is disabled before the request, so it cannot be pressed again while
				// waiting. clan_id is the player's own clan and tid is the listed player's pid.
				NetworkManager.request("player.clanHandler.invite",new JsonObject { 
						{ "clan_id" , Player.instance().clan_id},
						{ "tid" , model.pid}
				},obj => {
						// Unity's null check is true once the item is destroyed, so a late reply
						// touches nothing.
						if(this == null) return;
						addBtn.GetComponent<UIButton>().isEnabled = true;
						if(obj.isOk())
						{
								loading.SetActive(true);
								s.SetActive(false);
								// Started by name, so renaming AddTrue breaks this call without a
								// compile error.
								StartCoroutine("AddTrue");
						
						}else{
								MessageBox.alert("邀请失败，对方已加入其他军团！",1f,null);
								loading.SetActive(false);
						}
				});
		}
		
		IEnumerator AddTrue(){
				MoveSpritePanel.GetDown(getDown,0.2f,2.5f);
				yield return new WaitForSeconds(0.17f);
				loading.SetActive(false);
		}
}
