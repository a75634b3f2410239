/*
 * Extends the base player model with ranking data. The constructor reads each of its keys only
 * when present: occupy as an enum, "team_gen" entries as GeneralModel objects, "prize" entries as
 * DropItemModel objects, and the index and tpid values. Absent keys leave the lists empty and the
 * scalar properties at their defaults.
 */
using System;
using System.Collections.Generic;
using SimpleJson;

public class RankPlayerModel : BasePlayerModel
{
    /// <summary>
    /// The enum values mirror the server integers 0 and 1; missing "occupy" leaves the value at ta.
    /// </summary>
    public enum OccupyType
    {
        ta = 0,    // 是他
        my = 1   // 为我
    }

    public OccupyType occupy
    {
        get;
        protected set;
    }

    public int idx
    {
        get;
        protected set;
    }

    public string tpid
    {
        get;
        protected set;
    }
    public List<GeneralModel> teamList = new List<GeneralModel>();
    public List<DropItemModel> prizeList = new List<DropItemModel>();
    public RankPlayerModel(JsonObject obj) : base(obj)
    {
        if (obj.ContainsKey("occupy"))
        {
            occupy = (OccupyType)GetInt("occupy");
        }

        if (obj.ContainsKey("team_gen"))
        {
            List<object> List = (List<object>)obj["team_gen"];
            // The foreach casts each element to JsonObject, so a non-object entry throws
            // InvalidCastException.
            foreach (JsonObject generals in List)
            {
                var general = new GeneralModel(generals);
                teamList.Add(general);
            }
        }

        if (obj.ContainsKey("prize"))
        {
            var PrizeList = (List<object>)obj["prize"];
            foreach (JsonObject prize in PrizeList)
            {
                string key = Convert.ToString(prize["key"]);
                int count = Convert.ToInt32(prize["cnt"]);
                // The whole prize object goes to DropItemModel, which reads its own fields from
                // it.
                var Prize = new DropItemModel(prize);
                prizeList.Add(Prize);
            }
        }

        if(obj.ContainsKey("idx"))
        {
            idx = GetInt("idx");
        }
        
        if(obj.ContainsKey("tpid"))
        {
            tpid = GetString("tpid");
        }
    }
}
