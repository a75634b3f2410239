/*
 * Hosts battles in the "battlefield" scene. Start hides the main UI and loads that scene, then
 * calls OnInited once Unity reports the level loaded. StartBattleFight is the public entry point;
 * it builds the skill range detector and battle UI, then runs either the PvE flow with a loading
 * screen or the PvP flow with a start panel before starting the game.
 */
using System.Collections;
using UnityEngine;
using SimpleJson;
using System.Collections.Generic;

public class FightController : Controller
{
	public override ControllerId cid { get { return ControllerId.Fight; } }
	
	public override string bgm
	{
		get
		{
			return "battle/battleNormal1";
		}
	}

	public static FightController instance;

	public BattleLoading.Type loadingType = BattleLoading.Type.Normal;
	private bool sceneLoaded;

	private void Awake ()
	{
		instance = this;
	}
	
	protected override IEnumerator Start ()
	{
		app.displayMainUI (false);
		
		// The base Start is started but not awaited, unlike the other controllers, so the scene
		// load begins at once.
		StartCoroutine (base.Start ());
		Application.LoadLevel ("battlefield");
		while (!sceneLoaded) yield return null;

		OnInited ();
	}

	void OnLevelWasLoaded ()
	{
		// Unity calls this after a level loads; it ends the wait loop in Start.
		sceneLoaded = true;
	}

	public Coroutine StartBattleFight(Defines.BattleType type, JsonObject data, BattleLoading.Type loading_style)
	{
		return StartCoroutine (doStartBattle (type, data, loading_style));
	}

	IEnumerator doStartBattle(Defines.BattleType type, JsonObject data, BattleLoading.Type loading_style)
	{
		var SkillRangeDetect = Instantiate (Resources.Load ("battlefield/PlanePrefab/SkillRangeDetect") as GameObject) as GameObject;
		SkillRangeDetect.name = "SkillRangeDetect";
		SkillRangeDetect.SetActive (true);

		var battleUIRoot = NGUITools.AddChild(gameObject, Resources.Load ("prefab2/fight/BattleUIRoot") as GameObject);
		battleUIRoot.name = "UI Root";
		objects.Add (battleUIRoot);

		var battle_main = battleUIRoot.GetComponent<BattleMain>();
		battle_main.battleType = type;
		switch(type)
		{
		// Every battle type except Battle_Type_Pvp takes this path, with the data parsed as
		// BattleFightData.
		default:
			BattleFightData fight_data = new BattleFightData(data);
			battle_main.pve_data = fight_data;
			var loading = BattleLoading.getInstance(loading_style);
			loading.Show();

			yield return battle_main.InitBattle ();

			// Only the guide loading style waits for the loading screen to finish, with skipping
			// enabled; other styles close it as soon as the battle is initialised.
			if (loading_style == BattleLoading.Type.Guide) {
				loading.SetSkipEnable(true);
				while(!loading.isEnd) yield return null;
			}
			loading.Close();
			battle_main.StartGame ();
			break;
		
		case Defines.BattleType.Battle_Type_Pvp:
			var pvp_data = new BattleFightPvpData(data);
			var start_panel = Util.CreateView<BattleStartPanel>();
			start_panel.pvpData = pvp_data;

			battle_main.pvp_data = pvp_data;
			while(!start_panel.isPause) yield return null;

			yield return battle_main.InitBattle();
			// 开始播放刷怪的动画
			start_panel.SetPause(0);
			// 等五队怪全刷完
			while(!start_panel.IsEnd) yield return null;
			start_panel.Close();

			battle_main.StartGame();
			break;
		}

		yield return null;
	}
}
