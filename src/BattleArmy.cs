using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

// 将领

public class BattleArmy : BattleObject
{

    //enum
   
    public enum ArmyState
    {
        Army_State_StandBy = 0,
        Army_State_Move = 1 << 0,
        Army_State_NormalAttack = 1 << 1,
        Army_State_BeAttacked = 1 << 2,
        Army_State_Active = 1 << 3,
        Army_State_Recover = 1 << 4,
    };

    public enum TargetType
    { 
        Target_Type_None = 0,
        Target_Type_Position,
        Target_Type_BattleObject,
    };

    public enum ArmyType
    {
        Army_Type_None = 0,
        Army_Type_Spear = 2,
        Army_Type_Bow = 4,
        Army_Type_Horse = 3,
    };

    public enum ArmyTypeRestrain
    {
        Army_draw = 2,
        Army_Win = 3,
        Army_Lose = 1
    };

    public enum ArmyEffect
    {
        Army_Effect_None = 0,
        Army_Effect_Important = 1,
        Army_Effect_Normal = 2
    }

    public enum ArmyFormat
    {
        // 普通
        Format_Ideal = 0,
        // 行进
        Format_Walk = 1,
        // 攻击
        Format_Attack = 2
    }

    public bool CanControl = true;
    public bool AutoAttackNearEnemy = true;
    public bool isShowBattleHead = true;

    [SerializeField] ArmyState m_armyState;
    [SerializeField] ArmyType m_armyType;
    [SerializeField] ObscuredFloat m_armyAttackRange;
    [SerializeField] ObscuredFloat m_armyAttackSqrRange;
    [SerializeField] Vector2 m_armyDirection;
    [SerializeField] Vector2 m_armyNextDirection;
    [SerializeField] Quaternion m_armyDirectionLookRotation;
    [SerializeField] Quaternion m_armyNextDirectionLookRotation;
    [SerializeField] string m_armyName;
    [SerializeField] ArmyEffect m_armyEffect;
    [SerializeField] bool m_armyIsAttacking;
    bool m_armyIsMoving; 
    int m_carryMoney;
    int m_carryExp;

    public bool ShowTargetLine=false;

    ObscuredInt mInitAtk;
    ObscuredInt mInitBra;
    ObscuredFloat mInitSpeed;
    ObscuredFloat mInitDefense = 1f;
    ObscuredInt m_armyAttack;      // 武力 
    ObscuredInt m_armyBrain;       // 智力
    ObscuredFloat m_armySpeed;
    ObscuredFloat m_armyDefense = 1f;
    float idleTime = -1f;
    [SerializeField]
    int m_appearIndex = -1;//出现功能用
    [SerializeField]
    int m_appearNumber = -1;
    public bool isSupportArmy=false;
    public bool isBossPrefab = false;
    int m_sex = 2;

    string m_prologue;

    // 战法
    BattleSkill m_battleSkill;
    // 将领怒气
    ObscuredFloat m_playerSkillGuage;

    // 图片
    [SerializeField]
    string m_imageName;
    // 目标物体
    BattleObject m_targetObject;
    // 目标位置
    Vector2 m_targetDistination;
    // 目标类型
    TargetType m_targetType;
    // 下一个位置
    Vector2 m_nextPos;
	// 目标指示线
	public LineRenderer m_line;
    // 时间计数
    float m_timeCount;
    // 最大帧数
    int m_maxInterval=40;
    // Buff
    Dictionary<string, List<float>> m_buffDict = new Dictionary<string, List<float>>();
    // AI 
    BattleAI.Pattern m_aiPattern;
    //武将的最小AI时间
    bool m_isArmyAIApply = false;
    float m_armyAIStopTime = 0.0f;

    GeneralModel m_generalModel;

    int mInjuryTotal;

    public TargetType targetType
    {
        get { return m_targetType; }
    }

    public int injuryTotal
    {
        get
        {
            return mInjuryTotal;
        }
    }

    GameObject m_selected;

    public Material m_materialSide1;
    public Material m_materialSide2;

    public Vector2 targetVector;

    public bool MoveEnabled = true;

    

	List<BattlePerson> m_childPersons = new List<BattlePerson>();
    public PersonAnimator m_curAnimator;
    PersonAnimator m_preDamageAnim;
    Vector3[] m_format;
    Vector3 m_DeadVecotr = new Vector3(0, -10, 0);
    public bool isKilledBySkill { get; protected set; }
    public bool HasBackAttacked { get; protected set; }

    float m_lastPersonPercent = 0.0f;
    int m_lastPersonIndex = 0;
    GameObject m_attackEffect;
    SM_prefabGenerator attack_sm;
    GameObject m_damageEffect;
    Vector2 m_damageEffectPos;
    GameObject m_skillLight;
    GameObject m_skillLightBegin;
    GameObject m_skillLightBeginPrefab;

    //到达目标点的提示特效
    GameObject m_appearTips;
    //目标标记
    GameObject m_targetIcon;
    public GameObject uiContainer;


    public bool inArea = false;

    BattleController battleController;

    public SphereCollider skillCollider;

    public bool canCastskill()
    {
        return (float)m_playerSkillGuage >= m_battleSkill.cost ;
    }

    protected override void Awake()
    {
        base.Awake();

        battleController = BattleController.GetInstance();
        skillCollider = GetComponent<SphereCollider>();


        battleMain = BattleMain.instance;
        uiContainer = battleMain.createArmyFollowContainer(this);
        uiContainer.GetComponent<UIFollowTarget>().enabled = true;
    }

    void Start()
    {
        m_isInField = true;
        m_targetObject = null;
        m_objectType = BattleObject.ObjectType.Object_Army;
        armyState = ArmyState.Army_State_StandBy;

        ChangeMaterial();

        mTouchDetectBox = GetComponent<BoxCollider>();


        m_timeCount = 0;

		m_collisionSize = 1.2f;
		m_sqrCollisionSize = 1.44f;

        if (m_armyType == ArmyType.Army_Type_Bow)
        {
            m_armyAttackRange = 5f;
            m_armyAttackSqrRange = 5f * 5f;
        }
        else
        {
            m_armyAttackRange = 1f;
            m_armyAttackSqrRange = 1f;
        }

        // 角色脚下指示目标
        m_targetIcon = transform.FindChild("Cone").gameObject;
        m_targetIcon.SetActive(false);

        m_targetDistination = pos;

        transform.LookAt(new Vector3(transform.position.x - 0.001f, 0, -12));

    }

    void OnEnable()
    {
        if (uiContainer != null)
        {
            uiContainer.SetActive(true);
        }
    }

    void OnDisable()
    {
        if (uiContainer != null)
        {
            uiContainer.SetActive(false);
        }
    }

