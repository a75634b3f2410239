/*
 * Drives automatic battle decisions for one side, one pass per call to Auto. Init sets the side
 * and clears the per-building and per-unit memory; GetAiBuildingInfo and GetAiUnitInfo fill that
 * memory lazily by id and keep it across calls. Each Auto pass first reacts to damaged own camps
 * by sending armies to guard them. It then marks low-hp units for retreat and sends sideways any
 * unit that has stopped making progress toward its target. Finally each active own-side army
 * either requests a skill, keeps its current guard, retreat or sidestep job, or picks a target
 * according to its aiPattern, using the multi-key sort in ArmyComparer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleAI : MonoBehaviour
{
    /// <summary>
    /// Per-army strategy read by the dispatch in Auto. Its numeric values are not the codes used by
    /// IntToPattern and PatternToInt, which shift the first eight up by one. The Skill variants
    /// share handlers with their plain counterparts, and SkillAttackNearest, AttackDamageSkillOnly
    /// and Null fall to the default nearest-target handler.
    /// </summary>
    public enum Pattern
    {
        AttackNearest = 0,
        Counter = 1,
        AttackBuilding = 2,
        AttackWeakType = 3,
        AttackLittleHp = 4,

        SkillAttackNearest = 5,
        SkillCounter = 6,
        SkillAttackBuilding = 7,

        AttackDamageSkillOnly= 100,
        GuardAroundBuilding = 499,

        Null = 500,
    }

    /// <summary>
    /// Standing job that can override a unit's pattern: GuardBuilding keeps it on a camp's
    /// attacker, and Recovery keeps it heading to a healing building until its hp recovers.
    /// </summary>
    protected enum AIAction
    {
        Default,
        GuardBuilding,
        Recovery,
    }

    /// <summary>
    /// Per-camp memory; beforeHp is the hp seen on the previous Auto call, and Auto compares it
    /// with the current hp to detect damage.
    /// </summary>
    [Serializable]
    protected class AIBuildingInfo
    {
        public int beforeHp;
        public BattleBuilding building;
        public BattleArmy guardArmy;
    }

    /// <summary>
    /// Per-unit memory. checkTurn and checkPos form the progress checkpoint, with checkTurn 0
    /// meaning none yet. arounding and expireTurn describe an active sidestep, and guardBuilding is
    /// set together with the GuardBuilding action.
    /// </summary>
    [Serializable]
    protected class AIUnitInfo
    {
        public AIAction action;
        public bool arounding;
        public Vector2 checkPos;
        public int checkTurn;
        public int expireTurn;
        public BattleBuilding guardBuilding;
        public Vector2 initPos;
        public BattleArmy army;
    }

    [SerializeField]
    private int interval;

    /// <summary>
    /// The lists mirror the dictionaries so Unity can serialize them and show them in the
    /// Inspector, since it does not serialize Dictionary. Both are filled together in the
    /// GetAi*Info methods and cleared together in Init.
    /// </summary>
    [SerializeField]
    private List<AIBuildingInfo> m_aiBuildingInfoList = new List<AIBuildingInfo>();
    private Dictionary<int, AIBuildingInfo> m_aiBuildingInfoMap = new Dictionary<int, AIBuildingInfo>();

    [SerializeField]
    private List<AIUnitInfo> m_aiUnitInfoList = new List<AIUnitInfo>();
    private Dictionary<int, AIUnitInfo> m_aiUnitInfoMap = new Dictionary<int, AIUnitInfo>();

    [SerializeField]
    private int m_maxInterval = 20;

    /// <summary>
    /// While positive, AutoAttackNearest never picks a building over an enemy army; set through
    /// SetNoAttackBuildingTurn.
    /// </summary>
    [SerializeField]
    private int m_noAttackBuildingTurn;

    /// <summary>
    /// Recomputed at the start of each Auto pass; it is true when any own camp has buildingCure
    /// above 10, and only then are retreat decisions made.
    /// </summary>
    private bool m_hasRecoveryBuilding;
    /// <summary>
    /// Side this AI controls, set by Init; every own/enemy test in this class compares against it.
    /// </summary>
    private BattleObject.ObjectSide m_side;

    /// <summary>
    /// Runs one AI pass for tick loopCount. It returns true only when AutoSkill picked a caster,
    /// which it stores in BattleController.selectedAiArmy. That return ends the pass, so armies
    /// later in the list are not handled this tick.
    /// </summary>
    public bool Auto(int loopCount, List<BattleArmy> armys, List<BattleBuilding> buildings)
    {
        m_hasRecoveryBuilding = false;

        // Building
        foreach (var building in buildings)
        {
            if (building.side == m_side && building.type == BattleBuilding.BattleBuildingType.Battle_Building_Type_Camp)
            {
                AIBuildingInfo info = GetAiBuildingInfo(building);
                // A newly created info has beforeHp 0, so the first pass for a camp only records
                // its hp. A later drop, for example from 500 to 480, calls GuardBuilding2.
                if (building.curHp < info.beforeHp)
                {
                    GuardBuilding2(building, armys);
                }
                info.beforeHp = building.curHp;

                if (building.buildingCure > 10)
                {
                    m_hasRecoveryBuilding = true;
                }
            }
        }

        // tempArmys collects active enemy armies and is the candidate list for the weak-type,
        // low-hp and guard handlers.
        var tempArmys = new List<BattleArmy>();
        for (var i = 0; i < armys.Count; i++)
        {
            BattleArmy army = armys[i];
            if ((army.side != m_side) && army.IsActive())
            {
                tempArmys.Add(army);
            }
            else
            {
                // Reached for own-side armies and also for inactive enemy armies, so tracking is
                // kept for both.
                AIUnitInfo info = GetAiUnitInfo(army);
                // The retreat threshold is a third of max hp, so maxHp 90 means below 30. It
                // applies only when a camp with high cure exists.
                if (m_hasRecoveryBuilding && army.curHp < (army.maxHp / 3))
                {
                    if (army.side == BattleObject.ObjectSide.Object_Side_Self && BattleController.GetInstance().isAIPlayerChange)
                    {
                        info.action = AIAction.Default;
                    }
                    else if (m_side == BattleObject.ObjectSide.Object_Side_Self)
                    {
                        // ownBuilding ends as the last own-side building in the list. A
                        // player-side unit already within 3 units of it is left in place rather
                        // than sent to retreat.
                        BattleBuilding ownBuilding = null;
                        for (int j = 0; j < buildings.Count; j++)
                        {
                            if (buildings[j].side == m_side)
                            {
                                ownBuilding = buildings[j];
                            }
                        }
                        if ((ownBuilding.pos - army.pos).magnitude >= 3f)
                        {
                            info.action = AIAction.Recovery;
                            // FindRecoveryBuilding picks the nearest own building with any
                            // positive cure, a looser rule than the above-10 test that enabled
                            // retreat.
                            army.SetTargetPos(FindRecoveryBuilding(army.pos, buildings).pos);
                        }
                    }
                    else
                    {
                        info.action = AIAction.Recovery;
                        army.SetTargetPos(FindRecoveryBuilding(army.pos, buildings).pos);
                    }
                }
                // A checkpoint is taken when none exists or when the army can already attack its
                // target, so an army in range is never treated as stuck.
                if (!info.arounding && (army.targetObject != null) && ((info.checkTurn == 0) || army.IsAttackable(army.targetObject, 0f)))
                {
                    info.checkTurn = loopCount;
                    info.checkPos = army.pos;
                }
                else if (!info.arounding && (army.targetObject != null) && (loopCount > (info.checkTurn + 5)))
                {
                    // After more than 5 ticks since the checkpoint, an army that moved less than 4
                    // times its speed counts as blocked. The test is squared against speed² × 16,
                    // so speed 0.5 means it moved under 2 units.
                    float sqrMagnitude = (army.pos - info.checkPos).sqrMagnitude;
                    if (sqrMagnitude < ((army.armySpeed * army.armySpeed) * 16f))
                    {
                        Vector2 vector2 = (Vector2)(army.targetObject.pos - army.pos);
                        Vector2 normalized = vector2.normalized;
                        // The direction to the target is rotated by plus or minus 90 degrees
                        // (1.570796 rad), chosen at random, with the standard 2D rotation formula.
                        // Facing (1,0) gives (0,1) or (0,-1).
                        float f = 1.570796f * ((UnityEngine.Random.Range(0, 2) == 0) ? 1f : -1f);
                        Vector2 vector3 = new Vector2((normalized.x * Mathf.Cos(f)) - (normalized.y * Mathf.Sin(f)), (normalized.x * Mathf.Sin(f)) + (normalized.y * Mathf.Cos(f)));
                        // The army sidesteps 2.5 units and keeps that move for round(2.5 / speed)
                        // ticks, for example 5 ticks at speed 0.5. Setting checkTurn to 0 forces a
                        // fresh checkpoint afterward.
                        army.SetTargetPos(army.pos + ((Vector2)(vector3 * 2.5f)));
                        Debug.Log(string.Concat(new object[] { "BattleAI: Arounding ", info.checkPos, " ", sqrMagnitude }));
                        info.arounding = true;
                        info.expireTurn = loopCount + Mathf.RoundToInt((float)(2.5f / army.armySpeed));
                        info.checkTurn = 0;
                    }
                    else
                    {
                        // The army moved enough, so the checkpoint slides forward to its current
                        // position and tick.
                        info.checkTurn = loopCount;
                        info.checkPos = army.pos;
                    }
                }
            }
        }

        for (var i = 0; i < armys.Count; i++)
        {
            BattleArmy army = armys[i];
            // The second loop handles only active armies of this AI's side.
            if (!army.IsActive() || (army.side != m_side))
            {
                continue;
            }
            // Skill, sidestep and standing-action checks run only on ticks that are multiples of
            // the army's maxInterval. Other ticks go straight to the player-AI and pattern steps
            // below.
            if ((army.maxInterval > 0) && ((loopCount % army.maxInterval) == 0))
            {
                //如果要使用技能
                bool result = AutoSkill(army, armys);
                if (result)
                {
                    // A successful skill pick ends the whole pass.
                    return result;
                }
                AIUnitInfo info2 = GetAiUnitInfo(army);
                if (info2.arounding)
                {
                    // A sidestep continues until its expire tick, or until the army is within 1
                    // unit of its destination.
                    if ((loopCount < info2.expireTurn) && (((Vector2)(army.pos - army.targetDistination)).sqrMagnitude > 1f))
                    {
                        continue;
                    }

                    info2.arounding = false;
                }
                switch (info2.action)
                {
                    case AIAction.GuardBuilding:
                        if ((army.targetObject != null) && (info2.guardBuilding != null))
                        {
                            // Guarding holds while the target is within 2 units (squared 4) of the
                            // guarded building. Otherwise the job ends and the army falls through
                            // to its pattern.
                            if (((Vector2)(army.targetObject.pos - info2.guardBuilding.pos)).sqrMagnitude <= 4f)
                            {
                                continue;
                            }
                        }
                        info2.guardBuilding = null;
                        info2.action = AIAction.Default;
                        break;

                    //撤退功能
                    case AIAction.Recovery:
                        // Retreat ends at 70% hp, for example 70 of 100, but the army still skips
                        // this tick.
                        if ((((float)army.curHp) / ((float)army.maxHp)) >= 0.7f)
                        {
                            info2.action = AIAction.Default;
                        }
                        continue;
                }
            }

            // Player-side armies are driven here only when Defines.isPlayerAiApply is set.
            if ((army.side == BattleObject.ObjectSide.Object_Side_Self) && !Defines.isPlayerAiApply)
            {
                continue;
            }

            AIUnitInfo info3 = GetAiUnitInfo(army);

            // A retreating army under 70% hp ends the pass with false when the AI-player switch is
            // off, so later armies wait for the next tick.
            if (info3.action == AIAction.Recovery && army.curHp < (army.maxHp * 0.7) && !BattleController.GetInstance().isAIPlayerChange )//撤退
            {
                return false;
            }

            // Armies already fighting keep their target, except guards, which re-check the area
            // around their building.
            if (army.armyIsAttacking && (army.aiPattern != Pattern.GuardAroundBuilding))
            {
                continue;
            }

            //自动战斗时，使用什么策略
            switch (army.aiPattern)
            {
                case Pattern.AttackBuilding:
                case Pattern.SkillAttackBuilding:
                    AutoAttackBuilding(army, buildings);
                    break;

                case Pattern.AttackNearest:
                    AutoAttackNearest(army, armys, buildings);
                    break;

                case Pattern.AttackWeakType:
                    // The weak-type and low-hp handlers sort tempArmys in place, so later armies
                    // in the same pass see it reordered.
                    AutoAttackWeakType(army, tempArmys, buildings);
                    break;

                case Pattern.AttackLittleHp:
                    AutoAttackLittleHp(army, tempArmys, buildings);
                    break;

                case Pattern.SkillCounter:
                case Pattern.Counter:
                    AutoCounter(army, armys);
                    break;
                case Pattern.GuardAroundBuilding:
                    AutoGuardAroundBuilding(army, tempArmys, buildings);
                    break;
                default:
                    AutoAttackNearest(army, armys, buildings);
                    break;
            } 


        }
        return false;
    }

    /// <summary>
    /// Targets the nearest enemy building; if there is none, the current target is left unchanged.
    /// </summary>
    protected void AutoAttackBuilding(BattleArmy autoArmy, List<BattleBuilding> buildings)
    {
        BattleObject.Nearest<BattleBuilding> nearestBuilding = BattleObject.FindNearest<BattleBuilding>(autoArmy.pos, BattleObject.OtherSide(autoArmy.side), buildings);
        if (nearestBuilding != null)
        {
            autoArmy.SetTargetObject(nearestBuilding.obj);
        }
    }

    /// <summary>
    /// Picks the enemy with the lowest current hp, breaking ties by nearest distance and then by
    /// id. With no active enemy army it falls back to the nearest enemy building.
    /// </summary>
    protected void AutoAttackLittleHp(BattleArmy autoArmy, List<BattleArmy> otherArmys, List<BattleBuilding> buildings)
    {
        if (otherArmys.Count <= 0)
        {
            AutoAttackBuilding(autoArmy, buildings);
            return;
        }
        ArmyComparer comparer = new ArmyComparer
        {
            basePos = autoArmy.pos,
            types = new[] { ArmyComparer.CompareType.HpAsc, ArmyComparer.CompareType.DistanceAsc },
        };
        otherArmys.Sort(comparer);
        autoArmy.SetTargetObject(otherArmys[0]);
    }


    /// <summary>
    /// Prefers the nearest enemy army when it is at least as close as the nearest enemy building,
    /// when there is no enemy building, or whenever m_noAttackBuildingTurn is positive.
    /// </summary>
    protected void AutoAttackNearest(BattleArmy autoArmy, List<BattleArmy> armys, List<BattleBuilding> buildings)
    {
        BattleObject.Nearest<BattleArmy> nearestArmy = BattleObject.FindNearest<BattleArmy>(autoArmy.pos, BattleObject.OtherSide(autoArmy.side), armys);
        BattleObject.Nearest<BattleBuilding> nearestBuilding = BattleObject.FindNearest<BattleBuilding>(autoArmy.pos, BattleObject.OtherSide(autoArmy.side), buildings);

        BattleObject target = null;

        if (nearestArmy != null && (m_noAttackBuildingTurn > 0 || nearestBuilding == null || nearestArmy.sqrDistance <= nearestBuilding.sqrDistance))
            target = nearestArmy.obj;
        else if (nearestBuilding != null)
            target = nearestBuilding.obj;
        // A new target, including null when nothing was found, goes through ChangeTarget, which
        // also clears the progress checkpoint. An unchanged target only has the destination
        // refreshed to where it now stands.
        if (target != autoArmy.targetObject)
        {
            ChangeTarget(autoArmy, target);
        }
        else if (autoArmy.targetObject != null)
        {
            autoArmy.targetDistination = autoArmy.targetObject.pos;
        }
    }


    /// <summary>
    /// Orders enemies by their TestTypeMatch value against this army's type, lowest first, then by
    /// distance and then by id. With no active enemy army it attacks the nearest enemy building.
    /// </summary>
    protected void AutoAttackWeakType(BattleArmy autoArmy, List<BattleArmy> otherArmys, List<BattleBuilding> buildings)
    {
        if (otherArmys.Count <= 0)
        {
            AutoAttackBuilding(autoArmy, buildings);
            return;
        }
        ArmyComparer comparer = new ArmyComparer
        {
            basePos = autoArmy.pos,
            types = new[] { ArmyComparer.CompareType.ArmyTypeLose, ArmyComparer.CompareType.DistanceAsc },
            armyType = autoArmy.armyType
        };
        otherArmys.Sort(comparer);
        autoArmy.SetTargetObject(otherArmys[0]);
    }

    protected void AutoCounter(BattleArmy autoArmy, List<BattleArmy> armys)
    {
        BattleObject.Nearest<BattleArmy> nearestArmy = BattleObject.FindNearest<BattleArmy>(autoArmy.pos, BattleObject.OtherSide(autoArmy.side), armys);
        if (nearestArmy != null)
        {
            // 25 is a squared distance, so the counter reach is 5 units. If the nearest enemy is
            // farther, the army holds its own position; if there is no enemy at all, the army is
            // left unchanged.
            const float AutoCounterRange = 25f;
            if (nearestArmy.sqrDistance > AutoCounterRange)
            {
                autoArmy.SetTargetPos(autoArmy.pos);
            }
            else
            {
                autoArmy.SetTargetObject(nearestArmy.obj);
            }
        }
    }

    /// <summary>
    /// Keeps an army near its nearest own healing building. It engages the first enemy within 5
    /// units of that building, in list order. Otherwise it parks where it is when within 3 units of
    /// the building, or moves to a slot 2 units above it.
    /// </summary>
    protected void AutoGuardAroundBuilding(BattleArmy autoArmy, List<BattleArmy> otherArmys, List<BattleBuilding> buildings)
    {
        BattleBuilding building = FindRecoveryBuilding(autoArmy.pos, buildings);
        if (autoArmy.targetObject != null)
        {
            Vector2 vector = (Vector2)(building.pos - autoArmy.targetObject.pos);
            // A current target within 5 units of the building is kept.
            if (vector.magnitude <= 5f)
            {
                return;
            }
            bool flag2 = false;
            for (int j = 0; j < otherArmys.Count; j++)
            {
                BattleArmy obj3 = otherArmys[j];
                Vector2 vector2 = (Vector2)(building.pos - obj3.pos);
                if (vector2.magnitude <= 5f)
                {
                    autoArmy.SetTargetObject(obj3);
                    flag2 = true;
                    return;
                }
            }
            if (!flag2)
            {
                Vector2 vector3 = (Vector2)(building.pos - autoArmy.pos);
                if (vector3.magnitude <= 3f)
                {
                    autoArmy.SetTargetPos(autoArmy.pos);
                }
                else
                {
                    autoArmy.SetTargetPos(building.pos + new Vector2(0f, 2f));
                }
            }
        }
        else
        {
            bool flag3 = false;
            for (int k = 0; k < otherArmys.Count; k++)
            {
                BattleArmy army4 = otherArmys[k];
                Vector2 vector4 = (Vector2)(building.pos - army4.pos);
                if (vector4.magnitude <= 5f)
                {
                    autoArmy.SetTargetObject(army4);
                    flag3 = true;
                    return;
                }
            }
            if (!flag3)
            {
                Vector2 vector5 = (Vector2)(building.pos - autoArmy.pos);
                if (vector5.magnitude <= 3f)
                {
                    autoArmy.SetTargetPos(autoArmy.pos);
                }
                else
                {
                    // With no target, the slot 2 units above is used unless another army in
                    // BattleController's list is already heading within 1 unit of it. In that case
                    // the slot 2 units below is used.
                    Vector2 vector = building.pos + new Vector2(0f, 2f);
                    for (int i = 0; i < BattleController.GetInstance().ArmyArray.Count; i++)
                    {
                        BattleArmy army = BattleController.GetInstance().ArmyArray[i];
                        if (army != autoArmy)
                        {
                            Vector2 vector6 = army.targetDistination - vector;
                            if (vector6.magnitude <= 1f)
                            {
                                vector = building.pos + new Vector2(0f, -2f);
                                break;
                            }
                        }
                    }
                    autoArmy.SetTargetPos(vector);
                }
            }
        }
    }


    /// <summary>
    /// Picks a caster only when the army is not on the Self side, has a skill whose id is not 0,
    /// can cast now, and BattleSkillController.HasTarget finds a target for it. The choice is
    /// stored as selectedAiArmy and signalled by returning true.
    /// </summary>
    protected bool AutoSkill(BattleArmy autoArmy, List<BattleArmy> armys)
    {
        if (autoArmy.side == BattleObject.ObjectSide.Object_Side_Self)
        {
            return false;
        }

        BattleSkill battleSkill = autoArmy.battleSkill;
        if (battleSkill == null || battleSkill.id == 0)
        {
            return false;
        }
        if (autoArmy.canCastskill() == false)
        {
            return false;
        }

        BattleSkillController battleSkillController = BattleController.GetInstance().battleSkillController;
        //如果技能有目标
        bool hasTarget = battleSkillController.HasTarget(autoArmy, armys);
        if (!hasTarget)
        {
            return false;
        }
        else
        {
            Debug.Log("get target and prepare to skill !!!!!!!!!");
            BattleController.GetInstance().selectedAiArmy = autoArmy;
            return true;
        }
    }

    /// <summary>
    /// Setting checkTurn to 0 makes Auto take a fresh progress checkpoint for the new target.
    /// </summary>
    private void ChangeTarget(BattleArmy army, BattleObject obj)
    {
        army.SetTargetObject(obj);
        AIUnitInfo aiUnitInfo = this.GetAiUnitInfo(army);
        aiUnitInfo.checkTurn = 0;
    }

    /// <summary>
    /// Returns the nearest building of this AI's side with buildingCure above 0, by squared
    /// distance, or null when there is none. On equal distance the later building in the list wins,
    /// because the test is &lt;=.
    /// </summary>
    public BattleBuilding FindRecoveryBuilding(Vector2 pos, List<BattleBuilding> buildings)
    {
        BattleBuilding building = null;
        float num = float.MaxValue;
        foreach (BattleBuilding building2 in buildings)
        {
            if (m_side == building2.side)
            {
                if (building2.buildingCure > 0)
                {
                    float sqrMagnitude = (pos - building2.pos).sqrMagnitude;
                    if (sqrMagnitude <= num)
                    {
                        building = building2;
                        num = sqrMagnitude;
                    }
                }
            }
        }
        return building;
    }

    /// <summary>
    /// Returns the stored info for the building id, creating it on first use and registering it in
    /// both the map and the list, so callers never get null.
    /// </summary>
    protected AIBuildingInfo GetAiBuildingInfo(BattleBuilding building)
    {
        if (m_aiBuildingInfoMap.ContainsKey(building.id))
        {
            return m_aiBuildingInfoMap[building.id];
        }
        AIBuildingInfo item = new AIBuildingInfo
        {
            building = building
        };
        m_aiBuildingInfoMap.Add(building.id, item);
        m_aiBuildingInfoList.Add(item);
        return item;
    }

    /// <summary>
    /// Creates unit info lazily by army id in the same way; initPos records where the army stood
    /// when first seen.
    /// </summary>
    protected AIUnitInfo GetAiUnitInfo(BattleArmy army)
    {
        if (m_aiUnitInfoMap.ContainsKey(army.id))
        {
            return m_aiUnitInfoMap[army.id];
        }
        AIUnitInfo item = new AIUnitInfo
        {
            army = army,
            initPos = army.pos
        };
        m_aiUnitInfoMap.Add(army.id, item);
        m_aiUnitInfoList.Add(item);
        return item;
    }

    /// <summary>
    /// Assigns one defender when the building has no guard, or its guard has since been reassigned.
    /// It finds the enemy army nearest the building, then this side's army nearest that enemy, and
    /// gives that army the GuardBuilding job. It reads the building's info through the map indexer,
    /// so GetAiBuildingInfo must have created it first or a KeyNotFoundException is thrown.
    /// </summary>
    private void GuardBuilding(BattleBuilding building, List<BattleArmy> armys)
    {
        if ((m_aiBuildingInfoMap[building.id].guardArmy == null) || (GetAiUnitInfo(m_aiBuildingInfoMap[building.id].guardArmy).guardBuilding != building))
        {
            BattleObject.Nearest<BattleArmy> nearest = BattleObject.FindNearest<BattleArmy>(building.pos, BattleObject.OtherSide(m_side), armys);
            if (nearest != null)
            {
                BattleObject.Nearest<BattleArmy> nearest2 = BattleObject.FindNearest<BattleArmy>(nearest.obj.pos, m_side, armys);
                if (nearest2 != null)
                {
                    ChangeTarget(nearest2.obj, nearest.obj);
                    AIUnitInfo info = GetAiUnitInfo(nearest2.obj);
                    info.action = AIAction.GuardBuilding;
                    info.guardBuilding = building;
                    m_aiBuildingInfoMap[building.id].guardArmy = nearest2.obj;
                }
            }
        }
    }


    /// <summary>
    /// Splits in-field armies into own ones and non-attacking enemies within about 3.16 units
    /// (squared 10) of the building, then sorts the enemies by hp. The inner loop hands every
    /// remaining own army to the current enemy and then removes them all. So the weakest nearby
    /// enemy receives all in-field own armies, and the outer loop stops on its next pass.
    /// </summary>
    private void GuardBuilding2(BattleBuilding building, List<BattleArmy> armys)
    {
        List<BattleArmy> list = new List<BattleArmy>();
        List<BattleArmy> list2 = new List<BattleArmy>();
        foreach (BattleArmy army in armys)
        {
            if (army.isInField)
            {
                if (army.side == m_side)
                {
                    list.Add(army);
                    continue;
                }
                float sqrMagnitude = (army.pos - building.pos).sqrMagnitude;
                if ((sqrMagnitude <= 10f) && !army.armyIsAttacking)
                {
                    list2.Add(army);
                }
            }
        }
        ArmyComparer comparer = new ArmyComparer
        {
            types = new[] { ArmyComparer.CompareType.HpAsc }
        };
        list2.Sort(comparer);
        List<BattleArmy> list3 = new List<BattleArmy>();
        foreach (BattleArmy army2 in list2)
        {
            if (list.Count < 1)
            {
                break;
            }
            // Setting a new basePos on the reused comparer clears its distance cache, so distances
            // are measured from this enemy.
            comparer.basePos = army2.pos;
            comparer.types = new[]
            {
                ArmyComparer.CompareType.DistanceAsc
            };
            list.Sort(comparer);
            list3.Clear();
            foreach (BattleArmy army3 in list)
            {
                ChangeTarget(army3, army2);
                AIUnitInfo info = GetAiUnitInfo(army3);
                info.action = AIAction.GuardBuilding;
                info.guardBuilding = building;
                list3.Add(army3);
            }
            foreach (BattleArmy army4 in list3)
            {
                list.Remove(army4);
            }
        }
    }

    #region ArmyComparer
    /// <summary>
    /// Multi-key comparer: each key in types is tried in order until one differs, and army id is
    /// the final tie-break, so the order is total and repeatable.
    /// </summary>
    private class ArmyComparer : IComparer<BattleArmy>
    {
        private Vector2 m_basePos;
        /// <summary>
        /// Squared distances from basePos, cached by army id; the cache is cleared whenever basePos
        /// is set.
        /// </summary>
        private Dictionary<int, float> m_distanceMap = new Dictionary<int, float>();
        private CompareType[] m_compareTypes = new CompareType[0];
        /// <summary>
        /// Type used by the two type-match keys; it stays spear when the caller does not set it.
        /// </summary>
        public BattleArmy.ArmyType armyType = BattleArmy.ArmyType.Army_Type_Spear;

        public enum CompareType
        {
            DistanceAsc,
            HpAsc,
            ArmyTypeWin,
            ArmyTypeLose
        }

        public int Compare(BattleArmy x, BattleArmy y)
        {
            CompareType[] types = m_compareTypes;
            for (int i = 0; i < types.Length; i++)
            {
                CompareType c = types[i];
                switch (c)
                {
                    case CompareType.DistanceAsc:
                        var dx = GetTargetDistance(x);
                        var dy = GetTargetDistance(y);
                        if (dx != dy)
                        {
                            // A smaller squared distance sorts first; mapping to -1 or 1 avoids
                            // truncating a small float difference to 0.
                            return dx - dy <= 0 ? -1 : 1;
                        }
                        break;

                    case CompareType.HpAsc:
                        // Lower current hp sorts first, and the hp difference is returned
                        // directly.
                        if (x.curHp != y.curHp)
                            return x.curHp - y.curHp;
                        break;

                    case CompareType.ArmyTypeWin:
                        BattleArmy.ArmyTypeRestrain winX = x.TestTypeMatch(armyType);
                        BattleArmy.ArmyTypeRestrain winY = y.TestTypeMatch(armyType);
                        // ArmyTypeWin puts the higher TestTypeMatch value first, and ArmyTypeLose
                        // puts the lower value first.
                        if (winX != winY)
                            return (int)winY - (int)winX;
                        break;

                    case CompareType.ArmyTypeLose:
                        BattleArmy.ArmyTypeRestrain lostX = x.TestTypeMatch(armyType);
                        BattleArmy.ArmyTypeRestrain lostY = y.TestTypeMatch(armyType);
                        if (lostX != lostY)
                            return (int)lostX - (int)lostY;
                        break;

                    default:
                        break;
                }
            }
            return x.id - y.id;
        }

        protected float GetTargetDistance(BattleArmy army)
        {
            if (m_distanceMap.ContainsKey(army.id))
            {
                return m_distanceMap[army.id];
            }
            float sqrMagnitude = (army.pos - m_basePos).sqrMagnitude;
            m_distanceMap[army.id] = sqrMagnitude;
            return sqrMagnitude;
        }
        #region Propeties

        public Vector2 basePos
        {
            get
            {
                return m_basePos;
            }
            set
            {
                m_basePos = value;
                m_distanceMap.Clear();
            }
        }
        public CompareType[] types
        {
            get
            {
                return m_compareTypes;
            }
            set
            {
                m_compareTypes = value;
            }
        }
        #endregion

    }
    #endregion


    /// <summary>
    /// Must be called before Auto to set the side; it also forgets all building and unit memory.
    /// </summary>
    public void Init(BattleObject.ObjectSide side)
    {
        interval = 0;
        m_aiUnitInfoMap.Clear();
        m_aiUnitInfoList.Clear();
        m_aiBuildingInfoMap.Clear();
        m_aiBuildingInfoList.Clear();
        m_side = side;
    }

    public void SetMaxInterval(int maxInterval)
    {
        m_maxInterval = maxInterval;
        interval = 0;
    }

    public void SetNoAttackBuildingTurn(int turn)
    {
        m_noAttackBuildingTurn = turn;
    }

    /// <summary>
    /// Decodes external pattern codes: 1 to 8 map to enum values 0 to 7, and 100 maps to
    /// AttackDamageSkillOnly. Any other code, including 0, maps to AttackNearest.
    /// </summary>
    public static Pattern IntToPattern(int i)
    {
        switch (i)
        {
            case 1:
                return Pattern.AttackNearest;
            case 2:
                return Pattern.Counter;
            case 3:
                return Pattern.AttackBuilding;
            case 4:
                return Pattern.AttackWeakType;
            case 5:
                return Pattern.AttackLittleHp;
            case 6:
                return Pattern.SkillAttackNearest;
            case 7:
                return Pattern.SkillCounter;
            case 8:
                return Pattern.SkillAttackBuilding;
            case 100:
                return Pattern.AttackDamageSkillOnly;
            default:
                return Pattern.AttackNearest;
        }
    }

    /// <summary>
    /// Inverse of IntToPattern. GuardAroundBuilding and Null have no code of their own and encode
    /// as 1, so they decode back as AttackNearest.
    /// </summary>
    public static int PatternToInt(Pattern pattern)
    {
        switch (pattern)
        {
            case Pattern.AttackNearest:
                return 1;
            case Pattern.Counter:
                return 2;
            case Pattern.AttackBuilding:
                return 3;
            case Pattern.AttackWeakType:
                return 4;
            case Pattern.AttackLittleHp:
                return 5;
            case Pattern.SkillAttackNearest:
                return 6;
            case Pattern.SkillCounter:
                return 7;
            case Pattern.SkillAttackBuilding:
                return 8;
            case Pattern.AttackDamageSkillOnly:
                return 100;
            default:
                return 1;
        }
    }


    /// <summary>
    /// Pairs an army with a skill direction.
    /// </summary>
    public class Result
    {
        public BattleArmy skillArmy;
        public Vector2 skillDirection;

        public Result(BattleArmy skillArmy, Vector2 dir)
        {
            this.skillArmy = skillArmy;
            this.skillDirection = dir;
        }
    }
}
