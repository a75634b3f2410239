/*
 * Builds the team view from the prefab path in resources during InitController and signals
 * initialisation there with true, without overriding Start.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class TeamController : Controller
{
	public override ControllerId cid { get { return ControllerId.Team; } }

	public override string bgm
	{
		get
		{
			return "bgm/01";
		}
	}
	
	protected override string[] resources
	{
		get{ return new string[]{ "prefab2/common/teamView"}; }
	}
	
	public TeamView teamView;
	
	public override IEnumerator InitController(GameApplication pApp, ControllerId fromId)
	{
		yield return StartCoroutine (base.InitController (pApp, fromId));
		teamView = CreateObject<TeamView>("prefab2/common/teamView");
		OnInited (true);
	}
}
