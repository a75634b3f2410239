/*
 * Wraps a raw command list: element 0 is read as the type, and the indexer still exposes every
 * element including it.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 团战Cmd数据
/// </summary>
public class ClanWarCmd
{
    public ClanWarCmd(List<object> param)
    {
        type = Util.GetInt(param[0]);
        data = param;
    }
    public int type;
    protected List<Object> data = new List<object>();
    public object this[int index]
    {
        get { return data[index]; }
    }
}
