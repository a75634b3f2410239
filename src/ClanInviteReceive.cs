/*
 * Lists clan invitations the player has received and handles the agree and reject choices from
 * each ClanInviteItem. Agreeing asks for confirmation and, on success, opens MyClan and tears down
 * this list and its ClanPanel. Rejecting sends the reject and reloads the list after a short
 * pause.
 */
using UnityEngine;
using System.Collections;
using SimpleJson;
using System.Collections.Generic;

public class ClanInviteReceive : ListView<ClanInvitationModel,ClanInviteItem>
{
		
		protected override string  prefab_item_path {
				get {
						return "prefab2/Clan/ClanInvitationItem";
				}
		}
		
		protected override PomeloRequest  Query (){
				
				return NetworkManager.instance.Request("player.clanHandler.inviteList", null);
		}
		
		
		public void ProcessItemAction(ClanInviteItem item, GameObject go)
		{
				// Any button not named btnAgree counts as a reject.
				if(go.name == "btnAgree")
				{
						MessageBox.confirm(string.Format("[78523a]确定要加入军团【{0}】吗？[-]",item.model.name),ok=>{
								if(ok){
									StartCoroutine(AddClan(item));
								}
						});
				}else{
						StartCoroutine(doApproval(item, false));
				}
		}
		
		
		/**
		 * 申请加入军团
		 */
		IEnumerator AddClan(ClanInviteItem item)
		{
				ShowLoading();
				
				string route = "player.clanHandler.inviteAgree";
				PomeloRequest req = NetworkManager.instance.Request(route,
						new SimpleJson.JsonObject{{"msg_id",item.model.id}});
				while(!req.IsDone) 
				{
						yield return null;
				}
				PomeloResponse resp = req.Response;
				if(!resp.IsOk)
				{
						MessageBox.alert(resp.getErr(),1f,null);
						// On failure the row's buttons come back so the player can try again.
						item.SetButton(ClanInviteItem.BtnState.Normal);
						HideLoading();
						yield break;
				}
				item.SetButton(ClanInviteItem.BtnState.None);
				HideLoading();
				// The clan change may have made ClanPanel open it already.
				if (MyClan.instance == null)
					Util.CreateView<MyClan>(string.Empty);
				Close(AnimatorType.None,null,true,0.2f);
				// Expects a ClanPanel above this list; it is destroyed right after this view
				// closes.
				Destroy(transform.GetComponentInParent<ClanPanel>().gameObject);
		}
		
		IEnumerator doApproval(ClanInviteItem item, bool agree)
		{
				ShowLoading();
				// The row shows its loading object while the request runs; with agree false the
				// route switches to inviteReject.
				item.SetButton(ClanInviteItem.BtnState.Doing);
				string route = "player.clanHandler.inviteAgree";
				if(!agree)
				{
					route = "player.clanHandler.inviteReject";
				}
				PomeloRequest req = NetworkManager.instance.Request(route,
						new SimpleJson.JsonObject{{"msg_id",item.model.id}});
				while(!req.IsDone)
				{
						yield return null;
				}
				PomeloResponse resp = req.Response;
				if(!resp.IsOk)
				{
						MessageBox.alert(resp.getErr(),1f,null);
						item.SetButton(ClanInviteItem.BtnState.Normal);
						HideLoading();
						yield break;
				}
				item.SetButton(ClanInviteItem.BtnState.None);
				HideLoading();
				// After a successful reply the list waits 0.5 seconds, then reloads from
				// inviteList.
				yield return new WaitForSeconds(0.5f);
				Reload();
		}
	
		protected override void Awake ()
		{
				base.Awake();
				// In review mode the empty-list widget is made fully transparent rather than
				// deactivated.
				if(Defines.InReview) 
				{
						Find("Container/empty",null).GetComponent<UIWidget>().alpha = 0;
				}
		}
		protected override void ShowEmptyTips ()
		{
				// Hides Container/Label before the base empty tips are shown.
				cacheTran.FindChild("Container/Label").gameObject.SetActive(false);
				base.ShowEmptyTips ();
		}
}