    #region 初始化
    public void InitArmy(BattleFightEnemy enemy, BattleArmyStatus status = null)
    {
        mBattleFightEnemy = enemy;
        m_armyType = enemy.ArmyType;
        m_aiPattern = enemy.ai;

        m_armyEffect = enemy.effect;
        m_side = enemy.side;


        mInitMaxHp = (ObscuredInt)enemy.hp;
        mInitAtk = (ObscuredInt)enemy.atk;
        mInitBra = (ObscuredInt)enemy.bra;
        mInitSpeed = (ObscuredFloat)CalcRealSpeed(m_armyType, enemy.speed);

        m_armySpeed = mInitSpeed;
        m_armyAttack = mInitAtk;
        m_armyBrain = mInitBra;

        m_armyName = enemy.name;

        appearNumber = enemy.appearNumber;
        m_carryExp = enemy.exp;
        m_carryMoney = enemy.money;
        m_prologue = enemy.eTxt;
        m_curHp = (ObscuredInt)enemy.currHp;
        initPosition = enemy.position;
        if (enemy.general != null)
        {
            generalModel = enemy.general;
            if (generalModel.skill != null)
            {
                var skill = generalModel.skill.cfg;
                if (skill != null)
                {
                    m_battleSkill = new BattleSkill(skill);
                    this.m_battleSkill.cost = enemy.skillCost;
                    m_playerSkillGuage = (float)enemy.skillInit;
                }
            }


            m_sex = (int)generalModel.sex;
        }

        InitArmyOther();
    }

    /// <summary>
    /// 武将初始化
    /// </summary>
    public void InitArmy(BattleObject.ObjectSide side , float property_add = 1.0f)
    {
        m_armyType = ArmyTypeByNumber((int)generalModel.armyType);
        m_maxHp = (int)Mathf.RoundToInt(generalModel.hp * property_add);
        m_curHp = (ObscuredInt)(m_maxHp) ;
        mInitSpeed = (ObscuredFloat)CalcRealSpeed(m_armyType, generalModel.realSpeed);
        m_aiPattern = BattleAI.Pattern.AttackNearest;
        if (Defines.isPlayerAiApply)
        {
            m_isArmyAIApply = true;   //战法列表开始时的默认AI
        }
        //武将的属性
        mInitBra = (ObscuredInt)Mathf.RoundToInt(generalModel.bra * property_add);
        mInitAtk = (ObscuredInt)Mathf.RoundToInt(generalModel.atk * property_add);
        m_armySpeed = mInitSpeed;
        m_armyAttack = mInitAtk;
        m_armyBrain = mInitBra;

        m_objectId = generalModel.id;

        m_side = side;
        m_armyName = generalModel.name;
        m_armyEffect = ArmyEffect.Army_Effect_Normal;
        var skill = generalModel.skill != null ? generalModel.skill.cfg : null;
        if (skill != null)
        {
            m_battleSkill = new BattleSkill(skill);
        }

        this.m_sex = (int)generalModel.sex;

        InitArmyOther();
    }

    void InitArmyOther()
    {
		m_line = GetComponent<LineRenderer> ();
		if (m_line != null) {
			m_line.material = new Material (Shader.Find ("Particles/Additive"));
            m_line.enabled = false;
		}
        if (m_side == ObjectSide.Object_Side_Enemy || m_generalModel == null)
        {
            CanControl = false;
        }

        if (m_side == ObjectSide.Object_Side_Self && m_generalModel!=null)
        {
            ShowTargetLine = true;
        }
        m_armyDefense = (ObscuredFloat)1f;
        m_maxInterval = (isMyArmy() ? 10 : 40);

        Vector2 nextDirection = isMyArmy() ? Vector2.up : -Vector2.up;
        armyNextDirection = nextDirection;
        armydirection = nextDirection;

        if (gameObject.activeInHierarchy && isEnermy())
        {
            Prepare();
        }

        if (Defines.isParticleApply)
        {
            Vector2 pos = Vector2.zero;
            if (m_armyType == ArmyType.Army_Type_Bow)
            {
                // 攻击特效
                var prefab = Resources.Load("Effects/prefab/archer_attack") as GameObject;
                m_attackEffect = Instantiate(prefab
                    , new Vector3(pos.x, 0, pos.y)
                    , transform.rotation) as GameObject;
                attack_sm = m_attackEffect.transform.GetComponent<SM_prefabGenerator>();

                GameObject parent = gameObject;
                m_attackEffect.transform.parent = parent.transform;
                m_attackEffect.transform.localPosition = Vector3.zero;
                m_attackEffect.SetActive(false);

            }
            // 伤害特效
            var prefab2 = Resources.Load("Effects/prefab/attack_3") as GameObject;
            m_damageEffect = Instantiate(prefab2
                , new Vector3(pos.x, 0, pos.y)
                , Quaternion.identity) as GameObject;

            m_damageEffect.SetActive(false);
        }

    }
    #endregion
    void OnCollisionEnter(Collision col)
    {
        Debug.LogError("coll:"+armyName+" "+col.gameObject.name);
    }

    bool m_isUpdate = true;

    void Update()
    {
        if (!m_isUpdate)
        {
            return;
        }

        Vector2 localPos = pos;

        if (mTouchDetectBox != null && mTouchDetectBox.enabled != CanControl)
        {
            mTouchDetectBox.enabled = CanControl;
        }

        if (MoveEnabled)
        {
            float deltaTime = 0;
            if (battleController.LoopExecuteTime != battleController.nextLoopExecuteTime)
            {
                deltaTime = (Time.time - battleController.LoopExecuteTime) / (battleController.nextLoopExecuteTime - battleController.LoopExecuteTime);
            }
            localPos = pos + (nextPos - pos) * deltaTime;

            targetVector = nextPos - new Vector2(transform.position.x, transform.position.z);
            transform.position = new Vector3(localPos.x, 0, localPos.y);
        }

        if (m_line != null && m_line.enabled)
        {
            Vector3 endPos;

            if (targetObject != null && m_targetObject.side != side)
            {//目标不是我的人
                endPos = new Vector3(targetObject.transform.position.x, 0.05f, targetObject.transform.position.z);
                m_line.SetColors(LineColorRed, LineColorEnd);
            }
            else
            {
                endPos = new Vector3(m_targetDistination.x, 0.05f, m_targetDistination.y);
                m_line.SetColors(LineColorGreen, LineColorEnd);
            }

            m_line.SetPosition(0, new Vector3(localPos.x, 0.05f, localPos.y));
            m_line.SetPosition(1, endPos);
        }
        

        switch (Time.frameCount % 3)
        {
            case 0:
                if (Time.frameCount % 30 == 0 && !inArea && isEnermy() ) SetTargetPos(battleMain.getCenterPos());

                if (isOnMoveState() && battleMain.inited && battleMain.isControllerInBattle())
                    chkArmyScreenRule();

                UpdateModel();
                break;
            case 1:
                #region 清点状态: 由 Active 清除为 StandBy

                if ((m_armyState & ArmyState.Army_State_Active) == ArmyState.Army_State_Active)
                {
                    m_armyState = (~ArmyState.Army_State_Active) & m_armyState;
                    m_armyState = ArmyState.Army_State_StandBy | m_armyState;
                }



                #endregion

                #region 由 Move 进入 StandBy 状态
                if ((m_armyState & ArmyState.Army_State_Move) != ArmyState.Army_State_Move && m_nextPos != pos)
                {
                    m_armyState = ArmyState.Army_State_Move | m_armyState;

                    EndAttack();
                    StartMove();
                }

                if ((m_armyState & ArmyState.Army_State_Move) == ArmyState.Army_State_Move)
                {
                    if (m_nextPos == pos)
                    {
                        m_armyState = (~ArmyState.Army_State_Move) & m_armyState;

                        EndMove();
                    }
                    else if (battleController.isInBattleState())
                    {
                        SoundManager.Play3DSound( "battle/battleWalk", gameObject );
                    }
                }


                #endregion



                #region 清点 Attack状态
                if ((m_armyState & ArmyState.Army_State_NormalAttack) == ArmyState.Army_State_NormalAttack
                        && !m_armyIsAttacking)
                {
                    m_armyState = (~ArmyState.Army_State_NormalAttack) & m_armyState;

                    EndAttack();
                }

                #endregion



                #region 清点 StandBy状态。清除Click、BeAttacked、Recover

                if ((m_armyState & ArmyState.Army_State_BeAttacked) ==
                    ArmyState.Army_State_BeAttacked)
                {
                    m_armyState = (~ArmyState.Army_State_BeAttacked) & m_armyState;
                }

                if ((m_armyState & ArmyState.Army_State_Recover) ==
                    ArmyState.Army_State_Recover)
                {
                    m_armyState = (~ArmyState.Army_State_Recover) & m_armyState;
                }

                #endregion
                if (m_skillLightBegin != null)
                {
                    m_skillLightBegin.transform.rotation = Quaternion.identity;
                }

                if (m_appearTips!=null) {
                    m_appearTips.transform.rotation = Quaternion.identity;
                }

                break;
            case 2:
                if (battleController.isPlayerAiApply && !m_isArmyAIApply
                        && armyState == ArmyState.Army_State_StandBy
                        && targetObject == null && (idleTime - battleController.timeRemainFloat > 2.0))
                {
                    m_isArmyAIApply = true;//单步骤的AI，还是避开
                }
                break;
            default:
                break;
        }

    }


