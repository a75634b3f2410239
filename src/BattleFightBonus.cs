/*
 * Wraps one reward entry of a battle report: the constructor keeps the raw JSON and copies each
 * present key into a typed field, leaving absent ones at their defaults, while the static
 * isResource separates resource item types from all others.
 */
using System;
using SimpleJson;
using UnityEngine;

/// <summary>
/// 战报掉落对象
/// </summary>
public class BattleFightBonus
{
    public BattleFightBonus(JsonObject data,int idx = 0)
    {
        jsonData = data;
        // Defaults to 0 when the caller passes no position.
        index = idx;
        if (data.ContainsKey("drop"))
        {
            isDrop = Convert.ToBoolean(data["drop"]);
        }
        // The rate needs both the kind and the evolution level, so an entry carrying only one of
        // them leaves rate null.
        if (data.ContainsKey("evo")&&data.ContainsKey("kind"))
        {
            rate = GeneralModel.getRate(Convert.ToString(data["kind"]),Convert.ToInt32(data["evo"]));
        }
        if (data.ContainsKey("less"))
        {
            less = Convert.ToInt32(data["less"]);
        }
        if (data.ContainsKey("cnt"))
        {
            num = Convert.ToInt32(data["cnt"]);
        }
        if (data.ContainsKey("type"))
        {
            type = GameItemTools.getItemType(Convert.ToString(data["type"]));
        }
        if (data.ContainsKey("name"))
        {
            name = Convert.ToString(data["name"]);
        }
        if (data.ContainsKey("pic"))
        {
            pic = Convert.ToString(data["pic"]);
        }
        if (data.ContainsKey("grow"))
        {
            grow = Convert.ToInt32(data["grow"]);
        }
    }

    public bool isDrop;
    public GeneralRate rate;
    public int less;
    public int num;
    public GameItemType type;
    public int grow;
    public int index;
    public bool isBossBonus = false;
    public JsonObject jsonData;

    public String name = string.Empty;
    public String pic = string.Empty;

    /// <summary>
    /// 资源包含 金币 木材 宝石
    /// </summary>
    public static bool isResource(GameItemType type)
    {
        // Gold, Wood and Gem fall through to true; every other type, None included, returns false.
        switch (type)
        {
            case GameItemType.Gold:
            case GameItemType.Wood:
            case GameItemType.Gem:
                return true;
        }
        return false;
    }
}
