/*
 * Runs a real-time battle as a singleton MonoBehaviour. Update branches on BattleState, and while
 * in battle BattleLoop advances the fight in ticks of m_loopInterval seconds: AI, then attacks,
 * then movement with collision avoidance, then removal of the dead, then a result check. Armies
 * live in m_battleArmyArray, mirrored by myArmys and enemyArmys; addArmyToArmyArray and
 * DestroyGameObject keep the three lists in step. Mouse, touch and pinch input picks an army and
 * sets its target through raycasts from the main camera. Skills run through a ConfirmSkill or
 * AiConfirmSkill state, whose callbacks are wired once per skill in Update and unwound by
 * EndSkill.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

//戦闘中のゲーム全体の動きを制御する（ゲームマネージャー的な位置づけ）
public partial class BattleController : MonoBehaviour {
    /// <summary>
    /// Set in Awake and returned by GetInstance, so the last controller to wake becomes the shared
    /// instance.
    /// </summary>
    public static BattleController m_instance;

    /// <summary>
    /// Final outcome of a battle. BattleLoop stores it in m_result, and battleEndListener receives
    /// it.
    /// </summary>
    public enum BattleResult {
        Battle_Result_None,
        Battle_Result_Win,
        Battle_Result_LoseWithAllArmyDefeated,
        Battle_Result_LoseWithAllBuildingBroken,
        Battle_Result_LoseWithTimeUp,
        Battle_Result_LoseWithGiveUp,
        Battle_Result_LoseWithKeyArmyDefeated,
        Battle_Result_LoseWithKeyBuildingBroken,
        Battle_Result_LoseWithSerialCheckError,
    }

    /// <summary>
    /// Top-level mode that Update switches on. Only Battle_InBattle runs the battle tick and reads
    /// input, and Battle_ToNext only moves own armies. The other listed modes freeze army animation
    /// and push the loop clock forward.
    /// </summary>
    public enum BattleState {
        Battle_Close,
        Battle_InBattle,
        Battle_Menu,
        Battle_ConfirmSkill,
        Battle_AiConfirmSkill,
        Battle_WholeEffectAppear,
        Battle_Win,
        Battle_Lose,
        Battle_LoseAndRetry,
        Battle_GiveUp,
        Battle_Continue,
        Battle_InDuel,
        Battle_InTalk,
        Battle_Popup,
        Battle_Tutorial,
        Battle_Prolouge,
        Battle_WaitPvpResult,
        Battle_Pause,
        Battle_ToNext,
    }

    /// <summary>
    /// Chosen per stage through winCondition and checked in judgeBattleResult. The numeric values
    /// are set explicitly, so they can match stored stage data.
    /// </summary>
    public enum WinCondition {
        Win_Condition_DefeatBoss = 1,
        Win_Condition_BreakBuildings = 2,
        Win_Condition_KillAllEnermy = 3,
        Win_Condition_SerialCheckRight = 4,
        Win_Condition_DefeatNormalGeneral = 5,
    }

    /// <summary>
    /// What the current press or drag began on. chkBattleLayerMouseDown and chkUILayerOutsideFace
    /// set it, and HandleTouchMessage uses it to route hold and release events.
    /// </summary>
    public enum TouchObjectType {
        Touch_Object_Type_None = 0,
        Touch_Object_Type_Pinch = 1,
        Touch_Object_Type_Field = 2,
        Touch_Object_Type_Army = 3,
        Touch_Object_Type_ArmyFace = 4,
        Touch_Object_Type_Building = 5,
    }

    /// <summary>
    /// Receives the previous and the new state whenever changeState actually switches state.
    /// </summary>
    public delegate void StateDelegate(BattleState oldState, BattleState newState);

    public StateDelegate onStateChange;

    /// <summary>
    /// Counts back attacks made by the player's armies (see OnArmyBackAttack). CalcWinStar reads it
    /// for star conditions 7 and 8.
    /// </summary>
    public int backAttackCount;
    /// <summary>
    /// Read by CalcWinStar for star conditions 9 and 10. Nothing in this class increments it.
    /// </summary>
    public int restrainAttackCount;
    public int star;
    public int InjuryMulti = 1;
    //ステージ内情報
    BattleLastUseTable m_armyCollisionTable = new BattleLastUseTable();
    /// <summary>
    /// Scene object that holds the BattleSkillController. It is active only while a skill is being
    /// confirmed or executed.
    /// </summary>
    GameObject m_skillRangeDetect;
    BattleSkillController m_battleSkillController;
    [SerializeField]
    GameObject m_uiRoot;
    Camera m_cameraMain;
    BattleMain m_battleMain;
    Camera m_cameraUi;
    BattleMainCamera m_battleMainCamera;
    //１ターンの間隔
    float m_loopInterval = 0.2f;

    /// <summary>
    /// Camera shake strengths, assigned in Start and passed to ShakeCamera when armies die or
    /// buildings break.
    /// </summary>
    BattleMainCamera.ShakeType m_armyCollisonShake;
    BattleMainCamera.ShakeType m_armyAttackBuildingShake;
    BattleMainCamera.ShakeType m_armyBreakBuildingShake;
    BattleMainCamera.ShakeType m_armykillBossShake;
    //マウス移動可能なフィールドの左上と右下
    float m_mapLimitMaxX = 7.5f;
    float m_mapLimitMinX = -7.5f;
    float m_mapLimitMaxZ = 11f;
    float m_mapLimitMinZ = -13f;

    //バトルメインで表示している兵士隊
    [SerializeField]
    List<BattleBuilding> m_battleBuildingArray = new List<BattleBuilding>();
    [SerializeField]
    List<BattleArmy> m_battleArmyArray = new List<BattleArmy>();
    [SerializeField]
    List<BattleArmy> m_battlekilledArmyArray = new List<BattleArmy>();

    /// <summary>
    /// Own-side subset of m_battleArmyArray. It is kept in step by addArmyToArmyArray and
    /// DestroyGameObject.
    /// </summary>
    public List<BattleArmy> myArmys = new List<BattleArmy>();
    /// <summary>
    /// Enemy-side subset of m_battleArmyArray. Its count is what the kill-all-enemies win check
    /// reads.
    /// </summary>
    public List<BattleArmy> enemyArmys = new List<BattleArmy>();

    /// <summary>
    /// Maps army id to the number of times that army died on the player's side. CalcWinStar reads
    /// only the number of distinct ids.
    /// </summary>
    Dictionary<int, int> armyDeadCount = new Dictionary<int, int>();

    /// <summary>
    /// Not read anywhere in this class.
    /// </summary>
    private int m_saveDataIntervalCount = 50;
    private TouchObjectType m_touchObjectType = TouchObjectType.Touch_Object_Type_None;

    /// <summary>
    /// ObscuredFloat keeps the value obscured in memory. The implicit conversions let it be used
    /// like a float.
    /// </summary>
    public ObscuredFloat skillGuageMax = (ObscuredFloat)20f;
    private ObscuredFloat m_playerSkillGuageInc = 0.2f;

    /// <summary>
    /// Per-tick gauge gain for enemy armies, used by IncEnemySkillGuage when no explicit amount is
    /// given.
    /// </summary>
    private float m_enemySkillGuageInc = 0.2f;
    private float m_enemySkillGuageOrignInc = 0.2f;

    /// <summary>
    /// Viewport distance between the two pinch fingers at the previous pinch event. Pinch uses it
    /// to compute the zoom delta.
    /// </summary>
    float m_beforeDist;
    /// <summary>
    /// m_startPos stays at the press point for the whole drag, so swipe length and tap detection
    /// measure from it. m_touchBeginPos is updated every held frame.
    /// </summary>
    Vector3 m_touchBeginPos;
    Vector3 m_startPos;
    /// <summary>
    /// The -1 default marks no event index yet. ExecuteLoopSendData copies m_curEventIndex into the
    /// save data.
    /// </summary>
    private int m_curEventIndex = -1;
    private int m_finallyEventIndex = -1;

    /// <summary>
    /// Changing this through changeState notifies onStateChange. Setting it through the battleState
    /// property or directly does not.
    /// </summary>
    private BattleState m_battleState = BattleState.Battle_Close;
    [SerializeField]
    private BattleArmy m_selectArmy;
    [SerializeField]
    private BattleArmy m_selectAiArmy;
    /// <summary>
    /// Counts battle ticks. It is incremented once per BattleLoop pass, including the early return
    /// when the enemy AI calls a skill.
    /// </summary>
    private int m_loopCount = 0;
    /// <summary>
    /// Incremented alongside m_loopCount, but only while the shared save data marks the battle as a
    /// continue.
    /// </summary>
    private int m_continueLoopCount = 0;
    /// <summary>
    /// Time.time of the last tick, and the Time.time at or after which BattleLoop runs again.
    /// UpdateLoopTime shifts both while the battle is frozen.
    /// </summary>
    private float m_loopExecuteTime;
    private float m_nextLoopExecuteTime;
    private BattleAI m_battleAIPlayer;
    private BattleAI m_battleAIEnemy;
    /// <summary>
    /// Exposed through isAIPlayerChange. This class does not read it.
    /// </summary>
    private bool m_isAIPlayerChange = false;
    private bool m_isSwiping;
    private Defines.BattleType m_battleType;
    private WinCondition m_WinCondition;
    /// <summary>
    /// Boss and key-army bookkeeping. The remain counters fall in DestroyGameObject, and
    /// judgeBattleResult compares them to decide win or loss.
    /// </summary>
    private int m_bossCount;
    private int m_keyArmyCount;
    private int m_remainBossCount;
    private int m_normalBossCount;
    private int m_remainNormalBossCount;
    /// <summary>
    /// Set by putArmyToBattle when an important enemy enters. DefeatBoss stages can only be won
    /// once it is true, so an empty boss count alone does not give a win.
    /// </summary>
    public bool hasBossAppear;
    private int m_remainKeyArmyCount;
    /// <summary>
    /// Battle clock in seconds. Only updateTime reduces m_timeRemain, by m_loopInterval per judged
    /// tick.
    /// </summary>
    private float m_timeLimit;
    private float m_timeRemain;
    private float m_enemySkillGuageStart;
    /// <summary>
    /// Guards the one-time wiring of skill callbacks in Update's skill states. EndSkill,
    /// SkillCancel and TestChangeSkill clear it.
    /// </summary>
    private bool m_isSkillListened = false;
    private int m_getGem;
    /// <summary>
    /// Running totals of carryExp and carryMoney from every army passed to DestroyGameObject,
    /// whatever its side.
    /// </summary>
    private int m_dropedExp;
    private int m_dropedMoney;
    private int m_pvpMoney;
    private int m_pvpStock;
    /// <summary>
    /// Set once by StartInBattle, so later calls do nothing.
    /// </summary>
    private bool m_isBattleStart = false;
    private bool m_isLoadingScene = false;
    /// <summary>
    /// Decremented for enemies destroyed in PvE battles. Other code sets its starting value through
    /// the property.
    /// </summary>
    private int m_currentEnemyOnBattleField;
    /// <summary>
    /// Effect prefab loaded in Start. DestroyGameObject instantiates it where an enemy army dies.
    /// </summary>
    GameObject m_goldBreakPrefab;

	//保存してサーバに転送する情報
	private BattleResult m_result = BattleResult.Battle_Result_None;

	//リザルト画面の情報
	public List<int> winStars = new List<int>();
	/// <summary>
	/// Filled by CalcWinStar with the winStars entries whose conditions were met, in the same
	/// order.
	/// </summary>
	public List<int> gotStars = new List<int>();
    // 落としたアイテム
    private List<BattleController.DropArmyData> m_dropedArmyArray = new List<BattleController.DropArmyData> ();
    //内応攻撃を受けない
    public bool InjuryDisable = false;
    /// <summary>
    /// When false, BattleLoop still runs but HandleTouchMessage is skipped, so the player cannot
    /// issue orders.
    /// </summary>
    public bool touch_enabled = true;
    /// <summary>
    /// When false, judgeBattleResult is not called, so the battle neither ends nor counts down its
    /// timer. A result stored through the result property is still acted on.
    /// </summary>
    public bool checkResult = true;
    /// <summary>
    /// Static, so it survives scene reloads and is shared across instances. isContinue on it
    /// changes reinforcement and loop-count behaviour.
    /// </summary>
    private static BattleSaveData m_saveData = new BattleSaveData ();
    public event OnBattleEnd battleEndListener;
    public event OnArmyAppear battleArmyAppearListener;
    public event OnArmyDisappear battleArmyDisappearListener;
    public event OnUseSkill battleComfirmSkillListener;
    /// <summary>
    /// Plain delegate field rather than an event, so outside code may overwrite it. WinBattle
    /// invokes it before checking for a next level.
    /// </summary>
    public OnBattleClear battleClearListener;
    public BattleFightSetting setting = new BattleFightSetting();
    /// <summary>
    /// Hidden parent object, created in Awake, where fallen own armies are parked deactivated
    /// instead of destroyed. This is what lets reviveArmy bring them back.
    /// </summary>
    GameObject tomb;

    public delegate void OnBattleEnd(BattleResult battleResult);
    public delegate void OnArmyAppear(BattleArmy army);
    public delegate void OnArmyDisappear(BattleArmy army, int moneyCount);
    public delegate void OnUseSkill(BattleArmy army, bool isSkillEnable);
    public delegate void OnBattleClear();

    /// <summary>
    /// Identity and picture name of an army dropped as loot. ExecuteLoopSendData copies the list
    /// into the save data.
    /// </summary>
    public class DropArmyData{
        public int dropArmyGid;
        public string dropArmyPicture;
    }

	public Camera gameCamera
    {
        get{
            return m_cameraMain;
        }
    }

    public bool isSwiping
    {
        get {
            return m_isSwiping;
        }
    }

    /// <summary>
    /// Elapsed battle seconds, measured in tick units, because m_timeRemain only falls in
    /// updateTime.
    /// </summary>
    public float battleTime
    {
        get {
            return m_timeLimit - m_timeRemain;
        }
    }

    /// <summary>
    /// Builds a new list on every call, filtered by isBossPrefab rather than by armyEffect.
    /// </summary>
    public List<BattleArmy> Bosses
    {
        get {
            return enemyArmys.FindAll(enemy => enemy.isBossPrefab == true);
        }
    }

    public int enemyCountOnBattle {
        get {
            return enemyArmys.Count;
        }
    }

    /// <summary>
    /// Counts repeated deaths of the same army id. A first death adds the key with count 1, and a
    /// revive and second death makes it 2.
    /// </summary>
    private void AddDeadLog(BattleArmy army) {
        if (armyDeadCount.ContainsKey(army.id)) {
            armyDeadCount[army.id]++;
        } else {
            armyDeadCount.Add(army.id, 1);
        }
    }

    /// <summary>
    /// Only back attacks made by the player's armies count. Each one updates the on-screen tip with
    /// the new total.
    /// </summary>
    public void OnArmyBackAttack(BattleArmy army, BattleArmy attacker)
    {
        if (attacker.isMyArmy()) {
            backAttackCount++;
            m_battleMain.ShowBackAttackTip(backAttackCount, 1);
        }
    }

	public BattleResult result {
		get {
			return m_result;
		}
		set {
			m_result = value;
		}
	}

    /// <summary>
    /// Awake runs before any Start, so GetInstance is valid for other components' Start methods.
    /// Pair entries in the collision table get a timeout of 8.
    /// </summary>
    void Awake()
    {
        m_instance = this;
        m_armyCollisionTable.SetTimeout(8);
        tomb = new GameObject("tomb");
        tomb.transform.parent = transform;
    }

    /// <summary>
    /// Rebuilds gotStars from scratch by checking each condition id in winStars. Condition ids not
    /// handled below are never awarded, and an empty winStars leaves gotStars empty.
    /// </summary>
    public void CalcWinStar()
    {
        gotStars.Clear();
        if (winStars.Count == 0) {
            return;
        }

        bool isTrue = false;
        for (int i = 0; i < winStars.Count; i++) {
            isTrue = false;

            //条件1 勝利で星１
            if (winStars[i] == 1) {
                // Condition 1 is granted whenever this runs, which includes being called from the
                // loss branch of BattleLoop.
                isTrue = true;
            }

            //条件2-3 XX分XX秒以内に勝利
            if (winStars[i] == 2 || winStars[i] == 3) {

                // Both values are rounded up to whole seconds first. With limit 180 and 119.8
                // seconds left: 180 - 120 = 60, which meets the 60-second star (id 2) and the
                // 120-second star (id 3).
                int battleTime = timeLimit - timeRemain;
                int winStarTime = 60;
                if (winStars[i] == 3) {
                    winStarTime = 120;
                }

                if (battleTime <= winStarTime) {
                    isTrue = true;
                }
            }

            //条件4 敵味方共に無傷で完全勝利
            if (winStars[i] == 4) {
                // Condition 4 holds only when no enemy-side army is left in m_battleArmyArray.
                isTrue = true;
                m_battleArmyArray.ForEach((BattleArmy army) => {
                    if(army.side == BattleObject.ObjectSide.Object_Side_Enemy){
                        isTrue = false;
                    }
                });
            }

            //条件5-6 誰も死なずに完全勝利
            if (winStars[i] == 5 || winStars[i] == 6) {
                // This counts distinct army ids that died, not total deaths. One army dying twice
                // gives 1, which still passes condition 6.
                int deadCount = armyDeadCount.Keys.Count;

                if (winStars[i] == 5 && deadCount == 0) {
                    isTrue = true;
                } else if (winStars[i] == 6 && deadCount <= 1) {
                    isTrue = true;
                }
            }

            //条件7-8 背後攻撃
            if (winStars[i] == 7 || winStars[i] == 8) {
                if (winStars[i] == 7 && backAttackCount >= 3) {
                    isTrue = true;
                } else if (winStars[i] == 8 && backAttackCount >= 5) {
                    isTrue = true;
                }
            }

            //条件9-10 相性補正効果の発生
            if (winStars[i] == 9 || winStars[i] == 10) {
                if (winStars[i] == 9 && restrainAttackCount >= 5) {
                    isTrue = true;
                } else if (winStars[i] == 10 && restrainAttackCount >= 10) {
                    isTrue = true;
                }
            }

            // A met condition stores its id, not a star count.
            if (isTrue) {
                gotStars.Add(winStars[i]);
            }
        }
    }

    /// <summary>
    /// Returns whichever controller ran Awake last. It is null before any Awake.
    /// </summary>
    public static BattleController GetInstance()
    {
        return m_instance;
    }

    /// <summary>
    /// Looks up scene objects by fixed names ("UI Root", "Main Camera", the "Camera" child of
    /// GameApplication, "SkillRangeDetect"), so those objects must exist when Start runs.
    /// </summary>
    void Start()
    {
        m_selectArmy = null;

        // Component.camera and GameObject.camera are the older Unity shortcut accessors for the
        // attached Camera.
        m_uiRoot = GameObject.Find("UI Root").gameObject;
        m_cameraMain = GameObject.Find("Main Camera").camera;
        m_cameraUi = GameApplication.instance.transform.Find("Camera").camera;

        m_skillRangeDetect = GameObject.Find("SkillRangeDetect");
        m_battleSkillController = m_skillRangeDetect.GetComponent<BattleSkillController>();
        m_skillRangeDetect.SetActive(false);

        m_battleMain = m_uiRoot.GetComponent<BattleMain>();
        m_battleMainCamera = m_cameraMain.GetComponent<BattleMainCamera>();
        // Shares the same list object with BattleMain, so buildings removed in DestroyGameObject
        // also vanish from BattleMain's list.
        m_battleBuildingArray = m_battleMain.m_buildings;

        // The null checks keep a second Start from adding duplicate AI components. The enemy AI
        // also gets a maximum interval of 20.
        if (m_battleAIEnemy == null) {
            m_battleAIEnemy = gameObject.AddComponent<BattleAI>();
            m_battleAIEnemy.SetMaxInterval(20);
            m_battleAIEnemy.Init(BattleObject.ObjectSide.Object_Side_Enemy);
        }
        if (m_battleAIPlayer == null) {
            m_battleAIPlayer = gameObject.AddComponent<BattleAI>();
            m_battleAIPlayer.Init(BattleObject.ObjectSide.Object_Side_Self);
        }

        // Starts closed. Nothing is simulated until StartInBattle or another caller moves the
        // state to Battle_InBattle.
        m_battleType = Defines.BattleType.Battle_Type_None;
        changeState(BattleState.Battle_Close);

        m_armyCollisonShake = BattleMainCamera.ShakeType.Shake_Small;
        m_armyAttackBuildingShake = BattleMainCamera.ShakeType.Shake_Small;
        m_armyBreakBuildingShake = BattleMainCamera.ShakeType.Shake_Large;
        m_armykillBossShake = BattleMainCamera.ShakeType.Shake_Middle;
        // Resources.Load returns null when the path is missing. DestroyGameObject instantiates
        // this prefab without checking.
        m_goldBreakPrefab = Resources.Load("Effect/Jinbin_death") as GameObject;
    }

    //勝利のためのボスと兵糧の初期化
    public void InitBattleElements()
    {

        // Resets the clock to 180 seconds and zeroes every boss and key-army counter. Stage setup
        // code is expected to set the real counts through the properties after this call. The
        // battle type is copied from BattleMain.
        m_getGem = 0;
        m_timeLimit = 180f;
        m_timeRemain = m_timeLimit;
        m_bossCount = 0;
        m_remainBossCount = 0;
        m_normalBossCount = 0;
        m_remainNormalBossCount = 0;
        m_keyArmyCount = 0;
        m_remainKeyArmyCount = 0;

        BattleMain battleMain = m_uiRoot.GetComponent<BattleMain>();
        m_battleType = battleMain.m_battleType;
    }

    public bool isPlayerAiApply {
        get {
            return currPlayerAiApply;
        }
    }

    /// <summary>
    /// Player AI flag. ApplyPlayerAI writes it to every army currently in myArmys. Armies added
    /// later keep their own isArmyAIApply value.
    /// </summary>
    bool currPlayerAiApply;
    public void ApplyPlayerAI(bool isAiApply)
    {
        myArmys.ForEach(army=>
        {
            army.isArmyAIApply = isAiApply;
        });
        currPlayerAiApply = isAiApply;
    }

    //バトルのBGM選択（平常か緊縛か？）
    public void PlayBackgroundMusic(bool isNormal)
    {
        // Random.Range with int arguments excludes the upper bound, so bgmType is 0 or 1.
        if (isNormal) {
            int bgmType = UnityEngine.Random.Range(0, 2);
            if (bgmType == 0) {
                SoundManager.PlayBgm("battle/battleNormal1");
            } else {
                SoundManager.PlayBgm("battle/battleNormal1");
            }
        } else {
            SoundManager.PlayBgm("battle/battleHigh");
        }
    }

    //ピンチ検出・モバイル用機能
    public bool Pinch()
    {
        // Pinch handling needs exactly two touches. Any other count returns false so the caller
        // can treat the input as something else.
        if (Input.touchCount != 2) {
            return false;
        }

        Vector2 touchPos1 = Vector2.zero;
        Vector2 touchPos2 = Vector2.zero;
        // A single phase describes both fingers. Stationary returns false before any distance or
        // raycast work.
        TouchPhase touchPhase = GetTouchPositions(out touchPos1, out touchPos2);
        // Viewport coordinates run from 0 to 1, so the finger distance does not depend on screen
        // resolution.
        Vector2 touchF1 = m_cameraMain.ScreenToViewportPoint(touchPos1);
        Vector2 touchF2 = m_cameraMain.ScreenToViewportPoint(touchPos2);
        if (touchPhase == TouchPhase.Stationary) {
            return false;
        }

        Debug.Log("touchPos1: " + touchPhase + " " + touchPos1 + " " + touchPos2 + " ================================");
        switch (touchPhase) {
            case TouchPhase.Began:
                // Records the starting finger distance. The pinch only counts if the midpoint
                // between the fingers hits a collider.
                m_beforeDist = Vector3.Distance(touchF1, touchF2);

                RaycastHit hit;
                Ray ray = m_cameraMain.ScreenPointToRay(Vector3.Lerp(touchPos1, touchPos2, 0.5f));
                if (Physics.Raycast(ray, out hit)) {
                    Debug.Log("TouchPhase.Began m_beforeDist: " + m_beforeDist + " hit.point: " + hit.point);
                    m_touchObjectType = TouchObjectType.Touch_Object_Type_Pinch;
                } else {
                    Debug.Log("miss");
                    return false;
                }
            	break;
            case TouchPhase.Moved:
                // The zoom amount is the change in viewport distance times 40. Fingers spreading
                // from 0.30 to 0.35 apart pass 0.05 × 40 = 2 to Zoom, centred on the world point
                // under the midpoint.
                float curDist = Vector3.Distance(touchF1, touchF2);
                Vector3 centerPos = Vector3.Lerp(touchPos1, touchPos2, 0.5f);
                ray = m_cameraMain.ScreenPointToRay(centerPos);
                if (Physics.Raycast(ray, out hit)) {
                    Vector3 curPos = hit.point;
                    Debug.Log("TouchPhase.Moved curDist: " + curDist + " centerPos: " + centerPos + " curPos:" + curPos);
                    ZoomByPinch(curPos, (curDist - m_beforeDist) * 40);
                    // Storing the new distance makes each Moved event zoom by the change since the
                    // last event, not since Began.
                    m_beforeDist = curDist;
                } else {
                    Debug.Log("miss");
                    return false;
                }
            	break;
            // Releasing the pinch clears the touch type, so the next single press starts fresh.
            case TouchPhase.Ended:
                Debug.Log("TouchPhase.Ended");
                m_touchObjectType = TouchObjectType.Touch_Object_Type_None;
                break;
        }
        // Reaching here means the two-finger input was handled as a pinch.
        return true;
    }
    private void ZoomByPinch(Vector3 pos,float distance)
    {
        m_battleMainCamera.Zoom(pos, distance);
    }

    //戦闘前は、動いてほしくない
    public void StartInBattle()
    {
        // Leaves a Battle_Menu state in place, so a battle started behind an open menu begins once
        // the menu closes. The camera's stored position is synced to its current transform.
        if (!m_isBattleStart) {
            if(m_battleState != BattleState.Battle_Menu)
                changeState(BattleState.Battle_InBattle);

            m_isBattleStart = true;
            m_battleMainCamera.pos = m_battleMainCamera.transform.position;
        }
    }

    void Update()
    {
        // Runs every frame. Every frozen state calls UpdateLoopTime so the tick clock does not run
        // ahead while the battle is stopped.
        switch (m_battleState) {
        case BattleState.Battle_Close:
            //何もしない
            break;
        // resumeAllArmyAction returns at once when armies are already running, so calling it every
        // frame costs little.
        case BattleState.Battle_InBattle:
            //ポーズ解除時には動いている状態に戻さなければいけないが、エフェクトの戻りがいつなのかわからないので、一括解除
            resumeAllArmyAction();
            BattleLoop();
            // BattleLoop runs before input, so orders given this frame take effect on the next
            // tick.
            if (touch_enabled) HandleTouchMessage();
            break;
        // Menu, pause and talk also drop the selection, so a drag in progress cannot keep steering
        // an army after play resumes.
        case BattleState.Battle_Menu:
            m_selectArmy = null;
            UpdateLoopTime();
            resetAllArmyAction();
            resetAllBuildingEffect();
            break;
        // The listener check and m_isSkillListened make the wiring below happen once per skill.
        // Each pass replaces the previous callbacks on BattleMain and the skill controller.
        case BattleState.Battle_ConfirmSkill:
            // battleComfirmSkillListener is told false here: the skill is not yet confirmable
            // until SkillTriggerChange reports a trigger.
            if (battleComfirmSkillListener != null && !m_isSkillListened) {
                battleComfirmSkillListener(m_selectArmy, false);
                m_isSkillListened = true;

                m_battleMain.ResetSkillEvent();
                m_battleMain.skillEmitEvent = SkillConfirm;
                m_battleMain.skillCancelEvent = SkillCancel;

                m_battleSkillController.ResetSkillEvent();
                m_battleSkillController.skillTriggerChangeEvent = SkillTriggerChange;
                m_battleSkillController.skillDamageEvent = SkillDamageTime;
                m_battleSkillController.skillExecutedEvent = SkillEmitOver;
                m_skillRangeDetect.SetActive(true);
                resetAllArmyAction();
            }
            UpdateLoopTime();
            resetAllBuildingEffect();
            break;
        // The AI path wires only emit, damage and finish callbacks. There is no cancel or trigger
        // callback because no player input is involved.
        case BattleState.Battle_AiConfirmSkill:
            if (battleComfirmSkillListener != null && !m_isSkillListened) {
                battleComfirmSkillListener(m_selectAiArmy, false);
                m_isSkillListened = true;

                m_battleMain.ResetSkillEvent();
                m_battleMain.skillEmitEvent = AiSkillConfirm;

                m_battleSkillController.ResetSkillEvent();
                m_battleSkillController.skillDamageEvent = SkillDamageTime;
                m_battleSkillController.skillExecutedEvent = SkillEmitOver;
                m_skillRangeDetect.SetActive(true);
                resetAllArmyAction();
            }
            UpdateLoopTime();
            resetAllBuildingEffect();
            break;
        // Freezes armies and buildings while a full-screen effect plays, and keeps the loop clock
        // moving.
        case BattleState.Battle_WholeEffectAppear:
            UpdateLoopTime();
            resetAllArmyAction();
            resetAllBuildingEffect();
            break;
        // All three end states freeze the field but keep shifting the loop clock.
        case BattleState.Battle_Win:
        case BattleState.Battle_Lose:
        case BattleState.Battle_LoseAndRetry:
            UpdateLoopTime();
            resetAllArmyAction();
            resetAllBuildingEffect();
            break;
        // Does nothing at all, not even the clock shift.
        case BattleState.Battle_Continue:
            //通信中
            break;
        case BattleState.Battle_Pause:
            m_selectArmy = null;
            UpdateLoopTime();
            resetAllArmyAction();
            resetAllBuildingEffect();
            break;
        case BattleState.Battle_InTalk:
            m_selectArmy = null;
            UpdateLoopTime();
            resetAllArmyAction();
            resetAllBuildingEffect();
            break;
        // Runs the move-only tick. ExecuteLoopArmyMove skips army collision checks in this state.
        case BattleState.Battle_ToNext:
            resumeAllArmyAction();
            BattleLoopToNext();
            break;
        }
    }

    /// <summary>
    /// Once the scheduled tick time has passed, each frame adds the frame's deltaTime to both
    /// timestamps. They then keep pace with the clock instead of falling further behind while the
    /// battle is frozen.
    /// </summary>
    private void UpdateLoopTime()
    {
        float curTime = Time.time;
        if (m_nextLoopExecuteTime <= curTime) {
            //タイムスタンプ更新
            float dt = Time.deltaTime;
            nextLoopExecuteTime += dt;
            LoopExecuteTime += dt;
        }
    }

    //入力処理
    private void HandleTouchMessage()
    {

        // Mouse input covers both desktop clicks and single touches, since Unity maps the first
        // touch to mouse button 0 by default.
        Vector3 mouse_pos = Input.mousePosition;
        //最初の入力処理
        if (Input.GetMouseButtonDown(0)) {
            // mouse button press
            // UIレイヤーに反応があったら実行しない
            if(TestUIHit(mouse_pos)) return;
            // Selects the army under the pointer, or clears the selection and the touch type when
            // nothing is hit.
            chkBattleLayerMouseDown(mouse_pos);
            m_touchBeginPos = mouse_pos;
            m_startPos = mouse_pos;
        } else if (Input.GetMouseButton(0)) {
            // mouse button hold
            if(TestUIHit(mouse_pos)) return;
            // Only presses that started on an army or an army face respond while held. Field and
            // building presses are ignored.
            switch (m_touchObjectType) {
                case TouchObjectType.Touch_Object_Type_Army:
                    mouseButtonArmy(mouse_pos);
                    break;
                // Face drags retarget continuously, with the target icon shown, and only for the
                // player's own armies.
                case TouchObjectType.Touch_Object_Type_ArmyFace:
                    if(m_selectArmy!=null && m_selectArmy.side == BattleObject.ObjectSide.Object_Side_Self)
                        UpdateArmyTarget(m_selectArmy, mouse_pos,true);
                    break;
                case TouchObjectType.Touch_Object_Type_Building:
                    break;
                case TouchObjectType.Touch_Object_Type_Field:
                    break;
                default:
                    break;
            }
            // m_touchBeginPos follows the pointer each held frame. m_startPos stays at the press
            // point.
            m_touchBeginPos = mouse_pos;
        }

        //処理終了
        if (Input.GetMouseButtonUp(0)) {
            // A release over UI returns here before clearing m_isSwiping, so that flag stays set
            // until the next press resets it.
            if(TestUIHit(mouse_pos)) return;
            // mouse button up
            switch(m_touchObjectType){
                case TouchObjectType.Touch_Object_Type_Army:
                    mouseButtonUpArmy(mouse_pos);
                    break;
            }
            // Cleared on every release that is not over UI, whatever was touched.
            m_isSwiping = false;
        }
    }

    /// <summary>
    /// Any collider hit by a ray from the UI camera counts as a UI hit. Battle input is then
    /// ignored for that event.
    /// </summary>
    private bool TestUIHit(Vector3 pos){
        Ray ray = m_cameraUi.ScreenPointToRay (pos);
        RaycastHit hit;
        if(Physics.Raycast(ray,out hit)){
            return true;
        }
        return false;
    }

    /// <summary>
    /// Dragging starts only after the pointer moves more than √50 ≈ 7 pixels from the press point:
    /// a 5 by 5 pixel move gives 50 and does not count, 6 by 5 gives 61 and does. After that, every
    /// held frame retargets with the icon shown.
    /// </summary>
    private void mouseButtonArmy(Vector3 mouse_pos)
    {
        if (m_selectArmy != null && mouse_pos != m_startPos && m_selectArmy.CanControl) {
            if (m_isSwiping) {
                UpdateArmyTarget(m_selectArmy, mouse_pos,true);
            } else {
                if ((m_startPos - mouse_pos).sqrMagnitude > 50) {
                    m_isSwiping = true;
                    UpdateArmyTarget(m_selectArmy, mouse_pos,true);
                }
            }
        }
    }

    private void mouseButtonUpArmy(Vector3 mouse_pos)
    {
        // Armies that cannot currently be controlled ignore the release. The army also stays
        // selected.
        if (m_selectArmy == null || !m_selectArmy.CanControl) {
            return;
        }
        // Unused distance. The tap test below uses the world-space distance instead.
        float endDiff = (mouse_pos - m_startPos).magnitude;
        Vector3 UIToWorldEnd = ScreenToWorld(mouse_pos);
        Vector3 UIToWorldStart = ScreenToWorld(m_startPos);
        // Both ends go through ScreenToWorld, which gives Vector3.zero on a miss. Two misses
        // therefore measure 0.
        float UIToWorldDiff = (UIToWorldEnd - UIToWorldStart).magnitude;
        //ワールド座標で0.1より大きくスワイプ移動したら命令
        if (m_selectArmy == RaycastArmy(mouse_pos) && UIToWorldDiff <= 0.1f) {
        } else {
            // A release away from the pressed army, or one that moved more than 0.1 world units,
            // issues a final order with the target icon hidden. A short tap on the same army gives
            // no order.
            UpdateArmyTarget(m_selectArmy, mouse_pos);
        }
    }

    private void chkBattleLayerMouseDown(Vector3 mouse_pos)
    {
        // Selection is replaced on every press, so pressing empty ground deselects.
        BattleArmy selectedArmy = RaycastArmy(mouse_pos);
        m_isSwiping = false;
        m_selectArmy = selectedArmy;
        if (selectedArmy == null) {
            this.m_touchObjectType = TouchObjectType.Touch_Object_Type_None;
            return;
        } else {
            m_touchObjectType = TouchObjectType.Touch_Object_Type_Army;
            // Taking manual control of an AI-driven army switches its AI off and stamps the moment
            // with the whole-second remaining time.
            if (currPlayerAiApply) {
                m_selectArmy.armyAIStopTime = timeRemain;
                m_selectArmy.isArmyAIApply = false;
            }
        }
    }

    /// <summary>
    /// Selects an army from its on-screen face sprite, but only for own-side armies. Anything else
    /// clears the selection. Here the stop time is the unrounded m_timeRemain.
    /// </summary>
    private void chkUILayerOutsideFace(GameObject faceSprite)
    {
        m_selectArmy = null;
        OutSideFace outSideFace = faceSprite.GetComponent<OutSideFace>();
        if (outSideFace != null && outSideFace.army != null && outSideFace.army.side == BattleObject.ObjectSide.Object_Side_Self) {
            m_selectArmy = outSideFace.army;
            if (currPlayerAiApply) {
                m_selectArmy.armyAIStopTime = m_timeRemain;
                m_selectArmy.isArmyAIApply = false;
            }
            m_touchObjectType = TouchObjectType.Touch_Object_Type_ArmyFace;
        }
    }

	/// <summary>
	/// Returns the world point under a screen position, or Vector3.zero when the ray hits nothing.
	/// </summary>
	public Vector3 ScreenToWorld( Vector2 pos )
    {
        Ray ray = m_cameraMain.ScreenPointToRay( pos );
        RaycastHit hit;
        if ( Physics.Raycast( ray, out hit ) ) {
            return hit.point;
        } else {
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Adds to every own army that has a skill, never beyond the skill's cost. With cost 20, gauge
    /// 19.9 and step 0.2, the result is 20, not 20.1. A positive val replaces the per-tick step.
    /// </summary>
    private void IncSkillGuage( float val = 0 )
    {
        foreach (BattleArmy army in m_battleArmyArray) {
            if (army.isMyArmy() && army.battleSkill != null) {
                army.playerSkillGuage = Mathf.Min((float)army.battleSkill.cost, army.playerSkillGuage + (val > 0 ? val : playerSkillGuageInc));
            }
        }
    }

    /// <summary>
    /// Only enemies whose armyEffect is not None, which includes important and normal generals,
    /// build up a gauge. Ordinary enemy soldiers stay at their value.
    /// </summary>
    private void IncEnemySkillGuage( float val = 0 )
    {
        for (int i = 0; i < m_battleArmyArray.Count; i++) {
            BattleArmy army = m_battleArmyArray[i];
            if (army.isEnermy() && army.armyEffect != BattleArmy.ArmyEffect.Army_Effect_None && army.battleSkill != null) {
                army.playerSkillGuage = Mathf.Min((float)army.battleSkill.cost, army.playerSkillGuage + (val > 0 ? val : enemySkillGuageInc));
            }
        }
    }

    //バトル面で繰り返される処理（戦闘フェーズ）
    //非常に重いロジックが詰まった場所です、心してかかってください
    public void BattleLoop()
    {
        //前ループからの経過時間が一定時間以上になったら
        if (Time.time >= m_nextLoopExecuteTime) {
            // CopyNext runs for every army before the AI and combat steps of this tick use their
            // state.
            foreach (BattleArmy army in m_battleArmyArray) {
                army.CopyNext();
            }
            //まずはボスがある場合のAI処理
            //ここのAIメソッド内でAIが使いたいスキルを発動しているからますます複雑になっている。。。
            if (m_battleAIEnemy != null && !Defines.isSkillTestMode) {
                // When the enemy AI reports a skill cast, the tick stops here. Combat, the result
                // check and gauge gains are skipped, and the timestamps are left for
                // UpdateLoopTime to move while the skill state lasts.
                bool canCallSkill = m_battleAIEnemy.Auto(m_loopCount, m_battleArmyArray, m_battleBuildingArray);
                if (canCallSkill) {
                    //スキル発生
                    changeState(BattleState.Battle_AiConfirmSkill);
                    resetAllArmyAction();
                    //ターン数はここでも上げる
                    m_loopCount++;
                    //これでスキル発動後ターン終了となる
                    return;
                }
            }

            // The player AI sees all enemies plus only those own armies whose AI is still on, so
            // manually controlled armies are not ordered.
            if ( m_battleAIPlayer != null && !Defines.isSkillTestMode && currPlayerAiApply) {
                List<BattleArmy> enemyAndAiAppliedMyArmy = m_battleArmyArray.FindAll(army => army.isEnermy() || army.isArmyAIApply == true);
                m_battleAIPlayer.Auto(m_loopCount, enemyAndAiAppliedMyArmy, m_battleBuildingArray);
            }

            //状態変化した部隊のリスト
            HashSet<int> changedList = new HashSet<int>();

            //変化のあった部隊ごとにループ
            //ここからターン終了時の戦闘処理
            for (int i = 0; i < m_battleArmyArray.Count; i++) {
                BattleArmy aArmy = m_battleArmyArray[i];

                //戦闘フィールドに入っている場合
                if (aArmy.isInField) {
                    // Expired buffs are dropped before the army acts, so a buff only covers ticks
                    // in which it is still valid.
                    aArmy.RemoveTimeoutBuff();

                    //Hp, キャラ状態のチェック
                    if (aArmy.isAlive) {
                        //攻撃判定出し
                        aArmy.armyIsAttacking = false;

                        //ターゲットがある場合の攻撃処理
                        if (aArmy.targetObject != null && aArmy.IsAttackable(aArmy.targetObject, 0)) {
                            //ターゲットの攻撃
                            changedList.Add(aArmy.id);
                            // Both attacker and target go into the changed set before the attack
                            // resolves.
                            changedList.Add(aArmy.targetObject.id);
                            ExecuteLoopArmyAttack(aArmy, aArmy.targetObject);
                            // A target killed by this hit is removed at once, not at its own turn
                            // in the loop.
                            if (!(aArmy.targetObject.isAlive)) {
                                DestroyGameObject(aArmy.targetObject);
                            }
                        } else {
                            //ターゲットがある場合の追跡処理
                            bool isMove = false;
                            // With no target object, the army walks to its stored destination. It
                            // stays put only when already standing there.
                            if (aArmy.targetObject != null) {
                                isMove = ExecuteLoopArmyMove(aArmy, aArmy.targetObject.pos);
                            } else {
                                if (aArmy.targetDistination != aArmy.pos) {
                                    isMove = ExecuteLoopArmyMove(aArmy, aArmy.targetDistination);
                                }
                            }

                            //移動した場合のみAIによるターゲット更新
                            if (isMove) {
                                changedList.Add(aArmy.id);
                            } else if (aArmy.AutoAttackNearEnemy) {
                                // An army that could not move may attack the nearest attackable
                                // enemy army on its own, if AutoAttackNearEnemy is set. The found
                                // enemy also becomes its target.
                                BattleObject.Nearest<BattleArmy> nearest = BattleObject.FindNearestAttackable<BattleArmy>(aArmy,BattleObject.OtherSide(aArmy.side),m_battleArmyArray,aArmy.targetObject);
                                if (nearest != null) {
                                    ExecuteLoopArmyAttack(aArmy, nearest.obj);
                                    aArmy.SetTargetObject(nearest.obj);
                                    changedList.Add(aArmy.id);
                                    changedList.Add(nearest.obj.id);
                                }
                            }
                        }
                    } else {
                        //ターン開始時戦闘不能判定
                        DestroyGameObject(aArmy,aArmy.isKilledBySkill);
                    }
                }
            }

            //ループ終了処理
            m_loopCount++;
            // Continue ticks are counted apart, so saved progress can tell continued play from the
            // first run.
            if (m_saveData.isContinue) {
                m_continueLoopCount++;
            }

            // The next tick is scheduled from this tick's start time, so ticks are at least
            // m_loopInterval (0.2 s) apart and at most one runs per frame.
            m_loopExecuteTime = Time.time;
            m_nextLoopExecuteTime = LoopExecuteTime + m_loopInterval;

            //ゲーム勝利、ゲーム終了処理
            if (m_result == BattleResult.Battle_Result_None && checkResult) {
                // A result is only computed when none is stored and checkResult is on. The timer
                // counts down only inside this judgement.
                m_result = judgeBattleResult();
            }
            // A stored result is acted on again on every later tick that reaches this point.
            // LoseBattle changes the state, so Update stops calling BattleLoop after a loss.
            switch (m_result) {
                case BattleResult.Battle_Result_Win:
                    CalcWinStar();
                    WinBattle(m_result);
                    break;
                case BattleResult.Battle_Result_LoseWithAllArmyDefeated:
                case BattleResult.Battle_Result_LoseWithAllBuildingBroken:
                case BattleResult.Battle_Result_LoseWithTimeUp:
                case BattleResult.Battle_Result_LoseWithGiveUp:
                case BattleResult.Battle_Result_LoseWithKeyArmyDefeated:
                case BattleResult.Battle_Result_LoseWithSerialCheckError:
                    CalcWinStar();
                    LoseBattle(m_result);
                    break;
                // Skill gauges grow only on ticks with no result, and only after all combat for
                // the tick is done.
                default:
                    IncSkillGuage();
                    IncEnemySkillGuage();
                    break;
            }
        }
    }
    //これだけだと序盤に溜まった部隊は突出するから、ターン戦闘終了時にそれぞれもう一回、ターン開始前の移動を差し挟む
    public void BattleLoopToNext()
    {
        // Only own armies move here, straight toward their destinations. No attacks happen and no
        // result is judged, and the same tick interval applies.
        if (Time.time >= m_nextLoopExecuteTime) {
            foreach (BattleArmy aArmy in myArmys) {
                aArmy.CopyNext();

                //戦闘フィールドに入っている場合
                if (aArmy.isInField) {

                    // Armies already at their destination are skipped, as are those outside the
                    // field.
                    if (aArmy.targetDistination != aArmy.pos) {
                        ExecuteLoopArmyMove(aArmy, aArmy.targetDistination);
                    }
                }
            }
            //ループ終了処理
            m_loopExecuteTime = Time.time;
            m_nextLoopExecuteTime = LoopExecuteTime + m_loopInterval;
        }
    }

	//全部隊とその現在のHPからゲームのデータセーブ用formatに書き込むための関数
	protected void ExecuteLoopSendData(bool isToServer)
	{
        // Clears and refills the shared static save data with a full snapshot. Older entries
        // cannot survive into the new snapshot.
        m_saveData.Clear();
        m_saveData.loopCount = m_loopCount;
        m_saveData.curEventIndex = m_curEventIndex;
        m_saveData.dropedExp = m_dropedExp;
        m_saveData.dropedMoney = m_dropedMoney;
        // The drop list is copied, so later drops in the battle do not change this snapshot.
        m_saveData.dropedArmysArray = new List<DropArmyData>(m_dropedArmyArray);
        m_saveData.armyDataList.Clear();
        m_saveData.playerDeathArmyDataList.Clear();

        // Alive armies are saved with position, HP, buffs and skill gauge. Dead ones are saved
        // only as id and appearance number in the list below.
        foreach (BattleArmy army in m_battleArmyArray) {
            m_saveData.armyDataList.Add(new BattleSaveData.ArmyDataFormat(army.id, army.side, army.pos, army.curHp, army.appearNumber, army.armyEffect, army.armyType, army.buffDict, army.playerSkillGuage));
        }
        foreach (BattleArmy army in m_battlekilledArmyArray) {
            m_saveData.playerDeathArmyDataList.Add(new BattleSaveData.PlayerDeathArmyDataFormat(army.id, army.appearNumber));
        }
        m_saveData.buildingDataList.Clear();
        // Only buildings not on the player's side are saved.
        foreach (BattleBuilding building in m_battleBuildingArray) {
            if (building.side != BattleObject.ObjectSide.Object_Side_Self) {
                m_saveData.buildingDataList.Add(new BattleSaveData.BuildingDataFormat(building.side, building.pos, building.curHp));
            }
        }
    }
	//EDITモードを使うときか戦闘が終わったときにただ敵を消すための関数
	public void clearEnemy()
	{
		// Iterates over a copy because DestroyGameObject removes each army from enemyArmys.
		new List<BattleArmy>(this.enemyArmys).ForEach (army => {
    		this.DestroyGameObject (army);
		});
	}

    /// <summary>
    /// Brings back an army that was parked under tomb. It is reparented, reset, registered in the
    /// lists again, and placed back on the field.
    /// </summary>
    public void reviveArmy(BattleArmy army, Vector2 pos)
    {
        army.gameObject.SetActive(true);
        army.transform.parent = transform;
        army.resetAll();
        army.PlayPersonAnimator(PersonAnimator.Appear);
        // Re-registering does not touch boss counters, unlike putArmyToBattle.
        addArmyToArmyArray(army);
        army.isInField = true;
        army.setPosition(pos);
        army.Prepare();
    }

    /// <summary>
    /// Every army goes into m_battleArmyArray. Only the self and enemy sides are also mirrored into
    /// myArmys or enemyArmys.
    /// </summary>
    private void addArmyToArmyArray(BattleArmy army)
    {
        m_battleArmyArray.Add(army);

        if (army.side == BattleObject.ObjectSide.Object_Side_Self) {
            //自隊の場合
            myArmys.Add(army);
        } else if (army.side == BattleObject.ObjectSide.Object_Side_Enemy) {
            //仕込み隊の場合
            enemyArmys.Add(army);
        }
    }

    public void putArmyToBattle(BattleArmy army, Vector2 pos)
    {
		// The army is registered before activation, so listeners and the next tick already see it.
		addArmyToArmyArray (army);
		// Each important enemy raises m_remainBossCount by one. DestroyGameObject lowers it again.
		if (army.side == BattleObject.ObjectSide.Object_Side_Enemy && army.armyEffect == BattleArmy.ArmyEffect.Army_Effect_Important) {
			hasBossAppear = true;
			m_remainBossCount++;
		}

        // Reparenting under the controller keeps field armies together in the hierarchy. isInField
        // is set last, after Prepare.
        army.transform.parent = transform;
        army.gameObject.SetActive (true);
        army.setPosition(pos);
        army.Prepare();
        army.isInField = true;

        if (battleArmyAppearListener != null) {
            battleArmyAppearListener(army);
        }
    }

	//対象の部隊に対して攻撃処理を実行する
	protected void ExecuteLoopArmyAttack( BattleArmy attackerArmy, BattleObject target )
    {
        // Invalid targets drop the attacker's target: same side, inactive, or already off the
        // field.
        if ( attackerArmy.side == target.side || !target.IsActive() || !target.isInField ) {
            //ターゲットがない場合はなにもしない
            attackerArmy.ResetTarget();
        } else {
            //攻撃判定発生
            attackerArmy.armyIsAttacking = true;
            // An attacking army is not moving this tick. The facing below points at the target's
            // field position.
            attackerArmy.armyIsMoving = false;
            Vector2 toVec = target.pos - attackerArmy.pos;
            attackerArmy.armyNextDirection = toVec.normalized;
            // Only army targets take damage here. Other object types just get the facing and
            // attack flags.
            switch (target.objectType) {
            //目標が部隊の場合はダメージ与える
            case BattleObject.ObjectType.Object_Type_Army:
                BattleArmy tArmy = (BattleArmy)target;
                attackerArmy.Attack(tArmy.pos);
                // An idle own army with no target fights back against whoever hit it.
                if (tArmy.side == BattleObject.ObjectSide.Object_Side_Self && tArmy.armyState == BattleArmy.ArmyState.Army_State_StandBy) {
                    if (tArmy.targetObject == null) {
                        tArmy.SetTargetObject(attackerArmy);
                    }
                }
                // InjuryDisable keeps the attack animation but stops the damage.
                if (!InjuryDisable)
                    tArmy.BeNormalAttacked(attackerArmy);
                break;
            }

        }
    }

    //部隊の移動のみ（攻撃はしない）
    protected bool ExecuteLoopArmyMove( BattleArmy aArmy, Vector2 targetPos )
    {
        // Unused. The hit results are taken from IsDirectConnected inside PushArmy and AroundArmy.
        RaycastHit hit;

        //目的地までの距離：壁抜けとかはない
        Vector2 diff = targetPos - aArmy.pos;
        float magSqr = diff.sqrMagnitude;
        Vector2 nextDirection = diff.normalized;

        // Starts from the plain step toward the target. The checks below may cancel it, replace
        // it, or send the army around an obstacle.
        Vector2 nextMove = CalculateNextPosition(aArmy, targetPos);

        //同陣営の他の部隊との衝突判定
        foreach (BattleArmy otherArmy in m_battleArmyArray) {

            //ターン送り状態に入ったら移動判定をやめる
            if (battleState == BattleState.Battle_ToNext || battleState == BattleState.Battle_InTalk) {
                // Army collision checks are skipped while in Battle_ToNext or Battle_InTalk, so
                // BattleLoopToNext moves armies without avoidance.
                break;
            }

            // A collision counts only with another army on the field that covers the planned next
            // position.
            if (aArmy != otherArmy && otherArmy.isInField && otherArmy.IsCollision(nextMove)) {
                // If the blocker also covers the destination, the army gives up: its target is
                // cleared and the method returns false.
                if (otherArmy.IsCollision(targetPos)) {
                    //目的地に他の部隊がいる場合は移動しない
                    aArmy.ResetTarget();
                    return false;
                }
                // The planned step is cancelled first. The branches below may replace it with a
                // sidestep.
                nextMove = aArmy.pos;

                // A blocking ally is asked to step aside. When it cannot, this army steers around
                // it instead.
                if (otherArmy.side == aArmy.side) {
                	Vector2 offsetNextDirection = PushArmy(otherArmy, nextDirection,aArmy,m_battleArmyArray, m_battleBuildingArray);
                	if(offsetNextDirection == Vector2.zero)
                	{
						//反対側へ移動する ターゲットを変更する
						nextDirection = AroundArmy(aArmy,nextDirection,otherArmy,m_battleArmyArray);
						nextMove = aArmy.pos+nextDirection*aArmy.armySpeed;//移動力はあくまの距離単位で指定
                		break;
                	}else{
                        // The ally's sidestep is applied at once, and it becomes the ally's
                        // destination only if it was idle.
                        otherArmy.armyNextDirection = offsetNextDirection;
                        otherArmy.nextPos = otherArmy.pos + otherArmy.armyNextDirection * otherArmy.armySpeed;

                        if( !otherArmy.armyIsMoving && !otherArmy.armyIsAttacking )
                            otherArmy.SetTargetPos(otherArmy.nextPos);
                	}
                } else {
                    //反対側へ移動する ターゲットを変更する
                    nextDirection = AroundArmy(aArmy,nextDirection,otherArmy,m_battleArmyArray);
                    nextMove = aArmy.pos+nextDirection*aArmy.armySpeed;//移動力はあくまの距離単位で指定
                    break;
                }
            }
        }

        //建物との衝突判定
        foreach (BattleBuilding building in m_battleBuildingArray) {
            // Broken buildings (HP 0 or less) do not block movement.
            if (building.IsCollision(nextMove) && building.curHp > 0) {
                // When the walk destination lies inside a live building, the walk ends there.
                if(aArmy.targetObject==null && building.IsCollision(aArmy.targetDistination)){
                    aArmy.ResetTarget();
                    return false;
                }
                // Touching the building being targeted ends the move and clears the target.
                if(aArmy.targetObject == building){
                    nextDirection = Vector2.zero;
                    aArmy.ResetTarget();
                    return false;
                }
                // Any other building in the way is circled using AroundArmy's tangent rule.
                nextDirection = AroundArmy(aArmy,nextDirection,building,m_battleArmyArray);
				nextMove = aArmy.pos+nextDirection*aArmy.armySpeed;//移動力はあくまの距離単位で指定
                break;
            }
        }

        // The direction and next position are written even when unchanged, so the army's animation
        // matches this tick's decision.
        aArmy.armyNextDirection = nextDirection;
        aArmy.nextPos = nextMove;

        // Reports a move only when the next position differs from the current one. A zero step
        // also clears armyIsMoving.
        if (aArmy.nextPos == aArmy.pos) {
            aArmy.armyIsMoving = false;
			return false;
        }
        return true;
    }
    //味方の場合は部隊を通り過ぎさせてないといけない
    private Vector2 PushArmy(BattleArmy army, Vector2 nextDirection,BattleObject otherObject, List<BattleArmy> armys, List<BattleBuilding> buildings)
    {
        // Side-steps the blocking army (army) away from the mover (otherObject) and returns the
        // unit direction it should take. Vector2.zero means no push is possible.
        RaycastHit line_hit;
        Vector2 crossVec = army.pos - otherObject.pos;
        // The sign of the 2D cross product of mover→blocker and the move direction tells which
        // side of the path the blocker is on.
        float cross = crossVec.x * nextDirection.y - nextDirection.x * crossVec.y;
        HashSet<BattleObject> aroundObjs = new HashSet<BattleObject>();
        float magnitude = crossVec.magnitude;

        // The direction is turned by 90°, one way or the other depending on that side. The blocker
        // steps sideways, perpendicular to the mover's path, toward the side it is already on.
        float angle =  -Mathf.PI/2;
        if (cross < 0) {
            angle = -angle;
        }
        // Standard 2D rotation. A direction of (1, 0) with angle -π/2 becomes (0, -1).
        Vector2 vec = new Vector2(nextDirection.x * Mathf.Cos(angle) - nextDirection.y * Mathf.Sin(angle), nextDirection.x * Mathf.Sin(angle) + nextDirection.y * Mathf.Cos(angle));
        Vector2 ans = vec / vec.magnitude;
        Vector2 nextMove = army.pos + ans * army.armySpeed;

        // Fails when the raycast finds a collider between the blocker and its sidestep spot.
        if(!IsDirectConnected(army.pos,nextMove,out line_hit))return Vector2.zero;
        //押し戻り位置が他の隊に被る場合はターゲット移動により、さらに押し戻すようにする
        foreach(BattleBuilding building in buildings){
            // A sidestep into any building, broken or not, fails the push.
            if(building.IsCollision(nextMove))return Vector2.zero;
        }
        // A third army at the sidestep spot fails the push if it is an enemy. If it is an ally,
        // the push tries to move that ally on in a chain.
        foreach (BattleArmy otherArmy in armys) {
            if (otherArmy != army && otherArmy != otherObject && otherArmy.isInField && otherArmy.IsCollision(nextMove)) {
                if(otherArmy.side!=army.side)return Vector2.zero;
                //他隊から目的地までの方向ベクトル（次の押し戻しの力の方向）
                //次移動先
                Vector2 otherDirectionVec = otherArmy.pos-army.pos;
                Vector2 otherDirectionNor = otherDirectionVec.normalized;
                Vector2 other_nextMove = otherArmy.pos+otherDirectionNor*otherArmy.armySpeed;
                //移動先に他隊がいたら押し戻し処理終了
                foreach(BattleArmy exceptPushArmy in armys){
                    // The decision uses the first army in the list other than the blocker and the
                    // mover. If that army occupies the third army's new spot, the whole push
                    // fails. Otherwise the push is applied and the method returns.
                    if (exceptPushArmy != army && exceptPushArmy != otherObject) {
                        if(exceptPushArmy.isInField && exceptPushArmy.IsCollision(other_nextMove))
                            return Vector2.zero;
                        // The third army's move is written at once. If it was not already moving,
                        // that spot also becomes its destination.
                        otherArmy.armyNextDirection = otherDirectionNor;
                        otherArmy.nextPos = otherArmy.pos + otherArmy.armyNextDirection * otherArmy.armySpeed;

                        if(!IsDirectConnected(otherArmy.pos,otherArmy.nextPos,out line_hit))return Vector2.zero;
                        if(!otherArmy.armyIsMoving)otherArmy.SetTargetPos(otherArmy.nextPos);
                        return ans / ans.magnitude;
                    }
                }

            }
        }

        // No third army was involved, so the sidestep direction is returned as a unit vector.
        return ans / ans.magnitude;
    }
    /// <summary>
    /// Returns a unit direction that steers the army past otherObject, chaining past further armies
    /// that block the step. Vector2.zero means no way around was found.
    /// </summary>
    private Vector2 AroundArmy(BattleArmy army, Vector2 nextDirection,BattleObject otherObject, List<BattleArmy> armys)
    {
        // Here the vector runs from the army to the obstacle, the reverse of PushArmy. The cross
        // sign is taken once, so the army keeps turning the same way around any chain of
        // obstacles.
        Vector2 crossVec = otherObject.pos - army.pos;
        float cross = crossVec.x * nextDirection.y - nextDirection.x * crossVec.y;
		// Limits the chain of obstacles to about 20 before giving up.
		int safetyCount = 0;
		HashSet<BattleObject> aroundObjs = new HashSet<BattleObject>();
		// Each pass aims just past the current obstacle's edge, then tests whether that step hits
		// a new obstacle.
		while(true){
			float magnitude = crossVec.magnitude;
			float angle;
			// Outside the obstacle's radius, the turn is the tangent angle plus a 2° margin. At
			// distance 2 with size 1: asin(0.5) = 30°, plus 2° gives 32° off the line to its
			// centre.
			if(magnitude > otherObject.collisionSize){
				angle = Mathf.Asin(otherObject.collisionSize / magnitude) + 2 * Mathf.PI / 180;
			}else{
				// Inside the obstacle's radius, where asin would be undefined, the army turns a
				// fixed 120°.
				angle = 2 * Mathf.PI / 3;
			}

			if (cross < 0) {
				angle = -angle;
			}
			// Rotates the army→obstacle vector by the chosen angle to get the step direction.
			Vector2 vec = new Vector2(crossVec.x * Mathf.Cos(angle) - crossVec.y * Mathf.Sin(angle), crossVec.x * Mathf.Sin(angle) + crossVec.y * Mathf.Cos(angle));
			// A zero vector means the army sits exactly on the obstacle's centre. A small fixed
			// diagonal nudge is returned so it can move apart.
			if(vec.magnitude == 0){
				return new Vector2(0.1f,0.1f);
			}
			Vector2 ans = vec / vec.magnitude;
			Vector2 nextMove = army.pos + ans * army.armySpeed;
			RaycastHit line_hit;
			// Fails when the raycast finds a collider on the straight step.
			if(!IsDirectConnected(army.pos,nextMove,out line_hit) ){
				return Vector2.zero;

			}
			bool areaChecked=false;
			foreach (BattleArmy otherArmy in armys) {
				// Only armies that block the step without already overlapping the army's current
				// position count as new obstacles.
				if (otherArmy != army && otherArmy.isInField && otherArmy.IsCollision(nextMove) && !otherArmy.IsCollision(army.pos) ) {
					// Meeting the same army twice means the chain loops around, so the search
					// gives up.
					if(aroundObjs.Contains(otherArmy)){
						return Vector2.zero;
					}
					aroundObjs.Add(otherArmy);
					// The blocking army becomes the new obstacle for the next pass.
					crossVec = otherArmy.pos-army.pos;
					otherObject = otherArmy;
					areaChecked = true;
					break;
				}
			}
			// No army blocks the step, so this direction is final.
			if(!areaChecked){
				return ans / ans.magnitude;
			}
			// After more than 20 re-aims a warning is logged with the army's name and position,
			// and the search gives up.
			if(safetyCount > 20){
				Debug.LogWarning("AroundArmy go into an infinite loop:" + army.armyName + " " + army.pos);
				return Vector2.zero;
			}
			safetyCount++;
		}

    }
	//二つの座標を直線で行った時に障害物がないかをレイキャストで確認する
	public bool IsDirectConnected(Vector3 p1,Vector3 p2,out RaycastHit hit){
		//移動している途中で座標がひとつになってしまった場合の対策
		Vector3 offsetVec = (p1 - p2);
        // Moves the ray origin 0.00001 units back, away from p2. If p1 equals p2, the direction is
        // zero and nothing moves.
        p1+=offsetVec.normalized * 0.00001f;
		Vector3 LineVector = p2-p1;
		//二隊目がその直線状にいるかどうかをレイキャストで見る
		bool ret = Physics.Raycast(p1,p2-p1,out hit,LineVector.magnitude);
		//直線のどこかにたどり着いた時は他隊がいるのでfalseになる
		return !ret;
	}

    //次移動先の計算
    private Vector3 CalculateNextPosition( BattleArmy army, Vector2 targetPos )
    {
	    // Takes one step of armySpeed toward the target, or lands exactly on it. The result is a
	    // Vector3 with z = 0, which callers store as Vector2.
	    Vector2 diff = targetPos - army.pos;
	    float magSqr = diff.sqrMagnitude;
	    Vector2 nextDirection = diff.normalized;

	    // armySpeed is compared with the squared distance. With speed 0.5: a target 0.6 away gives
	    // 0.36, which snaps onto it. A target 1.0 away gives 1.0, so the army steps 0.5 toward it.
	    if (army.armySpeed < magSqr) {
	        army.armyIsMoving = true;
    		return ( army.pos + nextDirection * army.armySpeed );
	    } else {
	        army.armyIsMoving = false;
            return targetPos;
	    }
    }

    //接触が初回であるか
	private bool IsFirstContact( BattleArmy aArmy, BattleObject aObject ) {
		// Buildings always report false. Army pairs are looked up by an order-free key with the
		// current time.
		if (aObject is BattleBuilding) {
			//建物は毎回接触判定
			return false;
		} else {
            // The table's 8-unit timeout, set in Awake, governs how long a pair stays recorded.
            return m_armyCollisionTable.Touch( GetArmyPairKey(aArmy, aObject), Time.time );
		}
	}

    /// <summary>
    /// Builds a key that does not depend on argument order: the larger instance id always comes
    /// first. Ids 5 and 9 give "9-5" either way.
    /// </summary>
    private string GetArmyPairKey(Component army1, Component army2)
    {
        if (army1.GetInstanceID() > army2.GetInstanceID()) {
            return string.Format("{0}-{1}", army1.GetInstanceID(), army2.GetInstanceID());
        } else {
            // The swapped placeholders put the second, larger id first.
            return string.Format("{1}-{0}", army1.GetInstanceID(), army2.GetInstanceID());
        }
    }

    void OnDrawGizmos()
    {
    }

    //指定のスクリーン座標の部隊を返す
    public BattleArmy RaycastArmy(Vector3 screenPoint)
    {
        // Uses the first collider the camera ray hits. Null is returned when nothing is hit, or
        // when the hit collider has no BattleArmy.
        RaycastHit hit;
        Ray ray = m_cameraMain.ScreenPointToRay(screenPoint);
        if (!Physics.Raycast(ray, out hit)) {
            Debug.Log("miss");
            return null;
        }

        return hit.collider.GetComponent<BattleArmy>();
    }
    //指定座標に最も近い配列中オブジェクトを返す(sqrMagnitudeで返してくれる)
    public static GameObject FindNearest(Vector2 pos, List<GameObject> objectArray, ref float sqrMagnitude)
    {
        // Scans GameObjects by their ground position, mapping transform x and z to the 2D x and y.
        GameObject ret = null;
        // On a tie the later object wins, because the comparison is <=.
        float retMag = float.MaxValue;
        foreach (GameObject o in objectArray) {
            if (o != null) {
                Vector2 aimPos = new Vector2();
                aimPos.x = o.transform.position.x;
                aimPos.y = o.transform.position.z;
                aimPos = pos - aimPos;
                // sqrMagnitude is overwritten on every pass. After the loop it is set to the
                // winner's squared distance.
                sqrMagnitude = aimPos.sqrMagnitude;
                if (sqrMagnitude <= retMag) {
                    ret = o;
                    retMag = sqrMagnitude;
                }
            }
        }
        // When the list is empty or all nulls, the method returns null and sqrMagnitude keeps its
        // incoming value.
        if (ret == null) return null;
        sqrMagnitude = retMag;
        return ret;
    }

    //射程別の攻撃目標を設定する
    private void UpdateArmyTarget(BattleArmy army, Vector3 screenPoint,bool isShowTarget = false)
    {
        // Turns a screen point into either an enemy army to attack or a ground point to walk to.
        RaycastHit hit;
        Ray ray = m_cameraMain.ScreenPointToRay(screenPoint);
        //タッチ位置検出
        if (!Physics.Raycast(ray, out hit)) {
            Debug.Log("miss");
            return;
        }
        //マップの範囲外に手を入れるとミスになるのを回避
        Vector2 judgeMetaMapPosition = new Vector2(hit.point.x, hit.point.z);
        // Clamps the ground point into the map limits. A hit at x = 9, z = -15 becomes (7.5, -13).
        if (judgeMetaMapPosition.x > m_mapLimitMaxX) {
            judgeMetaMapPosition.x = m_mapLimitMaxX;
        } else if (judgeMetaMapPosition.x < m_mapLimitMinX) {
            judgeMetaMapPosition.x = m_mapLimitMinX;
        }
        if (judgeMetaMapPosition.y < m_mapLimitMinZ) {
            judgeMetaMapPosition.y = m_mapLimitMinZ;
        }
        if (judgeMetaMapPosition.y > m_mapLimitMaxZ) {
            judgeMetaMapPosition.y = m_mapLimitMaxZ;
        }
        // Only enemy-side armies are searched. Within squared distance 2, about 1.41 units, the
        // army counts as picked.
        BattleObject.Nearest<BattleArmy> nearest = BattleObject.FindNearest<BattleArmy>(judgeMetaMapPosition,BattleObject.ObjectSide.Object_Side_Enemy,m_battleArmyArray);
        //一番近い部隊の距離検出
        if ( nearest != null && nearest.sqrDistance < 2) {
            //部隊状態の変更
            if(army.targetObject != null && army.targetObject != nearest.obj && army.targetObject.objectType == BattleObject.ObjectType.Object_Type_Army){
                // Hides the icon of a different army that was targeted before, so only the new
                // target is marked.
                BattleArmy forCalcelTarget = (BattleArmy)army.targetObject;
                forCalcelTarget.HideTargetIcon();
            }
            // isShowTarget is true during drags and false on release, so the icon only shows while
            // aiming.
            if (isShowTarget) {
                nearest.obj.ShowTargetIcon(false);
            } else {
                nearest.obj.HideTargetIcon();
            }
            // The chosen enemy becomes the target object. Otherwise the branch below gives a plain
            // walk order to the clamped point.
            army.SetTargetObject(nearest.obj);
        } else {
            //ターゲットが何もない場合はただの移動
            if(army.targetObject != null && army.targetObject.objectType == BattleObject.ObjectType.Object_Type_Army){
                BattleArmy forCalcelTarget = (BattleArmy)army.targetObject;
                forCalcelTarget.HideTargetIcon();
            }
            // Walking to a point also removes the marker of an army that was targeted before.
            army.SetTargetPos(judgeMetaMapPosition);
        }
    }

	//バトル終了（敗北）
	private void LoseBattle(BattleController.BattleResult result)
    {
        // The state is set through the property, not changeState, so onStateChange does not fire
        // for this switch.
        battleState = BattleState.Battle_Lose;
        m_result = result;

        SoundManager.PauseBgm();
        SoundManager.PlaySound("battle/battleLose",false);
        if (battleEndListener != null) {
            battleEndListener(result);
        }
    }
    //指定した隊の一番近い敵の隊のスクリプトを返す
    public BattleArmy findNearstTarget(BattleArmy army)
    {
        // Searches the opposite side's list, copied first, by full 3D transform distance. The
        // result is null when that side has no armies.
        List<BattleArmy> list;
        if (army.isEnermy()) {
            list = new List<BattleArmy>(myArmys);
        } else {
            list = new List<BattleArmy>(enemyArmys);
        }

        BattleArmy ret = null;
        // Starts at infinity, so the first army checked always becomes the first candidate.
        float minDist = Mathf.Infinity;
        Vector3 enemyPos = army.transform.position;
        foreach (BattleArmy a in list) {
            float dist = Vector3.Distance(enemyPos, a.transform.position);
            if (dist < minDist) {
                ret = a;
                minDist = dist;
            }
        }
        return ret;
    }

	//バトル終了（勝利）
	private void WinBattle(BattleController.BattleResult result) {
        // The clear callback fires on every win, including stages with a next level.
        if (battleClearListener != null) {
            battleClearListener();
        }

        // When another level follows, nothing else happens here: the state and the end listeners
        // are left untouched.
        if (m_battleMain.hasNextLevel()) {
            return;
        }

        // Setting the state to Battle_Win stops BattleLoop, so the win sound and the end listener
        // run once.
        m_result = BattleResult.Battle_Result_Win;
        battleState = BattleState.Battle_Win;

        SoundManager.PauseBgm();
        SoundManager.PlaySound("battle/battleWin",false);

        if (battleEndListener != null) {
            battleEndListener(result);
        }
    }
    //画面に表示している部隊のアイコンの動きをすべて一旦ストップする
    public void resetAllArmyAction()
    {
        // The whole list's update flag is judged by its first army. If that army is already
        // stopped, nothing is changed.
        if (m_battleArmyArray.Count == 0)
            return;
        if (!m_battleArmyArray[0].isUpdate)
            return;
        // Each army stops updating, and any running attack or move flag is cleared, with the
        // animation switched to Adjust.
        for (int i = 0; i < m_battleArmyArray.Count; i++) {
            BattleArmy army = m_battleArmyArray[i];
            army.isUpdate = false;
            if ((army.armyState & BattleArmy.ArmyState.Army_State_NormalAttack) == BattleArmy.ArmyState.Army_State_NormalAttack) {
                // XOR clears the bit here, because the check just above proved it was set.
                army.armyState ^= BattleArmy.ArmyState.Army_State_NormalAttack;
                if (army.m_curAnimator == PersonAnimator.Attack) {
                    army.EndAttack();
                    army.PlayPersonAnimator(PersonAnimator.Adjust);
                }
            }
            // Moving armies stop too. Only a Run animation is cut short.
            if ((army.armyState & BattleArmy.ArmyState.Army_State_Move) == BattleArmy.ArmyState.Army_State_Move) {
                army.armyState ^= BattleArmy.ArmyState.Army_State_Move;

                if (army.m_curAnimator == PersonAnimator.Run) {
                    army.EndMove();
                    army.PlayPersonAnimator(PersonAnimator.Adjust);
                }
            }
        }
    }
    public void resumeAllArmyAction()
    {
        if (m_battleArmyArray.Count == 0)
            return;
        // Mirrors resetAllArmyAction: when the first army is already updating, the list is assumed
        // to be running.
        if (m_battleArmyArray[0].isUpdate)
            return;
        for (int i = 0; i < m_battleArmyArray.Count; i++) {
            BattleArmy army = m_battleArmyArray[i];
            army.isUpdate = true;
        }
    }

    /// <summary>
    /// Calls ResetAllEffect on every building in the shared building list.
    /// </summary>
    public void resetAllBuildingEffect()
    {
        for (int i = 0; i < m_battleBuildingArray.Count; i++) {
            BattleBuilding building = m_battleBuildingArray[i];
            building.ResetAllEffect();
        }
    }

    public void TestChangeSkill( BattleSkill battleSkill )
    {
        // Replaces the selected army's skill and cancels any pending skill display. m_selectArmy
        // must not be null here.
        m_selectArmy.battleSkill = battleSkill;
        m_skillRangeDetect.SetActive(false);
        m_battleSkillController.Cancel();

        // Going through Battle_InBattle first makes the next line a real state change. changeState
        // ignores a switch to the same state, and m_isSkillListened must be cleared so Update
        // wires the new skill.
        if( GetInstance().battleState != BattleState.Battle_Lose &&
            GetInstance().battleState != BattleState.Battle_Win && 
            GetInstance().battleState != BattleState.Battle_Menu 
        )
        {
            m_isSkillListened = false;
            changeState( BattleState.Battle_InBattle );  
        }

        // Enters confirmation for the new skill. This also happens from the menu and end states,
        // since the guard only decides the intermediate step.
        changeState( BattleState.Battle_ConfirmSkill );
    }

    public void FocusAndPopSkill( BattleArmy army , bool callSkill = true)
    {
        // Skills can only be opened during normal battle.
        if ( battleState != BattleState.Battle_InBattle ) return;
        // An army with a valid target becomes the selection. Without callSkill, it is only
        // selected and the confirm state is not entered.
        if ( army != null && SkillHasTarget(army) ) {
            m_selectArmy = army;
            if (callSkill)
                FocusCallbackFuc ();
        }else
        {
            // When there is no army, or its skill has no target, the listener is told with true
            // instead of entering confirmation.
            battleComfirmSkillListener(army, true);
        }
    }

    /// <summary>
    /// Moves from battle to skill confirmation. Update then wires the skill callbacks on the next
    /// frame.
    /// </summary>
    public void FocusCallbackFuc()
    {
        if ( battleState == BattleState.Battle_InBattle ) {
            changeState(BattleState.Battle_ConfirmSkill);
        }
    }

    /// <summary>
    /// Returns the live list, not a copy. Callers that change it change the battle's army list.
    /// </summary>
    public List<BattleArmy> ArmyArray
    {
        get{
            return m_battleArmyArray;
        }
    }
    /// <summary>
    /// The setter replaces the list that DestroyGameObject appends to and that ExecuteLoopSendData
    /// saves.
    /// </summary>
    public List<BattleArmy> killedArmyArray
    {
        get{
            return m_battlekilledArmyArray;
        }
        set{
            m_battlekilledArmyArray = value;
        }
    }
    public List<BattleBuilding> BuildingArray
    {
        get{
            return m_battleBuildingArray;
        }
    }

    /// <summary>
    /// Setting this from outside changes which army receives drag orders and skill confirmations.
    /// </summary>
    public BattleArmy selectedArmy
    {
        get {
            return m_selectArmy;
        }
        set{
            m_selectArmy = value;
        }
    }

    public BattleArmy selectedAiArmy
    {
        get {
            return m_selectAiArmy;
        }
        set{
            m_selectAiArmy = value;
        }
    }

    //指定した Army を破壊
    public void DestroyGameObject( BattleObject destoryer, bool isSkillDestory = false)
    {
        // The isInField check makes removal happen once. Repeat calls for an army already removed
        // do nothing.
        if (!destoryer.isInField) return;
        //削除対象の部隊がターゲットになっている部隊があったら削除する
        for (int i = 0; i < m_battleArmyArray.Count; i++) {
            // Every army aiming at the removed object loses its target before the object leaves
            // the field.
            BattleArmy battleArmy = m_battleArmyArray[i];
            if(battleArmy.targetObject == destoryer){
                battleArmy.ResetTarget();
            }
        }
        
        // Marked off the field first, so the other checks (collision, attack validity) ignore it
        // from here on.
        destoryer.isInField = false;

        // Clears the selection if the removed army was selected, so input cannot keep ordering it.
        if (destoryer.isArmy && (BattleArmy)destoryer == m_selectArmy) m_selectArmy = null;
        if (destoryer.isArmy) {

            BattleArmy army = (BattleArmy)destoryer;

            // The first own loss outside a continue sets BattleMain's reinforcement state from 0
            // to 1.
            if (army.side == BattleObject.ObjectSide.Object_Side_Self && m_battleMain.m_reinforcementsAppearState == 0 && !m_saveData.isContinue) {
                m_battleMain.m_reinforcementsAppearState = 1;
            }
            // Enemy deaths spawn the loaded effect at the army's field position, 0.2 units above
            // the ground, with the prefab's own rotation.
            if (army.isEnermy()) {
                GameObject go = Instantiate(m_goldBreakPrefab, new Vector3(army.pos.x, 0.2f, army.pos.y), Quaternion.identity) as GameObject;
                go.transform.localRotation = m_goldBreakPrefab.transform.localRotation;
                go.SetActive(true);
            }
            // Rewards are collected for every army removed here, including the player's own.
            m_dropedExp += army.carryExp;
            m_dropedMoney += army.carryMoney;

            // Important enemies lower the boss count and normal generals lower the general count.
            // Both shake the camera with the boss-kill strength.
            if (army.isEnermy() && army.armyEffect == BattleArmy.ArmyEffect.Army_Effect_Important) {
                ShakeCamera(m_armykillBossShake);
                m_remainBossCount--;
            } else if (army.isEnermy() && army.armyEffect == BattleArmy.ArmyEffect.Army_Effect_Normal) {
                ShakeCamera(m_armykillBossShake);
                m_remainNormalBossCount--;
            }

            // Every removed army is recorded as killed, whatever its side.
            m_battlekilledArmyArray.Add(army);
            //親クラスの参照を外して、子クラスのGameObjectを削除する
            m_battleArmyArray.Remove(army);
            // Own losses are logged by id for the star check. Any side other than self is removed
            // from enemyArmys.
            if (army.side == BattleObject.ObjectSide.Object_Side_Self) {
                AddDeadLog(army);
                myArmys.Remove(army);
            } else {
                enemyArmys.Remove(army);
            }

            // The listener gets the army and the money it carried.
            if (battleArmyDisappearListener != null) {
                battleArmyDisappearListener(destoryer as BattleArmy,army.carryMoney);
            }

            //m_battleMain.m_armysArray に登録されている場合は削除する
            if (m_battleMain.m_enemyArmysArray.Contains(army))
                m_battleMain.m_enemyArmysArray.Remove(army);
            // Also removes the army from BattleMain's own-army list when it is there.
            if (m_battleMain.m_myArmys.Contains(army))
                m_battleMain.m_myArmys.Remove(army);

            // Hides the "Cone" child of the army this one was targeting. FindChild returns null
            // when no such child exists.
            if (army.targetObject!=null && army.targetObject.isArmy) {
                army.targetObject.gameObject.transform.FindChild("Cone").gameObject.SetActive(false);
            }


            // Only enemies removed in PvE battles lower the on-field enemy count.
            if(army.isEnermy() && m_battleMain.isPvEBattle()){
                currentEnemyOnBattleField--;
            }

            // Own armies are kept and parked after 3 seconds if a skill killed them, otherwise
            // after 2, so reviveArmy can reuse them. Enemies are destroyed after the same delay.
            if (army.side == BattleObject.ObjectSide.Object_Side_Self) {
                army.ResetAllEffect();
                putArmyToTomb(army,isSkillDestory? 3:2);
            } else {
                army.destoryAllEffect();
                GameObject.Destroy(destoryer.gameObject,isSkillDestory? 3:2);
            }
        } else {
            // Buildings lose their effects and draw the camera. Only the player's own buildings
            // shake it. They are then dropped from the building list.
            BattleBuilding building = (BattleBuilding)destoryer;
            building.ResetAllEffect();
            building.DestoryAllEffect();
            BattleMainCamera battleMainCamera = m_cameraMain.GetComponent<BattleMainCamera>();
            if (building.side == BattleObject.ObjectSide.Object_Side_Self) {
                ShakeCamera(m_armyBreakBuildingShake);
            }
            battleMainCamera.Focus(building.pos);
            m_battleBuildingArray.Remove(building);
        }
    }

    // 部隊が殿堂に送られる
    private void putArmyToTomb(BattleArmy army,float delay)
    {
        // The coroutine runs on this controller, so it stops if the controller is disabled or
        // destroyed.
        StartCoroutine(_putArmyToTomb(army.gameObject,delay));
    }
    private IEnumerator _putArmyToTomb(GameObject go,float delay)
    {
        // Waits out the death animation before deactivating. Until then the army is off the field
        // but still visible.
        yield return new WaitForSeconds(delay);
        go.transform.parent = tomb.transform;
        go.SetActive(false);
    }

    //任意のフィールドの任意の高さのWorld座標のスクリーン座標を返す
    //fieldのworld上の座標はＹは０
    public Vector3 GetPositioinFromFieldPos( Vector2 fieldPos, float z = 0 )
    {
        // Projects the ground point (y = 0) to screen space, then rescales it into a frame centred
        // on the screen whose height is the camera's cameraHeight. z is passed through unchanged.
        Vector3 screenPos =  m_cameraMain.WorldToScreenPoint( new Vector3( fieldPos.x, 0, fieldPos.y ) );
        BattleMainCamera battleCamera = (BattleMainCamera)m_cameraMain.GetComponent("BattleMainCamera");
        // The screen centre maps to 0. On a 1080-pixel-high screen with cameraHeight 10, y = 810
        // gives (0.75 - 0.5) × 10 = 2.5.
        float h = ( screenPos.y / m_cameraMain.pixelHeight - 0.5f ) * battleCamera.cameraHeight;
        // Width keeps the screen's aspect: 10 × 1920 / 1080 ≈ 17.8, so x = 1440 maps to 0.25 ×
        // 17.8 ≈ 4.44.
        float w = battleCamera.cameraHeight * m_cameraMain.pixelWidth / m_cameraMain.pixelHeight;
        return new Vector3( ( screenPos.x / m_cameraMain.pixelWidth - 0.5f ) * w ,h, z );
    }
    //スキル関連

    public bool SkillHasTarget( BattleArmy aArmy )
    {
        // Uses the skill controller's static instance, not the m_battleSkillController field.
        return BattleSkillController.getInstance().HasTarget( aArmy, m_battleArmyArray );
    }

    private void SkillConfirm()
    {
        print("SkillConfirm");
        // Runs the selected army's skill. The gauge is zeroed only when the army reports it can
        // cast, so test modes may fire without paying.
        m_battleSkillController.ManualExecute( m_selectArmy, m_battleArmyArray );
        if( m_selectArmy.canCastskill() )
        {
            m_selectArmy.playerSkillGuage = (ObscuredFloat)0;
        }
    }
    /// <summary>
    /// Empty method with no effect.
    /// </summary>
    public void ResetTime()
    {

    }
    private void AiSkillConfirm()
    {
        m_battleSkillController.AIExecute( m_selectAiArmy, m_battleArmyArray );
        // The AI's gauge is always zeroed after the skill, with no cast check.
        m_selectAiArmy.playerSkillGuage = (ObscuredFloat)0;
    }

    /// <summary>
    /// Hides the range detector and cancels the skill. Play returns to battle unless the game has
    /// ended or a menu is open.
    /// </summary>
    private void SkillCancel()
    {
        m_skillRangeDetect.SetActive(false);
        m_battleSkillController.Cancel();

        // Lose, Win and Menu keep their state, so cancelling a skill cannot reopen the battle over
        // an end screen.
        if( 
            GetInstance().battleState != BattleState.Battle_Lose &&
            GetInstance().battleState != BattleState.Battle_Win && 
            GetInstance().battleState != BattleState.Battle_Menu 
        )
        {
            m_selectArmy = null;
            m_isSkillListened = false;
            changeState( BattleState.Battle_InBattle );
        }

    }

    /// <summary>
    /// Tells the listener whether the skill can be fired now: it must be triggered and either
    /// castable or unrestricted.
    /// </summary>
    private void SkillTriggerChange( bool isTrigger )
    {
        bool canCast = false;
        if( m_selectArmy != null && m_selectArmy.canCastskill() )
        {
            canCast = true;
        }

        // When gauge limits are off, or in skill test mode, the gauge is ignored and casting is
        // always allowed.
        if( !Defines.isLimitSkillGuage || Defines.isSkillTestMode )
        {
            canCast = true;
        }

        // The listener receives false whenever the trigger is released, even for a castable army.
        if( isTrigger && canCast )
            battleComfirmSkillListener(m_selectArmy, true);
        else
            battleComfirmSkillListener(m_selectArmy, false);
    }

    /// <summary>
    /// Applies a skill hit to each target. Targets that BeSkilled reports as downed are removed as
    /// skill kills, so they get the longer 3-second delay.
    /// </summary>
    private void SkillDamageTime( BattleArmy applyer, List<BattleArmy> targets )
    {
        BattleSkill.Type skillType= applyer.battleSkill.type;
        // InjuryDisable blocks all skill damage, the same way it blocks normal attacks.
        if( InjuryDisable ) return;
        for (int z = 0; z < targets.Count; z++) {

            BattleArmy army = targets [z];
            // Only opposing armies enter their damage state. Allies in the target list are still
            // passed to BeSkilled.
            if (army.side != applyer.side) {
                army.StartDamage(); // 戦闘開始
            }

            // Removal happens inside the loop. The targets list belongs to the caller, so this
            // does not disturb iteration.
            if ( army.BeSkilled( applyer,skillType ) ) {
                //戦闘不能になって一条に送られてから死亡ログが記録される
                DestroyGameObject( army, true );
            }
        }
    }

    /// <summary>
    /// Waits before ending the skill. It returns to battle only if still in a skill state, so a
    /// win, loss or menu that began meanwhile is kept.
    /// </summary>
    private IEnumerator EndSkill( float time )
    {
        // Yields for the given delay (0.61 s from SkillEmitOver) before tearing down the skill
        // display.
        yield return new WaitForSeconds( time );

        m_isSkillListened = false;
        m_skillRangeDetect.SetActive(false);
      
        // changeState also fires onStateChange when battle resumes.
        if (isInSkillState())
            changeState( BattleState.Battle_InBattle );
    }

    /// <summary>
    /// Ends every target's damage state at once. Returning to battle waits 0.61 seconds, so the
    /// effect can finish.
    /// </summary>
    private void SkillEmitOver( BattleArmy applyer, List<BattleArmy> targets )
    {
        for (int z = 0; z < targets.Count; z++) {
            BattleArmy army = targets [z];
            army.EndDamage();
        }
        // The 0.61-second wait runs through EndSkill.
        StartCoroutine( EndSkill( 0.61f ) );
    }
    /// <summary>
    /// Read-only view of the map clamp limits that UpdateArmyTarget applies.
    /// </summary>
    public float mapLimitMinX
    {
        get{
            return m_mapLimitMinX;
        }
    }
    public float mapLimitMaxX
    {
        get{
            return m_mapLimitMaxX;
        }
    }
    public float mapLimitMinZ
    {
        get{
            return m_mapLimitMinZ;
        }
    }
    public float mapLimitMaxZ
    {
        get{
            return m_mapLimitMaxZ;
        }
    }
    /// <summary>
    /// Set from BattleMain in InitBattleElements, and reset to None in Start.
    /// </summary>
    public Defines.BattleType battleType
    {
        get{
            return m_battleType;
        }
        set{
            m_battleType = value;
        }
    }
    /// <summary>
    /// The setter skips changeState, so onStateChange listeners are not notified of changes made
    /// through this property.
    /// </summary>
    public BattleState battleState
    {
        get{
            return m_battleState;
        }
        set{
            m_battleState = value;
        }
    }
    //入力された値が現在の値と等しいかを返す
    public bool TestState(BattleState s)
    {
        // True when the current state equals s.
        return m_battleState == s;
    }
    /// <summary>
    /// True only in normal battle, the only state in which BattleLoop and input run.
    /// </summary>
    public bool isInBattleState()
    {
        return m_battleState == BattleState.Battle_InBattle;
    }
    /// <summary>
    /// Covers both player and AI skill confirmation. EndSkill uses it to decide whether to resume
    /// battle.
    /// </summary>
    public bool isInSkillState()
    {
        return m_battleState == BattleState.Battle_ConfirmSkill || m_battleState == BattleState.Battle_AiConfirmSkill;
    }
    /// <summary>
    /// Both loop timestamps are public, so other code can reschedule the next tick. UpdateLoopTime
    /// uses these setters.
    /// </summary>
    public float LoopExecuteTime
    {
        get{
            return m_loopExecuteTime;
        }
        set{
            m_loopExecuteTime = value;
        }
    }
    /// <summary>
    /// Writing a past time makes BattleLoop run on the next InBattle frame.
    /// </summary>
    public float nextLoopExecuteTime
    {
        get {
            return m_nextLoopExecuteTime;
        }
        set {
            m_nextLoopExecuteTime = value;
        }
    }
    /// <summary>
    /// Decides which branch of judgeBattleResult can give a win.
    /// </summary>
    public WinCondition winCondition
    {
        get{
            return m_WinCondition;
        }
        set{
            m_WinCondition = value;
        }
    }
    /// <summary>
    /// Total number of bosses. judgeBattleResult reads only the remaining count, which the setter
    /// below also allows to be set.
    /// </summary>
    public int bossCount
    {
        get{
            return m_bossCount;
        }
        set{
            m_bossCount = value;
        }
    }
    /// <summary>
    /// Lowered by DestroyGameObject and raised by putArmyToBattle. A value below 1 counts as all
    /// bosses defeated.
    /// </summary>
    public int remainBossCount
    {
        get{
            return m_remainBossCount;
        }
        set{
            m_remainBossCount = value;
        }
    }
    public int keyArmyCount
    {
        get{
            return m_keyArmyCount;
        }
        set{
            m_keyArmyCount = value;
        }
    }
    public int remainKeyArmyCount
    {
        get{
            return m_remainKeyArmyCount;
        }
        set{
            m_remainKeyArmyCount = value;
        }
    }
    public int normalBossCount
    {
        get{
            return m_normalBossCount;
        }
        set{
            m_normalBossCount = value;
        }
    }
    public int remainNormalBossCount
    {
        get{
            return m_remainNormalBossCount;
        }
        set{
            m_remainNormalBossCount = value;
        }
    }
    /// <summary>
    /// Whole seconds, rounded up: 12.2 reads as 13. The setter accepts whole seconds only.
    /// </summary>
    public int timeLimit
    {
        get{
            // Rounding up means the value reads 1 until the float reaches exactly 0.
            return Mathf.CeilToInt(m_timeLimit);
        }
        set{
            m_timeLimit = value;
        }
    }
    /// <summary>
    /// Rounded up like timeLimit. timeRemainFloat gives the exact value.
    /// </summary>
    public int timeRemain
    {
        get{
            return Mathf.CeilToInt(m_timeRemain);
        }
        set{
            m_timeRemain = value;
        }
    }
    /// <summary>
    /// Exact remaining time in seconds, without rounding.
    /// </summary>
    public float timeRemainFloat
    {
        get{
            return m_timeRemain;
        }
    }
    public int getGem
    {
        get{
            return m_getGem;
        }
        set{
            m_getGem = value;
        }
    }
    /// <summary>
    /// Accumulated by DestroyGameObject, and writable so saved progress can be restored.
    /// </summary>
    public int dropedMoney
    {
        get{
            return m_dropedMoney;
        }
        set{
            m_dropedMoney = value;
        }
    }
    public int dropedExp
    {
        get{
            return m_dropedExp;
        }
        set{
            m_dropedExp = value;
        }
    }
    public int pvpMoney
    {
        get{
            return m_pvpMoney;
        }
        set{
            m_pvpMoney = value;
        }
    }
    public int pvpStock
    {
        get{
            return m_pvpStock;
        }
        set{
            m_pvpStock = value;
        }
    }
    /// <summary>
    /// The getter returns the live list. ExecuteLoopSendData copies it into the save data.
    /// </summary>
    public List<BattleController.DropArmyData> dropedArmyArray
    {
        get{
            return m_dropedArmyArray;
        }
        set{
            m_dropedArmyArray = value;
        }
    }

    /// <summary>
    /// Copied into the save data by ExecuteLoopSendData.
    /// </summary>
    public int curEventIndex {
        get{
            return m_curEventIndex;
        }
        set{
            m_curEventIndex = value;
        }
    }
    public int finallyEventIndex {
        get{
            return m_finallyEventIndex;
        }
        set{
            m_finallyEventIndex = value;
        }
    }

    /// <summary>
    /// Per-tick gauge gain for own armies. IncSkillGuage uses it when no explicit amount is given.
    /// </summary>
    public float playerSkillGuageInc {
        get {
            return m_playerSkillGuageInc;
        }
        set {
            m_playerSkillGuageInc = value;
        }
    }

    public float enemySkillGuageInc {
        get {
            return m_enemySkillGuageInc;
        }
        set {
            m_enemySkillGuageInc = value;
        }
    }

    /// <summary>
    /// Exposes m_enemySkillGuageOrignInc under this name. This class does not read it.
    /// </summary>
    public float enemySkillGaugeStartInc {
        get {
            return m_enemySkillGuageOrignInc;
        }
        set {
            m_enemySkillGuageOrignInc = value;
        }
    }
    /// <summary>
    /// Exposes m_enemySkillGuageStart. This class does not read it.
    /// </summary>
    public float enmeySkillGuageStart {
        get {
            return m_enemySkillGuageStart;
        }
        set {
            m_enemySkillGuageStart = value;
        }
    }
    public BattleSkillController battleSkillController
    {
        get{
            return m_battleSkillController;
        }
        set{
            m_battleSkillController = value;
        }
    }
    /// <summary>
    /// Counts ticks. Writing it changes the tick number that the AIs receive in Auto.
    /// </summary>
    public int loopCount
    {
        get {
            return m_loopCount;
        }
        set {
            m_loopCount = value;
        }
    }
    /// <summary>
    /// Counts ticks played while the save data marks a continue.
    /// </summary>
    public int continueLoopCount
    {
        get {
            return m_continueLoopCount;
        }
        set {
            m_continueLoopCount = value;
        }
    }
    /// <summary>
    /// Static accessor. Replacing it swaps the snapshot shared by every battle.
    /// </summary>
    public static BattleSaveData saveData
    {
        get {
            return m_saveData;
        }
        set {
            m_saveData = value;
        }
    }
    public bool isAIPlayerChange
    {
        get {
            return m_isAIPlayerChange;
        }
        set {
            m_isAIPlayerChange = value;
        }
    }

    /// <summary>
    /// Decremented on enemy deaths in PvE battles. Its starting value is set from outside.
    /// </summary>
    public int currentEnemyOnBattleField {
        get {
            return m_currentEnemyOnBattleField;
        }
        set {
            m_currentEnemyOnBattleField = value;
        }
    }

    private void ShakeCamera(BattleMainCamera.ShakeType type) {
        //技演出中ならば、技演出にシェイクを譲って、何もしない
        if (!m_battleSkillController.cameraLocked) {
            // Skipped while the skill controller has locked the camera, so skill camera work is
            // not disturbed by shakes.
            BattleMainCamera battleCamera = (BattleMainCamera)m_cameraMain.GetComponent("BattleMainCamera");
            battleCamera.ShakeByType(type);
        }
    }
    //バトルフェイズ終了したらtrue
    public BattleResult judgeBattleResult()
    {
        // watchEnemy is unused. watchMe becomes true when at least one own army is still alive.
        bool watchEnemy = false;
        bool watchMe = false;
        
        //自側キャラクターが全滅
        watchMe = myArmys.Exists(army => army.isAlive == true);
        
        // Losing every own army is checked first, so it beats any win found on the same tick.
        if ( watchMe == false ) {
            return BattleResult.Battle_Result_LoseWithAllArmyDefeated;
        }
        // Each win condition either returns a win or falls through to the key-army and timer
        // checks.
        switch ( m_WinCondition ) {
        case WinCondition.Win_Condition_DefeatBoss:
            // Needs both a boss to have appeared and none left. A stage whose boss has not yet
            // arrived cannot be won this way.
            if (hasBossAppear && m_remainBossCount < 1) {
                return BattleResult.Battle_Result_Win;
            }
            break;
        case WinCondition.Win_Condition_DefeatNormalGeneral:
            // Wins as soon as the remaining-general count is below 1, with no appearance check.
            if (m_remainNormalBossCount < 1) {
                return BattleResult.Battle_Result_Win;
            }
            break;
        case WinCondition.Win_Condition_KillAllEnermy:
            // Needs the field cleared of enemies and BattleMain to report no more enemies to come.
            if (enemyCountOnBattle < 1 && !m_battleMain.hasMoreEnemy()) {
                return BattleResult.Battle_Result_Win;
            }
            break;
        case WinCondition.Win_Condition_SerialCheckRight:
            // This condition always gives the serial-check loss, on the first judged tick.
            return BattleResult.Battle_Result_LoseWithSerialCheckError;
        }
        // Any key army lost, with remaining below total, ends the battle as a loss.
        if (m_remainKeyArmyCount < m_keyArmyCount) {
            return BattleResult.Battle_Result_LoseWithKeyArmyDefeated;
        }
        // The timer only counts down on ticks that reach this point, so the battle clock runs only
        // while nothing else has decided the result.
        updateTime();
        // The clock is clamped at 0 by updateTime, so reaching 0 gives the time-up loss.
        if (m_timeRemain <= 0) {
            return BattleResult.Battle_Result_LoseWithTimeUp;
        }

        return BattleResult.Battle_Result_None;
    }
    /// <summary>
    /// Empty method with no effect.
    /// </summary>
    private void UpdateMyArmyAi(){
    }

    /// <summary>
    /// Subtracts one tick interval (0.2 s) and never goes below 0. The 180-second limit therefore
    /// lasts 900 judged ticks.
    /// </summary>
    public void updateTime()
    {
        m_timeRemain = Mathf.Max(0,m_timeRemain - m_loopInterval);
    }

    public void changeState( BattleState state )
    {
        // Switching to the current state does nothing, so listeners only hear real changes.
        // TestChangeSkill relies on this.
        if (m_battleState != state) {
            BattleState old = m_battleState;
            m_battleState = state;
            if (onStateChange != null) {
                onStateChange(old, state);
            }
        }
    }

}
