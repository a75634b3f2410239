/*
 * Lists the players returned by player.brotherHandler.inviteList. When a row asks, it sends an
 * invite request with that row's pid and reports the outcome only as a message box.
 */
using UnityEngine;
using System.Collections;

public class BrotherInvitePlayerList : ListView<BasePlayerModel, BrotherInvitePlayerItem>
{
	protected override string prefab_item_path {
		get {
			return "prefab2/Clan/Group/BrotherInvitePlayerItem";
		}
	}

	protected override PomeloRequest Query ()
	{
		return NetworkManager.instance.Request("player.brotherHandler.inviteList");
	}

	public void Invite(BrotherInvitePlayerItem item)
	{
		StartCoroutine(doInvite(item));
	}

	IEnumerator doInvite(BrotherInvitePlayerItem item)
	{
		PomeloRequest req = NetworkManager.instance.Request("player.brotherHandler.invite", new SimpleJson.JsonObject()
			{
				{"tid", item.model.pid}
			});
		
		while (!req.IsDone)
		{
			yield return null;
		}
		
		PomeloResponse resp = req.Response;

		// Unlike the follow and apply coroutines, a failure here shows the server's error text for
		// one second.
		if (!resp.IsOk)
		{
			MessageBox.alert(resp.getErr(), 1f, null);
			yield break;
		}
		
		MessageBox.alert("invite success", 0.5f, null);
	}
}
