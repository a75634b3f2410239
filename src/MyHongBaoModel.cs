/*
 * Holds one red envelope record parsed from a server object. The constructor reads the common
 * fields, then the send-only fields when type is ToSend, then optional time and prize data. Only
 * count and day_left have custom setters: both bump Version when the value changes, and lowering
 * count also lowers day_left by the same amount.
 */
using System;
using System.Collections.Generic;
using SimpleJson;

public class MyHongBaoModel : Model
{
    public enum Type
    {
        ToSend = 1,
        ToOpen = 2
    }

    /// <summary>
    /// Set only for ToSend records whose data carries "pur_id"; otherwise it stays 0.
    /// </summary>
    public int pur_id
    {
        get;
        protected set;
    }

    public string good_desc
    {
        get;
        protected set;
    }

    public int count_total
    {
        get;
        protected set;
    }

    public string content
    {
        get;
        protected set;
    }

    public Type type
    {
        get;
        protected set;
    }

    private int _count;
    public int count
    {
        get
        {
            return _count;
        }
        set
        {
            // Equal assignments are ignored, so Version changes only on a real change.
            if(value != _count)
            {
                // Positive when the count goes down. Example: count 5 set to 3 gives v = 2,
                // day_left drops by 2, and Version rises twice, once through day_left's setter and
                // once below. Raising the count leaves day_left alone.
                int v = _count - value;
                _count = value;
                if (v > 0) 
                {
                    day_left -= v;
                }

                Version++;
            }
        }
    }

    public int day_max
    {
        get;
        protected set;
    }

    private int _day_left;
    public int day_left
    {
        get
        {
            return _day_left;
        }
        set
        {
            if(value != _day_left)
            {
                _day_left = value;
                Version++;
            }
        }
    }

    public int per_add
    {
        get;
        protected set;
    }

    public int per_value
    {
        get;
        protected set;
    }

    public int lefttime
    {
        get;
        protected set;
    }

    public List<JsonObject> sendPrize = new List<JsonObject>();        //抢到的红包奖励

    public MyHongBaoModel()
    { }

    public MyHongBaoModel(JsonObject obj) : base(obj)
    {
        content = GetString("content");
        // The int is cast straight to the enum; a value other than 1 or 2 yields an unnamed Type,
        // and the ToSend block is then skipped.
        type = (Type)GetInt("type");
        // Runs while _count is still 0, so a positive cnt gives a negative difference and day_left
        // is not touched; for ToSend records day_left is set directly afterwards anyway.
        count = GetInt("cnt");

        if(type == Type.ToSend)
        {
            if(obj.ContainsKey("pur_id"))
            {
                pur_id = GetInt("pur_id");
            }

            day_max = GetInt("dayMax");
            day_left = GetInt("dayLeft");
            good_desc = GetString("pur_note");

            count_total = GetInt("total");
        }

        if(obj.ContainsKey("left_time"))
        {
            // Missing "left_time" leaves lefttime at 0.
            lefttime = Convert.ToInt32(obj["left_time"]); 
        }

        if (obj.ContainsKey("prize"))
        {
            List<object> prize = (List<object>)obj["prize"];
            // Each entry is taken with "as", so an entry that is not a JsonObject is added as
            // null.
            prize.ForEach(item => sendPrize.Add(item as JsonObject));
        }

        per_value = GetInt("red_val");
        per_add = GetInt("per_add");
    }
}
