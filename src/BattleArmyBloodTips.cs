/*
 * Shows floating damage numbers above an army and batches hits that arrive close together.
 * OnHPChange, subscribed in Awake to the army's onHpChange event, queues every HP change per
 * attacker id. LateUpdate, at most once a second, folds the run of matching entries at the head of
 * each queue into one log and passes it to showBloodTips. showBloodTips picks a colour and scale
 * from the hit's flags, gets a tip object from BattleMain and places it with random jitter; a back
 * attack also makes the attacking unit show its own back-attack banner.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(UIBattleObject))]
public class BattleArmyBloodTips : MonoBehaviour
{
    BattleArmy army;
    UIBattleObject uiBattleObj;

    #region 连掉血聚合策略
    /// <summary>
    /// One recorded HP change; baseDamage and ratio travel with the injury so a multiplied hit can
    /// be displayed as base value times ratio.
    /// </summary>
    class HPChangeLog
    {
        public float time;
        public int injury;
        public int baseDamage;
        public int ratio = 1;
        public bool isSkill;
        public bool isRestrain;
        public BattleObject attacker;
        public bool isBackAttack;

        public HPChangeLog(BattleObject pAttacker, int pInjury, int pRatio, int pVal, float pTime,
                           bool pIsSkill, bool pIsBackAttack, bool pIsRestrain)
        {
            time = pTime;
            attacker = pAttacker;
            injury = pInjury;
            ratio = pRatio;
            baseDamage = pVal;
            isSkill = pIsSkill;
            isRestrain = pIsRestrain;
            isBackAttack = pIsBackAttack;
        }

        /// <summary>
        /// Copy constructor; the merged result is built in a copy of the first dequeued entry.
        /// </summary>
        public HPChangeLog(HPChangeLog log)
        {
            time = log.time;
            ratio = log.ratio;
            injury = log.injury;
            baseDamage = log.baseDamage;
            attacker = log.attacker;
            isSkill = log.isSkill;
            isRestrain = log.isRestrain;
            isBackAttack = log.isBackAttack;
        }

        /// <summary>
        /// Entries merge only when ratio, baseDamage and the skill flag all match; injury, time and
        /// the attack flags are ignored.
        /// </summary>
        public bool IsSameType(HPChangeLog log)
        {
            return log.ratio == ratio && log.baseDamage == baseDamage && log.isSkill == isSkill;
        }

        /// <summary>
        /// Sums injury and baseDamage; ratio, flags, attacker and time stay those of the first
        /// entry.
        /// </summary>
        public void Add(HPChangeLog log)
        {
            injury += log.injury;
            baseDamage += log.baseDamage;
        }
    }
    /// <summary>
    /// Keyed by attacker id; each queue holds that attacker's not-yet-shown changes in arrival
    /// order.
    /// </summary>
    Dictionary<int, Queue<HPChangeLog>> hpChangeLogs = new Dictionary<int, Queue<HPChangeLog>>();
    #endregion

    void Awake()
    {
        army = GetComponent<BattleArmy>();
        // Subscribed in Awake so hits are recorded from the first frame; a BattleArmy component
        // must be on this object or this throws.
        army.onHpChange += OnHPChange;
        uiBattleObj = GetComponent<UIBattleObject>();
    }

    void OnHPChange(int onceHp, int pBaseDamage, int pInjuryRatio, BattleObject attacker, bool isBackAttack, bool isRestrain, bool isSkill = false)
    {
        // attacker must be non-null; its id groups hits from the same source.
        var key = attacker.id;
        // onceHp is negated into injury, and showBloodTips gives a negative value the "g" style.
        var log = new HPChangeLog(attacker, -onceHp, pInjuryRatio, pBaseDamage, Time.time, isSkill, isBackAttack, isRestrain);
        if (!hpChangeLogs.ContainsKey(key))
        {
            var queue = new Queue<HPChangeLog>();
            queue.Enqueue(log);
            hpChangeLogs.Add(key, queue);
        }
        else
            hpChangeLogs[key].Enqueue(log);
    }

    /// <summary>
    /// Starting at -1 lets the first LateUpdate pass the one-second check immediately.
    /// </summary>
    private float mLastBloodTime = -1;
    void LateUpdate()
    {
        if (Time.time - mLastBloodTime >= 1)
        {
            mLastBloodTime = Time.time;
            // Keys are collected and removed after the loop because removing from a Dictionary
            // while enumerating it throws.
            List<int> keys = new List<int>();
            foreach (KeyValuePair<int, Queue<HPChangeLog>> pair in hpChangeLogs)
            {
                // Each pass shows at most one merged log per attacker; the remaining entries wait
                // for a later pass.
                var log = FindOverTimeLogs(pair.Value, mLastBloodTime);
                if (log != null)
                {
                    if (!army.isAlive) //最后一次为致命一击，应该滞后一帧，所以如果己方部队已阵亡，掉血显示时则取该log的掉血值
                    {
                        showBloodTips(log.injury, log.ratio, log.attacker, log.isBackAttack, log.isRestrain, log.isSkill);
                    }
                    else
                    {
						// With a ratio above 1, the summed baseDamage is shown with an "xN" suffix
						// instead of the injury.
						showBloodTips(log.ratio > 1 ? log.baseDamage : log.injury, log.ratio, log.attacker, log.isBackAttack, log.isRestrain, log.isSkill);
                    }
                }

                if (pair.Value.Count == 0)
                    keys.Add(pair.Key);
            }

            if (keys.Count > 0)
                keys.ForEach(key => { hpChangeLogs.Remove(key); });
        }
    }

    /// <summary>
    /// 1s内每一次攻击的的掉血会保存到队列中，此方法是提取队列中要在1s内统一飘字的掉血队列eg:1倍伤害5,1倍伤害10,2倍伤害20统一飘字成1倍伤害15,2倍伤害20
    /// </summary>
    /// <param name="logs"></param>
    /// <param name="now"></param>
    /// <returns></returns>
    HPChangeLog FindOverTimeLogs(Queue<HPChangeLog> logs, float now)
    {
        // Returns null for an empty queue. When the army is dead, the whole queue is drained into
        // one log: the first entry, with its skill flag taken from the army and its ratio forced
        // to 1, plus the injury of any later entry above 0. Otherwise the first entry is merged
        // with following entries of the same type, stopping at the first mismatch; e.g. ratio 1
        // base 5, ratio 1 base 5, ratio 2 base 20 yields one log of ratio 1 base 10 and leaves the
        // ratio 2 entry queued.
        HPChangeLog tempLog = null;
        if (logs.Count > 0)
        {
            HPChangeLog tempLog2 = null;
            if (!army.isAlive) //最后一次为致命一击，应该滞后一帧，所以如果己方部队已阵亡，掉血显示时则取从log队列中那么上一次的攻击来源等
            {
                tempLog = new HPChangeLog(logs.Dequeue());
                tempLog.isSkill = army.isKilledBySkill;
                tempLog.ratio = 1;
                while (logs.Count > 0) //防止最后一次致命一击后还有其他的反击造成伤害后飘字
                {
                    tempLog2 = logs.Dequeue();
                    if (tempLog2.injury > 0) //反击部队的伤害不能统一飘字，要不一般不会飘字了
                        tempLog.injury += tempLog2.injury;
                }
            }
            else
            {
                tempLog2 = logs.Peek(); //只判断下一次值除了掉血值是否与上次相同，倍数是否相同，用的是从队列中peek出来的
                tempLog = new HPChangeLog(logs.Dequeue()); //最后统一飘字的实体用的是从队列中dequeue出来的
                while (logs.Count > 0)
                {
                    if (tempLog2.IsSameType(logs.Peek()))
                        tempLog.Add(logs.Dequeue());
                    else
                        break;
                }
            }
        }
        return tempLog;
    }

	private void showBloodTips(int val, int pInjuryRatio, BattleObject attacker, bool isBackAttack, bool isRestrain, bool isSkill = false)
	{
		// Nothing is shown while the UI container is missing or inactive, yet the log has already
		// been consumed.
		if (uiBattleObj == null || uiBattleObj.uiContainer == null || !uiBattleObj.uiContainer.activeSelf)
            return;

        var tran = uiBattleObj.uiContainer.transform;
        // The style key is "g" for negative values, "r" when this army is on the enemy side, and
        // "b" otherwise; the same key selects the tip object and its colour.
        string type = "b";
        if (val < 0) {
            type = "g";
        } else if (army.side == BattleObject.ObjectSide.Object_Side_Enemy) {
            type = "r";
        }
        var tips = BattleMain.instance.getBloodTips(type);
        // E.g. val -30 with ratio 2 gives "30x2"; ratio 1 gives just "30".
        tips.value = string.Format("{0}{1}", Mathf.Abs(val), pInjuryRatio > 1 ? "x" + pInjuryRatio : string.Empty);

        tips.isSkill = isSkill;

        tips.color = type;


        // Skill hits always use the skill scale. Otherwise restrain plus back attack is largest
        // (0.7), then back attack alone (0.6), restrain alone (0.5) and normal (0.3). The
        // back-attack flags are copied to the tip only for non-skill hits.
        if (isSkill) {
            tips.size = skillSize;
        } else {
            if (isBackAttack && isRestrain) {
                tips.size = bigSize;
            } else if (isRestrain) {
                tips.size = size2;
            } else if (isBackAttack) {
                tips.size = size3;
            } else {
                tips.size = normalSize;
            }


            tips.isBackAttack = isBackAttack;
            tips.isRestrain = isRestrain;
            if (isBackAttack && attacker != null) {
                BattleArmyBloodTips bloodTips = attacker.GetComponent<BattleArmyBloodTips>();
                if (bloodTips != null) {
                    bloodTips.showBackAttackText();
                }
            }
        }

        // Parented under the container before positioning so the local offset is relative to the
        // unit's UI.
        tips.transform.parent = tran;
        AdjustBloodTipsPosition(tips.gameObject);
        tips.gameObject.SetActive(true);
    }

    GameObject backAttackText = null;
    static Vector3 bloodPos = new Vector3(0, 80, 0);
    static Vector3 normalSize = Vector3.one * 0.3f;
    static Vector3 size2 = Vector3.one * 0.5f;
    static Vector3 size3 = Vector3.one * 0.6f;
    static Vector3 bigSize = Vector3.one * 0.7f;
    static Vector3 skillSize = Vector3.one * 0.7f;
    static Vector3 backAttackTextPos = new Vector3(0, 80, 0);
    static Vector3 backAttackTextSize = new Vector3(0.6f, 0.6f, 0);

    /// <summary>
    /// Offsets from (0, 80, 0) by up to 50 units horizontally and 20 vertically, using a random
    /// point inside the unit sphere, so overlapping tips spread out.
    /// </summary>
    void AdjustBloodTipsPosition(GameObject goTips)
    {
        var pos = bloodPos;
        var ran = UnityEngine.Random.insideUnitSphere;
        pos.x += 50 * ran.x;
        pos.y += 20 * ran.y;
        goTips.transform.localPosition = pos;
    }

    /// <summary>
    /// Spawns the "backAttack" prefab under this unit's UI container and destroys it after 2
    /// seconds, with the same visibility guard as showBloodTips.
    /// </summary>
    public void showBackAttackText()
    {
        if (uiBattleObj == null || uiBattleObj.uiContainer == null || !uiBattleObj.uiContainer.activeSelf)
            return;

        GameObject backAtt = BattleMain.instance.getPrefab("backAttack");
        if (backAtt == null)
            return;
        GameObject backText = NGUITools.AddChild(uiBattleObj.uiContainer, backAtt);
        backText.SetActive(true);
        backText.transform.localPosition = backAttackTextPos;
        backText.transform.localScale = backAttackTextSize;
        backText.GetComponent<Animator>().enabled = true;
        backAttackText = backText;
        Destroy(backText, 2f);
    }

    /// <summary>
    /// Follows the same pattern with the "yuanjun" prefab at a fixed offset, destroys it after 3
    /// seconds, and also overwrites backAttackText.
    /// </summary>
    public void showYuanjunText()
    {
        if (uiBattleObj == null || uiBattleObj.uiContainer == null || !uiBattleObj.uiContainer.activeSelf) {
            return;
        }

        GameObject yuanjun = BattleMain.instance.getPrefab("yuanjun");
        if (yuanjun == null) {
            return;
        }

        GameObject yuanjunText = NGUITools.AddChild(uiBattleObj.uiContainer, yuanjun);
        yuanjunText.SetActive(true);
        yuanjunText.transform.localPosition = new Vector3(56, 15, 0);
        yuanjunText.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
        yuanjunText.GetComponent<Animator>().enabled = true;
        backAttackText = yuanjunText;
        Destroy(yuanjunText, 3f);

    }
}
