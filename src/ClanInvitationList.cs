/*
 * Lists pending clan invitations from the inviteList route and sends an accept or reject for one
 * of them, then reports the result and closes the view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ClanInvitationList : ListView<ClanInvitationModel,ClanInvitationOpenItem>
{
		
		protected override string  prefab_item_path {
				get {
						return "prefab2/Clan/ClanInvitationOpenItem";
				}
		}
		
		protected override PomeloRequest  Query (){
				
				return NetworkManager.instance.Request(
						"player.clanHandler.inviteList",
						null);
		}
		
		
		public override void ShowList(){
				base.ShowList();
		}
		
		public void agreeClanInvitation(ClanInvitationModel m){
			Debug.LogError("agreeClanInvitation");
			StartCoroutine( doPublish(1,m));
		}
		
		public void refuseClanInvitation(ClanInvitationModel m){
			StartCoroutine( doPublish(2,m));
		}
		
		//1:同意 2:拒绝
		private IEnumerator doPublish(int type , ClanInvitationModel m)
		{
			
			// Type 1 sends inviteAgree and type 2 sends inviteReject, both keyed by the invitation
			// id; any other type ends without a request.
			PomeloRequest req = null;
			if(type == 1){
					req = NetworkManager.instance.Request(
						"player.clanHandler.inviteAgree",
						new SimpleJson.JsonObject{
						{"msg_id" , m.id}});
			}else if(type == 2){
					req = NetworkManager.instance.Request(
						"player.clanHandler.inviteReject",
						new SimpleJson.JsonObject{
						{"msg_id" , m.id}});
				
			}else{
					yield break;
			}
			
			while(!req.IsDone)
			{
					yield return null;
			}
			PomeloResponse resp = req.Response;
			// A failed response shows the server error and keeps the view open; only success
			// closes it.
			if(!resp.IsOk)
			{
					MessageBox.alert(resp.getErr(),1f,null);
					yield break;
			}
			
			if(type == 1){
					MessageBox.alert("已加入军团",1f,null);
			}else if(type == 2){
					MessageBox.alert("已拒绝加入军团",1f,null);
			}
			//关掉。。。
			Close(AnimatorType.None,null,true,0.2f);
			
		}
}