    // 点击需要动画效果
    /*
     *  移动至点击点并攻击
     */
    public void Attack(Vector2 attackPos)
    {
        Vector2 pos = attackPos;

        int index = UnityEngine.Random.Range(0, 5);
        if (index == 1)
            pos.x += 0.25f;
        else if (index == 2)
            pos.x -= 0.25f;
        else if (index == 3)
            pos.y += 0.25f;
        else if (index == 4)
            pos.y -= 0.25f;

        attackPos = pos;

        if (m_damageEffect != null && !m_damageEffect.activeInHierarchy)
        {
            m_damageEffectPos = attackPos;

            m_damageEffect.SetActive(true);
            m_damageEffect.transform.position = new Vector3(attackPos.x, 0.3f, attackPos.y);
        }
        else if (m_damageEffect != null && m_damageEffect.activeInHierarchy)
        {
            m_damageEffectPos = attackPos;

            m_damageEffect.transform.position = new Vector3(attackPos.x, 0.3f, attackPos.y);
        }



        StartAttack();

        // 清除Move状态
        if ((m_armyState & ArmyState.Army_State_Move) == ArmyState.Army_State_Move)
        {
            m_armyState ^= ArmyState.Army_State_Move;
        }

        m_armyState = ArmyState.Army_State_NormalAttack | m_armyState;


        float randNum = UnityEngine.Random.Range(0, 150);
        if (randNum < 1)
        {
            SoundManager.Play3DSound( "battle/battleAttack1", gameObject );
        }
        else if (randNum > 1 && randNum < 10)
        {
            SoundManager.Play3DSound( "battle/battleAttackLarge", gameObject );
        }
        else if (randNum > 10 && randNum < 20)
        {
            SoundManager.Play3DSound( "battle/battleAttackSmall", gameObject );
        }
        else if (randNum > 20 && randNum < 80)
        {
            SoundManager.Play3DSound( "battle/battleAttack", gameObject );
        }
    }

    #region 战法


    //怒气量兵种间的攻击力比
    const float SpearAttackRatio = 1.0f;
    const float HorseAttackRatio = 1.0f;
    const float BowAttackRatio = 0.75f;
    //怒气量兵种间的防御力比
    const float SpearDefenseRatio = 0.8f;
    const float HorseDefenseRatio = 1.0f;
    const float BowDefenseRatio = 1.4f;


    static Color LineColorRed = Color.red;
    static Color LineColorGreen = Color.green;
    static Color LineColorEnd = Color.black;

    static Dictionary<ArmyType, Dictionary<ArmyType, float>> AttackRatio = new Dictionary<ArmyType, Dictionary<ArmyType, float>>
    {
        {ArmyType.Army_Type_Spear, new Dictionary<ArmyType, float>     
            {
                {ArmyType.Army_Type_Spear, SpearDefenseRatio},
                {ArmyType.Army_Type_Horse, HorseDefenseRatio},
                {ArmyType.Army_Type_Bow, BowDefenseRatio}
            }
        },
        {
            ArmyType.Army_Type_Horse, new Dictionary<ArmyType,float>
            {
                {ArmyType.Army_Type_Spear, SpearDefenseRatio},
                {ArmyType.Army_Type_Horse, HorseDefenseRatio},
                {ArmyType.Army_Type_Bow, BowDefenseRatio}
            }
        },
        {
            ArmyType.Army_Type_Bow, new Dictionary<ArmyType,float>
            {
                {ArmyType.Army_Type_Spear, 1f - 0.4f},
                {ArmyType.Army_Type_Horse, BowAttackRatio},
                {ArmyType.Army_Type_Bow, 1f + 0.05f}
            }
        }
    };

    static string[] BuffEffectNames = new string[] { "atk", "bra", "speed", "def" };


    // 获取小兵间的基础伤害比例
    static float GetNormalAttackRatio(ArmyType pAttackArmyType, ArmyType pArmyType)
    {
        float ratio = 1.0f;
        if (AttackRatio.ContainsKey(pAttackArmyType) && AttackRatio[pAttackArmyType].ContainsKey(pArmyType))
            ratio = AttackRatio[pAttackArmyType][pArmyType];

        return ratio;
    }

    //获取兵种相克
    static bool IsRestrain(ArmyType pAttackArmyType, ArmyType pArmyType)
    {
        if ((pAttackArmyType == ArmyType.Army_Type_Spear
                && pArmyType == ArmyType.Army_Type_Horse)
            || (pAttackArmyType == ArmyType.Army_Type_Horse
                && pArmyType == ArmyType.Army_Type_Bow)
            || (pAttackArmyType == ArmyType.Army_Type_Bow
                && pArmyType == ArmyType.Army_Type_Spear))
            return true;

        return false;
    }
    //获取是否背后攻击
    static bool IsBackAttack(BattleObject pAttacker, BattleArmy army)
    {
        Vector2 pos = pAttacker.pos - army.pos;

        float res = army.armydirection.x * pos.x + army.armydirection.y * pos.y;
        return res < 0;
    }


    /*
     * 普通攻击伤害计算
     */
    public bool BeNormalAttacked(BattleObject attacker,int attachDamage=0)
    {
        if (attacker.objectType == ObjectType.Object_Building)
        {
            BattleBuilding building = (BattleBuilding)attacker;

            int currHp = m_curHp;

            m_curHp = (ObscuredInt)(((int)m_curHp) - attachDamage);
            m_armyState |= ArmyState.Army_State_BeAttacked;

            return (m_curHp <= 0) ? true : false;
        }

        BattleArmy attackArmy = (BattleArmy)attacker;
        float ratio = GetNormalAttackRatio(attackArmy.armyType, m_armyType);

        int normalDamage = (Mathf.Max(Mathf.FloorToInt(attackArmy.armyAttack / armyDefense * ratio / 100f), 1));//补上/100的比例
        if (attacker.side == ObjectSide.Object_Side_Self)
        {
            normalDamage *= battleController.InjuryMulti;
        }

        int injuryDamage = normalDamage;     //克制伤害值

        #region 附加伤害
        int addHurt = 1;    //基础伤害
        bool isBackAttack = IsBackAttack(attacker, this);
        bool isRestrain = IsRestrain(attackArmy.armyType, m_armyType);
        //背后一击
        if (isBackAttack)
        {
            addHurt *= (int)battleController.setting.Back_Attack_Ratio;
        }
        //兵种克制
        if (isRestrain)
            addHurt *= (int)battleController.setting.Nemesis_Attack_Ratio;

        injuryDamage *= addHurt;
        #endregion

        // 设置状态
        m_curHp = (ObscuredInt)Mathf.Max(0, ((int)m_curHp) - injuryDamage);

        invokeHpChangeDelegate(-injuryDamage, normalDamage, addHurt, attacker, isBackAttack, isRestrain);

        m_armyState |= ArmyState.Army_State_BeAttacked;

        mInjuryTotal += injuryDamage;

        if(isBackAttack&&!HasBackAttacked)
        {
            battleController.OnArmyBackAttack(this, attackArmy);
            HasBackAttacked = true;
        }

        return (m_curHp <= 0) ? true : false;
    }

