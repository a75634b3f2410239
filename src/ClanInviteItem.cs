/*
 * Shows one received clan invitation with agree and reject buttons. Clicks go to the
 * ClanInviteReceive ancestor, which tells them apart by the clicked object's name and later sets
 * this row's state through SetButton.
 */
using UnityEngine;

public class ClanInviteItem : ListItem<ClanInvitationModel>
{
		private UILabel lbRanking;
		private UILabel lbName;
		private UILabel lbPsdName;
		private UILabel lbPsdLevel;
		private GameObject goLoading;	
		private UILabel lbMemeberCount;
		private UILabel lbPower;
		private GameObject goAgree;
		private GameObject goReject;
		private UIButton btnAgree;
		private UIButton btnReject;
	
		private UILabel lbHongBao;
		public enum BtnState {
				None,
				Normal,
				Doing
		}
	
		public ClanModel clan { get; set; }
	
		void Start() 
		{
				//当前排名
				Transform trans = base.transform;
				lbRanking = Util.Find<UILabel>(trans, "lbRanking");
				
				//军团名称
				lbName = Util.Find<UILabel>(trans, "name");
				
				//军团长名字
				lbPsdName = Util.Find<UILabel>(trans, "row1/value");
				
				//军团长等级
				lbPsdLevel = Util.Find<UILabel>(trans, "row1/level");
				
				//军团成员人数
				lbMemeberCount = Util.Find<UILabel>(trans, "row2/value");
				
				//军团战斗力
				lbPower = Util.Find<UILabel>(trans, "row3/value");
				
				//同意
				btnAgree = Util.Find<UIButton>(trans, "btnAgree");
				
				//拒绝
				btnReject = Util.Find<UIButton>(trans, "btnReject");
				
				goAgree = btnAgree.gameObject;
				
				goReject = btnReject.gameObject;
				
				goLoading = trans.FindChild("loading").gameObject;
				
				lbHongBao = Util.Find<UILabel>(trans, "row4/value");
				
				// Needs every label found above, so it runs after all the lookups; it is called
				// only from Start.
				UpdateContent();
				
				EventDelegate.Add(btnAgree.onClick, Agree);
				EventDelegate.Add(btnReject.onClick, Reject);
		}
	
		void OnApplyClick()
		{
	
		}
	
		void UpdateContent()
		{	

				lbName.text = model.name;//团名
				
				lbPsdName.text = model.clan_admin_name;//团长名
				
				lbPsdLevel.text = string.Format("Lv.{0}", model.level);//团长等级
				
				// The member limit is shown as the literal 50, not a model field.
				lbMemeberCount.text = string.Format("{0} / {1}", model.clan_member_count, 50);//成员人数
				
				lbPower.text = model.power.ToString();//战斗力
				
				lbHongBao.text = model.red_gift.ToString();//红包
		}
	
		public void Agree()
		{
				Approval(true);
		}
	
		public void Reject()
		{
				Approval(false);
		}
		
		private void Approval(bool agree)
		{
				ClanInviteReceive p = NGUITools.FindInParents<ClanInviteReceive>(transform);
				// With no ClanInviteReceive ancestor the click does nothing.
				if (p != null) {
						// Passes the clicked button's GameObject, whose name btnAgree decides the
						// action.
						p.ProcessItemAction(this, agree ? goAgree : goReject);
				}
		}
		
		/// <summary>
		/// Normal shows both buttons, Doing shows only the loading object, and None hides all
		/// three.
		/// </summary>
		public void SetButton(BtnState state)
		{
				goAgree.SetActive(state == BtnState.Normal);
				goReject.SetActive(state == BtnState.Normal);
				goLoading.SetActive(state == BtnState.Doing);
		}
}
