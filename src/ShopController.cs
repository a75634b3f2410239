/*
 * Shows the tavern shop panel. The resources list names its prefab, and InitController takes it
 * from prefabs by that same path, so the two strings must match. Start activates the panel, shows
 * the main UI and signals initialisation with false.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class ShopController : Controller
{
	public override ControllerId cid { get { return ControllerId.Shop; } }

	public override string bgm
	{
		get
		{
			return "bgm/06";
		}
	}

	private static string[] prefab_paths = new string[] {
		"prefab2/shop/Jiuguan_Panel"
	};
	
	protected override string[] resources
	{
		get { return prefab_paths; }
	}
	
	private GameObject enlist3d;
	private GameObject uiShop;
	
	public override IEnumerator InitController(GameApplication pApp, ControllerId fromId)
	{
		yield return StartCoroutine (base.InitController (pApp, fromId));
		uiShop = NGUITools.AddChild(gameObject, prefabs["prefab2/shop/Jiuguan_Panel"]);
		objects.Add(uiShop);
	}
	
	protected override IEnumerator Start ()
	{
		yield return StartCoroutine (base.Start());
		uiShop.SetActive(true);
		app.displayMainUI(true);
		OnInited(false);
	}
}