    /*
     * 简单公式[计算伤害或者恢复]
     */
    #region buff
    public List<ArmyBuff> buffs
    {
        get { return mBuffs; }
    }

    public void RemoveTimeoutBuff()
    {
        if (mBuffs.Count == 0)
        {
            return;
        }

        List<ArmyBuff> buffToRemove = new List<ArmyBuff>();
        float now = battleController.battleTime;
        mBuffs.ForEach((ArmyBuff b) =>
        {
            if (now > (b.add_time + b.duration))
            {
                buffToRemove.Add(b);
            }
        });

        if (buffToRemove.Count > 0)
        {
            buffToRemove.ForEach((ArmyBuff b) =>
            {
                mBuffs.Remove(b);
            });

            InvokeBuffChange(BuffType.ATK_DOWN, false);

            ReCalcBuffEffect();
        }
    }

    void BeBuff(BattleArmy applyer, BattleSkill.Type type)
    {
        var parameters = applyer.battleSkill.parameters;
        int parameterCount = parameters.Count;

        string deffectName = System.Convert.ToString(parameters[parameterCount - 2]);
        float value = System.Convert.ToSingle(parameters[parameterCount - 1]);

        int brain = applyer.armyBrain;
        int duration = Mathf.Max((brain / 100), 1);//上限时间。

        bool isBuff = type == BattleSkill.Type.StatusUp;
        BuffType pType = tranBuffType(deffectName, isBuff);

        ArmyBuff buff = new ArmyBuff(pType, duration, battleController.battleTime, value);

        ArmyBuff existBuff = mBuffs.Find((ArmyBuff b) =>
        {
            return b.type == buff.type;
        });

        if (existBuff != null)
        {
            if (Mathf.Abs(existBuff.value) > Mathf.Abs(buff.value))
            {
                return;
            }
            mBuffs.Remove(existBuff);
        }
        mBuffs.Add(buff);

        InvokeBuffChange(pType, true);

        ReCalcBuffEffect();
    }

    private void ReCalcBuffEffect()
    {
        Dictionary<string, float> effects = new Dictionary<string, float>();
        mBuffs.ForEach((ArmyBuff b) =>
        {
            if (!effects.ContainsKey((b.effectName)))
                effects.Add(b.effectName, b.value);
            else
                effects[b.effectName] += b.value;
        });

        float val = 0f;
        foreach (string buffName in BuffEffectNames)
        {
            val = effects.ContainsKey(buffName) ? effects[buffName] : 0f;

            switch (buffName)
            {
                case "atk":
                    m_armyAttack = Mathf.FloorToInt((int)mInitAtk * (1 + val));
                    break;
                case "bra":
                    m_armyBrain = Mathf.FloorToInt((int)mInitBra * (1 + val));
                    break;
                case "speed":
                    m_armySpeed = (ObscuredFloat)((float)mInitSpeed * (1 + val));
                    break;
                case "def":
                    m_armyDefense = (ObscuredFloat)((float)mInitDefense * (1 + val));
                    break;
            }
        }
    }


    //伤害量，兵力点*计为分母 / 自身属性值 计为基次值，
    public bool BeSkilled(BattleArmy applyer, BattleSkill.Type type)
    {
        if (!isAlive)
        {
            return false;
        }

        int douncingNumber = 0;
        List<System.Object> value = applyer.battleSkill.parameters;
        switch (type)
        {

            case BattleSkill.Type.Damage: //伤害值
                {
                    douncingNumber = System.Convert.ToInt32(value[0]);

                    int attackBrain = applyer.armyBrain;            //攻击者的智力值 
                    int defenseBrain = armyBrain;                   //防守者的智力值
                    float damage = (float)douncingNumber;           //手动输入的伤害智力
                    float ratio = 1000.0f;                          //比例设为常量1000
                    float normalDamage = attackBrain * (damage / ratio);   //初始计算伤害值。

                    float freeDamage = Mathf.Sqrt(damage / 2.0f / attackBrain);      //不受攻击者降低智力影响的值
                    float freeMinDamage = 1.0f;                             //受攻击者智力降低影响的伤害范围

                    float freeMax = (damage / damage) * ratio / attackBrain;//画出伤害对防御者的数据曲线图，该x轴x1点是freeDamage范围的最大值后的之后点。
                    if (freeDamage > freeMax)
                        freeDamage = freeMax;

                    float x1 = damage / freeDamage;                         //该x轴点x1的值与y轴y1的比例
                    float y1 = normalDamage;                                //该y轴点y1的值
                    float k = (x1 - y1) / (freeDamage - freeMinDamage);
                    float c = x1 - k * freeDamage;

                    int defenseCurrent = Mathf.FloorToInt(damage * attackBrain / defenseBrain);
                    int attachDefense = Mathf.FloorToInt((k * defenseBrain / attackBrain) + c);

                    if (freeDamage >= freeMinDamage)
                        attachDefense = 0;

                    if (attachDefense > defenseCurrent)
                        douncingNumber = attachDefense;
                    else
                        douncingNumber = defenseCurrent;
                    break;
                }

            case BattleSkill.Type.Recovery:  //恢复值
                {
                    float ratio = (float)System.Convert.ToDouble(value[0]);            //比例
                    int brain = applyer.armyBrain;
                    int recovery = Mathf.FloorToInt(ratio * brain);

                    // 设置状态
                    douncingNumber = -recovery;
                    break;
                }
            case BattleSkill.Type.StatusDown:
            case BattleSkill.Type.StatusUp:
                BeBuff(applyer, type);
                break;

            case BattleSkill.Type.DamageAndStatusDown:
                douncingNumber = System.Convert.ToInt32(value[0]);

                {
                    var factor = System.Convert.ToDouble(value[2]); 
                    int attackBrain = applyer.armyBrain;            //攻击者的智力值 
                    int defenseBrain = armyBrain;

                    douncingNumber = Mathf.FloorToInt((float)(douncingNumber * applyer.armyBrain)/(float)(defenseBrain));//比率计算
                }
              
                BeBuff(applyer, type);

                break;

            case BattleSkill.Type.Charge:// 充能
                {
                    //新计算范围伤害的公式

                    #region old...
                    float multiple = (float)System.Convert.ToDouble(value[0]);

                    int attackAttack = applyer.armyAttack;                    //攻击者的武力值  
                    float defenseDefense = armyDefense;                      //防守者的防御值  
                    ArmyType deftypeAmry = armyType;

                    douncingNumber =(int) (attackAttack * multiple / defenseDefense);//比率计算
                    int ArmyTypeDamage = System.Convert.ToInt32(value[1]);

                    switch (ArmyTypeDamage)
                    {
                        case 2: //持戈兵
                            if (deftypeAmry == ArmyType.Army_Type_Horse)
                            {
                                douncingNumber *= 2;
                            }
                            break;
                        case 3: //骑兵
                            if (deftypeAmry == ArmyType.Army_Type_Bow)
                            {
                                douncingNumber *= 2;
                            }
                            break;
                        case 4: //弓箭手
                            if (deftypeAmry == ArmyType.Army_Type_Spear)
                            {
                                douncingNumber *= 2;
                            }
                            break;
                        default:
                            break;
                    }
                    #endregion

                    break;
                }

            default:
                break;
        }


        if (douncingNumber != 0)
        {
        if (douncingNumber > 0)
        {
            //#1452 友军伤害于比例
            if (applyer.isMyArmy())             
            {
                douncingNumber *= battleController.InjuryMulti;
            }
            // 设置状态
            //每次计算都要是否溢出
            m_curHp = (ObscuredInt)Mathf.Max(0, ((int)m_curHp) - douncingNumber);

            mInjuryTotal += douncingNumber;

                if (((int)m_curHp) <= 0)
            {
                isKilledBySkill = true;
            }
            }
            else if (douncingNumber < 0)
            {
                m_curHp = (ObscuredInt)Mathf.Min(m_maxHp, ((int)m_curHp) - douncingNumber);
            }

            invokeHpChangeDelegate(-douncingNumber, douncingNumber, 1, applyer, false, false, true);

        }

        return (m_curHp <= 0) ? true : false;
    }

