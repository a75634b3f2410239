/*
 * Runs one battle scene. The initBattle coroutine chain loads the fight data, lightmaps, map, army
 * prefabs, UI references and general portraits, then places the player's team and the first
 * enemies through BattleController. After that, StartGame closes the loading screen, plays the
 * optional camera intro and starts combat. During play, BattleController events for end, clear,
 * appear, disappear and skill confirm call back into this component, which spawns later enemy
 * waves, drops bonuses, queues pullout and debut animations and, in clan battles, reports boss
 * damage through BossStatusSync. InitBattle must finish and set inited before StartGame is called,
 * or StartGame throws; when the battle ends, doBattleEnd sends the result, shows the result
 * screens and loads the "plain" scene.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using SimpleJson;
using System.Linq;

public class BattleMain : MonoBehaviour
{
	/// <summary>
	/// Set in Awake. BossStatusSync adds boss damage to mClanWarBossInjuryTotal through this
	/// static, so the most recently awoken BattleMain receives it.
	/// </summary>
	public static BattleMain instance;
	public GameObject uiRoot;
	public Player player;
	/// <summary>
	/// The single store for the battle's data. pve_data and pvp_data below are two typed views of
	/// this one field, so setting either view replaces the other.
	/// </summary>
	BattleFightBaseData mFightData = null;
	/// <summary>
	/// The getter casts with 'as', so it returns null when the stored object is not a
	/// BattleFightData.
	/// </summary>
	public BattleFightData pve_data { set { mFightData = value as BattleFightData; } get { return mFightData as BattleFightData; } }
	public BattleFightPvpData pvp_data { set { mFightData = value as BattleFightPvpData; } get { return mFightData as BattleFightPvpData; } }

	public FightStatus fight_status;
	public BattleController battleController;
	
	/// <summary>
	/// Chooses the PvE or PvP branch throughout initialisation, the end flow and scoring, so it
	/// must be set before InitBattle runs.
	/// </summary>
	public Defines.BattleType m_battleType = Defines.BattleType.Battle_Type_Pve;
	public Defines.BattleType battleType { get { return m_battleType; }	set { m_battleType = value; }}

	private GameObject mainCamera { set; get; }
	private BattleMainCamera m_battleMainCamera { set; get; }


	GameApplication app;
	FightController fightController;
	bool mShowLottery = false;
	float last_pullout_time;
	
	GameObject pulloutPrefab;
	GameObject panel0;
	
	public GameObject IconXiangKe;
	GameObject isContinueBattle;
	GameObject leaveBattle;
	GameObject popLayerObj;
	GameObject gotoNextNodeUI;

	[NonSerialized] public BattleHeads battleHeads;
	GameObject headErrTips;
	private int mClanWarBossInjuryTotal;
	public int ClanWarBossInjuryTotal { get{ return mClanWarBossInjuryTotal; } set { mClanWarBossInjuryTotal = value; } }
	
	private BattleTip warningTip { get; set; }
	private BattleTip mainBuildingBeAttackTip { get; set; }
	
	UISprite btnAutoAttack;
	UILabel conditionLabel;

	[NonSerialized] public bool isExited = false;
	[NonSerialized] public List<BattleFightBonus> bonusGot = new List<BattleFightBonus>();
	[NonSerialized] public List<BattleArmy> m_myArmys = new List<BattleArmy>(); // 全部上阵武将
	public int totalArmyCount { get; set; }
	[NonSerialized] public List<BattleBuilding> m_buildings = new List<BattleBuilding>();
    /// <summary>
    /// When true, initBattlePve places the team during init and startGame calls StartInBattle. When
    /// false, neither happens here and both are left to another caller, for example through
    /// PutMyTeamToBattle. initBattlePvp places the team whatever this flag is.
    /// </summary>
    [NonSerialized] public static bool TeamJoinBattleOnInit = true;
	
	
	/// <summary>
	/// Set when a PvE enemy leaves the field. FixedUpdate then calls chkAndSendEnemy, which clears
	/// the flag, so each loss causes at most one wave check per physics tick.
	/// </summary>
	private bool mNeedCheckAppear = false;
	[NonSerialized] public int m_reinforcementsAppearState = 0;
	
	GameObject goArmyCount;
	GameObject goTreasureBox;
	
	[NonSerialized] public List<BattleArmy> m_enemyArmysArray = new List<BattleArmy>();
	List<BattleArmy> pveEnemyAry = new List<BattleArmy>();
	
	/// <summary>
	/// Clan bosses still to fight. initFightData fills it in order, and chkAndSendEnemy dequeues
	/// one boss at a time.
	/// </summary>
	Queue<BattleFightEnemy> mBossesQueue = new Queue<BattleFightEnemy>();
	
	#region 战斗与界面相关字段
	public bool inited = false;
	bool mBattleStarted = false;
	Camera mUICamera;
	public GameObject plane;

	/// <summary>
	/// Maps a map id to lightmap texture resource paths. The position of each path in the array
	/// becomes its lightmap index in LightmapSettings. A map id with no entry, such as 3, only logs
	/// a warning and keeps the current lightmaps.
	/// </summary>
	static Dictionary<int, string[]> LightMapFiles = new Dictionary<int, string[]>
	{
		{1, new string[] { "battlefield/lightmapping/1/LightmapFar-0",
			               "battlefield/lightmapping/1/LightmapFar-1",
			               "battlefield/lightmapping/1/LightmapFar-2",
			               "battlefield/lightmapping/1/LightmapFar-3",
			               "battlefield/lightmapping/1/LightmapFar-4",
						   "battlefield/lightmapping/1/LightmapFar-5" }},
		{2, new string[] { "battlefield/lightmapping/2/LightmapFar-0",
			               "battlefield/lightmapping/2/LightmapFar-1",
			               "battlefield/lightmapping/2/LightmapFar-2",
			               "battlefield/lightmapping/2/LightmapFar-3",
			               "battlefield/lightmapping/2/LightmapFar-4",
			               "battlefield/lightmapping/2/LightmapFar-5",
			               "battlefield/lightmapping/2/LightmapFar-6",
			               "battlefield/lightmapping/2/LightmapFar-7",
			               "battlefield/lightmapping/2/LightmapFar-8",
			               "battlefield/lightmapping/2/LightmapFar-9" }},
	};
	
	/// <summary>
	/// Shows the battle-start banner and plays its sound at this object. The banner is hidden after
	/// 3 seconds through Invoke by method name, so renaming disableKaiZhan would silently stop the
	/// hide.
	/// </summary>
	public void playKaizhan()
	{
		var kaizhan = transform.FindChild("CenterContainer/kaizhanyouhua").gameObject;
		kaizhan.SetActive(true);
		SoundManager.Play3DSound("battle/battleStart", gameObject);
		Invoke("disableKaiZhan", 3);
	}
	
	public void disableKaiZhan()
	{
		var kaizhan = transform.FindChild("CenterContainer/kaizhanyouhua").gameObject;
		if (kaizhan != null)
		{
			kaizhan.SetActive(false);
		}
	}
	
	/// <summary>
	/// Loads the pullout and general-debut prefabs that doShowPullOut and ShowGeneralDebut
	/// instantiate. initBattle waits for this before placing any armies.
	/// </summary>
	IEnumerator loadFightPrefab()
	{
		ResourceRequest req = Resources.LoadAsync<GameObject>("prefab/pullout");
		yield return req;
		pulloutPrefab = req.asset as GameObject;
		
		req = Resources.LoadAsync<GameObject>("prefab/fight/GeneralsDebut");
		yield return req;		
		enemyGeneralsDebutPrefab = req.asset as GameObject;
	}
	
	/// <summary>
	/// Loads the lightmaps for the map id one by one, yielding on each request, and assigns them to
	/// LightmapSettings only after all have loaded. It then builds the map, sets up the
	/// BattleController on the map's plane, loads the three army prefabs that createArmyObject
	/// needs and subscribes to the controller's events.
	/// </summary>
	IEnumerator initFightScene() 
	{
		string[] lightmap_files;
		if (LightMapFiles.TryGetValue(mFightData.mapId, out lightmap_files))
		{
			var lightmap_count = lightmap_files.Length;
			
			if (lightmap_count > 0)
			{
				var lightMapData = new LightmapData[lightmap_count];
				ResourceRequest req = null;
				for (var i = 0; i < lightmap_count; i++)
				{
					req = Resources.LoadAsync<Texture2D>(lightmap_files[i]);
					yield return req;
					lightMapData[i] = new LightmapData();
					lightMapData[i].lightmapFar = req.asset as Texture2D;
				}
				LightmapSettings.lightmaps = lightMapData;
			}
		}
		else
		{
			Debug.LogWarning("light map not found:" + mFightData.mapId);
		}
		
		yield return StartCoroutine (CreateFightMap ());
		
		// AddMissingComponent reuses a BattleController already on the plane instead of adding a
		// second one.
		battleController = plane.AddMissingComponent<BattleController> ();
		
		if(mFightData.setting != null)
		{
			battleController.setting = mFightData.setting;
		}
		
		if (isPvEBattle ()) {
			battleController.winStars = pve_data.winStars;
		}
		
		// The injury multiplier is copied only for clan battles and only when it is positive;
		// otherwise the controller keeps the value it already had.
		if (m_battleType == Defines.BattleType.Battle_Type_Clan && pve_data.InjuryMulti > 0) {
			battleController.InjuryMulti = pve_data.InjuryMulti;
		}
		
		//Load Armys
		ResourceRequest requestRes = null;
		requestRes = Resources.LoadAsync<GameObject>("battlefield/ArmyPrefab/spear/roleSpear");
		yield return requestRes;
		pikePrefab = requestRes.asset as GameObject;
		
		requestRes = Resources.LoadAsync<GameObject>("battlefield/ArmyPrefab/horse/roleHorses");
		yield return requestRes;
		cavalryPrefab = requestRes.asset as GameObject;
		
		requestRes = Resources.LoadAsync<GameObject>("battlefield/ArmyPrefab/archer/roleArchor");
		yield return requestRes;
		archorPrefab = requestRes.asset as GameObject;
		
		yield return new WaitForSeconds(0.02f);
		
		// Runs only after all three army prefabs are assigned, because anything placed from here
		// on goes through createArmyObject.
		battleController.InitBattleElements ();
		
		// These subscriptions are removed in OnDestroy. Running initFightScene a second time on
		// the same controller would add them again, and every event would then fire twice.
		battleController.battleEndListener += OnBattleEnd;
		battleController.battleClearListener += OnBattleClear;
		battleController.battleArmyAppearListener += OnArmyAppear;
		battleController.battleArmyDisappearListener += OnArmyDisappear;
		battleController.battleComfirmSkillListener += OnConfirmSkill;
	}

	/// <summary>
	/// The battle kinds overlap: Clan also counts as PvE, so clan battles read pve_data. PvpMoni
	/// counts as PvP. A type outside all listed values is neither, and initBattle then takes the
	/// PvP path.
	/// </summary>
	public  bool isClanBattle()
	{
		return m_battleType == Defines.BattleType.Battle_Type_Clan;
	}

    public bool isPvPBattle()
    {
		return m_battleType == Defines.BattleType.Battle_Type_Pvp || m_battleType == Defines.BattleType.Battle_Type_PvpMoni;
    }
	
	public bool isPvEBattle()
	{
		return m_battleType == Defines.BattleType.Battle_Type_Pve || m_battleType == Defines.BattleType.Battle_Type_Pve_Wz || m_battleType == Defines.BattleType.Battle_Type_Clan;
	}
	
	/// <summary>
	/// Maps 2 and 3 share the desert prefab, and every other id falls back to the plain map. The
	/// map is instantiated at the origin and must have a child named "plane", because
	/// initFightScene adds the BattleController to it.
	/// </summary>
	IEnumerator CreateFightMap()
	{
		string path = string.Empty;
		switch (mFightData.mapId)
		{
		case 1:
			path = "battlefield/PlanePrefab/map_plane";
			break ;
		case 2:
			path = "battlefield/PlanePrefab/map_desert";
			break ;
		case 3:
			path = "battlefield/PlanePrefab/map_desert";
			break ;
		default:
			path = "battlefield/PlanePrefab/map_plane";
			break;
		}
		
		ResourceRequest request = Resources.LoadAsync<GameObject>(path);
		yield return request;
		GameObject map = Instantiate (request.asset, Vector3.zero, Quaternion.identity)as GameObject;
		
		plane = map.transform.FindChild ("plane").gameObject;
	}
	
	/// <summary>
	/// Keeps four things in step: the local flag, the controller's player AI, the global Defines
	/// flag (which Awake and initUI read on the next battle) and the button sprite.
	/// battleController and btnAutoAttack must already exist, so this works only after
	/// initFightScene and initUI.
	/// </summary>
	public void setAutoAttack( bool auto ) {
		isAutoAttack = auto;
		battleController.ApplyPlayerAI(auto);
		Defines.isPlayerAiApply = auto;

		btnAutoAttack.spriteName =  auto? "btn_autoak_02": "btn_autoak_01";
	}
	
	void toggleAutoAttack( GameObject go = null ) {
		setAutoAttack( !isAutoAttack );
	}
	
	/// <summary>
	/// For PvE battles it creates a fresh FightStatus and sets the remaining-army counter to the
	/// total. For clan battles the boss queue starts at the current boss. For example, with 5
	/// bosses and currentBoss.index 2, GetRange(2, 3) queues bosses 2, 3 and 4, which assumes each
	/// index equals the boss's position in the list.
	/// </summary>
	IEnumerator initFightData()
	{
		if (isPvEBattle ()) {
			fight_status = new FightStatus();
			totalArmyCount = pve_data.TotalArmyCount;
			armyLeftCount = totalArmyCount;
		}
		if (m_battleType == Defines.BattleType.Battle_Type_Clan)
		{
			int bosses_count = pve_data.bosses.Count;
			if(bosses_count > 0)
			{
				if(pve_data.currentBoss != null)
				{
					var current_idx = pve_data.currentBoss.index;
					mBossesQueue = new Queue<BattleFightEnemy>(pve_data.bosses.GetRange(current_idx, bosses_count - current_idx));
				}
				else
				{
					mBossesQueue = new Queue<BattleFightEnemy>(pve_data.bosses);
				}
			}
		}

		yield return null;
	}
	int armyLeftCount = 0;

	
	/// <summary>
	/// Indexes pve_data.levels with the current level id. It is only usable in PvE, because
	/// fight_status is created only there.
	/// </summary>
	public BattleFightStage currStage { get { return pve_data.levels [fight_status.currLevelId];} }

	/// <summary>
	/// mGeneralTeam holds the same List instance as pve_data.team, so adding the support general
	/// here also grows pve_data.team. chkAndSendSupportArmy later compares against that count.
	/// </summary>
	void initBattlePve ()
	{
		mGeneralTeam = pve_data.team;

		int currLv = fight_status.currLevelId;
		int currStage = fight_status.currStageId;
		int currEnemyIdx = fight_status.currAppearIndex;
		BattleFightStage stage = pve_data.levels [currLv];
		Dictionary<int,BattleArmyStatus> Teamstatus = fight_status.teamStatus;
		GeneralModel support = pve_data.supportGeneral;
		if (support != null) {
			mGeneralTeam.Add (support);
		}

		if (TeamJoinBattleOnInit) {
			PutMyTeamToBattle ();
		}
		
		//显示场上敌人
		chkAndSendEnemy (true);
		
		m_battleMainCamera.moveToPos = stage.cameraPosition;
		
		battleController.timeLimit = pve_data.time;
		battleController.timeRemain = pve_data.time;
		battleController.winCondition = stage.winCondition;
	}

	/// <summary>
	/// In PvP the generals are placed in team order on pvp_data.teamPosition. In PvE each general's
	/// own position value indexes currStage.teamInitPosition. myArmys is replaced on every call,
	/// while myArmysOnBattle and myTeamArmy are appended to. show_debut plays the debut of the
	/// first army, so the team must not be empty when it is set.
	/// </summary>
	public void PutMyTeamToBattle(bool show_debut = false)
	{
		if(isPvPBattle()) {
            myArmys = createArmys(mGeneralTeam, pvp_data.teamPosition, global::BattleObject.ObjectSide.Object_Side_Self);
		} else {
            myArmys = createArmys(mGeneralTeam, currStage.teamInitPosition, global::BattleObject.ObjectSide.Object_Side_Self, true);
		}
		
		initArmyToBattle(myArmys);

		myArmysOnBattle.AddRange (myArmys);

		myTeamArmy.AddRange (myArmys);
		
		if(show_debut)
		{
			StartCoroutine(ShowGeneralDebut(myArmys[0]));
		}
	}
	
	/// <summary>
	/// Adds one general during the fight. Only self-side armies go into the tracking lists that
	/// ContinueFight revives from.
	/// </summary>
	public BattleArmy PutGeneralToBattle(GeneralModel gen, Vector2 pos, global::BattleObject.ObjectSide side = global::BattleObject.ObjectSide.Object_Side_Self)
	{
		var army = CreateArmy(gen, pos, side);
		army.Prepare();
		battleController.putArmyToBattle(army, army.initPosition);
		
		if(side == global::BattleObject.ObjectSide.Object_Side_Self)
		{
			myArmysOnBattle.Add(army);
			myTeamArmy.Add(army);
		}
		
		return army;
	}
	
	/// <summary>
	/// Places the player's team, then the enemies in list order on enemiesPosotion with
	/// enemyPropertyAdd applied. The win condition is fixed to killing all enemies.
	/// </summary>
	void initBattlePvp ()
	{
		mGeneralTeam = pvp_data.team;
		
		PutMyTeamToBattle ();
		
		enemyArmys = createArmys (pvp_data.enemies, pvp_data.enemiesPosotion, global::BattleObject.ObjectSide.Object_Side_Enemy, false, pvp_data.enemyPropertyAdd);
		
		initArmyToBattle (enemyArmys);
		
		
		battleController.timeLimit = pvp_data.time;
		battleController.timeRemain = pvp_data.time;
		battleController.winCondition = global::BattleController.WinCondition.Win_Condition_KillAllEnermy;
		
		m_battleMainCamera.moveToPos = pvp_data.cameraPosition;
	}
	
	/// <summary>
	/// index either counts up with the team order or, when use_gen_pos is set, is replaced by each
	/// general's position before the lookup. For example, positions 2 then 0 place the armies at
	/// position[2] and position[0]. The position list must cover every index used, or the indexer
	/// throws.
	/// </summary>
	List<BattleArmy> createArmys(List<GeneralModel> team, List<Vector2> position, global::BattleObject.ObjectSide side, bool use_gen_pos = false, float property_add = 1f)
	{
		var armys = new List<BattleArmy>();
		int index = 0;
		team.ForEach(g => {
			if (use_gen_pos) {
				index = g.position;
			}
			var army = CreateArmy(g, position[index], side, property_add);
			armys.Add(army);
			index ++;
		});
		return armys;
	}
	
	/// <summary>
	/// Builds the army from its type's prefab, links the general and its start position and
	/// initialises its side and property multiplier. The object is returned still inactive, as
	/// createArmyObject leaves it.
	/// </summary>
	BattleArmy CreateArmy(GeneralModel gen, Vector2 pos, global::BattleObject.ObjectSide side, float property_add = 1f)
	{
		var go = createArmyObject(BattleArmy.ArmyTypeByNumber((int)gen.armyType), pos, null);
		var army = go.GetComponent<BattleArmy>();
		army.generalModel = gen;
		army.initPosition = pos;
		army.InitArmy(side, property_add);
		return army;
	}
	
	/// <summary>
	/// Prepares each army, then hands it to the controller at its stored initPosition.
	/// </summary>
	void initArmyToBattle(List<BattleArmy> armys)
	{
		armys.ForEach(army => {
			army.Prepare();
			battleController.putArmyToBattle(army, army.initPosition);
		});
	}
	
	/// <summary>
	/// Sends the support general at most once, because hasSupportAppear is set. It happens only
	/// when the enemies on the controller's list number fewer than pve_data.team and a support
	/// general exists. The support army goes to the last team start position of the current stage.
	/// </summary>
	void chkAndSendSupportArmy(BattleArmy army)
	{
		if (battleController.enemyArmys.Count < pve_data.team.Count && pve_data.supportGeneral != null && !fight_status.hasSupportAppear)
		{
			var supportArmy = myArmys.Find(am => am.isSupportArmy);
			if (supportArmy != null)
			{
				battleHeads.Remove(army);
				myArmysOnBattle.Remove(army);
			}
			var positions = currStage.teamInitPosition;
			battleController.putArmyToBattle(supportArmy, positions[positions.Count - 1]);
			fight_status.hasSupportAppear = true;
		}
	}
	
	/// <summary>
	/// Walks the current stage's enemy list in order. currAppearIndex records the last enemy
	/// spawned, so later calls begin one past it: with index 2, the loop starts at 3 unless onInit
	/// is set. Each enemy's appear value is a threshold, and the loop stops at the first enemy
	/// whose value is below the controller's current enemyCountOnBattle.
	/// </summary>
	void chkAndSendEnemy(bool onInit = false)
	{
		GameObject goArmy;
		BattleArmy tmpArmy;
		mNeedCheckAppear = false;
		
		var enemies = currStage.enemies;
		int appearIndex = fight_status.currAppearIndex;
		int count = enemies.Count;
		for (int i = onInit ? appearIndex : appearIndex + 1; i < count; i++)
		{
			var enemy = enemies[i];
			if (battleController.enemyCountOnBattle > enemy.appear)
			{
				break;
			}
			goArmy = createArmyObject(enemy.ArmyType, Vector3.zero, enemy.bossPrefab);
			tmpArmy = goArmy.GetComponent<BattleArmy>();
			tmpArmy.InitArmy(enemy, (BattleArmyStatus)null);
			tmpArmy.id = BattleObject.nextObjectId;
			battleController.putArmyToBattle(tmpArmy, enemy.position);
			fight_status.currAppearIndex = i;
		}
		
		// Clan bosses are fought one at a time. A boss is spawned on init, or once the controller
		// reports no bosses left. Only bosses spawned after init get a debut animation.
		if (mBossesQueue.Count > 0 && (onInit || battleController.Bosses.Count == 0))
		{
			var bossEnemy = mBossesQueue.Dequeue();
			goArmy = createArmyObject(bossEnemy.ArmyType, Vector3.zero, bossEnemy.bossPrefab);
			tmpArmy = goArmy.GetComponent<BattleArmy>();
			tmpArmy.InitArmy(bossEnemy, (BattleArmyStatus)null);
			tmpArmy.id = BattleObject.nextObjectId;
			battleController.putArmyToBattle(tmpArmy, bossEnemy.position);
			
			// Each new boss gets a fresh sync object carrying the player id and war id, which
			// ReportInjury uses to sign its damage reports.
			bossSync = new BossStatusSync(tmpArmy);
			bossSync.pid = player.pid;
			if (pve_data != null)
			{
				bossSync.warId = pve_data.warId;
			}
			
			if (!onInit)
			{
				StartCoroutine(ShowGeneralDebut(tmpArmy));
			}
		}
		
		// Friendly stage units are spawned only on init and get no battle head.
		if (onInit && currStage.friends.Count > 0)
		{
			currStage.friends.ForEach(f => {
				goArmy = createArmyObject(f.ArmyType, Vector3.zero, null);
				tmpArmy = goArmy.GetComponent<BattleArmy>();
				tmpArmy.isShowBattleHead = false;
				tmpArmy.InitArmy(f, (BattleArmyStatus)null);
				tmpArmy.id = BattleObject.nextObjectId;
				battleController.putArmyToBattle(tmpArmy, f.position);
			});
		}
	}
	
	/// <summary>
	/// Caches every UI node by path. Each path must exist, or FindChild returns null and the
	/// .gameObject access throws. It relies on panelTop, panelTop5 and fightUIPanel set in Start,
	/// and on battleController from initFightScene, which it subscribes to. The yields spread the
	/// work over several frames.
	/// </summary>
	IEnumerator initUI()
	{
		leaveBattle = panelTop5.FindChild ("LeaveBattle").gameObject;
		isContinueBattle = panelTop5.FindChild ("isContinueBattle").gameObject;
		popLayerObj = panelTop5.FindChild ("popLayer").gameObject;
		UIEventListener.Get(popLayerObj.transform.FindChild("Btn1").gameObject).onClick = popLayerBtnOnClick;
		
		gotoNextNodeUI = panelTop5.FindChild ("gotoNextNodeUI").gameObject;
		var nextNodeListener = UIEventListener.Get (gotoNextNodeUI);
		nextNodeListener.onClick = nextNodeBtnClicked;
		nextNodeListener.onDrag = nextNodeBtnClicked;
		gotoNextNodeUI.SetActive (false);
		
		m_TimeLabel = fightUIPanel.FindChild ("TimeSprite/TimeLabel").GetComponent<UILabel> ();
		TimeSprite = fightUIPanel.FindChild ("TimeSprite");
		goArmyCount = fightUIPanel.FindChild ("ArmyCount").gameObject;
		goTreasureBox = fightUIPanel.FindChild ("TreasureBox").gameObject;
		
		finger = panelTop5.FindChild ("GuideContainer/finger").gameObject;
		guideContainer = panelTop5.FindChild ("GuideContainer").gameObject;
		tipSprite = guideContainer.transform.FindChild ("tipSprite").gameObject;
		
		yield return null;
		
		skill_display = panelTop.FindChild ("skill_display").gameObject;
		Transcript_PVE = panelTop.FindChild ("Transcript_PVE").gameObject;
		Transcript_PVP = panelTop.FindChild ("Transcript_PVP").gameObject;
		Transcript_Activity = panelTop.FindChild ("Transcript_Activity").gameObject;
		Transcript_ClanWar = panelTop.FindChild ("Transcript_ClanWar").gameObject;
		
		battleHeads = fightUIPanel.FindChild ("heads").GetComponent<BattleHeads> ();
		headErrTips = battleHeads.transform.FindChild ("errTips").gameObject;
		
		if (isPvEBattle ()) {
			goArmyCount.SetActive (true);
			goTreasureBox.SetActive (true);
		}
		
		conditionLabel = transform.FindChild ("FightUIPanel/VictoryConditions/Label").GetComponent<UILabel> ();
		setConditionLabel ();
		
		btnPause = transform.FindChild ("FightUIPanel/pause");
		UIEventListener.Get (btnPause.gameObject).onClick += PauseGame;
		
		battleController.onStateChange += OnGameStateChange;
		
		// The pause screen's return button resumes the battle by switching back to the in-battle
		// state.
		UIEventListener.Get (battlePauseUI.FindChild ("return").gameObject).onClick += go => {
			if (battleController != null) {
				battleController.changeState (global::BattleController.BattleState.Battle_InBattle);
			}
		};
		
		// The end button records a give-up loss and returns the controller to the in-battle state,
		// so the result set here is then taken up by the controller.
		UIEventListener.Get (battlePauseUI.FindChild ("end").gameObject).onClick += go => {
			battlePauseUI.gameObject.SetActive (false);
			battleController.result = global::BattleController.BattleResult.Battle_Result_LoseWithGiveUp;
			changeStateInBattle ();
		};
		
		btnAutoAttack = transform.FindChild ("FightUIPanel/auto").GetComponent<UISprite> ();
		UIEventListener.Get (btnAutoAttack.gameObject).onClick += toggleAutoAttack;
		// Applies the stored auto-attack preference, which Awake may have restored from
		// PlayerPrefs.
		setAutoAttack (Defines.isPlayerAiApply);
		
		setConditionLabel ();
		UpdateKillCount ();
		
		yield return null;
		
		ResourceRequest req = Resources.LoadAsync<GameObject>("prefab2/fight/BackAttackTips");
		yield return req;
		prefabBackAttack = req.asset as GameObject;
	}
	#endregion

	/// <summary>
	/// Looks up a portrait cached by loadGeneralTexture under the key "pic_type"; for example, pic
	/// "g12" with type "up" gives "g12_up". It returns null while the texture has not arrived,
	/// because loadTextureResources is not awaited.
	/// </summary>
	public Texture2D getTexture(string picId, string type)
	{
		var key = getGeneralTextureKey(picId, type);
		if(textures.ContainsKey(key))
		{
			return textures[key];
		}
		return null;
	}
	
	public Texture2D getTexture(GeneralModel gen, string type)
	{
		return getTexture(gen.pic, type);
	}

	string getGeneralTextureKey(string picId, string type)
	{
		return picId + "_" + type;
	}

	GameObject mBackAttackTipInstance;
	
	/// <summary>
	/// Type 1 is the back-attack counter and type 2 the bonus-drop tip. An existing tip is replaced
	/// when it is type 1 or the new one is type 2, so a type-2 tip still showing blocks new type-1
	/// tips. For type 1, a count of 1 hides the label, and a count of 3 shows "x 3". Each tip
	/// destroys itself after 3 seconds.
	/// </summary>
	public void ShowBackAttackTip(int count, int type = 1)
	{
		if (mBackAttackTipInstance != null)
		{
			if(mBackAttackTipInstance.GetComponent<Animator>().GetInteger("type") == 1 || type == 2)
			{
				NGUITools.Destroy(mBackAttackTipInstance);
			}
			else
			{
				return ;
			}
		}
		
		var parent = panelTop.gameObject.gameObject;
		mBackAttackTipInstance = NGUITools.AddChild(parent, prefabBackAttack);
		var tran = mBackAttackTipInstance.transform;
		mBackAttackTipInstance.GetComponent<Animator>().SetInteger("type", type);
		mBackAttackTipInstance.GetComponent<UIRect>().SetAnchor(parent);
		if(type == 1)
		{
			var label = tran.Find<UILabel>("Label");
			if(count == 1)
			{
				label.gameObject.SetActive(false);
			}
			else
			{
				label.text = string.Format("x {0}", count);
				label.gameObject.SetActive(true);
			}
		}

		mBackAttackTipInstance.SetActive(true);
		Destroy(mBackAttackTipInstance, 3);
	}

	/// <summary>
	/// Collects every general the battle can show. In PvE that is the team, enemies with a general
	/// from all levels, the support general and, in clan battles, the bosses. In PvP it is both
	/// teams. It then loads the "small" and "up" portraits one after another. A general listed
	/// twice is loaded twice, and the second texture overwrites the same cache key.
	/// </summary>
	IEnumerator loadTextureResources()
	{
		var allGenerals = new List<GeneralModel>();

		if (isPvEBattle ()) {

			pve_data.team.ForEach (gen => {allGenerals.Add(gen);});
			
			pve_data.levels.ForEach (stage => 
			                         {
				
				                         stage.enemies.ForEach (e => {
					                         if (e.general != null) {
						                         allGenerals.Add(e.general);
					                         }
				                         });
			                         }
			                         );
			
			if (pve_data.supportGeneral != null) {
				allGenerals.Add (pve_data.supportGeneral);
			}
			
			if (m_battleType == Defines.BattleType.Battle_Type_Clan) {
				pve_data.bosses.ForEach (boss => {
					if (boss.general != null) {
						allGenerals.Add (boss.general);
					}
				}
				);
			}
		} else {
			allGenerals.AddRange(pvp_data.team);
			allGenerals.AddRange(pvp_data.enemies);
		}
		
		int countToLoaded = allGenerals.Count;
		
		int countLoaded = 0;
		
		foreach (GeneralModel gen in allGenerals) {
			yield return StartCoroutine (loadGeneralTexture (gen, "small"));
			yield return StartCoroutine (loadGeneralTexture (gen, "up"));
			countLoaded ++;
		}
		
		yield return null;
	}

	/// <summary>
	/// Waits until GeneralTextureManager runs the callback. The wait ends even when the texture is
	/// null or this component has been destroyed; in those cases nothing is cached.
	/// </summary>
	IEnumerator loadGeneralTexture(GeneralModel gen, string type)
	{
		bool isDone = false;
		
		GeneralTextureManager.getTexture(gen, type, tex => 
		{
			isDone = true;
			if (this == null || tex == null)
			{
				return ;
			}
			
			string key = getGeneralTextureKey(gen.pic, type);
			if(!textures.ContainsKey(key))
			{
				textures.Add (key, tex);
			}
			else 
			{
				textures[key] = tex;
			}
			isDone= true;
		});
		
		do
		{
			yield return null;
		}
		while (isDone == false);
	}
	
	/// <summary>
	/// Returns the coroutine so a caller can yield until initialisation has finished.
	/// </summary>
	public Coroutine InitBattle()
	{
		return StartCoroutine (initBattle());
	}
	
	BattleLoading battleLoading;
	
	void SetInitProgress(float val)
	{
		if (battleLoading != null) 
		{
			battleLoading.progressValue = val;
		}
	}
	
	/// <summary>
	/// The order matters. The scene step creates battleController and loads the army prefabs that
	/// UI setup and army placement need, and loadFightPrefab supplies the debut and pullout
	/// prefabs. Progress goes 0.1 after data, 0.5 after scene, 0.7 after UI, 0.9 after prefabs and
	/// 1 after placement. Texture loading runs alongside without being awaited.
	/// </summary>
	IEnumerator initBattle()
	{
		battleLoading = BattleLoading.instance;
		
		
		yield return StartCoroutine(initFightData());
		
		SetInitProgress(0.1f);
		
		StartCoroutine (loadTextureResources ());
		
		yield return StartCoroutine (initFightScene ());
		
		SetInitProgress(0.5f);
		
		yield return StartCoroutine (initUI ());
		
		SetInitProgress(0.7f);
		
		yield return StartCoroutine (loadFightPrefab ());
		
		SetInitProgress(0.9f);
		
		if (isPvEBattle()) {
			initBattlePve ();
		} else {
			initBattlePvp();
		}	
		
		SetInitProgress(1f);
		
		// config/win_star maps a star condition id, as a string, to its text. Each entry of
		// winStars fills star1, star2 and so on in order; for example, winStars [4, 7] puts the
		// texts for "4" and "7" into star1 and star2. PvP hides all three star rows and shows the
		// pvpWin row instead.
		if (isPvEBattle ()) {
			var stars = Util.loadJson<JsonObject> ("config/win_star");
			
			var winStars = pve_data.winStars;
			var gotStars = battleController.gotStars;
			int i = 1;
			var isTrue = false;
			var obj = battlePauseUI.transform.FindChild ("winStar").gameObject;
			winStars.ForEach (star => {
				string txt = stars [star.ToString ()].ToString ();
				obj.transform.FindChild ("star" + i + "/Label").GetComponent<UILabel> ().text = txt;
				i ++;
			});
		} else {
			var obj = battlePauseUI.transform.FindChild ("winStar").gameObject;
			obj.transform.FindChild ("star1").gameObject.SetActive (false);
			obj.transform.FindChild ("star2").gameObject.SetActive (false);
			obj.transform.FindChild ("star3").gameObject.SetActive (false);
			obj.transform.FindChild ("pvpWin").gameObject.SetActive (true);
		}
		inited = true;		
	}

	/// <summary>
	/// Throws unless initBattle has completed, because startGame needs the UI, controller and
	/// armies it creates.
	/// </summary>
	public Coroutine StartGame()
	{
		if(inited == false)
		{
			throw new Exception("battle not init");
		}
		
		return StartCoroutine(startGame());
	}
	
	/// <summary>
	/// Waits for the loading screen to report its end, then closes it. showCameraIntro is static:
	/// when it is false, the intro is skipped for this battle only and the flag is set back to
	/// true, so the next battle plays it again.
	/// </summary>
	IEnumerator startGame () 
	{
		if(battleLoading != null)
		{
			battleLoading.setText("正在派遣武将...");
		}

		if (hasError)
		{
			yield break;
		}

		if(battleLoading != null)
		{
			while(battleLoading.isEnd == false)
			{
				yield return null;
			}
		}
		
		if(battleLoading != null)
		{
			battleLoading.setText("正在进入战场...");
			
		}
		
		
		if(battleLoading != null)
		{
			battleLoading.Close ();
		}
		
		
		// The camera animator plays intro 2 for PvP and intro 1 otherwise. After BattleMainCamera
		// reports that the opening has finished, the camera moves over 5 time units; when the
		// intro is skipped, it moves with 0.
		if(showCameraIntro)
		{
			var mainCameraAnimator = mainCamera.GetComponent<Animator>();
			mainCameraAnimator.SetInteger("type", isPvPBattle() ? 2 : 1);
			mainCameraAnimator.enabled = true;
			while(!m_battleMainCamera.endOpenAnimator)
			{
				yield return null;
			}
			m_battleMainCamera.moveTo(5);
		}
		else
		{
			showCameraIntro = true;
			m_battleMainCamera.moveTo(0);
		}
		
		displayUI(true);

		if (TeamJoinBattleOnInit) {
			battleController.StartInBattle();
		}

		// Clan war commands from the server, such as other players' boss hits, are received from
		// this point on.
		player.clanWarCmdNofity += ReceiveClanWarCmd;

		mBattleStarted = true;
	}
	
	/// <summary>
	/// Only command type 1, a boss injury, has an effect; type 2 and any other type are ignored.
	/// </summary>
	private void ReceiveClanWarCmd(ClanWarCmd cmd)
	{
		switch(cmd.type)
		{
		case 1:
			PerformBossInjuryCmd(cmd);
			break;
		case 2:
			break;
		}
	}
	
	/// <summary>
	/// The command carries, at positions 1 to 4, the boss index, the boss's HP, the injury dealt
	/// and the attacker's name. It applies only when the synced boss is alive and its index
	/// matches. Floating injury text is shown only for other players' hits, and the boss's HP is
	/// then set to the server value.
	/// </summary>
	private void PerformBossInjuryCmd(ClanWarCmd cmd)
	{
		var boss_idx = Util.GetInt(cmd[1]);
		var hp = Util.GetInt(cmd[2]);
		var injury = Util.GetInt(cmd[3]);
		var name = Util.GetString (cmd[4]);
		if(bossSync != null)
		{
			var boss = bossSync.army;
			if(boss != null && boss.isAlive && boss.battleFightEnemy != null && boss.battleFightEnemy.index == boss_idx)
			{
				if(!player.name.Equals(name))
				{
					bossSync.army.GetComponent<UIBattleArmy>().ShowInjuryText( injury, name);
				}
				bossSync.SyncHP( hp );
			}
		}
	}
	



	/// <summary>
	/// The pointer appears only while auto-attack is off.
	/// </summary>
	void ShowAutoAttackGuide()
	{
		if(!Defines.isPlayerAiApply)
		{
			GuidePointer.Create( btnAutoAttack.transform, GuidePointer.Direction.Right, "自动战斗开启\n点击切换");
		}
	}
	//返回是否还有敌人
	public bool  hasMoreEnemy ()
	{
		// True while the current appear index is below the stage's last enemy. For example, with 4
		// enemies and index 3, the check 3 < 3 fails. In clan battles, bosses left in the queue
		// also count as more enemies; PvP always returns false.
		if (isPvPBattle ())
			return false;
		
		var stage = pve_data.levels [fight_status.currLevelId];

		bool ret = fight_status.currAppearIndex < stage.enemies.Count - 1;

		if(!ret && m_battleType == Defines.BattleType.Battle_Type_Clan && mBossesQueue.Count > 0)
		{
			ret = true;
		}

		return ret;
	}
	
	/// <summary>
	/// True when another level follows the current one; for example, with 3 levels and currLevelId
	/// 1, 3 &gt; 2 holds.
	/// </summary>
	public bool hasNextLevel()
	{
		if (isPvPBattle ())
			return false;
		
		return pve_data.levels.Count > (fight_status.currLevelId + 1);
	}
	
	/// <summary>
	/// Polls every half second until no pullout or debut animation is running, then shows the
	/// next-node button. If the player has not pressed it after 1.5 seconds, it advances
	/// automatically.
	/// </summary>
	IEnumerator setNextNodeUIActive()
	{
		while (hasPullout || enemyGeneralsDebutRuning) {
			yield return new WaitForSeconds(0.5f);
		}
		gotoNextNodeUI.SetActive (true);

		yield return new WaitForSeconds (1.5f);
		nextNodeBtnClicked (null);
	}
	
	/// <summary>
	/// This overload receives drag events, so dragging the button also advances.
	/// </summary>
	public void nextNodeBtnClicked(GameObject btn, Vector2 delta)
	{
		nextNodeBtnClicked (btn);
	}
	
	/// <summary>
	/// The activeSelf guard means only the first of a click, a drag or the automatic call starts
	/// the transition each time the button is shown.
	/// </summary>
	public void nextNodeBtnClicked(GameObject btn)
	{
		if (gotoNextNodeUI.activeSelf) 
		{
			gotoNextNodeUI.SetActive(false);
			battleController.changeState(global::BattleController.BattleState.Battle_ToNext);
			
			StartCoroutine(nextNodeBtnClickedExc());
		
		}
	}
	
	IEnumerator nextNodeBtnClickedExc()
	{
		yield return new WaitForSeconds(0.5f);
		StartCoroutine (ToNextNode ());
	}
	
	/// <summary>
	/// Clears the enemies, moves to the next level with the stage and appear index reset to 0, and
	/// spawns that level's first enemies before the team moves. Each own army walks at speed 0.6 to
	/// its general's position in the new stage. Speeds are restored by list index once every army
	/// has arrived, so myArmys must keep the same order until then.
	/// </summary>
	IEnumerator ToNextNode()
	{
		battleController.clearEnemy ();
		fight_status.currLevelId++;
		fight_status.currStageId = 0;
		fight_status.currAppearIndex = 0;
		
		chkAndSendEnemy (true);
		
		var stage = currStage;
		
		var toPostion = stage.teamInitPosition;
		
		int posIndex = 0;
		var oldSpeed = new List<float>();
	
		battleController.result = global::BattleController.BattleResult.Battle_Result_None;

		battleController.myArmys.ForEach (army =>
		                                  {
			army.SetTargetPos (toPostion[army.generalModel.position]);
			army.m_line.enabled = false;
			oldSpeed.Add (army.armySpeed);
			army.armySpeed = 0.6f;
			posIndex ++;
		});
		
		m_battleMainCamera.moveToPos = stage.cameraPosition;
		// The camera takes 6 time units when the battle has exactly two levels and 2 otherwise.
		m_battleMainCamera.moveTo(getMainCameraTime());
		
		while (!myArmyReachPos () )
		{
			yield return null;
		}

		var l =  battleController.myArmys.Count;
		for(var i = 0; i < l; i ++)
		{
			battleController.myArmys[i].armySpeed = oldSpeed[i];
			battleController.myArmys[i].m_line.enabled = true;
		}
		
		battleController.winCondition = stage.winCondition;
		
		setConditionLabel ();
		
		// The 2-second pause lets the new win condition be read before the fight resumes.
		yield return new WaitForSeconds (2);
		battleController.changeState (global::BattleController.BattleState.Battle_InBattle);
		
	}
	
	float getMainCameraTime()
	{
		return pve_data.levels.Count == 2 ? 6.0f : 2.0f;
	}
	/// <summary>
	/// PvE shows the current stage's condition text; PvP always shows the kill-all text.
	/// </summary>
	void setConditionLabel()
	{
		string conditionTxt = string.Empty;
		
		if (isPvEBattle ()) {
			conditionTxt = currStage.winConditionTxt;
		} else {
			conditionTxt = "击败所有敌人";
		}
		
		conditionLabel.text = conditionTxt;
	}

	/// <summary>
	/// True when no army's target differs from its current position, and also true when the
	/// controller has no armies.
	/// </summary>
	bool myArmyReachPos()
	{
		return battleController.myArmys.Exists(army => army.targetDistination != army.pos) == false;
	}
	
	/// <summary>
	/// Projects the world point into viewport space and accepts only points strictly inside 0 to 1
	/// on both axes.
	/// </summary>
	public bool isPosInScreen(Vector3 thePos)
	{
		var theViewPort = mainCamera.camera.WorldToViewportPoint (thePos);
		return theViewPort.x > 0 && theViewPort.x < 1 && theViewPort.y > 0 && theViewPort.y < 1;
	}

	public Vector3 getCenterPos()
	{
		return m_battleMainCamera.m_centerFieldPos;
	}

	/// <summary>
	/// A network stop pauses the battle if the controller exists.
	/// </summary>
	void OnNetworkStoped()
	{
		Debug.LogError ("stoped");
		if (battleController != null) {
			Debug.LogError("stoped 1");
			battleController.changeState (global::BattleController.BattleState.Battle_Pause);
		}
	}

	void OnNetworkStateChange(JsonObject msg)
	{
	}
	
	/// <summary>
	/// Disables the NGUI panels without deactivating their objects, and applies the same setting to
	/// the application's main UI.
	/// </summary>
	public void displayUI(bool display)
	{
		panel0.GetComponent<UIPanel> ().enabled = display;
		panelTop.GetComponent<UIPanel> ().enabled = display;
		fightUIPanel.GetComponent<UIPanel> ().enabled = display;
		app.displayMainUI (display);
	}
	
	/// <summary>
	/// Clones the ArmyFollowContainer template found under this object's "prefabs" child into
	/// Panel_0.
	/// </summary>
	public GameObject createArmyFollowContainer(BattleObject bo)
	{
		var gameObject = NGUITools.AddChild (panel0, transform.Find ("prefabs/ArmyFollowContainer").gameObject);
		return gameObject;
	}
	
	
	/// <summary>
	/// Uses the army's imageId when it has no general model. isMax is only reported in the error
	/// log when the texture is missing.
	/// </summary>
	void resetOnBattle2dSprite(BattleArmy _army, Transform tran, string type, float scale = 1.0f)
	{
		string pic;
		var isMax = false;
		if(_army.generalModel == null)
		{
			pic = _army.imageId;
		}
		else
		{
			pic = _army.generalModel.pic;
			isMax = _army.generalModel.isMaxLevel(false);
		}
		
		var tex = getTexture(pic, type);
		if(tex != null)
		{
			var tui = tran.GetComponent<UITexture>();
			tui.mainTexture = tex;
		}
		else
		{
			Debug.LogError ("texture not found:" + pic + " " + type + " " + isMax);
		}
	}
	
	#region MonoBehaviour methods
	
	/// <summary>
	/// Requires a scene object named "Main Camera" with a BattleMainCamera component. The
	/// auto-attack preference is restored from PlayerPrefs only once the player has finished the
	/// guide; before that, the current Defines value is kept.
	/// </summary>
	void Awake() {
		BattleMain.instance = this;
		app = GameApplication.instance;
		fightController = FightController.instance;
		uiRoot = gameObject;
		player = Player.instance();
		
		mainCamera = GameObject.Find ("Main Camera");
		m_battleMainCamera = mainCamera.GetComponent<BattleMainCamera>();

        mUICamera = NGUITools.FindCameraForLayer(gameObject.layer);
		if (player.HasOverGuide) {
			Defines.isPlayerAiApply = PlayerPrefs.GetInt(Defines.GetPrefKey(Defines.PlayerPrefType.AiAutoAttack)) == 1; 
		}
	}
	
	public Transform panelTop;
	Transform panelTop5;
	Transform fightUIPanel;
	Transform battlePauseUI;
	
	[NonSerialized] public UILabel m_TimeLabel;
	
	Transform btnPause;

	public GameObject fightPanel;
	public GameObject BonusSprite;
	public UILabel labelBonusCount;    
	public UILabel labelArmyCount;	
	public GameObject roundSprite;
	public GameObject prefabBackAttack;
	
	/// <summary>
	/// Caches the panels, blood-tip pools and blood-tip templates, then hides all battle UI until
	/// startGame shows it. initUI and getBloodTips rely on these references being set here.
	/// </summary>
	void Start () {
		panel0 = transform.FindChild ("Panel_0").gameObject;
		panelTop = transform.FindChild ("Panel_Top");
		panelTop5 = transform.FindChild ("Panel_top_5");
		fightUIPanel = transform.FindChild ("FightUIPanel");
		battlePauseUI = panelTop.FindChild ("BattlePauseUI");
		
		blueBloodTipsPool = transform.FindChild ("BloodTipsPool/blue");
		redBloodTipsPool = transform.FindChild ("BloodTipsPool/red");
		greenBloodTipsPool = transform.FindChild ("BloodTipsPool/green");
		
		pfRedBloodTips = getPrefab ("BloodTipsRed");
		pfBlueBloodTips = getPrefab ("BloodTips");
		pfGreenBloodTips = getPrefab ("BloodTipsGreen");
		
		displayUI (false);
	}
	
	/// <summary>
	/// Pausing is allowed only from the in-battle state.
	/// </summary>
	void PauseGame(GameObject go)
	{
		if (battleController.battleState == global::BattleController.BattleState.Battle_InBattle)
		{
			battleController.changeState(global::BattleController.BattleState.Battle_Pause);
		}
	}

	/// <summary>
	/// On pause it shows the pause screen with a random tip from config/tips_inBattle, read as a
	/// list indexed from 0 to Count - 1. The screen is hidden only when the state goes from pause
	/// straight back to in-battle. A whole-screen effect hides the battle UI, and returning to
	/// in-battle shows it again.
	/// </summary>
	void OnGameStateChange(global::BattleController.BattleState oldState, global::BattleController.BattleState newState)
	{
		if (newState == global::BattleController.BattleState.Battle_Pause)
		{
			battlePauseUI.gameObject.SetActive(true);
			
			var tips = Util.loadJson<JsonObject> ("config/tips_inBattle");
			string tip = tips [UnityEngine.Random.Range (0, tips.Count)].ToString ();
			
			battlePauseUI.transform.FindChild ("tips").GetComponent<UILabel> ().text = tip;
		}
		else if (oldState == global::BattleController.BattleState.Battle_Pause && newState == global::BattleController.BattleState.Battle_InBattle)
		{
			battlePauseUI.gameObject.SetActive(false);
		}
		
		if (newState == global::BattleController.BattleState.Battle_WholeEffectAppear) {
			displayUI (false);
		}
		else if (newState == global::BattleController.BattleState.Battle_InBattle) {
			displayUI(true);
		}
	}
	
	private int mFrameCountMod = 0;
	
	/// <summary>
	/// Does nothing until initialisation has finished and the battle has started.
	/// </summary>
	void LateUpdate()
	{
		if(inited == false || mBattleStarted == false || battleController == null)
		{
			return;
		}

		float curTime = Time.time;

		bool isInBattle = battleController.isInBattleState();


		// Work is spread over a five-frame cycle: the time label updates on frames where
		// frameCount % 5 is 0, and blood tips are recycled where it is 1. For example, frame 1235
		// gives 0 and refreshes the timer, so the timer text changes at most every fifth frame.
		mFrameCountMod = Time.frameCount % 5;

		switch(mFrameCountMod)
		{
		case 0:
			
			if(_timeSpriteDisplay && isInBattle)
			{
				UpdateTimeLeft(battleController.timeRemain);
			}
			break;

		case 1: 
			// Each released tip is deactivated and put back under its pool, where getBloodTips can
			// take it again.
			var bloods = BloodTips.ReleaseList;
			if(bloods.Count > 0)
			{
				bloods.ForEach(b => {
					if(b != null)
					{
						b.gameObject.SetActive(false);
						b.transform.parent = b.pool;
					}
				});
				
				bloods.Clear();
			}
			break;
		}
		
		// Button visibility set through the properties below is applied here, once per change.
		if(ui_display_need_updated)
		{
			ui_display_need_updated = false;
			btnPause.gameObject.SetActive(_pause_button_display);
			btnAutoAttack.gameObject.SetActive(_auto_button_display);
		}
		
		// Called every frame; ReportInjury itself limits the reports to one per second.
		if(battleController.battleType == Defines.BattleType.Battle_Type_Clan && bossSync != null)
		{
			bossSync.ReportInjury();
		}
	}

    /// <summary>
    /// Spear and horse map to their loaded prefabs, and every other type uses the archer prefab. A
    /// boss prefab path is relative to battlefield/ArmyPrefab; when it fails to load, the type
    /// prefab is used but the army is still marked as a boss prefab. The object is returned
    /// inactive.
    /// </summary>
    public GameObject createArmyObject(BattleArmy.ArmyType aArmyType, Vector3 pos, string bossPrefab = null)
    {
        GameObject prefab;
        switch (aArmyType)
        {
            case global::BattleArmy.ArmyType.Army_Type_Spear: prefab = pikePrefab; break;

            case global::BattleArmy.ArmyType.Army_Type_Horse: prefab = cavalryPrefab; break;

            default: prefab = archorPrefab; break;

        }
		
		if(bossPrefab != null)
		{
			var cust = Resources.Load<GameObject>("battlefield/ArmyPrefab/" + bossPrefab);
			if(cust != null)
			{
				prefab = cust;
			}
			else
			{
				Debug.LogError("bossArmyPrefab null :" + bossPrefab);
			}
		}
		
        var army = Instantiate(prefab, pos, Quaternion.identity) as GameObject;
		if(!string.IsNullOrEmpty(bossPrefab))
		{
			army.GetComponent<BattleArmy>().isBossPrefab = true;
		}
        army.SetActive(false);
        return army;
    }

    #region 创建对象

    /// <summary>
    /// Reads "x" and "z" from the JSON entry into a Vector2, giving (0, 0) when either key is
    /// missing. The entry must be a JsonObject, or the cast throws.
    /// </summary>
    Vector2 getArmyPosition(List<object> posAry, int idx)
    {
        float pos_X = 0.0f;
        float pos_Z = 0.0f;
        JsonObject pos = (JsonObject)posAry[idx];
        if (pos != null && pos.ContainsKey("x") && pos.ContainsKey("z"))
        {
            pos_X = (float)Convert.ToDouble(pos["x"]);
            pos_Z = (float)Convert.ToDouble(pos["z"]);

        }
        return new Vector2(pos_X, pos_Z);

    }

    /// <summary>
    /// Moves z down by 2 for each building within 1 unit, and by 1 for each army within 1 unit. All
    /// distances are measured from the original position, so two nearby buildings move z by 4 even
    /// if the new spot would be clear.
    /// </summary>
    void checkPositionIsCovered(ref float x, ref float z)
    {
        Vector2 newPos = new Vector2(x, z);
        foreach (var building in m_buildings)
        {
            if ((building.pos - newPos).magnitude <= 1.0f)
            {
                z = z - 2.0f;
            }
        }
        foreach (var place in battleController.ArmyArray)
        {
            if ((place.pos - newPos).magnitude <= 1.0f)
            {
                z = z - 1.0f;
            }
        }
    }



	public bool isControllerInBattle()
	{
		return battleController.battleState == BattleController.BattleState.Battle_InBattle;
	}

    #endregion

    #region 显示当前时间
	
	/// <summary>
	/// Splits seconds into minutes and seconds and pads seconds below 10. For example, 125 gives
	/// "2:05", 59 gives "0:59" and 600 gives "10:00".
	/// </summary>
	static string ConversionTime(int times)
	{
		int m = 0;
		int s = 0;
		if(times >= 60)
		{
			m = times / 60;
			
		}
		
		s = times - m * 60;
		if(s < 10)
		{
			
			
			string time = m+":0"+s;
			return time;
		}
		
		string time2 = m+":"+s;
		return time2;
		
	}
    #endregion

	#endregion
    #region 结束战斗
	
	   
	/// <summary>
	/// Also invokes the pending skill-cancel handler, so a skill being aimed is dropped when the
	/// end screens open.
	/// </summary>
	void hideAllPopLayer()
	{
		isContinueBattle.SetActive(false);
		leaveBattle.SetActive(false);
		popLayerObj.SetActive(false);
		
		Transcript_PVE.SetActive (false);
		Transcript_PVP.SetActive (false);
		
		if(skillCancelEvent != null)
		{
			Debug.Log("skillcancelEvent !!!!!!!!!!!!!!!!");
			skillCancelEvent();
		}
	}
	
	/// <summary>
	/// When no next level exists, nothing happens here and the end is left to the controller.
	/// </summary>
	void OnBattleClear()
	{
		if (hasNextLevel ()) 
		{
			battleController.changeState(global::BattleController.BattleState.Battle_InTalk);
			StartCoroutine(setNextNodeUIActive());
		}
	}
	
    IEnumerator reOnBattleEnd(float times, global::BattleController.BattleResult battleResult)
	{
		yield return new WaitForSeconds(times);
		OnBattleEnd (battleResult);
	}

	//战斗失败
    IEnumerator showLose(global::BattleController.BattleResult battleResult)
    {		
		// Marks the ending as playing, so armies disappearing from now on queue no pullout. The
		// tip sprites keep their defaults on a timeout, switch to the building-loss set when all
		// buildings were broken, and are hidden for any other loss. The method waits for the lose
		// animation and one more second, shows the BattleLose view until it closes, and queues the
		// fail guide action if the view asks for it.
		playingEndingAnim = true;
		
        GameObject lose_animPrefab = Resources.Load("prefab/lose_anim") as GameObject;
        lose_anim = NGUITools.AddChild(panelTop.gameObject, lose_animPrefab);
		lose_anim.transform.FindChild ("bg").GetComponent<UIWidget> ().SetAnchor (NGUITools.GetRoot (gameObject));
        lose_anim.SetActive(true);
		
		if (battleResult == BattleController.BattleResult.Battle_Result_LoseWithTimeUp) {
		} else if (battleResult == BattleController.BattleResult.Battle_Result_LoseWithAllBuildingBroken) {
			
			var tip_1 = lose_anim.transform.FindChild ("tip_1").GetComponent<UISprite> ();
			var tip_2 = lose_anim.transform.FindChild ("tip_2").GetComponent<UISprite> ();
			var tip_3 = lose_anim.transform.FindChild ("tip_3").GetComponent<UISprite> ();
			var tip_4 = lose_anim.transform.FindChild ("tip_4").GetComponent<UISprite> ();
			
			tip_1.spriteName = "battle_lose_09";
			tip_1.SetDimensions (102, 126);
			
			tip_2.spriteName = "battle_lose_10";
			tip_2.SetDimensions (126, 93);
			
			tip_3.spriteName = "battle_lose_11";
			tip_3.SetDimensions (121, 107);
			
			tip_4.spriteName = "battle_lose_12";
			tip_4.SetDimensions (103, 113);
		} else {
			lose_anim.transform.FindChild ("tip_1").gameObject.SetActive (false);
			lose_anim.transform.FindChild ("tip_2").gameObject.SetActive (false);
			lose_anim.transform.FindChild ("tip_3").gameObject.SetActive (false);
			lose_anim.transform.FindChild ("tip_4").gameObject.SetActive (false);
			lose_anim.transform.FindChild ("tip_bg").gameObject.SetActive (false);
		}
		
		
		var ant = lose_anim.GetComponent<Animator>();
		
		AnimatorStateInfo stateInfo;
		do
		{
			stateInfo = ant.GetCurrentAnimatorStateInfo(0);
			yield return null;
		} while(stateInfo.normalizedTime <= stateInfo.length);
		
		yield return new WaitForSeconds(1);
		//Animationplay finished

        lose_anim.SetActive(false);

		var battleLosePrefab = Resources.Load<GameObject>("prefab2/fight/BattleLose");
		var battleLose = NGUITools.AddChild(panelTop.gameObject, battleLosePrefab);
		var bl = battleLose.GetComponent<BattleLose>();
		bl.loseGuideType = mFightData.failGuideType;
		bl.Show(View.AnimatorType.None, null);
		
		//等待关闭
		while(bl.ViewState != View.State.Closed)
		{
			yield return null;
		}
		
		if(bl.needGuide && mFightData.failGuide != null)
		{
			ActionData ad = app.actionQueueManager.AddAction(mFightData.failGuide, 1);
		}
    }

    GameObject lose_anim;
	
	bool to_continue_fight = false;
	
	/// <summary>
	/// First waits for the optional delay, then for any pullout or debut to finish, so the result
	/// screens do not overlap them.
	/// </summary>
	IEnumerator doBattleEnd(global::BattleController.BattleResult battleResult, float delay = 0)
	{
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        var player = Player.instance();
		
		while (mPulloutPlaying || enemyGeneralsDebutRuning ) {
			yield return null;
		}
		
		playingEndingAnim = true;
		
		hideAllPopLayer ();
		
		PomeloRequest req_end = null;
		
		// A win sends the result and shows the transcript. PvP shows the transcript and the
		// lottery only when bonuses were won.
		if (battleResult == BattleController.BattleResult.Battle_Result_Win) {
			req_end = SendBattleEndData(battleResult, 0);
			
			if(isPvEBattle ()) {
				yield return StartCoroutine(displayTranscript());
			}
			else if(pvp_data.bouns != null && pvp_data.bouns.Count > 0) {
				yield return StartCoroutine(displayTranscript());
				yield return StartCoroutine(ShowLottery(pvp_data.bouns));
			}
		} else {
			if(m_battleType == Defines.BattleType.Battle_Type_Clan)
			{
				req_end = SendBattleEndData(battleResult, 0);
				int tmp_injury = Mathf.Abs(mClanWarBossInjuryTotal);
				// The total is built from negative HP changes, so its absolute value is the
				// damage; points are a tenth of that in integer division, so 12345 damage gives
				// 1234 points.
				yield return StartCoroutine(displayTranscript (new FightResultClanWar{hurt = tmp_injury, gamePoint = tmp_injury / 10}));
			}
			else
			{
				// Continuing is offered only for PvE losses that were not a give-up, and only when
				// the player holds at least 50 gems, the cost shown in the confirm box. An
				// accepted continue resumes the fight and skips the exit.
				if (isPvEBattle() && battleResult != global::BattleController.BattleResult.Battle_Result_LoseWithGiveUp && player.gem >= 50)
				{
					yield return StartCoroutine(askForContinueFight());
					
					if(to_continue_fight)
					{
						ContinueFight();
						yield break ;
					}
				}
				
				// The request here is not stored in req_end, so the wait below does not apply to
				// it.
				SendBattleEndData(battleResult, 0);
				
				yield return StartCoroutine(showLose(battleResult));
				
				Destroy(lose_anim);
				
			}
		}

		// Waits at most 5 seconds for the stored end request before leaving the scene.
		if(req_end != null)
		{
			float req_start = Time.time;
			
			while (!req_end.IsDone && (Time.time - req_start) < 5.0f)
			{
				yield return null;
			}
		}
		
		ExitFight();
	}
		
	/// <summary>
	/// Builds the payload. "kill" lists the appearNumber of each killed enemy-side army, such as
	/// "1,4,5", and clean_time is time used: a limit of 180 with 47 remaining gives 133. Until the
	/// guide is finished, the star count is sent as 3 and star_get lists every win star. "drop"
	/// lists the indices of non-boss bonuses collected.
	/// </summary>
	public PomeloRequest SendBattleEndData( global::BattleController.BattleResult result, float times = 0)
    {
		var idKilled = new List<string>();
		battleController.killedArmyArray.ForEach(a =>
		                    {
			if(a.side == global::BattleObject.ObjectSide.Object_Side_Enemy)
			{
				idKilled.Add(a.appearNumber.ToString());
			}
		});
		
		var kill = string.Join(",", idKilled.ToArray());
		
		var clean_time = battleController.timeLimit - battleController.timeRemain;

		var player = Player.instance();
		
		var data = new Dictionary<string, object>{
			{"kill",kill},
			{"clean_time",clean_time},
			{"star",player.HasOverGuide ? battleController.gotStars.Count : 3}
		};

		if (battleController.winStars != null && battleController.gotStars != null) {
			var stars_list = new List<string>();
			(player.HasOverGuide ? battleController.gotStars : battleController.winStars).ForEach ( v => stars_list.Add(v.ToString()) );
			data["star_get"] = string.Join(",", stars_list.ToArray());
		}
		
        if (isPvEBattle() && bonusGot.Count > 0)
        {
			data.Add ("drop", string.Join(",",bonusGot.FindAll( b => !b.isBossBonus ).Select(b => b.index.ToString()).ToArray()));
        }
		
		// The guide system is notified of the battle's end before the request is sent.
		GameEventManager.Notify(GameEventManager.GameEventType.Fb_End, result); //通知新手引导 战斗完毕
		var id = 0;

		if (isPvEBattle())
		{
			id = pve_data.warId;
		}
		else
		{
			id = pvp_data.warId;
		}

		return player.battleEnd(id, result, battleType, data);
    }
	
	/// <summary>
	/// Asks whether to continue. If the player declines, a second box asks whether to really leave,
	/// and declining that asks the first question again. An accepted continue sends the server
	/// request; a failure shows an alert and treats the answer as leaving. The loop always ends
	/// after the request, whatever its outcome.
	/// </summary>
	IEnumerator askForContinueFight()
	{
		to_continue_fight = false;
		
		bool confirm_to_exit = true;
		bool confirmed;
		bool cancelConfirmed;
		while (true) 
		{
			confirmed = false;
			confirmContinueFight(isConfirm =>
			                     {
								to_continue_fight = isConfirm;
								confirmed = true;
							  });
			
			while(!confirmed)
			{
				yield return null;
			}

			
			if(!to_continue_fight)
			{
				cancelConfirmed = false;
				confirmCancelFight(isConfirm =>
						  {
						confirm_to_exit = isConfirm;
						cancelConfirmed = true;
						  });
				
				while(!cancelConfirmed)
				{
					yield return null;
				}
			}
			else
			{
				
				var req = NetworkManager.instance.Request("player.warHandler.continue");
				
				while(!req.isDone)
				{
					yield return null;
				}
				
				var resp = req.response;
				
				if (!resp.isOk())
				{
					to_continue_fight = false;
					confirm_to_exit = true;
					
					MessageBox.alert(string.Format ("抱歉，继续战斗失败。（{0}）", resp.getErr ()), 1);

					yield return new WaitForSeconds(1);
				}
				else
				{
					GameEventManager.Notify(GameEventManager.GameEventType.WAR_CONTINUE);
				}
				
				break;
			}
			
			if(confirm_to_exit)
			{
				break;
			}
			
			yield return null;
		}
	}
	
	/// <summary>
	/// closeOnButton is false, so the box stays open until the callback hides it with a 0.5-second
	/// move before passing the choice on.
	/// </summary>
	void confirmCancelFight(Action<bool> cb)
	{
		var confirm = leaveBattle.AddMissingComponent<ConfirmBox>();
		
		confirm.confirmBtnName = "LeaveBattleBtn_1";
		
		confirm.cancelBtnName = "LeaveBattleBtn_2";
		
		confirm.closeOnButton = false;
		
		confirm.onCloseCallback = isConfirm =>
		{
			confirm.Hide(View.AnimatorType.Move, Vector3.down, 0.5f);
			cb(isConfirm);
		}
		;
		confirm.Show(View.AnimatorType.Move, Vector3.down);
	}
	
	/// <summary>
	/// Shows the player's current gems next to the fixed cost of 50 that doBattleEnd checks for.
	/// </summary>
	void confirmContinueFight(Action<bool> cb)
	{
		var player = Player.instance();
		
		
		var confirm = isContinueBattle.AddMissingComponent<ConfirmBox>();
		
		confirm.confirmBtnName = "LeaveBattleBtn_1";
		
		confirm.cancelBtnName = "LeaveBattleBtn_2";
		
		confirm.closeOnButton = false;
		
		confirm.FindLabel("bgLy/bg1/value1").text = player.gem.ToString ();
		
		confirm.FindLabel ("bgLy/bg2/value2").text = 50.ToString ();
		
		
		confirm.onCloseCallback = isConfirm =>
		{
			confirm.Hide(View.AnimatorType.Move, Vector3.down, 0.5f);
			cb(isConfirm);
		}
		;
		confirm.Show(View.AnimatorType.Move, Vector3.down);
	}

	/// <summary>
	/// The 1-second delay lets the final hits play before the end flow starts.
	/// </summary>
	void OnBattleEnd(global::BattleController.BattleResult battleResult)
	{
		StartCoroutine(doBattleEnd(battleResult, 1));
	}

	IEnumerator displayIsContinue(float times, GameObject destoryObj)
	{
		yield return new WaitForSeconds(times);
		displayIsContinueNow (destoryObj);
	}
	
	void displayIsContinueNull()
	{
		displayIsContinueNow (null);
	}
	
	/// <summary>
	/// Closes the other pop layers, destroys the given object if there is one, refreshes the gem
	/// count and slides the continue panel in with its tween.
	/// </summary>
	void displayIsContinueNow(GameObject destoryObj)
	{
		hideAllPopLayer ();
		if(destoryObj != null)
		{
			Destroy(destoryObj);
		}

		isContinueBattle.transform.FindChild ("bgLy/bg1/value1").transform.GetComponent<UILabel> ().text = Player.instance ().gem.ToString ();
		isContinueBattle.SetActive (true);
		var tweener = isContinueBattle.GetComponent<TweenPosition> ();
		tweener.onFinished.Clear();
		tweener.enabled = true;
		tweener.Play();
	}
	
	/// <summary>
	/// Puts enemies back at their start positions and revives each tracked own army at the stage's
	/// team positions, in list order rather than by general position, so teamInitPosition needs at
	/// least that many entries. It also refills the time and clears the result, and returns to the
	/// in-battle state 3 seconds later through Invoke by method name.
	/// </summary>
	void ContinueFight()
	{
		playingEndingAnim = false;
		
		battleController.enemyArmys.ForEach(enemy => enemy.resetPosition ());
		
		var stage = currStage;
		
		var pos = stage.teamInitPosition;
		int armyIndex = 0;
		
		
		
		myArmysOnBattle.ForEach (army => {
			battleController.reviveArmy (army, pos [armyIndex]);
			armyIndex ++;
		});
		
		battleController.timeRemain = battleController.timeLimit;
		
		
		battleController.result = BattleController.BattleResult.Battle_Result_None;
		
		battleController.ResetTime();
		
		Invoke("changeStateInBattle", 3);
		
		SoundManager.PlayBgm(bgm);
		
		myArmysOnBattle.ForEach(army => army.isInField = true);
	}

	void changeStateInBattle()
	{
		battleController.changeState (global::BattleController.BattleState.Battle_InBattle);
	}
		
	/// <summary>
	/// Only the first button, LeaveBattleBtn_1, counts as choosing to continue.
	/// </summary>
	protected void OnContinueClick(GameObject btn)
	{
		if(btn.name == "LeaveBattleBtn_1" )
		{
			to_continue_fight = true;
		}
		
	}
	
	/// <summary>
	/// Swaps the continue panel for the leave panel and slides the leave panel in.
	/// </summary>
	void OnContinueCancel()
	{		
		isContinueBattle.SetActive(false);
		leaveBattle.SetActive(true);
		var tweener = leaveBattle.GetComponent<TweenPosition>();
		tweener.onFinished.Clear();
		tweener.enabled = true;		
		tweener.Play();
	}
	
	IEnumerator setWjActiveTrue(GameObject obj, float times)
	{
		yield return new WaitForSeconds(times);
		obj.transform.FindChild("wujiang_face").gameObject.SetActive(true);
	}
	
	/// <summary>
	/// The callback is skipped when this component has been destroyed; the drop icon is fixed at 80
	/// by 80 after pixel-perfect sizing.
	/// </summary>
	void getDropGeneralTexture(Transform tran, string picId)
	{		
		GeneralTextureManager.getTexture(picId, "small", false, tex => {
			
			if (this == null || tex == null)
			{
				return ;
			}
			
			if(tex != null && tran != null)
			{
				var tui = tran.GetComponent<UITexture>();
				
				tui.mainTexture = tex;
				
				tui.MakePixelPerfect();
			
				tran.GetComponent<UIWidget>().SetDimensions(80, 80);
			}
		});
		
	}
    /// <summary>
    /// Picks the result panel: ClanWar for clan battles, with the given result object; Activity for
    /// the special PvE mode when the bonus is gold, exp or wood; otherwise the PvE or PvP panel. It
    /// then waits until the panel reports closing or the PvP confirm button is pressed. Exceptions
    /// during setup are logged.
    /// </summary>
    IEnumerator displayTranscript(object rst = null)
    {
		bool isDone = false;
		
		try {
			if (m_battleType == Defines.BattleType.Battle_Type_Clan)
			{
				var bTranscript = Transcript_ClanWar.AddMissingComponent<BattleTranscript>();
				bTranscript.result = rst;
				bTranscript.battleMain = this;
				bTranscript.battleController = battleController;
				
				Transcript_ClanWar.SetActive(true);
				
				bTranscript.onClosed = isHid => 
				{
					isDone = true;
				};
			}
			else if (isPvEBattle ())
			{
				var go = Transcript_PVE;
				if (battleType == Defines.BattleType.Battle_Type_Pve_Wz &&
				    (pve_data.bonusType == GameItemType.Gold || pve_data.bonusType == GameItemType.Exp || pve_data.bonusType == GameItemType.Wood))
				{
					go = Transcript_Activity;
				}
				
				var bTranscript = go.AddMissingComponent<BattleTranscript>();
				
				bTranscript.battleMain = this;
				bTranscript.battleController = battleController;
						
				bTranscript.onClosed = isHid => 
				{
					isDone = true;
				};
				
				
				go.SetActive(true);
			}
			else if (isPvPBattle())
			{
				var transcript_pvp = Transcript_PVP;
				var pvpTran = transcript_pvp.transform;
				
				transcript_pvp.transform.FindChild("winBox/gold/value").GetComponent<UILabel>().text = pvp_data.gold.ToString();
				transcript_pvp.transform.FindChild("winBox/wood/value").GetComponent<UILabel>().text = pvp_data.wood.ToString();
				transcript_pvp.transform.FindChild("winBox/fp/value").GetComponent<UILabel>().text = string.Format("x{0}",pvp_data.fp.ToString());
				transcript_pvp.transform.FindChild("winBox/wuhunS/value").GetComponent<UILabel>().text = string.Format("x{0}",pvp_data.wuhunS.ToString());
				transcript_pvp.transform.FindChild("winBox/eqStoneR/value").GetComponent<UILabel>().text = string.Format("x{0}",pvp_data.eqStoneR.ToString());
				
				// The rank shown is ocnt + 1.
				transcript_pvp.transform.FindChild("winBox/rank").GetComponent<UILabel>().text = (pvp_data.ocnt + 1).ToString();
				
				UIEventListener.Get(transcript_pvp.transform.FindChild("winBox/btn").gameObject).onClick = g => { 
					
					Destroy(transcript_pvp);
					isDone = true;
				};
				
				
				transcript_pvp.SetActive(true);
			}
		}
		catch(Exception e)
		{
			Debug.LogError("catch exception: " + e.Message);
			Debug.LogException(e);
		}

		while (!isDone) {
			yield return null;
		}
    }

    /// <summary>
    /// Waits until the lottery view reports finished.
    /// </summary>
    IEnumerator ShowLottery(List<BattleFightBonus> bouns)
    {
        GameObject go = NGUITools.AddChild(panelTop.gameObject, Resources.Load<GameObject>("prefab2/fight/BattleLottery") );
        var bl = go.GetComponent<BattleLottery>();
        bl.droplist = bouns;
		
		while (!bl.finished) {
			yield return null;
		}
    }

    void Lottery(GameObject obj)
    {
        GameObject go = NGUITools.AddChild(panelTop.gameObject, Resources.Load<GameObject>("prefab2/fight/BattleLottery"));
        var bl = go.GetComponent<BattleLottery>();
        bl.droplist = pve_data.bouns;
    }
    /// <summary>
    /// Queues the popup that opens back in the city: the rank map after PvP, but only when no
    /// action is already running, and the clan fight view after clan battles. isExited is set as
    /// soon as the async scene load starts.
    /// </summary>
    public void ExitFight()
    {
		if (isPvPBattle ()) {
			
			if(app.actionQueueManager.CurrentAction == null)
			{
				app.actionQueueManager.AddAction(new ActionDataPopup(new JsonObject{{"ext",typeof(RankMap)}, {"ctrlId",ControllerId.CityHome}, {"priority", 4}}));
			}
		}
		else if (isClanBattle ())
		{
			app.actionQueueManager.AddAction(new ActionDataPopup(new JsonObject{{"ext",typeof(ClanFight)}, {"ctrlId",ControllerId.CityHome}, {"priority", 4}}));
		}
		
        Application.LoadLevelAsync("plain");
		isExited = true;
    }
    #endregion

    #region 武将上场动画
    /// <summary>
    /// Retries the appear handling after a delay; OnArmyAppear uses this while a debut is already
    /// playing.
    /// </summary>
    IEnumerator reArmyAppear(BattleArmy army, float times)
    {
        yield return new WaitForSeconds(times);

        OnArmyAppear(army);
    }

	BossStatusSync bossSync;
	
	/// <summary>
	/// Holds the damage dealt to the current clan boss between reports. Each HP loss adds to the
	/// pending injury and to the battle-wide total, and at most one signed report per second sends
	/// and resets the pending amount. For example, hits of -30 and -20 make a pending injury of 50
	/// and move the total by -50.
	/// </summary>
	class BossStatusSync
	{
		const float ReportInterval = 1f;
		
		BattleArmy mArmy;
		float injuryReportTime;
		int injury;
		
		public uint pid;
		public int warId;
		
		public BossStatusSync(BattleArmy army)
		{
			mArmy = army;
			army.onHpChange += OnHPChange;
		}
		
		public BattleArmy army { get { return mArmy; } }
		
		/// <summary>
		/// Only negative HP changes count as damage, so healing neither reduces the pending injury
		/// nor the total.
		/// </summary>
		void OnHPChange(int onceHp, int baseInjury, int injuryRatio, BattleObject attacker, bool isBackAttack, bool isRestrain, bool isSkill)
		{
			if (onceHp < 0)
			{
				injury -= onceHp;
				BattleMain.instance.mClanWarBossInjuryTotal += onceHp;
			}
		}
		
		/// <summary>
		/// The sign is an MD5 of "pid|injury|warId" built from the same values being sent. Nothing
		/// is sent while the pending injury is 0.
		/// </summary>
		public void ReportInjury()
		{
			float now = Time.time;
			if (injury > 0 && now - injuryReportTime >= ReportInterval)
			{
				injuryReportTime = now;
				var msg = new JsonObject();
				msg.Add("hurt", injury);
				msg.Add("sign", Util.getMd5(string.Format("{0}|{1}|{2}", pid, injury, warId)));
				NetworkManager.instance.Request("player.cwarHandler.cwUpdate", msg);
				injury = 0;
			}
		}
		
		/// <summary>
		/// A server HP value is applied only while the boss is still alive.
		/// </summary>
		public void SyncHP(int hp)
		{
			if (mArmy.isAlive)
			{
				mArmy.curHp = hp;
			}
		}
	}

    /// <summary>
    /// Own armies that show a battle head are added to the heads bar, and to the tracked list only
    /// when the battle is already running. An enemy appearing while a debut is playing is handled
    /// again 2 seconds later. Only important enemies get their own debut.
    /// </summary>
    void OnArmyAppear(BattleArmy army)
    {
		Util.Log("OnArmyAppear");

        if (army.side == BattleObject.ObjectSide.Object_Side_Self && army.isShowBattleHead)
        {
            battleHeads.Add(army);
			
			if (battleController.isInBattleState())
			{
                myArmysOnBattle.Add(army);
			}
        }

        if (!battleController.isInBattleState())
        {
            return;
        }

        if (army.side == BattleObject.ObjectSide.Object_Side_Self)
        {
        }
        else
        {
			if(enemyGeneralsDebutRuning)
			{
				StartCoroutine(reArmyAppear(army, 2f));
				return ;
			}
            if (army.armyEffect == BattleArmy.ArmyEffect.Army_Effect_Important)
            {
				StartCoroutine (ShowGeneralDebut (army));
            }
        }
    }

	public Coroutine ShowDebut(BattleArmy army)
	{
		return StartCoroutine (ShowGeneralDebut (army));
	}


	[NonSerialized] public BattleArmy m_currEnemyArmy;
	
	/// <summary>
	/// Stops the battle music and switches to the whole-screen effect state, which hides the UI
	/// through OnGameStateChange. The portrait text is the army's prologue, or else the general's
	/// text. The debut object is destroyed half a second after it stops running, and the state
	/// returns to in-battle only if nothing else changed it meanwhile.
	/// </summary>
	IEnumerator ShowGeneralDebut (BattleArmy army)
	{
        battleController.PlayBackgroundMusic(false);
		battleController.changeState(BattleController.BattleState.Battle_WholeEffectAppear);
		m_currEnemyArmy = army;
		
		GameObject enemyGeneralsDebut = NGUITools.AddChild (panelTop5.gameObject, enemyGeneralsDebutPrefab);

		var mainTexture = army.generalModel != null ? getTexture (army.generalModel, "up") : getTexture (army.imageId, "up");

		enemyGeneralsDebut.transform.FindChild ("faceContainer/face").GetComponent<UITexture> ().mainTexture = mainTexture;

		var label = enemyGeneralsDebut.transform.FindChild ("tipsContainer/Label").GetComponent<UILabel> ();

		if(!string.IsNullOrEmpty(army.prologue))
		{
			label.text = army.prologue;
		}
		else if(army.generalModel != null)
		{
			label.text = army.generalModel.eTxt;
		}
		
		enemyGeneralsDebutRuning = true;
		
		var debut = enemyGeneralsDebut.GetComponent<EnemyGeneralsDebut>();
		debut.isMyArmy = army.isMyArmy();

		enemyGeneralsDebut.SetActive (true);

		while (debut.isRunning) {
			yield return null;
		}
		Destroy(enemyGeneralsDebut, 0.5f);
		enemyGeneralsDebutRuning = false;
		
		if(battleController.battleState == global::BattleController.BattleState.Battle_WholeEffectAppear)
		{
        	battleController.changeState(global::BattleController.BattleState.Battle_InBattle);
		}
		
	}
	

	/// <summary>
	/// Builds a one-sprite runtime atlas from the army's "up" portrait, sized to the full texture.
	/// When the texture is missing, the atlas is returned empty. The atlas object is created under
	/// this transform, and doShowPullOut moves it under the pullout so both are destroyed together.
	/// </summary>
	UIAtlas getArmyAtlas(BattleArmy army)
	{
		string pic;
		var isMax = false;
		if (army.generalModel != null) {
			pic = army.generalModel.pic;
			isMax = army.generalModel.isMaxLevel (false);
		} else {
			pic = army.imageId;
		}

		var texture = getTexture(pic, "up");
		var atlasGO = new GameObject ("spriteAtlas", typeof(UIAtlas)){transform = {parent = transform}};
		var uiAtlas = atlasGO.GetComponent<UIAtlas>();
		if(texture != null)
		{
			Material mat;
			Shader shader = Shader.Find ("Unlit/Transparent Colored");
			mat = new Material (shader);
			mat.mainTexture = texture;
			uiAtlas.spriteMaterial = mat;
			var data = new UISpriteData ();
			data.width = texture.width;
			data.height = texture.height;
			uiAtlas.spriteList.Add(data);
		}
		
		return uiAtlas;
	}
    #endregion

    #region 创建怪物掉落
	
	/// <summary>
	/// An important enemy drops the boss bonus once, because the field is cleared. Other enemies
	/// can drop only after a back attack, with a chance check: Random.Range(1, 100) gives 1 to 99,
	/// so drop_odds 30 passes on 30 of the 99 values. Each dropped bonus is removed from the pool,
	/// so it can drop only once.
	/// </summary>
	void TestAndDropBonus(BattleArmy army)
	{
		if (!isPvEBattle ())
			return;

		if (army.isImportant) {	
			var bonus = pve_data.bossBonus;

			if (bonus != null) {	
				pve_data.bossBonus = null;
				bonusGot.Add(bonus);
				ShowBonusDrop(army, bonus, bonusGot.Count);
			}
			
			return;
		}
		
		if (!army.HasBackAttacked)
			return;
			
		var allBonus = pve_data.bouns;
			
		int bonus_count = allBonus.Count;
			
		if (bonus_count > 0) {
			if (UnityEngine.Random.Range (1, 100) <= pve_data.drop_odds) {
				var bonus = allBonus[UnityEngine.Random.Range (0, bonus_count)];
	
				if(bonus != null && allBonus.Remove(bonus))
				{
					bonusGot.Add(bonus);
					ShowBonusDrop (army, bonus, bonusGot.Count);
				}
			}
		}
	}


    /// <summary>
    /// Places the bonus sprite at the army's screen position, mapped from the main camera to the UI
    /// camera. When its flight tween ends, it is destroyed and the round effect and counter update.
    /// </summary>
    void ShowBonusDrop(BattleArmy army, BattleFightBonus b, int count)
    {
        {
            GameObject go = NGUITools.AddChild(fightPanel, BonusSprite);
            Transform selfTransform = go.transform;

            selfTransform.position = Util.GetPositionInOtherCamera(mainCamera.camera, ( (Component)army).transform, mUICamera);
            go.SetActive(true);

            EventDelegate.Add(go.GetComponent<TweenTransform>().onFinished, () =>
            {
                Destroy(go.gameObject);

                PlayRoundSprite();
                UpdateBonusCount(count);

            });

            ShowBackAttackTip (0, 2);
        }
    }
	
	/// <summary>
	/// Spawns the round effect at the template's position and destroys it when its scale tween
	/// ends.
	/// </summary>
	void PlayRoundSprite()
	{
		 {
            GameObject go = NGUITools.AddChild(fightPanel, roundSprite);
            
			go.transform.position = roundSprite.transform.position;
            
			go.SetActive(true);

            EventDelegate.Add(go.GetComponent<TweenScale>().onFinished, () =>
            {
                Destroy(go.gameObject);
            });
        }
	}
	
	/// <summary>
	/// Throws when the label reference is not set, rather than skipping the update.
	/// </summary>
	void UpdateBonusCount(int count)
	{
		if(labelBonusCount == null)
			throw new NullReferenceException("labelBonusCount");
		
		labelBonusCount.text = count.ToString();
	}

    /// <summary>
    /// In PvE, a lost own army triggers the support check, and a lost enemy updates the kill count,
    /// rolls the bonus drop and requests a wave check. A pullout is queued for every army unless
    /// the ending animation is playing.
    /// </summary>
    void OnArmyDisappear(BattleArmy army, int moneyCount)
    {
		if (isPvEBattle ()) {
			if(army.side == global::BattleObject.ObjectSide.Object_Side_Self)
			{			
				chkAndSendSupportArmy(army);
			}
			else
			{
				UpdateKillCount(1);
				TestAndDropBonus(army);
				mNeedCheckAppear = true;
			}
		}
		
		//OnArmyDisappear 在结算界面时仍被调用
		if(playingEndingAnim)
		{
			return ;
		}
		pulloutQueue.Enqueue(army);
		StartCoroutine(ShowPullOut());
    }

	/// <summary>
	/// The remaining count is clamped at 0 and shown as "left / total", such as "7 / 10".
	/// </summary>
	void UpdateKillCount(int kill_count = 0)
	{
		if(kill_count > 0)
		{
			armyLeftCount = Mathf.Max(0, armyLeftCount - kill_count);
		}
		
		if(labelArmyCount == null)
			return ;

		labelArmyCount.text = string.Format("{0} / {1}", armyLeftCount, totalArmyCount);
	}
	
	/// <summary>
	/// Called when a skill fires; it drops queued pullouts and destroys those on screen so they do
	/// not cover the skill.
	/// </summary>
	void ClearPullout()
	{
		pulloutQueue.Clear();
		
		pullouts.ToList().ForEach(po => 
		                          {
			Destroy(po);
		});
		
		mPulloutPlaying = false;
	}
	
	/// <summary>
	/// True while a pullout is playing or still queued; setNextNodeUIActive waits on it.
	/// </summary>
	bool hasPullout {
		get { return mPulloutPlaying || pulloutQueue.Count > 0 ;}
	}
	
	bool mPulloutPlaying = false;
	
	/// <summary>
	/// Only one runner drains the queue at a time. Each shown pullout gets 2 seconds, and armies
	/// that produce no pullout are skipped without a wait.
	/// </summary>
	IEnumerator ShowPullOut()
	{
		if(mPulloutPlaying)
		{
			yield break ;
		}
		
		BattleArmy pullout_army = null;
		
		while(pulloutQueue.Count > 0)
		{
			mPulloutPlaying = true;
			
			pullout_army = pulloutQueue.Dequeue();
			
			if(doShowPullOut(pullout_army) != null)
			{
				yield return new WaitForSeconds (2.0f);
			}
		}
		
		mPulloutPlaying = false;
	}

    /// <summary>
    /// Own armies always get a pullout; enemies get one only when their effect is not normal. The
    /// widget is deactivated before its anchors are set, so the anchors apply when it is enabled.
    /// </summary>
    GameObject doShowPullOut(BattleArmy army)
    {

		UIAtlas atlas;
		GameObject go = null;
		Transform selfTransform = null;
		Transform parent = panelTop.FindChild ("PulloutPanel");
		
        if (army.side == BattleObject.ObjectSide.Object_Side_Self)
        {
			mPulloutPlaying = true;
			atlas = getArmyAtlas(army);
			go = NGUITools.AddChild(parent.gameObject, pulloutPrefab);
			selfTransform = go.transform;
			
			go.SetActive(false);//需要等到动画加载进上顶角的容器后才能显示，不然从0点位置飞过来
			UIWidget uiWidget = go.GetComponent<UIWidget>();
			uiWidget.bottomAnchor.target = parent;
			uiWidget.bottomAnchor.absolute = 0;
			
			uiWidget.topAnchor.target = parent;
			// Relative 0 with absolute 200 places the top edge 200 pixels above the parent's
			// bottom, so own pullouts sit in a 200-pixel band along the bottom.
			uiWidget.topAnchor.Set(0, 200);
			uiWidget.updateAnchors = UIRect.AnchorUpdate.OnEnable;
			
			go.SetActive (true);
            UISprite sp_1 = selfTransform.FindChild("pullout_1").GetComponent<UISprite>();
            UISprite sp_2 = selfTransform.FindChild("pullout_2").GetComponent<UISprite>();
			
			atlas.transform.parent = selfTransform;
			
			sp_1.atlas = atlas;
			sp_2.atlas = atlas;
			
			sp_1.spriteName = string.Empty ;
			sp_2.spriteName = string.Empty;
			
			sp_1.MakePixelPerfect();
			sp_2.MakePixelPerfect();
			
        }
        else if (army.armyEffect != BattleArmy.ArmyEffect.Army_Effect_Normal)
        {
			mPulloutPlaying = true;
			atlas = getArmyAtlas(army);
			go = NGUITools.AddChild(parent.gameObject, pulloutPrefab);
			selfTransform = go.transform;
			
			// PvP enemy pullouts take the 200-pixel band at the parent's top; other enemy pullouts
			// sit at the panel's local origin.
			if (m_battleType == Defines.BattleType.Battle_Type_Pvp) {
				go.SetActive(false);//需要等到动画加载进上顶角的容器后才能显示，不然从0点位置飞过来
				UIWidget uiWidget = go.GetComponent<UIWidget>();
				uiWidget.bottomAnchor.target = parent;
				uiWidget.bottomAnchor.Set(1, -200);
				
				uiWidget.topAnchor.target = parent;
				uiWidget.topAnchor.Set(1, 0);
				uiWidget.updateAnchors = UIRect.AnchorUpdate.OnEnable;
				
				go.SetActive (true);
			} else {
				selfTransform.localPosition = new Vector3(0f,0f,0f);
			}
			
            UISprite sp_1 = selfTransform.FindChild("pullout_1").GetComponent<UISprite>();
            UISprite sp_2 = selfTransform.FindChild("pullout_2").GetComponent<UISprite>();
			
			atlas.transform.parent = selfTransform;
			
			sp_1.atlas = atlas;
			sp_2.atlas = atlas;
			
			sp_1.spriteName = string.Empty ;
			sp_2.spriteName = string.Empty;
			
			sp_1.MakePixelPerfect();
			sp_2.MakePixelPerfect();
			
			UISprite sp_3 = selfTransform.FindChild("label_1").GetComponent<UISprite>();
            UISprite sp_4 = selfTransform.FindChild("label_2").GetComponent<UISprite>();
			
			sp_3.spriteName = "battle_win_03";
			sp_4.spriteName = "battle_win_04";
        }

		// Every created pullout is tracked and destroyed after 2 seconds.
		if(go != null)
		{
			last_pullout_time = Time.time;
			mPulloutPlaying = true;
			pullouts.Add(go);
			StartCoroutine(DestroyPulloutDelay(go, 2));
		}
		
		return go;
    }
    #endregion

    #region 释放技能
	
	/// <summary>
	/// Clears both skill handlers, so a stale emit or cancel cannot reach a later skill.
	/// </summary>
	public void ResetSkillEvent()
	{
		skillEmitEvent = null;
		skillCancelEvent = null;
	}
	
	public delegate void OnSkillEmitEvent();//技能消息
	public delegate void OnSkillCancelEvent();//技能消息
	
	public OnSkillEmitEvent skillEmitEvent;
	
	public OnSkillCancelEvent skillCancelEvent;
	
	[NonSerialized] public BattleArmy m_skillArmy;
	
    /// <summary>
    /// In skill test mode it opens the debug container instead of confirming the skill.
    /// </summary>
    void OnConfirmSkill(global::BattleArmy army, bool isSkillEnable)
    {
		Util.Log ("OnConfirmSkill");
		
		if(Defines.isSkillTestMode)
		{
			var skillDebugContainer = uiRoot.transform.FindChild("SkillDebugContainer");
			skillDebugContainer.gameObject.SetActive(true);
		}
		else
		{
			m_skillArmy = army;
			
			OnConfirmSkillConfirm();
		}
    }

    void popLayer(string title, string desc)
    {
        UIEventListener.Get(popLayerObj.transform.FindChild("Btn1").gameObject).onClick = popLayerBtnOnClick;
        popLayerObj.SetActive(true);
        popLayerObj.transform.FindChild("title").GetComponent<UILabel>().text = title;
        popLayerObj.transform.FindChild("desc").GetComponent<UILabel>().text = desc;

		
        var tween = popLayerObj.GetComponent<TweenScale>();
        tween.enabled = true;
        tween.Play();

    }

    /// <summary>
    /// The one-shot finish handler hides the layer after the reverse scale tween.
    /// </summary>
    void popLayerBtnOnClick(GameObject obj)
    {
		
        var tween = popLayerObj.GetComponent<TweenScale>();
        tween.enabled = true;

        EventDelegate.Add(tween.onFinished, hidePopLayer, true);

        tween.PlayReverse();
    }

    void hidePopLayer()
    {
        popLayerObj.SetActive(false);
    }


    /// <summary>
    /// The second button slides the leave panel back out. In a PvE loss it also chains the continue
    /// panel after the tween.
    /// </summary>
    void btnOnClick(GameObject obj)
    {
        BattleController controller = BattleController.GetInstance();
        if (obj.name == "LeaveBattleBtn_1")
        {
        }
		
        else if (obj.name == "LeaveBattleBtn_2")
        {
            leaveBattle.SetActive(true);
            var tweenPos = leaveBattle.GetComponent<TweenPosition>();
            tweenPos.onFinished.Clear();
			
            if (controller.battleState == global::BattleController.BattleState.Battle_Lose)
            {
				if(controller.battleType == Defines.BattleType.Battle_Type_Pve || controller.battleType == Defines.BattleType.Battle_Type_Pve_Wz)
				{
                    EventDelegate.Add(tweenPos.onFinished, displayIsContinueNull, true);
				}
            }

            tweenPos.enabled = true;
            EventDelegate.Add(tweenPos.onFinished, hideLeaveBattle, true);
            tweenPos.PlayReverse();
        }
    }

    void hideLeaveBattle()
    {
        leaveBattle.SetActive(false);
    }

	/// <summary>
	/// The skill is confirmed only when the army has a target; otherwise an error tip shows for 3
	/// seconds. The skill's portrait and name are shown, the skill controller is locked, and the
	/// emit runs after 1 second.
	/// </summary>
	public void OnConfirmSkillConfirm(GameObject obj = null)
	{
		if (m_skillArmy != null && battleController.SkillHasTarget (m_skillArmy))
		{
			resetOnBattle2dSprite(m_skillArmy,
							skill_display.transform.FindChild ("png"),
							"up");
			skill_display.transform.FindChild ("Label").GetComponent<UILabel> ().text = m_skillArmy.battleSkill.name;
			skill_display.SetActive (true);
			
			BattleSkillController.getInstance ().isLock = true;

			StartCoroutine(skillEmitEventInvoke (1));
			
			if (m_skillArmy.sex == 0) {
				// Random.Range(0, 5) gives 0 to 4: values 1 to 4 pick voice clips 1 to 4, and 0
				// picks clip 5. A sex value other than 0 or 1 plays no voice.
				int number = UnityEngine.Random.Range (0, 5);
				if (number == 1) {
					SoundManager.PlaySound ("battle/battleSkillMan1", false);
                } else if (number == 2) {
					SoundManager.PlaySound ("battle/battleSkillMan2", false);
                } else if (number == 3) {
					SoundManager.PlaySound ("battle/battleSkillMan3", false);
                } else if (number == 4) {
					SoundManager.PlaySound ("battle/battleSkillMan4", false);
                } else {
					SoundManager.PlaySound ("battle/battleSkillMan5", false);
				}
			} else if (m_skillArmy.sex == 1) {
				int number = UnityEngine.Random.Range (0, 5);
				if (number == 1) {
					SoundManager.PlaySound ("battle/battleSkillWoman1", false);
                } else if (number == 2) {
					SoundManager.PlaySound ("battle/battleSkillWoman2", false);
                } else if (number == 3) {
					SoundManager.PlaySound ("battle/battleSkillWoman3", false);
                } else if (number == 4) {
					SoundManager.PlaySound ("battle/battleSkillWoman4", false);
                } else {
					SoundManager.PlaySound ("battle/battleSkillWoman5", false);
				}
			}
			ClearPullout();
		}
		else
		{	
			headErrTips.SetActive (true);
			StartCoroutine(hideHeadErrtips ());
		}
	}
	
	IEnumerator hideHeadErrtips()
	{
		yield return new WaitForSeconds (3);
		headErrTips.SetActive (false);
	}
	


	
	/// <summary>
	/// Locks the skill controller again, in case it was unlocked during the wait, then invokes the
	/// emit handler and clears the display's texture.
	/// </summary>
	IEnumerator skillEmitEventInvoke(float times)
	{
		if(BattleSkillController.getInstance() != null)
		{
			BattleSkillController.getInstance ().isLock = true;
		}
		
		yield return new WaitForSeconds(times);
		if(skillEmitEvent != null)
		{
			skillEmitEvent();
		}

		skill_display.SetActive (false);
		var png = skill_display.transform.FindChild ("png").GetComponent<UITexture> ();
		png.mainTexture = null;
	}
	
	/// <summary>
	/// mPulloutPlaying is cleared only once the last tracked pullout is gone.
	/// </summary>
	IEnumerator DestroyPulloutDelay(GameObject obj, int times)
	{
		yield return new WaitForSeconds(times);
		
		pullouts.Remove(obj);
		if(obj != null)
		{
			Destroy(obj);
		}
		if(pullouts.Count == 0)
		{
			mPulloutPlaying = false;
		}
	}
	
	#endregion

	#region 创建红血蓝血
	
	UnityEngine.Transform redBloodTipsPool;
	UnityEngine.Transform blueBloodTipsPool;
	UnityEngine.Transform greenBloodTipsPool;
	
	GameObject pfRedBloodTips;
	GameObject pfBlueBloodTips;
	GameObject pfGreenBloodTips;
	
	
    /// <summary>
    /// Unknown colours fall back to blue. An empty pool gets one new instance. The first child is
    /// returned without being taken out of the pool, with its pool set so LateUpdate can put it
    /// back. The result is null when Start has not yet set the pools or templates.
    /// </summary>
    public BloodTips getBloodTips(string color = "blue")
    {
		Transform pool = null;
		GameObject pfPrefab = null;
		
		switch (color)
		{
			case "red":
				pool = redBloodTipsPool;
				pfPrefab = pfRedBloodTips ;
				break;
			case "green":
				pool = greenBloodTipsPool;
				pfPrefab = pfGreenBloodTips ;
				break;
			
			case "blue":
			default:
				pool = blueBloodTipsPool;
				pfPrefab = pfBlueBloodTips ;
				break;
		}
		
		if(pool == null || pfPrefab == null)
		{
			return null;
		}
		
		// Creates one new tip only when the pool is empty, so the pool grows one tip at a time as
		// demand rises.
		if(pool.childCount == 0)
		{
			NGUITools.AddChild (pool.gameObject, pfPrefab);
		}
		
		var bg = pool.GetChild(0);

		BloodTips ret = null;

		if(bg != null)
		{
			ret = bg.GetComponent<BloodTips> ();
			if(ret != null)
			{
				ret.pool = pool;
			}
		}
			
		return ret;
    }
	
	#endregion

	/// <summary>
	/// Templates live under this object's "prefabs" child and are returned as they are, not
	/// instantiated.
	/// </summary>
	public GameObject getPrefab(string name)
	{
		var find = transform.FindChild("prefabs/" + name);
		if(find != null)
		{
			return find.gameObject;
		}
		return null;
	}
	
	/// <summary>
	/// The new face is added to Panel_0 and given a reference back to this battle.
	/// </summary>
	public OutSideFace getOutSideFace()
	{
		var prefab = getPrefab("OutSideFace");
		var cur = NGUITools.AddChild (panel0, prefab);
		var os = cur.GetComponent<OutSideFace>();
		
		os.battleMain = this;
		
		return os;
	}
	
	/// <summary>
	/// Removes the controller subscriptions made in initFightScene.
	/// </summary>
	void OnDestroy()
	{
		if (battleController != null)
		{
			battleController.battleEndListener -= OnBattleEnd;
			battleController.battleClearListener -= OnBattleClear;
			battleController.battleArmyAppearListener -= OnArmyAppear;
			battleController.battleArmyDisappearListener -= OnArmyDisappear;
			battleController.battleComfirmSkillListener -= OnConfirmSkill;
		}
	}

	/// <summary>
	/// The team most recently built by PutMyTeamToBattle; each call replaces it.
	/// </summary>
	public List<BattleArmy> myArmys = new List<BattleArmy>();
	/// <summary>
	/// Every own army placed during the battle, appended to and never cleared here.
	/// </summary>
	public List<BattleArmy> myTeamArmy = new List<BattleArmy>();
	/// <summary>
	/// The own armies ContinueFight revives; its order decides which start position each army gets.
	/// </summary>
	List<BattleArmy> myArmysOnBattle = new List<BattleArmy>();
	List<BattleArmy> enemyArmys = new List<BattleArmy>();
	
	
	/// <summary>
	/// Armies waiting for their pullout animation; ShowPullOut drains it one at a time.
	/// </summary>
	Queue<BattleArmy> pulloutQueue = new Queue<BattleArmy>();
	
	List<GameObject> pullouts = new List<GameObject>();
	
	/// <summary>
	/// Taken from the static flag when the component is created; setAutoAttack keeps the two in
	/// step afterwards.
	/// </summary>
	bool isAutoAttack = Defines.isPlayerAiApply;
	
	public List<GeneralModel> mGeneralTeam = new List<GeneralModel>();
	
	enum BattleTipsType
	{
		Warning = 0,
		Attacking,
		Support,
	}
	
	bool _pause_button_display = true;
	bool _auto_button_display  = true;
	
	/// <summary>
	/// Portrait cache keyed by "pic_type"; a later load of the same key replaces the earlier
	/// texture.
	/// </summary>
	Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
	
	bool _timeSpriteDisplay = true;
	
	bool enemyGeneralsDebutRuning = false;
	
	public bool isDebutRuning{ get { return enemyGeneralsDebutRuning; } }
	
	public bool battleStarted { get { return mBattleStarted; } }

	bool playingEndingAnim = false;
	
	GameObject finger;
	GameObject guideContainer;
	GameObject tipSprite;
	
	struct GeneralResource
	{
		public string picId;
		public string type;
		public bool isMax;
		public GeneralResource(string pic, string type, bool bIsMax)
		{
			picId = pic;
			this.type = type;
			isMax = bIsMax;
		}
	}
	
	GameObject fightBuildingPrefab;
	
	public string bgm = "battle/battleNormal1";
	
	GameObject pikePrefab;
	
	GameObject cavalryPrefab;
	
	GameObject archorPrefab;
	
	GameObject enemyGeneralsDebutPrefab;
	
	GameObject skill_display;
	
	GameObject Transcript_PVE;
	GameObject Transcript_PVP;
	GameObject Transcript_Activity;
	GameObject Transcript_ClanWar;
	
	
	Transform TimeSprite;
	
	/// <summary>
	/// The setter applies at once when the timer node is cached. While the value is false,
	/// LateUpdate also stops refreshing the timer text.
	/// </summary>
	public bool TimeSpriteDisplay{
		set {
			_timeSpriteDisplay = value;
			if (TimeSprite != null) {
				TimeSprite.gameObject.SetActive(value);
			}
		}
		get {
			return _timeSpriteDisplay;
		}
	}
	
	/// <summary>
	/// Static, so startGame's one-time skip carries over to the next battle.
	/// </summary>
	public static bool showCameraIntro = true;

	bool hasError = false;
	
	private BloodBar playerBloodBar;
	private BloodBar enemyBloodBar;

	/// <summary>
	/// Spawns waves on the physics tick, only during battle and only after a loss has requested it.
	/// </summary>
	void FixedUpdate()
	{
		if(inited == false || mBattleStarted == false || battleController == null)
		{
			return;
		}
		
		bool isInBattle = battleController.isInBattleState();
		
		if(isInBattle && mNeedCheckAppear)
		{
			chkAndSendEnemy();
		}
	}

	/// <summary>
	/// Negative remaining time is shown as 0:00.
	/// </summary>
	void UpdateTimeLeft(int left_time)
	{
		if(m_TimeLabel == null)
		{
			return ;
		}
		
		m_TimeLabel.text = ConversionTime(Mathf.Max(left_time, 0));
	}
	/// <summary>
	/// 更新的属性变化。
	/// </summary>
	bool ui_display_need_updated = false;

	/// <summary>
	/// The setter only records the change. LateUpdate applies it once the battle has started, so a
	/// value set earlier is kept until then.
	/// </summary>
	public bool auto_button_display{
		get {
			return _auto_button_display;
		}
		set {
			if( _auto_button_display != value ) {
				_auto_button_display = value;
				ui_display_need_updated = true;
			}
		}
	}
	public bool pause_display {
		get {
			return _pause_button_display;
		}

		set {
			if ( _pause_button_display != value ) {
				_pause_button_display = value;
				ui_display_need_updated = true;
			}
		}
	}
	
}
