/*
 * Clan invitation popup created by Open through Util.CreateView and closed by Container/btnClose.
 */
using UnityEngine;

public class ClanInvitationOpen : PopupView
{
		
		
		protected override string btn_close_path {
				get {
						return "Container/btnClose";
				}
		}
		
		
		public static ClanInvitationOpen Open(){
				
				ClanInvitationOpen op	= Util.CreateView<ClanInvitationOpen>(string.Empty);
				
				return op;
				
		}

}