    void InvokeBuffChange(BuffType buffType, bool isAdd)
    {
        if (onBuffChange != null)
        {
            onBuffChange(buffType, isAdd);
        }
    }

    static BuffType tranBuffType(string type, bool isBuffOrDebuff)
    {
        BuffType result = BuffType.UNKNOW;
        switch (type)
        {
            case "speed":
                result = BuffType.SPEED_UP;
                break;

            case "atk":
                result = BuffType.ATK_UP;
                break;
            case "bra":
                result = BuffType.BRA_UP;
                break;
            case "def":
                result = BuffType.DEF_UP;
                break;
            default:
                break;
        }

        if (result != BuffType.UNKNOW && !isBuffOrDebuff)
        {
            result += 1;
        }
        return result;
    }





    #endregion
#endregion

    public static ArmyType ArmyTypeByNumber(int number)
    {
        if (number == 2)
            return ArmyType.Army_Type_Spear;
        else if (number == 3)
            return ArmyType.Army_Type_Horse;
        else if (number == 4)
            return ArmyType.Army_Type_Bow;

        return ArmyType.Army_Type_None;
    }

    private static float CalcRealSpeed(ArmyType type, float speed)
    {
        float RealSpeed=(type == ArmyType.Army_Type_Horse) ? 0.4f * speed * 1.3f 
                                      : 0.2f * speed * 1.3f;
        return RealSpeed;
    }

    public void SetSpeed(float speed)
    {
        m_armySpeed = (m_armyType == ArmyType.Army_Type_Horse) ? 0.4f * speed * 1.3f
                                      : 0.2f * speed * 1.3f;
    }

    #region properties
    public ArmyState armyState
    {
        get { return m_armyState; }
        set { m_armyState = value; }
    }

    public Vector2 targetDistination
    {
        get { return m_targetDistination; }
        set { m_targetDistination = value; }
    }

    public ArmyType armyType
    {
        get { return m_armyType; }
        set { m_armyType = value; }
    }

    public Vector2 nextPos
    {
        get { return m_nextPos; }
        set { m_nextPos = value; }
    }

    public int armyAttack
    {
        get { return (int)m_armyAttack; }
        set { m_armyAttack = (ObscuredInt)value; }
    }

    public float armyDefense
    {
        get { return (float)m_armyDefense; }
        set { m_armyDefense = (ObscuredFloat)value; }
    }

    public int armyBrain
    {
        get { return (int)m_armyBrain; }
        set { m_armyBrain = (ObscuredInt)value; }
    }

    public float  armySpeed
    {
        get { return (float)m_armySpeed; }
        set { m_armySpeed = (ObscuredFloat)value; }
    }

    public string imageId
    {
        get { return m_imageName; }
        set { m_imageName = value; }
    }
    /*
     *  恢复
     */
    public void Recovery(int recovery)
    {
        if (curHp < maxHp)
        {
            // 设置状态
            curHp += recovery;
            if (curHp > maxHp)
                curHp = maxHp;


            invokeHpChangeDelegate(recovery, -recovery, 1, null, false, false);

            m_armyState |= ArmyState.Army_State_Recover;
        }
    }

    public void SetTargetObject(BattleObject obj)
    {
        if (!inArea || obj == null)
            return;

        m_targetObject = obj;

        targetDistination = obj.pos;
        m_targetType = TargetType.Target_Type_BattleObject;

        if (ShowTargetLine)
        {
            m_line.enabled = true;
            resetLinePos();
        }

        // 设置攻击目标
        if (m_attackEffect != null)
        {
            attack_sm.setTargetTransform(obj.transform);
        }
    }

    public void SetTargetPos(Vector2 pos)
    {
        targetDistination = pos;
        m_targetObject = null;
        m_targetType = TargetType.Target_Type_Position;

        if (ShowTargetLine)
        {
            m_line.enabled = true;
            resetLinePos();
        }
    }

    void resetLinePos()
    {
        Vector3 localPos = new Vector3(m_pos.x, 0.05f, m_pos.y);
        m_line.SetPosition(0, localPos);
        m_line.SetPosition(1, localPos);
    }

    /*
     * 重置状态
     */
    public void resetAll()
    {
        m_curHp = (ObscuredInt)m_maxHp;


        ResetTarget();

        m_buffDict.Clear();
        m_armyState = ArmyState.Army_State_StandBy;      // 重置为待机状态
        PlayPersonAnimator(PersonAnimator.Adjust, 0, 0);

        resetPosition();
    }

    public void resetPosition()
    {
        setPosition(initPosition);
        Prepare();

    }

    public BattleObject targetObject
    {
        get { return m_targetObject; }
        set { m_targetObject = value; }
    }

    public float armyAttackRange
    {
        get { return (float)m_armyAttackRange; }
        set { m_armyAttackRange  = value; m_armyAttackSqrRange = value * value; }
    }

    public float timeCount
    {
        get { return m_timeCount; }
        set { m_timeCount = value; }
    }

    public BattleAI.Pattern aiPattern
    {
        get { return m_aiPattern; }
        set { m_aiPattern = value; }
    }

    public int maxInterval
    {
        get { return m_maxInterval; }
        set { m_maxInterval = value; }
    }

    public Dictionary<string, List<float>> buffDict
    {
        get { return m_buffDict; }
        set { m_buffDict = value; }
    }
    #endregion

    #region 重写函数
    public override bool IsAttackable(BattleObject targetObject, float sqrDistance = 0)
    {
        if (targetObject.side == side)
        {
            return false;
        }
        else 
        {
            if (sqrDistance == 0)
            {
                sqrDistance = (pos - targetObject.pos).sqrMagnitude;
            }

            return sqrDistance - targetObject.sqrCollisionSize <= (float)m_armyAttackSqrRange;
        }

    }

