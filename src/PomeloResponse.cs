/*
 * Parses a server reply object into a status code, error text and payload. Helpers read the
 * payload as an object, a given type or a list of objects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJson;
using System.Text.RegularExpressions;

/// <summary>
/// 服务端交互之后的返回
/// </summary>
public class PomeloResponse
{
    public PomeloResponse(JsonObject obj)
    {
        // A null reply leaves Code at 0 and IsOk false. IsOk is true only for code 200.
        if (obj == null)
            return;
        if (obj.ContainsKey("code"))
        {
            Code = Convert.ToInt32(obj["code"]);
            IsOk = Code == 200;
        }
        if (obj.ContainsKey("err"))
            Error = Convert.ToString(obj["err"]);
        object data = null;
        if (obj.TryGetValue("data", out data))
            Data = data;
    }

    static Regex UnknowErrorRegex = new Regex(@"[A-z]+");

    #region 属性
    public int Code { get; private set; }
    public bool IsOk { get; private set; }
    public object Data { get; private set; }
    public string Error { get; private set; }
    #endregion

    #region 方法
    public bool isOk()
    {
        return IsOk;
    }

    public int getCode()
    {
        return Code;
    }

    /// <summary>
    /// For code 500, an empty error or one matching the letter pattern is logged and replaced with
    /// a generic message. All other codes return the raw error, which may be null.
    /// </summary>
    public string getErr()
    {
        //未知错误
        if (Code == 500)
        {
            if (string.IsNullOrEmpty(Error) || UnknowErrorRegex.IsMatch(Error))
            {
                Debug.LogWarning("未知错误 ：" + Error);
                return "服务器繁忙，请稍后重试！";
            }
        }

        return Error;
    }

    public JsonObject getData()
    {
        return Data as JsonObject;
    }

    public T getData<T>() where T : class
    {
        return Data as T;
    }

    /// <summary>
    /// Returns an empty list when the payload is not a list. Each element is cast to JsonObject, so
    /// a non-object element throws.
    /// </summary>
    public List<SimpleJson.JsonObject> getList()
    {
        List<SimpleJson.JsonObject> list = new List<JsonObject>();

        List<object> nodeList = getData<List<object>>();
        if(nodeList != null && nodeList.Count > 0)
        {
            nodeList.ForEach((o) =>
            {
                list.Add((SimpleJson.JsonObject)o);
            });
        }

        return list;
    }

    #endregion
}
