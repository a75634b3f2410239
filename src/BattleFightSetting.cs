/*
 * Holds the back-attack and counter-attack multipliers, starting from the global defaults and
 * replacing each one only when its key appears in the JSON; the parameterless constructor keeps
 * both defaults.
 */
using UnityEngine;
using System;
using SimpleJson;

/// <summary>
/// 战斗倍率配置
/// </summary>
public class BattleFightSetting : Model
{
    /// <summary>
    /// 相克攻击倍率
    /// </summary>
    public Single Nemesis_Attack_Ratio = Defines.BattleArmy_Nemesis_Attack_Ratio;

    /// <summary>
    /// 背后攻击倍率
    /// </summary>
    public Single Back_Attack_Ratio = Defines.BattleArmy_Back_Attack_Ratio;

    public BattleFightSetting() {}

    public BattleFightSetting(JsonObject obj)
        : base(obj)
    { 
        if (obj.ContainsKey("back"))
        {
            Back_Attack_Ratio = GetFloat("back");
        }
        if (obj.ContainsKey("xiangke"))
        {
            Nemesis_Attack_Ratio = GetFloat("xiangke");
        }       
    }
}