    # endregion

    public float FindNearestPerson(Vector3 pos)
    {
        float minDistance = float.MaxValue;


        for (int i = 0; i < transform.childCount; i ++)
        {
            Vector3 trans = transform.GetChild(i).position;
            float magnitue = Vector3.Magnitude(pos - trans);

            if (magnitue < minDistance)
            {
                minDistance = magnitue;
            }
        }

        return minDistance;
    }

    #region Statues
    public override bool IsActive()
    {
        return (int)m_curHp > 0;
    }

    // 相克关系
    public ArmyTypeRestrain TestTypeMatch(ArmyType targetType)
    {
        switch (armyType)
        {
            case ArmyType.Army_Type_Spear:
                switch (targetType)
                {
                    case ArmyType.Army_Type_Horse:
                        return ArmyTypeRestrain.Army_Win;
                    case ArmyType.Army_Type_Bow:
                        return ArmyTypeRestrain.Army_Lose;
                }
                break;
            case ArmyType.Army_Type_Horse:
                switch (targetType)
                {
                    case ArmyType.Army_Type_Spear:
                        return ArmyTypeRestrain.Army_Lose;
                    case ArmyType.Army_Type_Bow:
                        return ArmyTypeRestrain.Army_Win;
                }
                break;
            case ArmyType.Army_Type_Bow:
                switch (targetType)
                {
                    case ArmyType.Army_Type_Spear:
                        return ArmyTypeRestrain.Army_Win;
                    case ArmyType.Army_Type_Horse:
                        return ArmyTypeRestrain.Army_Lose;
                }
                break;
        }

        return ArmyTypeRestrain.Army_draw;
    }

    public void CopyNext()
    {
        if (!MoveEnabled)
        {
            return;
        }
        pos = nextPos;

        m_armyDirection = m_armyNextDirection;
        m_armyDirectionLookRotation = m_armyNextDirectionLookRotation;
    }


    public void setPosition(Vector2 newPos)
    {
        pos = nextPos = newPos;
        transform.position = new Vector3(newPos.x, 0.0f, newPos.y);

        ResetTarget();
    }



    public void ResetTarget()
    {
        m_targetObject = null;

        targetDistination = pos;
        m_targetType = TargetType.Target_Type_None;

        m_line.enabled = false;

        if (m_attackEffect != null)
        {
            attack_sm.setTargetTransform(null);
        }
    }

    public void ResetAllEffect()
    {
        if (m_attackEffect != null && m_attackEffect.activeInHierarchy)
        {
            foreach (GameObject node in attack_sm.justCreated)
            {
                if (node)
                {
                    node.SetActive(false);
                }
            }
            m_attackEffect.SetActive(false);
        }

        if (m_damageEffect != null && m_damageEffect.activeInHierarchy)
        {
            m_damageEffect.SetActive(false);
        }
    }


    void OnDestroy()
    {
        if (uiContainer != null)
        {
            Destroy(uiContainer);
        }
    }


    public void destoryAllEffect()
    {
        if (isBossPrefab)
        {
            PlayPersonAnimator(PersonAnimator.Dead);//玩家选中了我的方领主死亡，领主死亡之后直接播放死亡动画，这样领主的模型自然而然就会死亡
        }
        if (m_attackEffect)
        {
            foreach (GameObject node in attack_sm.justCreated)
            {
                Destroy(node);
            }
            Destroy(m_attackEffect);
        }
        if (m_damageEffect)
        {
            Destroy(m_damageEffect);
        }
    }


    #endregion

#region 临时方法
    public static Vector3 GameToWorldPoint(Vector2 vec)
    {
        return new Vector3(vec.x, 0, vec.y);
    }

    public void ShowTargetIcon(bool isAnim = false)
    {
        if (m_targetIcon && !m_targetIcon.activeInHierarchy)
        {
            m_targetIcon.SetActive(true);
        }
    }

    public void HideTargetIcon()
    {
        if (m_targetIcon && m_targetIcon.activeInHierarchy)
        {
            m_targetIcon.SetActive(false);
        }
    }

    public void ShowAppearTips()
    {
        if (Defines.isParticleApply)
        {
            GameObject prefab;
            if (m_side == BattleObject.ObjectSide.Object_Side_Self)
            {
                prefab = Resources.Load("Effects/prefab/our_appear") as GameObject;

            }
            else
            {
                prefab = Resources.Load("Effects/prefab/enemy_appear") as GameObject;
            }


            if (prefab!=null) {
                m_appearTips = Instantiate(prefab
                        , new Vector3(transform.position.x, 0, transform.position.z)
                        , Quaternion.identity) as GameObject;

                m_appearTips.transform.parent = gameObject.transform;
                m_appearTips.SetActive(true);
            }
        }
    }

    public bool IsWeaker(BattleArmy attacker)
    {
        switch (armyType)
        {
            case ArmyType.Army_Type_Bow:
                if (attacker.armyType == ArmyType.Army_Type_Bow)
                {
                    return false;
                }
                else if (attacker.armyType == ArmyType.Army_Type_Horse)
                {
                    return true;
                }
                else if (attacker.armyType == ArmyType.Army_Type_Spear)
                {
                    return false;
                }
                break;

            case ArmyType.Army_Type_Horse:
                if (attacker.armyType == ArmyType.Army_Type_Bow)
                {
                    return false;
                }
                else if (attacker.armyType == ArmyType.Army_Type_Horse)
                {
                    return false;
                }
                else if (attacker.armyType == ArmyType.Army_Type_Spear)
                {
                    return true;
                }
                break;

            case ArmyType.Army_Type_Spear:
                if (attacker.armyType == ArmyType.Army_Type_Bow)
                {
                    return true;
                }
                else if (attacker.armyType == ArmyType.Army_Type_Horse)
                {
                    return false;
                }
                else if (attacker.armyType == ArmyType.Army_Type_Spear)
                {
                    return false;
                }
                break;
        }

        return false;
    }

    public void addSkillLight()
    {
        if (m_skillLight != null)
        {
            m_skillLight.SetActive(true);
        }

        if (m_skillLightBeginPrefab != null)
        {
            m_skillLightBegin = Instantiate(m_skillLightBeginPrefab
                , new Vector3(m_pos.x, 0.0f, m_pos.y)
                , Quaternion.identity) as GameObject;

            m_skillLightBegin.transform.parent = gameObject.transform;
            m_skillLightBegin.SetActive(true);
        }

    }

    public void removeSkillLight()
    {
        if (m_skillLight != null)
        {
            m_skillLight.SetActive(false);
        }
    }

    public Vector2 armydirection
    {
        get { return m_armyDirection; }
        set { m_armyDirection = value; m_armyDirectionLookRotation = Quaternion.LookRotation(new Vector3(m_armyDirection.x, 0f, m_armyDirection.y)); }
    }

    public Quaternion armyDirectionLookRotation
    {
        get { return m_armyDirectionLookRotation; }
    }

    public Vector2 armyNextDirection
    {
        get { return m_armyNextDirection; }
        set
        {
            if (value.sqrMagnitude != 0)
            {
                m_armyNextDirection = value;
                m_armyNextDirectionLookRotation = Quaternion.LookRotation(new Vector3(m_armyNextDirection.x, 0f, m_armyNextDirection.y));
            }
        }
    }

    public Quaternion nextDirectionLookRotation
    {
        get { return m_armyNextDirectionLookRotation; }
    }

