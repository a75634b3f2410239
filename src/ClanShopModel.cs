/*
 * Parses one guild shop entry. Purchase limits, level and cost come straight from the entry, while
 * type, description and power come from its nested prize object.
 */
using UnityEngine;
using System;
using SimpleJson;

public class ClanShopModel : Model {

    public int power;
    public string type;
    public int idx;
    public int needCost;
    public int lefttime;
    public int Nowcnt;
    public int maxCnt;
    public int needLevel;
    public JsonObject prize;
    public string desc = string.Empty;

	public ClanShopModel(){}

    public ClanShopModel(JsonObject info):base(info)
    {
        Nowcnt = GetInt("left_cnt");
        maxCnt = GetInt("max_cnt");
        needLevel = GetInt("plevel");
        lefttime = GetInt("left_time");
        needCost = GetInt("score_cl");
        idx = GetInt("idx");
        // prize must be present and must be a JSON object. desc and power fall back to an empty
        // string and 0 when the prize lacks them.
        prize = (JsonObject)info["prize"];
        type = prize["key"].ToString();
        if (prize.ContainsKey("desc"))
        {
            desc = prize["desc"].ToString();
        }
        if(prize.ContainsKey("maxpower"))
        {
            power = Convert.ToInt32(prize["maxpower"]);
        }
    }

	
	
}
