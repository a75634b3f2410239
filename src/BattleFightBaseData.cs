/*
 * Reads optional battle keys from a JSON object into fields, and any key that is absent leaves its
 * field at the default declared below, so mapId stays -1, setting stays null and failGuideType
 * stays BuildCity.
 */
using System;
using SimpleJson;

/// <summary>
/// 战斗数据基类
/// </summary>
public class BattleFightBaseData
{
    public BattleFightBaseData(JsonObject data)
    {
        if (data.ContainsKey("wid"))
        {
            this.warId = Util.GetInt(data["wid"]);
        }
        if (data.ContainsKey("time"))
        {
            this.time = Convert.ToInt32(data["time"]);
        }
		if(data.ContainsKey("map"))
            this.mapId = Convert.ToInt32(data["map"]);
        if (data.ContainsKey("setting"))
        {
            this.setting = new BattleFightSetting(data["setting"] as JsonObject);
        }
		if (data.ContainsKey("failGuide")) {
			// The guide object is kept whole, and its own type key is read as the action type.
			failGuide = data["failGuide"] as JsonObject;
			failGuideType = (ActionData.ActionType)Util.GetInt(failGuide["type"]);
		}
    }
   
    public int warId;       //战斗ID
    public int time;        //战斗时间
    public int mapId = -1;        //战斗地图
    public BattleFightSetting setting;
    public JsonObject failGuide;
    public ActionData.ActionType failGuideType = ActionData.ActionType.BuildCity;
}