    // 名称
    public string armyName
    {
        get { return m_armyName; }
        set { m_armyName = value; }
    }
    
    public ArmyEffect armyEffect
    {
        get { return m_armyEffect; }
        set { m_armyEffect = value; }
    }

	public bool isImportant {
		get { return m_armyEffect == BattleArmy.ArmyEffect.Army_Effect_Important; }
	}
    public GeneralModel generalModel
    {
        get { return m_generalModel; }
        set { m_generalModel = value;  }
    }

    public bool armyIsAttacking
    {
        get { return m_armyIsAttacking; }
        set { m_armyIsAttacking = value; }
    }

    public bool armyIsMoving
    {
        get { return m_armyIsMoving; }
        set { m_armyIsMoving = value; }
    }

    public int carryMoney
    {
        get { return m_carryMoney; }
        set { m_carryMoney = value; }
    }

    public int carryExp
    {
        get { return m_carryExp; }
        set { m_carryExp = value;}
    }

    public string prologue
    {
        get { return m_prologue; }
        set { m_prologue = value; }
    }
    public ObscuredFloat playerSkillGuage
    {
        get { return m_playerSkillGuage; }
        set { m_playerSkillGuage = value; }
    }

    public BattleSkill battleSkill
    {
        get { return m_battleSkill; }
        set { m_battleSkill = value; }
    }





    public int appearIndex
    {
        get { return m_appearIndex; }
        set { m_appearIndex = value; }
    }
    public int appearNumber
    {
        get { return m_appearNumber; }
        set { m_appearNumber = value; }
    }

    public bool isUpdate
    {
        get { return m_isUpdate; }
        set { m_isUpdate = value; }
    }

    public int sex
    {
        get { return m_sex; }
        set { m_sex = value; }
    }

    public bool isArmyAIApply
    {
        get { return m_isArmyAIApply; }
        set { m_isArmyAIApply = value; }
    }


    public float armyAIStopTime
    {
        get { return m_armyAIStopTime; }
        set { m_armyAIStopTime = value; }
    }

    #endregion

    #region model


	public void Prepare()
    {
		if (m_childPersons.Count > 0) {
            return;
        }

        m_format = BattleGlobal.GetFormat(m_armyType, ArmyFormat.Format_Ideal, isBossPrefab);

		foreach(var item in gameObject.GetComponentsInChildren<BattlePerson>())
        {
            item.Animator.speed = Random.Range(0.8f, 1.2f);
            item.orignSpeed = item.Animator.speed;
            item.Index = m_childPersons.Count;
            item.Init(this);
            m_childPersons.Add(item);
            var position = transform.TransformPoint(m_format[item.Index]);
            item.SetTarget(position, true);
        }

        PlayPersonAnimator(PersonAnimator.Adjust);


        inArea = true;
    }

    public void setAI(BattleAI.Pattern ai, bool immd = false)
    {
        m_aiPattern = ai;

        if (immd)
        {
        }
    }

    public void stopAI()
    {
       
    }

    public void PlayPersonAnimator(PersonAnimator perAnim, float delay = 0, float randomDelay = 0)
    {
        m_curAnimator = perAnim;

        foreach (var person in m_childPersons)
        {
            if (perAnim == PersonAnimator.Run && m_buffDict.ContainsKey("speed"))
            {
                var buffList = m_buffDict["speed"];
                float num = buffList[0];

                if (num < 1f)
                    num *= 1.2f;
                else
                    num /= 1.2f;

                if (person != null && person.Animator != null)
                {
                    person.Animator.speed = person.orignSpeed * num;
                }
            }
            else
            {
                if (person != null && person.Animator != null)
                {
                    person.Animator.speed = person.orignSpeed;
                }
            }

            float rDelay = delay;
            if (randomDelay > 0)
            {
                rDelay += Random.Range(0f, randomDelay);
            }
            if (person != null)
            {
                person.Set(perAnim, rDelay);
            }
        }
        //单位移动更新idleTime
        idleTime = battleController.timeRemainFloat;
    }

    //军队改成征程状态
    public void StartAttack()
    {
        positionFormat = BattleGlobal.GetFormat(m_armyType, ArmyFormat.Format_Attack, isBossPrefab);
        PlayPersonAnimator(PersonAnimator.Attack, 0.2f);

        if (m_attackEffect != null)
        {
            m_attackEffect.SetActive(true);
        }
    }

    public void EndAttack()
    {
        PlayPersonAnimator(PersonAnimator.Adjust);

        if (m_attackEffect != null)
        {
            m_attackEffect.SetActive(false);
        }

        if (m_damageEffect != null)
        {
            m_damageEffect.SetActive(false);
        }
    }

    public void StartDamage()
    {
        m_preDamageAnim = m_curAnimator;

        PlayPersonAnimator(PersonAnimator.Demage, 0.1f);
    }
    public void EndDamage()
    {
        PlayPersonAnimator(m_preDamageAnim);
    }

    public void StartMove()
    {
        positionFormat = BattleGlobal.GetFormat(m_armyType, ArmyFormat.Format_Walk, isBossPrefab);
        PlayPersonAnimator(PersonAnimator.Run, 0, 0.5f);
    }

    public void EndMove()
    {
        positionFormat = BattleGlobal.GetFormat(m_armyType, ArmyFormat.Format_Ideal, isBossPrefab);
        PlayPersonAnimator(PersonAnimator.Adjust, 0, 0.5f);
    }

    public void ChangeMaterial()
    {
        if(isBossPrefab)
        {
            return;
        }
        var mesh = transform.FindChild("mb_skin").GetComponentInChildren<SkinnedMeshRenderer>();
        if (isMyArmy())
        {
            if (m_materialSide1)
            {
                mesh.material = m_materialSide1;
            }
        }
        if (isEnermy())
        {
            if (m_materialSide2)
            {
                mesh.material = m_materialSide2;
            }
        }
    }

    public bool inMyTouchField(Vector2 pos)
    {
        float configDistance = 0.8f * 0.8f;
        float curhpper = ((float)m_curHp) * 100f / m_maxHp;
        if (curhpper < 20)
        {
            configDistance = 1.2f * 1.2f;
        }
        else if (curhpper < 40)
        {
            configDistance = 1.0f * 1.0f;
        }
        else if (curhpper < 70)
        {
            configDistance = 0.9f * 0.9f;
        }
        foreach (var person in m_childPersons)
        {
            if (person.IsDead)
                continue;

            Vector2 distanceV = new Vector2(person.transform.position.x, person.transform.position.z) - pos;
            if (distanceV.sqrMagnitude <= configDistance)
            {

                return true;
            }
        }
        return false;
    }

    public bool IsCollision(Vector2 pos)
    {
        Vector2 distanceV = pos - this.pos;
        
        if (distanceV.sqrMagnitude < 1.2f*1.2f)
        {
            float configDistance = 0.4f;

            foreach (var person in m_childPersons)
            {
                if (person.IsDead)
                    continue;

                Vector2 args = new Vector2(person.transform.position.x, person.transform.position.z) - pos;
                if (args.sqrMagnitude <= configDistance)
                {

                    return true;
                }
            }
        }

        return false;
    }

    void UpdateModel()
    {
        Quaternion quaternion = transform.rotation;
        transform.rotation = m_armyNextDirectionLookRotation;
        if (Quaternion.Angle(quaternion, m_armyNextDirectionLookRotation) > 45)
        {
            RematchPositions();
        }
    }

