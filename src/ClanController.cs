/*
 * Shows the clan screen. Players whose clan_id is above zero get the MyClan panel, and all others
 * get Clan_Panel. Either panel is added to objects before OnInited. While enabled, the controller
 * listens to player changes and calls Reload on a "clan" change. When arriving from the Fight
 * controller, it waits until MyClan reports ready before showing the clan fight.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class ClanController : Controller
{
	public override ControllerId cid { get { return ControllerId.clan; } }
	
	public override string bgm
	{
		get
		{
			return "bgm/01";
		}
	}

	Player player;

	protected override void OnEnable ()
	{
		base.OnEnable ();
		player = Player.instance ();
		player.onChange += OnPlayerChange;
	}

	protected override void OnDisable ()
	{
		base.OnDisable ();
		if (player != null) {
			player.onChange -= OnPlayerChange;
		}
	}

	void OnPlayerChange (string type, object value)
	{
		if (type == "clan") {
			Reload();
		}
	}
	
	protected override IEnumerator Start ()
	{
		yield return StartCoroutine(base.Start());
		if (Player.instance().clan_id > 0) {
			var pfb = Resources.Load("prefab2/Clan/MyClan") as GameObject;
			var clanPanel = NGUITools.AddChild(gameObject, pfb);
			app.displayMainUI(true);
			objects.Add(clanPanel);
			OnInited();
			if (from == ControllerId.Fight) {
				var myClan = clanPanel.GetComponent<MyClan>();
				while(!myClan.isReady) {
					yield return null;
				}
				myClan.ShowClanFighting();
			}
		} else {
			var pfb = Resources.Load("prefab2/Clan/Clan_Panel") as GameObject;
			var clanPanel = NGUITools.AddChild(gameObject, pfb);
			app.displayMainUI(true);
			objects.Add(clanPanel);
			OnInited();
		}
	}
}
