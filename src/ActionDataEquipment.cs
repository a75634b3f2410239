/*
 * Action data that also reads an optional equipment id from key "eid".
 */
using SimpleJson;

public class ActionDataEquipment : ActionData
{
    public int equipId;

    public ActionDataEquipment(JsonObject data):base(data)
    {
        if (data.ContainsKey("eid"))
            equipId = GetInt("eid");
    }
}
