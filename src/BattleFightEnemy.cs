/*
 * Turns one enemy or boss JSON entry into typed combat stats, appearance data, rewards and a spawn
 * position, reading each key only when present. Entries with a positive gid also get a general
 * model built from the same JSON. The side defaults to the enemy side unless the caller passes
 * another.
 */
using SimpleJson;
using System;
using UnityEngine;

/// <summary>
/// 战场敌人
/// </summary>
public class BattleFightEnemy
{
    public BattleFightEnemy(JsonObject data, BattleObject.ObjectSide p_side = BattleObject.ObjectSide.Object_Side_Enemy)
    {
        if (data.ContainsKey("ai"))
        {
            // The raw integer is mapped to a pattern through BattleAI.IntToPattern.
            ai = BattleAI.IntToPattern(Convert.ToInt32(data["ai"]));
        }
        if (data.ContainsKey("atk"))
        {
            atk = Convert.ToInt32(data["atk"]);
        }
        if (data.ContainsKey("mHp"))
        {
            hp = Convert.ToInt32(data["mHp"]);
        }
        // mHp is read before this, so when no current hp is sent the unit starts at full hp.
        if (data.ContainsKey("cur_hp"))
        {
            currHp = Util.GetInt(data["cur_hp"]);
        }
        else
        { 
            currHp = hp; 
        }
        if (data.ContainsKey("pic"))
        {
            pic = data["pic"].ToString();
        }
        if (data.ContainsKey("bra"))
        {
            bra = Convert.ToInt32(data["bra"]);
        }
        if (data.ContainsKey("speed"))
        {
            speed = Convert.ToInt32(data["speed"]);
        }
        if (data.ContainsKey("effect"))
        {
           effect =  (BattleArmy.ArmyEffect)Convert.ToInt32(data["effect"]);
        }
        if (data.ContainsKey("appear"))
        {
            appear = Convert.ToInt32(data["appear"]);
        }
        if (data.ContainsKey("appearNumber"))
        {
            appearNumber = Convert.ToInt32(data["appearNumber"]);
        }
        if (data.ContainsKey("eTxt"))
        {
            eTxt = Convert.ToString(data["eTxt"]);
        }
        if (data.ContainsKey("exp"))
        {
            // exp is parsed as a 32-bit value to match the int field.
            exp = Convert.ToInt32(data["exp"]);
        }
        if (data.ContainsKey("money"))
        {
            money = Convert.ToInt32(data["money"]);
        }
        if (data.ContainsKey("type"))
        {
            ArmyType = (BattleArmy.ArmyType)Convert.ToInt32(data["type"]);
        }
        if (data.ContainsKey("name"))
        {
            name = Convert.ToString(data["name"]);
        }
        if (data.ContainsKey("init"))
        {
            skillInit = Convert.ToInt32(data["init"]);
        }
        if (data.ContainsKey("cost"))
        {
            skillCost = Convert.ToInt32(data["cost"]);
        }
        if (data.ContainsKey("boss_prefab"))
        {
            bossPrefab = Convert.ToString(data["boss_prefab"]);
        }
        // Both coordinates are required; with only one of them, position stays the zero vector.
        if (data.ContainsKey("x") && data.ContainsKey("y"))
        {
            position = new Vector2(
                Convert.ToSingle(data["x"]),
                Convert.ToSingle(data["y"])
                );
        }
        if (data.ContainsKey("idx"))
        {
            index = Util.GetInt(data["idx"]);
        }
        // The general model reads different key names, so mHp, atk and bra are copied into hp,
        // attack and known and level is set to 1; this writes into the caller's JsonObject, which
        // keeps those extra keys afterwards.
        if (data.ContainsKey("gid") && Convert.ToInt32(data["gid"]) > 0) 
        {
            data["hp"] = data["mHp"];
            data["attack"] = data["atk"];
            data["known"] = data["bra"];
			data["level"] = 1;
            general = new GeneralModel(data);
        }
        // Set after parsing, so the side is never taken from the JSON.
        side = p_side;
    }
    public BattleAI.Pattern ai;
    public int appear;
    public int appearNumber;
    public int atk;
    public int currHp;
    public int hp;
    public int bra;
    public int speed;
    public BattleArmy.ArmyEffect effect;
    public string eTxt = string.Empty;
    public int exp;
    public int money;
    public string name = string.Empty;
    public GeneralModel general;
    public BattleArmy.ArmyType ArmyType;
    public Vector2 position;
    public int skillInit;
    /// <summary>
    /// Stays 9999 when the entry has no cost key.
    /// </summary>
    public int skillCost = 9999;
    public string bossPrefab;
    public string pic;
    public BattleObject.ObjectSide side = BattleObject.ObjectSide.Object_Side_Enemy;
    /// <summary>
    /// Read from idx; BattleFightData uses it to find this boss in its bosses list.
    /// </summary>
    public int index = 0;
}
