/*
 * Reads an opponent's name, level and war counts and derives a win percentage truncated to two
 * decimals.
 */
using SimpleJson;
using System;
using UnityEngine;

/// <summary>
/// 战斗对方（玩家）
/// </summary>
public class BattleFightPlayer
{
    public BattleFightPlayer(JsonObject data)
    {
        if (data.ContainsKey("name"))
        {
            name = Convert.ToString(data["name"]);
        }
        if (data.ContainsKey("level"))
        {
            level = Convert.ToInt32(data["level"]);
        }
        if (data.ContainsKey("war_cnt"))
        {
            war_cnt = Convert.ToInt32(data["war_cnt"]);
        }
        if (data.ContainsKey("war_win"))
        {
            war_win = Convert.ToInt32(data["war_win"]);
        }
        if (war_cnt == 0)
        {
            pct_win = 0;
        }
        else
        {
            // Scaled by 10000, floored, then divided by 100: 2 wins in 3 wars give 6666 after
            // flooring, then 66.66.
            pct_win = (Mathf.Floor(((float)war_win / (float)(war_cnt)) * 10000)/100);
        }
    }

    public int level;
    public String name = string.Empty;
    /// <summary>
    /// Both counts default to 1, so with neither key present pct_win is 100.
    /// </summary>
    private int war_cnt = 1;
    private int war_win = 1;
    public float pct_win = 1;
}
