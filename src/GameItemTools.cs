/*
 * Maps item types to display data and maps server item keys to GameItemType. The two display
 * lookups read the Defines tables and fall back to a fixed icon or an empty name. getItemType
 * translates the key strings that DropItemModel reads from reward rows.
 */
using UnityEngine;

public static class GameItemTools{

    /// <summary>
    /// Types missing from Defines.itemSpriteNames get the icon_noti sprite.
    /// </summary>
    public static string getItemSpriteName(GameItemType type)
    {
        string name = null;
        if (Defines.itemSpriteNames.TryGetValue(type, out name))
        {
            return name;
        }
        return "icon_noti";
    }

    /// <summary>
    /// Returns the name stored in Defines.item_desc for the type, or an empty string when the type
    /// has no entry.
    /// </summary>
    public static string getChineseSpriteName(GameItemType type)
    {
        GameItemIntroduction item_idesc = new GameItemIntroduction();
        if (Defines.item_desc.TryGetValue(type, out item_idesc))
        {
            return item_idesc.name;
        }
        return string.Empty;
    }

    /// <summary>
    /// Unknown keys log a warning and yield Unknow, so any key without a case here shows up as an
    /// unknown item.
    /// </summary>
    public static GameItemType getItemType(string str_type)
    {
        GameItemType t = GameItemType.Unknow;
        switch(str_type)
        {
            case "general":
                t = GameItemType.General;
                break;
            case "gold":
                t = GameItemType.Gold;
                break;
            // stock maps to Wood, and the wuhun keys ending in N, R and S map to the green, blue
            // and purple souls.
            case "stock":
                t = GameItemType.Wood;
                break;
            case "gem":
                t = GameItemType.Gem;
                break;
            case "fp":
                t = GameItemType.Fp;
                break;
            case "exp":
                t = GameItemType.Exp;
                break;
            case "wuhunN":
                t = GameItemType.SoulGreen;
                break;
            case "wuhunR":
                t = GameItemType.SoulBlue;
                break;
            case "wuhunS":
                t = GameItemType.SoulPurple;
                break;
            case "food":
                t = GameItemType.Food;
                break;
            case "lanBoxPk":
                t = GameItemType.LanBoxPk;
                break;
            case "ziBoxPk":
                t = GameItemType.ZiBoxPk;
                break;
            // genSp is the fragment key, which DropItemModel treats like General for rate and
            // is_general.
            case "genSp":
                t = GameItemType.GeneralFragment;
                break;
            case "genExpPk":
                t = GameItemType.GenExpPk;
                break;
            // gem and gem_blue match the raw keys that EquipmentModel compares in per_sp.
            case "gem_blue":
                t = GameItemType.Gem_Blue;
                break;
            case "gem_zi":
                t = GameItemType.Gem_Zi;
                break;
            // These cases return directly. The result is the same as the break-then-return path
            // the other cases take.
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
            case "rfShop":
                t = GameItemType.SecretShopKey;
                break;
            case "couponPk":
                t = GameItemType.Coupon;
                break;
            case "enlistPk":
                t = GameItemType.EnlistKey;
                break;
            case "redGift":
                t = GameItemType.HongBao;
                break;
            case "eqSp":
                t = GameItemType.EquipPiece;
                break;
            case "equip":
                t = GameItemType.Equip;
                break;
            case "eqStoneN":
                t = GameItemType.EquipStoneN;
                break;
            case "eqStoneR":
                t = GameItemType.EquipStoneR;
                break;
            case "eqStoneS":
                t = GameItemType.EquipStoneS;
                break;
            case "score_cl":
                t = GameItemType.ClanScore;
                break;
            case "chgName":
                t = GameItemType.ChgName;
                break;
            // vip0Pk through vip10Pk all collapse to VipDj, so the VIP level is not kept in the
            // type.
            case "vip0Pk":
            case "vip1Pk":
            case "vip2Pk":
            case "vip3Pk":
            case "vip4Pk":
            case "vip5Pk":
            case "vip6Pk":
            case "vip7Pk":
            case "vip8Pk":
            case "vip9Pk":
            case "vip10Pk":
                t = GameItemType.VipDj;
                break;
            //公会战的积分
            case "cwar_score":
                t = GameItemType.ClanCwar_score;
                break;
            default:
                Util.LogWarning("[GameItemTools] item_type not found:"+str_type);
                break;
        }
        return t; 
    }
}
