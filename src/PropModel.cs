/*
 * Describes one inventory prop parsed from a server object. The constructor reads id, name, count
 * and action type unconditionally and note, vip_get and add only when present, so those stay null
 * or 0 otherwise. prop_id is derived from the item id string through GameItemTools, and useable is
 * recomputed from prop_id on each read. A private static helper maps a set of fixed key strings to
 * item types, returning Unknow for any other key.
 */
using System.Collections.Generic;
using SimpleJson;

/// <summary>
/// 道具为一个Model，根据返回的key来确定是哪个道具
/// </summary>
public class PropModel: Model
{
    public string id
    {
        get;
        protected set;
    }

    public GameItemType prop_id
    {
        get;
        protected set;
    }

    public string name
    {
        get;
        protected set;
    }

    public string desc
    {
        get;
        protected set;
    }
	
	/// <summary>
	/// Kept as the raw JSON list; null when the object has no "vip_get" key.
	/// </summary>
	public List<object> vip_get
	{
		get;
		protected set;
	}

    /// <summary>
    /// 道具使用类型
    /// </summary>
    public int action_type
    {
        get;
        protected set;
    }

    public int add
    {
        get;
        protected set;
    }

    /// <summary>
    /// True only for the eight listed pack and box types; every other prop_id, including unknown
    /// ones, is not usable.
    /// </summary>
    public bool useable
    {
        get
        {
            return prop_id == GameItemType.FoodPk
                 || prop_id == GameItemType.GoldPk
                 || prop_id == GameItemType.StockPk
                 || prop_id == GameItemType.BlueGeneralPieceBox
                 || prop_id == GameItemType.PurpleGeneralPieceBox
                 || prop_id == GameItemType.VipDj
                 || prop_id == GameItemType.LanBoxPk
                 || prop_id == GameItemType.ZiBoxPk;
        }
    }

    /// <summary>
    /// Unlike the other properties its setter is public, so code outside the class can change the
    /// held quantity after parsing.
    /// </summary>
    public int count
    {
        get;
        set;
    }

    public PropModel()
    { }

    public PropModel(JsonObject obj) : base(obj)
    {
        id = GetString("item_id");
        // prop_id depends on id, so this must follow the id assignment.
        prop_id = GameItemTools.getItemType(id);
        count = GetInt("cnt");
        name = GetString("name");
        if (obj.ContainsKey("note"))
        {
            desc = GetString("note");
        }
		if(obj.ContainsKey("vip_get"))
		{
			vip_get = (List<object>)obj["vip_get"];
		}

        action_type = GetInt("type");
        if(obj.ContainsKey("add"))
        {
            add = GetInt("add");
        }
    }

    /// <summary>
    /// Switches on exact, case-sensitive keys; for example "genSpRPk" yields BlueGeneralPieceBox,
    /// while anything unlisted yields Unknow.
    /// </summary>
    private static GameItemType GetPropId(string item_key)
    {
        switch(item_key)
        {
            case "goldPk":
                return GameItemType.GoldPk;
            case "stockPk":
                return GameItemType.StockPk;
            case "foodPk":
                return GameItemType.FoodPk;
            case "genSpRPk":
                return GameItemType.BlueGeneralPieceBox;
            case "genSpSPk":
                return GameItemType.PurpleGeneralPieceBox;
            case "wuhunN":
                return GameItemType.SoulGreen;
            case "wuhunR":
                return GameItemType.SoulBlue;
            case "wuhunS":
                return GameItemType.SoulPurple;
            default:
                return GameItemType.Unknow;
        }
    }
}
