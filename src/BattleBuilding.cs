/*
 * Models one battlefield building that takes hits from armies, plays attack and damage particle
 * effects, and reports falling health. Start must run before any hit, because it caches the bomb
 * child that destruction shows. InitBuilding must then run to set hp, attack, cure values, squared
 * ranges and side from one of three sources and to create the effect objects. BeNormalAttacked
 * lowers m_curHp and collects damage in m_recordDamage until it is shown as a popup number, then
 * swaps in the destroyed model at zero. HpDownWarning compares the same hp against a descending
 * list of thresholds.
 */
using System;
using System.Collections.Generic;
using SimpleJson;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class BattleBuilding : BattleObject
{
    private Transform m_gauge;
    private float m_gaugeValueScaleX;
    /// <summary>
    /// Multiplier on incoming attack, applied only when the building type is Camp; other types use
    /// 1.
    /// </summary>
    private float damageCorrection = 1f;
    /// <summary>
    /// HpDownWarning fires once hp drops below this line, then moves the line down to the next
    /// rate.
    /// </summary>
    private int m_hpDownWarningLine;
    private int m_hpDownWarningLineMaxCount = 8;
    private int m_hpDownWarningLineCount;
    /// <summary>
    /// Fractions of max hp used as successive warning lines, starting from index 0.
    /// </summary>
    private float[] m_hpDownWarningLineRateArray = new float[] { 1f, 0.8f, 0.6f, 0.4f, 0.3f, 0.2f, 0.1f, 0f };
    /// <summary>
    /// While true, Attack places the attack effect five units below ground instead of at ground
    /// level.
    /// </summary>
    public bool m_isFristAttack = true;
    private BattleBuildingType m_type = BattleBuildingType.Battle_Building_Type_Camp;
    private ObscuredInt m_buildingAttack;
    private int m_attackInterval;
    private ObscuredInt m_buildingCure;
    private int m_cureInterval;
    /// <summary>
    /// Squared ranges: InitBuilding stores 25 for a range of 5, or squares the JSON range value.
    /// </summary>
    private ObscuredFloat m_sqrAttackRange;
    private ObscuredFloat m_sqrCureRange;
    private int m_carryMoney;
    /// <summary>
    /// Damage taken since the last popup number; BeNormalAttacked clears it after each popup.
    /// </summary>
    private int m_recordDamage;
    private string m_guardArmyName;
    private string m_imageName;
    private GeneralModel m_generalModel;
    private bool m_isBeingAttacked;
    public int m_recordCount;
    private GameObject m_buildingBomb;
    private GameObject m_attackEffect;
    private GameObject m_damageEffect;

    /// <summary>
    /// Collision size 1.4 gives a squared size of 1.96; both intervals default to 5, and only the
    /// last JSON branch of InitBuilding overrides them.
    /// </summary>
    public BattleBuilding()
    {
        m_objectType = ObjectType.Object_Building;
        m_collisionSize = 1.4f;
        m_sqrCollisionSize = m_collisionSize * m_collisionSize;
        m_cureInterval = 5;
        m_attackInterval = 5;
    }

    private void Awake()
    {
    }

    /// <summary>
    /// Caches the building_bomb child and hides it until BeNormalAttacked shows it on destruction.
    /// </summary>
    private void Start()
    {
        m_isInField = true;
        m_objectType = ObjectType.Object_Building;
        m_buildingBomb = transform.FindChild("building_bomb").gameObject;
        m_buildingBomb.SetActive(false);
    }

    private void Update()
    {
    }

    /// <summary>
    /// attackPos is on the ground plane, so its y becomes world z. The attack effect is aimed at
    /// the target and the damage effect placed on it; effects that were never created are skipped.
    /// </summary>
    public void Attack(Vector2 attackPos)
    {
        if(m_attackEffect)
        {
            m_attackEffect.transform.LookAt(new Vector3(attackPos.x, 0, attackPos.y));
            if (m_isFristAttack)
            {
                m_attackEffect.transform.position = new Vector3(pos.x, -5, pos.y);
            }
            else
            {
                m_attackEffect.transform.position = new Vector3(pos.x, 0, pos.y);
            }
            m_attackEffect.SetActive(true);
        }

        if (m_damageEffect)
        {
            m_damageEffect.transform.position = new Vector3(attackPos.x, 0.5f, attackPos.y);
            m_damageEffect.SetActive(true);
        }
    }

    /// <summary>
    /// Shows the attack effect, drops it five units, and sets the scale of the second curve on each
    /// generated child's curve animation to 4.5.
    /// </summary>
    public void SetEffect()
    {
        if (m_attackEffect != null)
        {
            m_attackEffect.SetActive(true);
            m_attackEffect.transform.position = new Vector3(m_attackEffect.transform.position.x,
                                                    m_attackEffect.transform.position.y - 5.0f,
                                                    m_attackEffect.transform.position.z);
            SM_prefabGenerator prefabGenerator = m_attackEffect.GetComponent<SM_prefabGenerator>();
            if (prefabGenerator != null)
            {
                foreach (GameObject o in prefabGenerator.justCreated)
                {
                    if (o != null)
                    {
                        Transform t = o.transform.GetChild(0);
                        GameObject g = t.gameObject;
                        NcCurveAnimation curveAnimation = g.GetComponent<NcCurveAnimation>();
                        if (curveAnimation.m_CurveInfoList != null)
                        {
                            Debug.Log("curveInfoList :" + curveAnimation.m_CurveInfoList.Count + "  " + curveAnimation.m_CurveInfoList);
                        }
                        curveAnimation.m_CurveInfoList[1].m_fValueScale = 4.5f;
                    }
                }
            }
            
        }
    }

    /// <summary>
    /// Hides both effects without destroying them, so Attack can show them again.
    /// </summary>
    public void ResetAllEffect()
    {
        if (m_attackEffect)
        {
            m_attackEffect.SetActive(false);
        }

        if (m_damageEffect)
        {
            m_damageEffect.SetActive(false);
        }
    }

    /// <summary>
    /// Destroys both effect objects; Unity's overloaded checks then treat the stale references as
    /// false.
    /// </summary>
    public void DestoryAllEffect()
    {
        if (m_attackEffect)
        {
            Destroy(m_attackEffect);
        }

        if (m_damageEffect)
        {
            Destroy(m_damageEffect);
        }
    }

    /// <summary>
    /// Applies one normal hit and returns true when the building is at zero hp.
    /// </summary>
    public bool BeNormalAttacked(BattleArmy attackArmy)
    {
        float effect = damageCorrection;
        if (m_type != BattleBuildingType.Battle_Building_Type_Camp)
        {
            effect = 1;
        }
        // Base damage is attack times correction over 25, floored. For example, attack 300 with
        // correction 1 gives 12, and a bow army then deals floor(12 × 0.75) = 9.
        int attackHp = Mathf.FloorToInt(attackArmy.armyAttack * effect / 25f);
        
        if (attackArmy.armyType == BattleArmy.ArmyType.Army_Type_Bow)
        {
            attackHp = Mathf.FloorToInt(attackHp * 0.75f);
        }
        // Any hit deals at least 1 before the side reductions below, though integer division there
        // can still bring it to 0, since 1 / 10 = 0.
        if (attackHp <= 0)
        {
            attackHp = 1;
        }

        // Enemy buildings take a tenth of the damage in PvE while at least one boss remains. In
        // other battle types they take a quarter if any enemy army is still listed, so 9 becomes
        // 2.
        if (side == ObjectSide.Object_Side_Enemy)
        {
            if (BattleController.GetInstance().battleType == Defines.BattleType.Battle_Type_Pve)
            {
                if (BattleController.GetInstance().remainBossCount >= 1)
                {
                    attackHp /= 10;
                }
            }
            else
            {
                List<BattleArmy> armyList = BattleController.GetInstance().ArmyArray;
                for (int i = 0; i < armyList.Count; i ++)
                {
                    if (armyList[i].side == ObjectSide.Object_Side_Enemy)
                    {
                        attackHp /= 4;
                        break;
                    }
                }
            }
        }
        else
        {
            // Own buildings take a quarter of the damage only in the Pvp or PvpMoni battle types,
            // and only while any own army is still listed.
            if ((BattleController.GetInstance().battleType == Defines.BattleType.Battle_Type_Pvp ||
                 BattleController.GetInstance().battleType == Defines.BattleType.Battle_Type_PvpMoni))
            {
                List<BattleArmy> armyList = BattleController.GetInstance().ArmyArray;
                for (int i = 0; i < armyList.Count; i++)
                {
                    if (armyList[i].side == ObjectSide.Object_Side_Self)
                    {
                        attackHp /= 4;
                        break;
                    }
                }
            }
        }

        // Damage accumulates in m_recordDamage so several small hits are shown as one number.
        m_curHp -= attackHp;
        m_recordDamage += attackHp;

        // At zero hp the pending damage is shown, the bomb appears and the intact castle model is
        // replaced by the destroyed one.
        if (m_curHp <= 0)
        {
            m_curHp = 0;
            BattleSltArmy.popNumber(-m_recordDamage, this, attackArmy, false, false, false);
            m_recordDamage = 0;
            m_buildingBomb.SetActive(true);
            transform.FindChild("castle").gameObject.SetActive(false);
            transform.FindChild("castle_destroy").gameObject.SetActive(true);
        }

        // Shows the accumulated damage once it reaches five times the current hit, for example
        // after five hits of 9; the popup receives it negated.
        if (m_recordDamage >= 5 * attackHp)
        {
            BattleSltArmy.popNumber(-m_recordDamage, this, attackArmy, false, false, false);
            m_recordDamage = 0;
        }
        
        return (m_curHp <= 0);
    }

    /// <summary>
    /// Advances at most one line per call. With max hp 1000, hp below 1000 moves the line to 800,
    /// and the next true result needs hp under 800, so a large hit may need several calls to catch
    /// up. The line is only set in the GeneralModel branch of InitBuilding; otherwise it stays 0
    /// and nothing fires.
    /// </summary>
    public bool HpDownWarning()
    {
        if (curHp < m_hpDownWarningLine && m_hpDownWarningLineCount < m_hpDownWarningLineMaxCount)
        {
            m_hpDownWarningLineCount ++;
            m_hpDownWarningLine = Mathf.FloorToInt(maxHp * m_hpDownWarningLineRateArray[m_hpDownWarningLineCount]);
            return true;
        }
        return false;
    }

    /// <summary>
    /// A building counts as active while it has hp left.
    /// </summary>
    public override bool IsActive()
    {
        return m_curHp > 0;
    }

    public BattleBuildingType type
    {
        get
        {
            return m_type;
        }
    }

    /// <summary>
    /// Takes stats from a PvP enemy JSON entry, from a GeneralModel for own buildings, or else from
    /// a full JSON entry that includes side and type. It looks up child transforms, so the
    /// building's children must already exist.
    /// </summary>
    public void InitBuilding(GeneralModel entry, Vector2 tempPos, JsonObject aBuilding, bool isPvpEnemyBuilding=false)
    {
        m_generalModel = entry;
        if (isPvpEnemyBuilding)
        {
            Debug.Log("aBuilding :" + aBuilding);
            m_buildingAttack = Convert.ToInt32(aBuilding["attack"]);
            // Fixed squared ranges: attack range 5, cure range 3.
            m_sqrAttackRange = 25.0f;
            m_objectId = Convert.ToInt32(aBuilding["id"]);
            m_curHp = Convert.ToInt32(aBuilding["hp"]);
            m_maxHp = m_curHp;
            m_buildingCure = Convert.ToInt32(aBuilding["known"]);
            m_sqrCureRange = 9.0f;
            m_side = ObjectSide.Object_Side_Enemy;
            pos = tempPos;

            m_guardArmyName = Convert.ToString(aBuilding["name"]);
            m_imageName = Convert.ToString(aBuilding["pic"]);
        }
        else if (entry != null)
        {
            pos = tempPos;
            m_curHp = entry.hp;
            m_maxHp = entry.hp;
            m_buildingAttack =entry.atk;
            m_buildingCure = entry.bra;
            m_sqrAttackRange = 25.0f;
            m_sqrCureRange = 9.0f;
            m_objectId = entry.id;
            m_side = ObjectSide.Object_Side_Self;

            // The warning line starts at full max hp, so the first hit triggers HpDownWarning.
            m_hpDownWarningLine = Mathf.FloorToInt(maxHp * m_hpDownWarningLineRateArray[0]);
            m_hpDownWarningLineCount = 0;
        }
        else
        {
            Debug.Log("aBuilding :" + aBuilding);
            m_buildingAttack= Convert.ToInt32(aBuilding["atk"]);
            m_attackInterval = Convert.ToInt32(aBuilding["atkInt"]);
            // JSON ranges are plain distances and are squared here to match the other branches.
            m_sqrAttackRange = Convert.ToInt32(aBuilding["atkRange"]) * Convert.ToInt32(aBuilding["atkRange"]);
            m_objectId = Convert.ToInt32(aBuilding["gid"]);
            m_carryMoney = Convert.ToInt32(aBuilding["dMoney"]);
            m_curHp = Convert.ToInt32(aBuilding["hp"]);
            m_maxHp = Convert.ToInt32(aBuilding["mHp"]);
            m_buildingCure = Convert.ToInt32(aBuilding["r"]);
            m_cureInterval = Convert.ToInt32(aBuilding["rInt"]);
            m_sqrCureRange = Convert.ToInt32(aBuilding["rRange"]) * Convert.ToInt32(aBuilding["rRange"]);
            // Side and type arrive as integers and are cast straight to the enums.
            int side = Convert.ToInt32(aBuilding["side"]);
            m_side = (ObjectSide) side;
            int type = Convert.ToInt32(aBuilding["type"]);
            m_type = (BattleBuildingType) type;
            pos = tempPos;
        }

        // Enemy buildings hide their tile_breakB child.
        if (m_side == ObjectSide.Object_Side_Enemy)
        {
            transform.FindChild("tile_breakB").gameObject.SetActive(false);
        }

        // Effects are created only when particles are enabled and the building can attack;
        // otherwise both stay null and the effect methods skip them.
        if (Defines.isParticleApply && m_buildingAttack > 0)
        {
            GameObject go = Resources.Load("Effects/prefab/archer_attack") as GameObject;
            m_attackEffect = Instantiate(go,
                                new Vector3(pos.x, 0, pos.y),
                                transform.rotation) as GameObject;
            GameObject fatherObject = gameObject;
            // The attack effect follows the building as its child, while the damage effect stays
            // at the scene root and Attack moves it to each target.
            m_attackEffect.transform.parent = fatherObject.transform;
            m_attackEffect.SetActive(false);

            GameObject go_1 = Resources.Load("Effects/prefab/attack_3") as GameObject;
            m_damageEffect = Instantiate(go_1,
                                        new Vector3(pos.x, 0, pos.y),
                                        Quaternion.identity) as GameObject;
            m_damageEffect.SetActive(false);
            
        }

        // Turns enemy buildings toward a point at z = -12, offset 0.001 along x.
        if (m_side == ObjectSide.Object_Side_Enemy)
        {
            transform.LookAt(new Vector3((transform.position.x - 0.001f), 0, -12));
        }
    }

    public string imageId
    {
        get
        {
            return m_imageName;
        }

        set
        {
            m_imageName = value;
        }
    }

    public string guardArmyName
    {
        get
        {
            return m_guardArmyName;
        }

        set
        {
            m_guardArmyName = value;
        }
    }

    public GeneralModel generalModel
    {
        get
        {
            return m_generalModel;
        }

        set
        {
            m_generalModel = value;
        }
    }

    public bool isBeingAttacked
    {
        get
        {
            return m_isBeingAttacked;
        }

        set
        {
            m_isBeingAttacked = value;
        }
    }

    /// <summary>
    /// Camp is 1, matching the integer type read from JSON.
    /// </summary>
    public enum BattleBuildingType
    {
        Battle_Building_Type_Camp = 1,
        Battle_Building_Type_None = 0,
    }

    public int buildingAttack
    {
        get
        {
            return m_buildingAttack;
        }

        set
        {
            m_buildingAttack = value;
        }
    }

    public int buildingCure
    {
        get
        {
            return m_buildingCure;
        }

        set
        {
            m_buildingCure = value;
        }
    }

    /// <summary>
    /// Gets and sets the squared cure range as stored by InitBuilding.
    /// </summary>
    public float cureRange
    {
        get
        {
            return m_sqrCureRange;
        }

        set
        {
            m_sqrCureRange = value;
        }
    }

    /// <summary>
    /// Gets and sets the squared attack range as stored by InitBuilding.
    /// </summary>
    public float AttackRange
    {
        get
        {
            return m_sqrAttackRange;
        }

        set
        {
            m_sqrAttackRange = value;
        }
    }

    public int attackInterval
    {
        get
        {
            return m_attackInterval;
        }

        set
        {
            m_attackInterval = value;
        }
    }

    public int cureInterval
    {
        get
        {
            return m_cureInterval;
        }

        set
        {
            m_cureInterval = value;
        }
    }

    /// <summary>
    /// Holds the dMoney value from the last JSON branch of InitBuilding, and 0 otherwise.
    /// </summary>
    public int carrayMoney
    {
        get
        {
            return m_carryMoney;
        }

        set
        {
            m_carryMoney = value;
        }
    }

    /// <summary>
    /// Exposes the damage not yet shown as a popup, so it can be read or cleared from outside.
    /// </summary>
    public int recordDamage
    {
        get
        {
            return m_recordDamage;
        }

        set
        {
            m_recordDamage = value;
        }
    }
}
