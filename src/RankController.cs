/*
 * Loads the rank panel prefab synchronously after the base Start, attaches it under this
 * controller with the main UI shown, adds it to objects and signals initialisation.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using SimpleJson;

public class RankController : Controller
{
	public static JsonObject rankUp = null;

	public override ControllerId cid { get { return ControllerId.Rank; } }
	
	public override string bgm
	{
		get
		{
			return "bgm/04";
		}
	}

	protected override IEnumerator Start ()
	{
		yield return StartCoroutine (base.Start ());

		GameObject panelPrefab = Resources.Load("prefab2/fight/rankPanel") as GameObject;
			
		var rankPanel = NGUITools.AddChild(gameObject, panelPrefab);		

		app.displayMainUI (true);

		objects.Add (rankPanel);

		OnInited ();
	}
}
