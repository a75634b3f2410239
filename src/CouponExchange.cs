/*
 * Parses one exchange item whose payoff is either a cash price or the first entry of its prize
 * list, chosen by the rmb flag.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJson;

/// <summary>
/// 消费卡
/// </summary>
public class CouponExchange : Model{

    public int cost;
    public string name = string.Empty;
    public DropItemModel prize;
    public bool is_rmb;
    public int rmb;
    public int idx;

	public CouponExchange(){}
    public CouponExchange(JsonObject obj):base(obj)
    {
        idx = GetInt("idx");
        cost = GetInt("cost");
        name = GetString("name");
        is_rmb = GetBool("rmb");
        // A nonzero rmb flag means only the rmb amount is read and prize stays null. Otherwise
        // prize comes from the list, and an empty prize list also leaves prize null.
        if(is_rmb)
        {
            rmb = GetInt("rmb");
        }
        else if(obj.ContainsKey("prize"))
        {
            List<object> list = (List<object>)obj["prize"];
            if(list.Count>0)
            {
                prize = new DropItemModel(list[0] as JsonObject);
            }
        }
    }

}
