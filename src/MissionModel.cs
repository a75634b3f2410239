/*
 * Parses one mission row. name, desc and type are required, while prize, ext and state are
 * optional.
 */
using UnityEngine;
using SimpleJson;
using System.Collections.Generic;
using System;

public class MissionModel {

    public Type type { get; private set; }
    public string name { get; private set; }
    public string desc { get; private set; }
    public int state { get; private set; }

    public JsonObject ext;
    public List<DropItemModel> prizes = new List<DropItemModel>();

    public MissionModel(JsonObject data)
    {
        name = Convert.ToString(data["name"]);
        desc = Convert.ToString(data["desc"]);
        // The cast accepts any integer, so a value outside the Type members still produces a Type.
        type = (Type)Convert.ToInt32(data["type"]);
        if (data.ContainsKey("prize"))
        {
            ((List<object>)data["prize"]).ForEach(p =>
            {
                // Prize entries fail one at a time: a bad entry is logged and left out.
                try
                {
                    prizes.Add(new DropItemModel((JsonObject)p));
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            });
        }
        if(data.ContainsKey("ext"))
        {
            ext = (JsonObject)data["ext"];
        }
        // state stays 0 when absent, so isCompleted is false.
        if (data.ContainsKey("state"))
        {
            state = Convert.ToInt32(data["state"]);
        }
    }

    public bool isCompleted { get { return state == 1; } }

    public enum Type
    {
        Build = 1, Upgrade = 2, Fb = 3, End = 99
    }
}
