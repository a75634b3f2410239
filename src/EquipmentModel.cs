/*
 * Holds one equipment item. The constructor copies stats, per-level growth and upgrade materials
 * from a server row, and the properties derive the tier, colors and icon paths from grow and pic.
 * GetGrowLevel maps grow to a Green, Blue or Purple tier, and that tier picks the text colors and
 * border sprites. LevelUp applies growth locally and bumps Version. The nested Effect holds the
 * suit bonuses that EquipmentSuitModel builds.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJson;
using System;

/// <summary>
/// 装备
/// </summary>
public class EquipmentModel : Model {

    //装备ID
    public int eid;
    //物品的阶
    public int grow;
    //物品的级
    public int level;
    //名称
    public string name;
    //图标
    public string pic;
    //类型
    public Kind kind;

    public string gname;//武器大类型

    public string desc;

    public int suit_id;

    public int atk;
    public int hp;
    public int bra;
    /// <summary>
    /// 成长属性
    /// </summary>
    public int atk_grow;
    public int hp_grow;
    public int bra_grow;


    public int costGem;
    public int costBlue;

    /// <summary>
    /// 是否已达到最高级，未服务器已经计算，客户端没有读取等级上限
    /// </summary>
    public bool isMaxLevel;

    public bool is_have; //主要用于BOSS活动，BOSS活动中的是玩家已经获得的，

    public bool isAdvance;
    public List<JsonObject> needAdvance = new List<JsonObject>();
    public string lessKey = string.Empty;

    public EquipmentModel() { }

    public EquipmentModel(JsonObject obj) : base(obj)
    {
        eid = GetInt("eid");
        grow = GetInt("grow");
        level =GetInt("level");
        name = GetString("name");
        pic = GetString("pic");
        kind = GetKind(GetString("kind"));
        gname = GetString("gname");

        atk = GetInt("atk");
        hp = GetInt("hp");
        bra = GetInt("bra");
        
        atk_grow = GetInt("atk_add");
        hp_grow = GetInt("hp_add");
        bra_grow = GetInt("bra_add");

        if (obj.ContainsKey("sp_desc"))
        {
            desc = GetString("sp_desc");
        }
        else
        {
            desc = GetString("desc");
        }
        // These flags are read differently: state is true for any nonzero value, while can_up and
        // is_max count only when they are exactly 1.
        is_have = GetBool("state");
        suit_id = GetInt("tid");
        isAdvance = GetInt("can_up") == 1 ? true : false;
        isMaxLevel = GetInt("is_max") == 1;

        //进阶材料
        if (obj.ContainsKey("cost_ary"))
        {
            List<object> list = (List<object>)obj["cost_ary"];

            // Every material row is kept in needAdvance. lessKey records the key of the first row
            // whose cur is below cnt. For example, rows of cur 3/cnt 5 and then cur 0/cnt 2 set
            // lessKey to the first row's key.
            foreach (var itemObj in list)
            {
                JsonObject cost = (JsonObject)itemObj;
                int needLeft = Convert.ToInt32(cost["cur"]) - Convert.ToInt32(cost["cnt"]);
                if (needLeft < 0 && string.IsNullOrEmpty(lessKey))
                {
                    lessKey = cost["key"].ToString();
                }
                needAdvance.Add(cost);
            }
        }

        //进阶消耗
        if(obj.ContainsKey("per_sp"))
        {
            // key picks which cost field gets cnt, and when key2 is present the other field gets
            // the same cnt value. Any other key sets neither, so both stay 0.
            JsonObject cost = (JsonObject)obj["per_sp"];
            if (cost["key"].ToString() == "gem")
            {
                costGem = Convert.ToInt32(cost["cnt"]);
                if (cost.ContainsKey("key2"))//需要多消耗一个
                {
                    costBlue = Convert.ToInt32(cost["cnt"]);
                }
            }
            else if(cost["key"].ToString()=="gem_blue")
            {
                costBlue = Convert.ToInt32(cost["cnt"]);
                if (cost.ContainsKey("key2"))//需要多消耗一个
                {
                    costGem = Convert.ToInt32(cost["cnt"]);
                }
            }
        }
    }

    #region Model Properety
    /// <summary>
    /// Recomputed from grow on every read.
    /// </summary>
    public Grow grow_level { get { return GetGrowLevel(grow); } }

    //是否有套装
    public bool hasSuite { get { return suit_id > 0; } }

    public string color
    {
        get
        {
            switch(grow_level)
            {
                case Grow.Green: return "green";
                case Grow.Blue: return "blue";
                case Grow.Purple: return "purple";
                default:return string.Empty;
            }
        }
    }
    #endregion

    /// <summary>
    /// 装备升级
    /// </summary>
    /// <param name="up_level"></param>
    public bool LevelUp(int up_level = 1)
    {
        // LevelUp never changes isMaxLevel, so only the flag that came from the server can stop
        // it.
        if (isMaxLevel)
        {
            return false;
        }

        // Each level adds one growth step. For example, atk 100 with atk_grow 12 and up_level 2
        // gives atk 124 and raises level by 2. Version is raised so that holders can tell the
        // model changed.
        atk += atk_grow * up_level;
        bra += bra_grow * up_level;
        hp += hp_grow * up_level;
        level += up_level;
        Version++;
        return true;
    }


    /// <summary>
    /// 获取装备成长类型
    /// </summary>
    /// <param name="p_grow"></param>
    /// <returns></returns>
    public static Grow GetGrowLevel(int p_grow)
    {
        // Grow up to 10 is Green, 11 to 15 is Blue, and 16 or more is Purple. Negative values also
        // fall into Green.
        if(p_grow<11)
        {
            return Grow.Green;
        }
        else if(p_grow<16)
        {
            return Grow.Blue;
        }
        return Grow.Purple;
    }

    /// <summary>
    /// 获取装备边框图片
    /// </summary>
    /// <param name="p_grow"></param>
    /// <returns></returns>
    public static string GetBorderSpriteName(int p_grow)
    {
        return GetBorderSpriteName(GetGrowLevel(p_grow));
    }

    public static string GetBorderSpriteName(Grow g)
    {
        // Green and any other value share the green border.
        switch (g)
        {
            case Grow.Purple:
                return "outbox_equip_purple";
            case Grow.Blue:
                return "outbox_equip_blue";
            default:
                return "outbox_equip_green";
        }
    }

    /// <summary>
    /// Returns name wrapped in color-tag markup, for example [0070cf]name[-] for a Blue item.
    /// </summary>
    public string NameColor
    {
        get
        {
            string color = string.Empty;
            switch (grow_level)
            {
                case Grow.Green:
                    color = "186f09";
                    break;
                case Grow.Blue:
                    color = "0070cf";
                    break;
                case Grow.Purple:
                    color = "ab1dca";
                    break;
            }

            return string.Format("[{0}]{1}[-]", color, name);
        }
    }

    /// <summary>
    /// selectItemPanle for equipmentPieceItem
    /// </summary>
    public string NameColor2
    {
        // Same format and tiers as NameColor, but with a second set of hex colors.
        get
        {
            string color = string.Empty;
            switch (grow_level)
            {
                case Grow.Green:
                    color = "5be100";
                    break;
                case Grow.Blue:
                    color = "00ccff";
                    break;
                case Grow.Purple:
                    color = "e672ff";
                    break;
            }

            return string.Format("[{0}]{1}[-]", color, name);
        }
    }

    /// <summary>
    /// Gives the stats after one level. For example, atk 100 with atk_grow 12 gives 112. isMaxLevel
    /// is not checked.
    /// </summary>
    public int nextAtk
    {
        get { return atk + atk_grow; }
    }

    public int nextHp
    {
        get { return hp + hp_grow; }
    }

    public int nextBra
    {
        get { return bra + bra_grow; }
    }

    /// <summary>
    /// Both paths are built from pic. For example, pic a1 gives equip/small/a1.png and
    /// equip/big/a1.png.
    /// </summary>
    public string smallPic { get { return "equip/small/" + pic + ".png"; } }
    public string bigPic { get { return "equip/big/" + pic + ".png"; } }

    public string borderSmallSpriteName
    {
        get
        {
            return GetBorderSpriteName(grow_level);
        }
    }

    /// <summary>
    /// A stat key and its _add growth key map to the same display name. Unknown keys give an empty
    /// string.
    /// </summary>
    public string getTypeChineseName(string type)
    {
        string ct = string.Empty;
        switch (type)
        {
            case "atk":
            case "atk_add":
                ct = "武力";
                break;
            case "bra":
            case "bra_add":
                ct = "智力";
                break;
            case "hp":
            case "hp_add":
                ct = "统帅";
                break;
        }
        return ct;
    }

    /// <summary>
    /// wq and wp both map to Weapon. Unmatched codes, including an empty string, give Unknow.
    /// </summary>
    public static Kind GetKind(string str_kind)
    {
        switch(str_kind)
        {
            case "wq":
            case "wp":
                return Kind.Weapon;
            case "hj":
                return Kind.Armor;
            case "tk":
                return Kind.Helmet;
            case "hw":
                return Kind.Wrist;
            case "bw":
                return Kind.Treasure;
            case "zq":
                return Kind.Mount;
            default:
                return Kind.Unknow;
        }
    }

    public enum Kind
    {
        Unknow,
        Weapon,
        Armor,
        Helmet,
        Wrist,
        Treasure,
        Mount,
    }

    public enum Grow
    {
        Green,Blue,Purple
    }

    /// <summary>
    /// 套装加成
    /// </summary>
    public class Effect : Model
    {
        /// <summary>
        /// 统帅
        /// </summary>
        public int hp;

        public int atk;

        public int bra;

        public int count;

        public Effect(){}

        /// <summary>
        /// A null row leaves every field at 0.
        /// </summary>
        public Effect(JsonObject obj) :base(obj)
        {
            if (obj == null) { return; }
            hp = GetInt("hp");
            atk = GetInt("atk");
            bra = GetInt("bra");
            count = GetInt("cnt");
        }

        /// <summary>
        /// The parameter order is hp, bra, atk, which differs from the field order atk, hp, bra.
        /// </summary>
        public Effect(int hp, int bra, int atk)
        {
            this.hp = hp;
            this.bra = bra;
            this.atk = atk;
        }

        /// <summary>
        /// Adds hp, atk and bra into this instance. count is left unchanged, so summing several
        /// tiers keeps this effect's own count.
        /// </summary>
        public void Add(Effect ef)
        {
            hp += ef.hp;
            atk += ef.atk;
            bra += ef.bra;
        }
    }
}
