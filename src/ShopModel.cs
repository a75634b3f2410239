/*
 * Describes one shop item parsed from a server object. Name, id, remaining count, description and
 * type are always read; the "cost" and "get" objects supply currency or reward key and amount, and
 * "cost_ary" and "prize" are kept as raw JSON. The two picture properties derive sprite names from
 * the cost and get keys through GameItemTools on every read.
 */
using System;
using System.Collections.Generic;
using SimpleJson;

/// <summary>
/// 商店模型类其实相当的难搞。
/// </summary>
public class ShopModel : Model
{
    /// <summary>
    /// 商品名称
    /// </summary>
    public string name;
    /// <summary>
    /// The raw "get" object; null when the item has no "get" key.
    /// </summary>
    public SimpleJson.JsonObject jsGet;
    public string desc;
    /// <summary>
    /// Stays 0 and costType null when there is no "cost" object.
    /// </summary>
    public int cost;
    public string costType;

    /// <summary>
    /// 第二种货币类型
    /// </summary>
    public string costType2 = string.Empty;
    
    public int get;
    /// <summary>
    /// 玩家获取的物品类型
    /// </summary>
    public string getType;
    /// <summary>
    /// 这是商品的编号
    /// </summary>
    public string gid;
    /// <summary>
    /// 可以购买的次数
    /// </summary>
    public int left;
    public bool isvip;
    /// <summary>
    /// 连续购买的VIP等级
    /// </summary>
    public int vipLevel;
    // 商品类型
    public string type;

    public string getPic
    {
        get
        {
            // Key string to item type to sprite name, recomputed on each access.
            return GameItemTools.getItemSpriteName(GameItemTools.getItemType(getType));
        }
    }

	public string costPic
    {
        get
        {
            return GameItemTools.getItemSpriteName(GameItemTools.getItemType(costType));
        }
    }

    public List<object> cost_ary;
    public JsonObject prize;

    public ShopModel()
    {
    }

    public ShopModel(JsonObject info): base(info)
    {
        // Keeps the whole source object on the base model's json field.
        json = info;
		name = GetString("name");
		gid = GetString("id");
		left = GetInt("left");
        desc = GetString("desc");
        type = GetString("type");
        // 解析出购买价格
        if(info.ContainsKey("cost"))
        {
            JsonObject costInfo = (JsonObject)info["cost"];
		    // A "cost" object must contain both "key" and "cnt"; only "key2" is optional.
		    costType = costInfo["key"].ToString();
		    cost = Convert.ToInt32(costInfo["cnt"]);
			if(costInfo.ContainsKey("key2"))
            {
                costType2 = costInfo["key2"].ToString();
            }
        }
		
        // 解析出获取的属性
        if(info.ContainsKey("get"))
        {
			jsGet = (JsonObject)info["get"];
		    // Likewise "get" needs both "key" and "cnt".
		    getType = jsGet["key"].ToString();
			get = Convert.ToInt32(jsGet["cnt"]);
		}

        // 获取变动的价格
        if(info.ContainsKey("cost_ary"))
        {
            cost_ary = (List<object>)info["cost_ary"];
        }
        
        if(info.ContainsKey("prize"))
        {
            prize = (JsonObject)info["prize"];
        }
		
		if(info.ContainsKey("vip"))
		{
			// Set on key presence alone, so a "vip" value of 0 still marks the item as VIP.
			isvip = true;
		}
		
		// Read even when isvip is false.
		vipLevel = GetInt("vip");
    }
}