    void LateUpdate()
    {
        MovePeople();
        //编辑器下比较消耗内存先禁该接口

#if !UNITY_EDITOR
        if ( Time.frameCount % 10 == 0 )
        {
            ResizeTouchBoxCollider();
        }
#endif
    }

    void MovePeople()
    {
        if (m_format == null)
        {
            return;
        }
        //---求出阵型数组

        float cur_hp_percent = ((float)m_curHp) * 100.0f / m_maxHp;
        if (cur_hp_percent != m_lastPersonPercent)
        {
            m_lastPersonPercent = cur_hp_percent;       // 重置
            m_lastPersonIndex = BattleGlobal.GetRemainings(cur_hp_percent, armyType, isBossPrefab);
        }

        int indexPind = 0;
        Vector3 deadPosition = Vector3.zero;



        foreach (var person in m_childPersons)
        {
            var selfTransform = person.transform;
            if (indexPind < m_lastPersonIndex)
            {
                if (person.State == PersonState.IsDead ||
                        person.State == PersonState.IsDying)
                {
                    person.Animator.enabled = true;
                    person.Play(PersonAnimator.Appear);
                    person.State = PersonState.IsAppear;

                }
                else if (person.State == PersonState.IsAppear)
                {
                    person.expire -= Time.deltaTime;
                    if (person.expire < 0)
                    {
                        person.State = PersonState.IsAdjust;
                        person.Play(m_curAnimator);
                    }
                }

                var position = transform.TransformPoint(m_format[person.Index]);
                if (selfTransform.position != position
                    || m_curAnimator != person.m_animType)
                {
                    //游戏中看不到出生后乱动的将士是因为位置没有改变
                    person.SetTarget(position, person.IsDead);
                    selfTransform.localPosition = deadPosition;
                    person.UpdatePosition();
                }
            }
            else
            {
                if (person.State != PersonState.IsDead
                    && person.State != PersonState.IsDying)
                {
                    Vector3 rotation = selfTransform.rotation.eulerAngles;
                    rotation.y = Random.Range(0f, 360f);
                    selfTransform.rotation = Quaternion.Euler(rotation);
                    person.Play(PersonAnimator.Dead);
                    person.State = PersonState.IsDying;

                }
                else if (person.State == PersonState.IsDying)
                {
                    person.expire -= Time.deltaTime;
                    if (person.expire < 0)
                    {
                        person.State = PersonState.IsDead;
                    }

                    selfTransform.position = person.currentPosition;
                    selfTransform.rotation = person.currentRotation;
                }
                else if (selfTransform.localPosition != m_DeadVecotr)
                {
                    selfTransform.localPosition = m_DeadVecotr;
                    person.Animator.enabled = false;
                }
            }

            indexPind++;
        }
    }

    public Vector3[] positionFormat
    {
        get { return m_format; }
        set
        {
            if (m_format != value)         // 值相比较
            {
                m_format = value;
                RematchPositions();
            }
        }
    }

    public void RematchPositions()
    {
        if (m_format != null)
        {
            int size = this.m_childPersons.Count;
            HashSet<BattlePerson> set = new HashSet<BattlePerson>(this.m_childPersons);
            for (int i = 0; i < size; i++)
            {
                Vector3 pos = this.transform.TransformPoint(m_format[i]);

                BattlePerson min = null;//第一次，最小值总是空值
                bool found = false;
                System.Action<BattlePerson> findMin = delegate(BattlePerson u)
                {
                    if (min == null || min.Distance(pos) > u.Distance(pos))
                    {
                        min = u;
                        found = true;
                    }
                };
                foreach (BattlePerson u in set.Where(x => !x.IsDead))
                {
                    findMin(u);
                }
                if (!found)
                {
                    foreach (BattlePerson u in set.Where(x => x.IsDead))
                    {
                        findMin(u);
                    }
                }
                min.Index = i;
                set.Remove(min);
            }
        }
    }


    private void ResizeTouchBoxCollider()
    {
        if (!CanControl)
        {
            return;
        }

        if (m_childPersons == null || m_childPersons.Count == 0)
        {
            return;
        }

        Bounds bounds = new Bounds();

        // calc bounds size
        m_childPersons.ForEach((BattlePerson c) =>
        {
            bounds.Encapsulate(c.transform.localPosition);

        });

        // expand
        bounds.Expand(0.5f);

        Vector3 center = bounds.center;
        Vector3 size = bounds.size;

        center.y = 0;
        size.y = 0;

        mTouchDetectBox.center = center;
        mTouchDetectBox.size = size;
    }


    public void chkArmyScreenRule()
    {
        bool inScreen = battleMain.isPosInScreen(new Vector3(pos.x, 0, pos.y));

        if (isEnermy() && inArea && !inScreen)
        {
            inArea = inScreen;
        }

        if (inArea && !inScreen && isTargetOutScreen())
        {
            nextPos = pos;
            armyIsMoving = false;
            ResetTarget();
        }

        if (!inArea && inScreen)
        {
            inArea = true;
            ResetTarget();
        }
    }

    public bool isTargetOutScreen()
    {
        return !battleMain.isPosInScreen(new Vector3(targetDistination.x, 0, targetDistination.y));
    }

    public bool isEnermy()
    {
        return side == ObjectSide.Object_Side_Enemy;
    }

    public bool isMyArmy()
    {
        return side == ObjectSide.Object_Side_Self;
    }

    public bool isOnMoveState()
    {
        return ((m_armyState & ArmyState.Army_State_Move) == ArmyState.Army_State_Move);
    }

    // 技能相关
	BattleFightEnemy mBattleFightEnemy;
    public BattleFightEnemy battleFightEnemy
    {
        get
        {
            return mBattleFightEnemy;
        }
    }
    public Vector2 initPosition;
	#endregion

    BoxCollider mTouchDetectBox;

    public enum BuffType
    {
        UNKNOW = 0,
        SPEED_UP,
        SPEED_DOWN,
        ATK_UP,
        ATK_DOWN,
        BRA_UP,
        BRA_DOWN,
        DEF_UP,
        DEF_DOWN,
    }

    public delegate void BuffChangeDelegate( BuffType buffType, bool isAdd );
    public BuffChangeDelegate onBuffChange;

   public class ArmyBuff
    {
        public BuffType type;
        public string effectName;
        public float duration;
        public float add_time;

        public float value;
        public bool is_gain;

        public ArmyBuff(BuffType pType, float pDuration, float pAddTime, float pValue)
        {
            type = pType;
            duration = pDuration;
            add_time = pAddTime;

            switch (type)
            {
                case BuffType.ATK_DOWN:
                    effectName = "atk";
                    break;
                case BuffType.ATK_UP:
                    effectName = "atk";
                    is_gain = true;
                    break;

                case BuffType.BRA_DOWN:
                    effectName = "bra";
                    break;

                case BuffType.BRA_UP:
                    is_gain = true;
                    effectName = "bra";
                    break;
                case BuffType.SPEED_DOWN:
                    effectName = "speed";
                    break;
                case BuffType.SPEED_UP:
                    is_gain = true;
                    effectName = "speed";
                    break;
                case BuffType.DEF_UP:
                    effectName = "def";
                    is_gain = true;
                    break;
                case BuffType.DEF_DOWN:
                    effectName = "def";
                    break;
            }
            // normal
            value = pValue - 1.0f;
        }

    }


    List<ArmyBuff> mBuffs = new List<ArmyBuff>();

}
