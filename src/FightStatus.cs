/*
 * Tracks battle progress: current level, stage and appearance index, whether the helper has
 * appeared, army and team snapshots keyed by id, and which ids are in battle.
 */
using System.Collections.Generic;

/// <summary>
/// 战斗状态
/// </summary>
public class FightStatus
{
    public int currLevelId = 0;
    public int currStageId = 0;
    public int currAppearIndex = 0;
    public bool hasSupportAppear = false;
    public Dictionary<int, BattleArmyStatus> armyStatus = new Dictionary<int, BattleArmyStatus>();
    public Dictionary<int, BattleArmyStatus> teamStatus = new Dictionary<int, BattleArmyStatus>();//保存战斗开始时的兵状态originArmyStatus
    public List<int> armyInBattle = new List<int>();
}
