/*
 * Fills one clan invitation row and forwards agree or refuse clicks to the enclosing
 * ClanInvitationList. The row shows the clan name, admin name and level, member count, and sent
 * and unsent red packet totals.
 */
using UnityEngine;

public class ClanInvitationOpenItem : ListItem<ClanInvitationModel>
{

		private void Start(){
				// With no model the row stays blank and its buttons get no handlers.
				if(model != null){
						
				UILabel txt1 = Util.Find<UILabel>(base.transform,"row1/txt");
				txt1.text =	string.Format("[116787]{0}[-][78523a]Lv{1}[-]",model.clan_admin_name,model.level);

						UILabel txt2 = Util.Find<UILabel>(base.transform,"row2/txt");
						txt2.text = string.Format("[78523a]{0}/{1}[-]",model.clan_member_count,model.clan_member_max);
						
					
						UILabel txt3 = Util.Find<UILabel>(base.transform,"row3/txt");
						txt3.text = string.Format("[7a5c38]已发红包[ab3e3e]{0}礼金[-]，未发红包[ab3e3e]{1}礼金[-]",model.has_cnt,model.not_cnt);
				

						UILabel title = Util.Find<UILabel>(base.transform,"title/txt");
						title.text = model.name;
						
						UIButton agree = Util.Find<UIButton>(base.transform,"btn/btn_agree");
						UIButton refuse = Util.Find<UIButton>(base.transform,"btn/btn_refuse");
						
						EventDelegate.Add(agree.onClick,agreeHandler);
						EventDelegate.Add(refuse.onClick,refuseHandler);
				}
		}
		
		private void agreeHandler(){
				Debug.LogError("agreeHandler--->");
				// Expects the row to sit under a ClanInvitationList, which sends the request for
				// this model.
				ClanInvitationList c = NGUITools.FindInParents<ClanInvitationList>(transform);
				c.agreeClanInvitation(model);
		}
		
		private void refuseHandler(){
				ClanInvitationList c = NGUITools.FindInParents<ClanInvitationList>(transform);
				c.refuseClanInvitation(model);
		}
}
