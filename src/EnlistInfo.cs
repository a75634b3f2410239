/*
 * Holds the recruiting state. The server sends each free-draw countdown in seconds, and Update
 * turns it into an absolute UTC time when the data arrives. N_free, R_free and S_free then compare
 * the clock with those times, so they turn true later without another update.
 */
using UnityEngine;
using System;
using SimpleJson;

/// <summary>
/// 招募信息
/// </summary>
public class EnlistInfo : Model {

    /// <summary>
    /// 现有武将个数
    /// </summary>
    public int general_count = 0;

    /// <summary>
    /// 武将招募令
    /// </summary>
    public PropModel enlist_prop = null;

    /// <summary>
    /// N卡免费时间
    /// </summary>
    public DateTime N_free_time;

    /// <summary>
    /// R卡免费时间
    /// </summary>
    public DateTime R_free_time;

    /// <summary>
    /// S卡免费时间
    /// </summary>
    public DateTime S_free_time;

    public int N_free_time_second;

    public int R_free_time_second;

    public int S_free_time_second;

    public int freeNCnt;

    public int R_gem_cost;

    public int R_gem_cost10;
    public int S_gem_cost;
    public int S_gem_cost10;

    public int S_left;


    public EnlistInfo() { }

    /// <summary>
    /// Update sets json itself, so it can also refresh an existing instance with new data. A null
    /// argument is ignored.
    /// </summary>
    public EnlistInfo(JsonObject data) : base(data) { Update(data); }

    public bool N_free
    {
        get
        {
            // A normal draw also needs free draws left: a freeNCnt of 0 keeps N_free false even
            // after the time passes.
            return N_free_time_second != -1 && System.DateTime.UtcNow >= N_free_time && freeNCnt>0;
        }
    }

    public bool R_free
    {
        get
        {
            return R_free_time_second != -1 && System.DateTime.UtcNow >= R_free_time;
        }
    }

    public bool S_free
    {
        get
        {
            return S_free_time_second != -1 && System.DateTime.UtcNow >= S_free_time;
        }
    }



    public void Update(JsonObject data)
    {
        if (data == null)
            return;

        json = data;
        general_count = GetInt("cnt");

        if (data.ContainsKey("enlistPk"))
        {
            enlist_prop = new PropModel(data["enlistPk"] as JsonObject);
        }

        // -1 marks a draw that is not free. Any other value is a countdown, including the 0 that a
        // missing key gives. For example, freeN 300 sets N_free_time to five minutes after this
        // call.
        N_free_time_second = GetInt("freeN");
        R_free_time_second = GetInt("freeR");
        S_free_time_second = GetInt("freeS");

        if (N_free_time_second != -1)
        {
            N_free_time = System.DateTime.UtcNow.AddSeconds(N_free_time_second);
        }

        if (R_free_time_second != -1)
        {
            R_free_time = System.DateTime.UtcNow.AddSeconds(R_free_time_second);
        }

        if (S_free_time_second != -1)
        {
            S_free_time = System.DateTime.UtcNow.AddSeconds(S_free_time_second);
        }

        freeNCnt = GetInt("freeNCnt");

        // R draws use the gemB prices, while S draws use the gem prices.
        R_gem_cost = GetInt("gemB");
        R_gem_cost10 = GetInt("gemB10");
        S_gem_cost = GetInt("gem");
        S_gem_cost10 = GetInt("gem10");

        S_left = GetInt("leftS");




    }
}
