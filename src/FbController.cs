/*
 * Loads the fbPanel prefab synchronously after the base Start, shows it under this controller,
 * keeps its FbPanel component and then signals initialisation.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

/**
 * 副本地图控制器.
 */
public class FbController : Controller
{
	public override ControllerId cid { get { return ControllerId.Fb; } }
	
	public override string bgm
	{
		get
		{
			return "bgm/02";
		}
	}

	private FbPanel fbPanel;

	protected override IEnumerator Start ()
	{
		yield return StartCoroutine (base.Start ());

		app.displayMainUI (true);

		GameObject prefab = Resources.Load("prefab2/fb/fbPanel") as GameObject;
		var fbGoPanel = NGUITools.AddChild(gameObject, prefab);
		objects.Add (fbGoPanel);
		fbGoPanel.SetActive (true);
		fbPanel = fbGoPanel.GetComponent<FbPanel>();
		OnInited ();
	}
}
