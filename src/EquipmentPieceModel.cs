/*
 * Extends equipment with a piece count and a merge threshold, read from the same row after every
 * equipment field is parsed.
 */
using UnityEngine;
using SimpleJson;

/// <summary>
/// 装备碎片
/// </summary>
public class EquipmentPieceModel : EquipmentModel {

    public string itemId;//可以装备ID

    public int Count;//碎片个数

    public int MixCount;//碎片开合成数

	public EquipmentPieceModel(){}

    public EquipmentPieceModel(JsonObject obj) : base(obj)
    {
        itemId = GetString("item_id");
        Count = GetInt("cnt");
        MixCount = GetInt("mline");
    }

}
