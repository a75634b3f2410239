/*
 * Groups a suit's equipment rows with its bonus rows. Both the list and add keys are required, and
 * each element is parsed by EquipmentModel or its nested Effect.
 */
using UnityEngine;
using SimpleJson;
using System.Collections.Generic;

/// <summary>
/// 武器套装
/// </summary>
public class EquipmentSuitModel : Model {

    public List<EquipmentModel> list = new List<EquipmentModel>();

    public List<EquipmentModel.Effect> effects = new List<EquipmentModel.Effect>();

    public EquipmentSuitModel() { }
    public EquipmentSuitModel(JsonObject obj) : base(obj)
    {
            Util.JsonArrayToList(obj["list"]).ForEach(d => list.Add(new EquipmentModel(d)));
            Util.JsonArrayToList(obj["add"]).ForEach(d => effects.Add(new EquipmentModel.Effect(d)));
    }

    /// <summary>
    /// 拥有的件数
    /// </summary>
    public int Count
    {
        // Counts only owned items. For example, owning 3 of 5 items gives Count 3 and ItemCount 5.
        get
        {
            return list.FindAll(eq => eq.is_have).Count;
        }
    }

    /// <summary>
    /// 总项数
    /// </summary>
    public int ItemCount
    {
        get
        {
            return list.Count;
        }
    }
}
