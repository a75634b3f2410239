/*
 * Describes one reward item for display, built either from a server JSON row or from an equipment,
 * bonus, general or prop object already in memory. Each constructor copies only the fields its
 * source has, so unset fields keep their defaults of 0, null or Unknow. The JSON constructor maps
 * the item key through GameItemTools.getItemType and derives pic, generalRate and desc from
 * optional keys.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJson;
using System;

/// <summary>
/// 掉落物
/// </summary>
public class DropItemModel : Model {

    /// <param name="t">类型</param>
    /// <param name="ext">附加带的规则，目前未用上</param>
    public DropItemModel(GameItemType t, object ext = null)
    {
        type = t;
        num = 1;
    }

    public DropItemModel(GameItemType t, int num)
    {
        type = t;
        this.num = num;
    }

    public DropItemModel(EquipmentModel equip)
    {
        // Pieces are tested first because EquipmentPieceModel derives from EquipmentModel. num is
        // not set here and stays 0.
        type = equip is EquipmentPieceModel?GameItemType.EquipPiece: GameItemType.Equip;
        dropName = equip.name;
        eid = equip.eid;
        grow = equip.grow;
        desc = equip.desc;
        pic = equip.smallPic;
    }

    public DropItemModel(BattleFightBonus bonus)
    {
        type = bonus.type;
        num = bonus.num;
        // grow, rate and pic are copied only for general or fragment bonuses; other types keep
        // their defaults.
        if (type == GameItemType.General || type == GameItemType.GeneralFragment)
        {
            grow = bonus.grow;
            generalRate = bonus.rate;
            pic = bonus.pic;
        }
        dropName = bonus.name;
    }



    public DropItemModel(BaseGeneralModel gen)
    {
        type = GameItemType.GeneralFragment;
        dropName = gen.name;
        grow = gen.grow;
        gid = gen.gid;
        pic = gen.pic;
        desc = gen.desc;
    }

    public DropItemModel(PropModel prop)
    {
        // prop_id is used directly as the item type.
        type = prop.prop_id;
        num = prop.count;
        dropName = prop.name;
        if (prop.vip_get != null)
        {
            vip_get = prop.vip_get;
        }
    }

    /// <summary>
    /// 类型
    /// </summary>
    public GameItemType type;
    /// <summary>
    /// 数量
    /// </summary>
    public int num;
    /// <summary>
    /// 成长
    /// </summary>
    public int grow;
    /// <summary>
    /// 神将ID
    /// </summary>
    public int gid;

    public GeneralRate generalRate;

    public List<object> vip_get;

    public string dropName;

    public string pic;

    public int eid;

    public string desc;

    public ArmyTypes armyType;

    public int suite_id;

    public DropItemModel(JsonObject cfg)
        : base(cfg)
    {
        // key wins over type when both exist. In the same way, cnt wins over num below.
        string type_str = "type";
        if (cfg.ContainsKey("key")) { type_str = "key"; }
        if (cfg.ContainsKey(type_str))
        {
            type = GameItemTools.getItemType(Convert.ToString(cfg[type_str]));
        }
        string num_str = "num";
        if (cfg.ContainsKey("cnt")) { num_str = "cnt"; }
        if (cfg.ContainsKey("vip_get")) 
        {
            vip_get = (List<object>)cfg["vip_get"];
        }
        if(cfg.ContainsKey(num_str))
        {
            num = Convert.ToInt32(cfg[num_str]);
        }
        if (cfg.ContainsKey("name"))
        {
            dropName = Convert.ToString(cfg["name"]);
        }
        string picName = string.Empty;
        // pic is checked after gpic, so pic wins when both are given.
        if (cfg.ContainsKey("gpic")) { picName = Util.GetString(cfg["gpic"]); }
        if (cfg.ContainsKey("pic")) { picName = Util.GetString(cfg["pic"]); }
         
        if (!string.IsNullOrEmpty(picName))
        {
            // For equipment, the name becomes a small-icon path: pic 1001 gives
            // equip/small/1001.png, the same form EquipmentModel.smallPic builds. Other types keep
            // the raw name.
            if (type == GameItemType.EquipPiece || type == GameItemType.Equip)
            {
                pic = string.Format("equip/small/{0}.png", picName);
            }
            else { pic = picName; }
        }
        if (cfg.ContainsKey("gtype"))
        {
            armyType = (ArmyTypes)Convert.ToInt32(cfg["gtype"]);
        }
        // sp_desc takes precedence over desc.
        if (cfg.ContainsKey("sp_desc"))
        {
            desc = cfg["sp_desc"].ToString();
        }
        else if(cfg.ContainsKey("desc"))
        {
            desc = cfg["desc"].ToString();
        }
        if (cfg.ContainsKey("grow"))
        {
            grow = Util.GetInt(cfg["grow"]);
        }

        // The rate is resolved only for generals and fragments. kind plus evo (0 when absent) go
        // to GeneralModel.getRate, and without kind the rate is N.
        if (type == GameItemType.General || type == GameItemType.GeneralFragment)
        {
            if (cfg.ContainsKey("kind"))
            {
                int evo = 0;
                if (cfg.ContainsKey("evo"))
                {
                    evo = Convert.ToInt32(cfg["evo"]);
                }
                generalRate = GeneralModel.getRate(Convert.ToString(cfg["kind"]),evo);
            }
            else
            {
                generalRate = GeneralRate.N;
            }
        }
        if(cfg.ContainsKey("gid") )
        {
            gid = GetInt("gid");
        }
        if (cfg.ContainsKey("eid"))
        {
            eid = Util.GetInt(cfg["eid"]);
        }
        // GetInt gives 0 when tid is absent, so a suite_id of 0 means no suite.
        suite_id = GetInt("tid");
    }

    /// <summary>
    /// 是否是英雄
    /// </summary>
    public bool is_general
    {
        get
        {
            return type == GameItemType.General || type == GameItemType.GeneralFragment;
        }
    }

}
