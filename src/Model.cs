/*
 * Base for the JSON-backed models. The constructor keeps the row in json and pulls out the common
 * add_time and id fields, and subclasses read everything else through the protected getters.
 * Missing keys give 0, an empty string or false, and a null row leaves json null.
 */
using UnityEngine;
using System;
using SimpleJson;

/// <summary>
/// 所有Model的基类
/// </summary>
public class Model{

	public Model(){}

    protected JsonObject json;

    public Model(JsonObject obj)
    {
        if (obj != null)
        {
            json = obj;
            if (obj.ContainsKey("add_time"))
            {
                add_time = Util.TimestampToDateTime(GetDouble("add_time"));
            }
            if (obj.ContainsKey("id"))
            {
                // If Convert.ToInt32 rejects the id, the exception is dropped and id stays 0.
                try
                {
                    id = GetInt("id");
                }
                catch (System.Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// 模型的版本号
    /// </summary>
    public int Version { get; protected set; }
     
    /// <summary>
    /// Every getter except HasKey needs json to be set; only HasKey returns false when json is
    /// null.
    /// </summary>
    protected int GetInt(string key)
    {
        if(!json.ContainsKey(key))
        { 
            return 0;
        }
        return Convert.ToInt32(json[key]);
    }

    protected bool HasKey(string key)
    {
        if (json == null)
            return false;

        return json.ContainsKey(key);
    }

    protected float GetFloat(string key)
    {
        float result = 0f;
        if (json.ContainsKey(key))
        {
            result = Convert.ToSingle(json[key]);
        }
        return result;
    }

    protected string GetString(string key)
    {
        if (!json.ContainsKey(key))
        {
            return string.Empty;
        }
        return Convert.ToString(json[key]);
    }

    /// <summary>
    /// Has no missing-key guard, so callers check ContainsKey first, as the constructor does.
    /// </summary>
    protected double GetDouble(string key)
    {
        return Convert.ToDouble(json[key]);
    }

    /// <summary>
    /// Any nonzero value is true: 2 gives true, and a missing key gives false.
    /// </summary>
    protected bool GetBool(string key)
    {
        return GetInt(key) != 0;
    }

    /// <summary>
    /// 添加时间
    /// </summary>
    public DateTime  add_time { get; protected set; }

    public int id { get; protected set; }

    /// <summary>
    /// Only swaps the backing row; fields already copied from the old row keep their values.
    /// </summary>
    public virtual void UpdateData(JsonObject data)
    {
        json = data;
    }
}
