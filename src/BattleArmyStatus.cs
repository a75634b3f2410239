/*
 * Holds one army unit's battle snapshot: ids, hit points, 2D position and named lists of buff
 * values.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 战场兵状态
/// </summary>
public class BattleArmyStatus
{
    public int armyId;  
    public int generalId;

    public int hp = 0;
    public Vector2 position = new Vector2();
    public Dictionary<string, List<float>> buff = new Dictionary<string, List<float>>();
}
