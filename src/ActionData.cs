/*
 * Holds one queued guide action: its ActionType and priority, set directly or read from the "type"
 * and "priority" keys of a JsonObject through the Model base. Subclasses add their own fields, and
 * IsSame decides whether two actions count as the same.
 */
using SimpleJson;

public class ActionData : Model
{
	public enum ActionType
	{
		Unknow = 0,
		UpGeneral = 1,
		ChangeGeneral = 2,
		EvoGeneral = 3,
		UpgradeGeneral = 4,
		EnlistGeneral = 5,
		WearEquipment = 6,
		ChangeEquipment = 7,
		UpgradeEquipment = 8,
		BuyEquipment = 9,
		BuildCity = 10,
		FreeEnlist = 100,
		ShowPopup = 200,
		TeamLimit = 201,
		PVPFight = 202,
	}

	public ActionType actionType;
	public int priority = 1;
	public object ext;
	public object ext1;

	public ActionData(ActionType atype, int prio = 1)
	{
		actionType = atype;
		priority = prio;
	}

	public ActionData(object data)
		: base(data as JsonObject)
    {
	    Init();
    }

	public ActionData(JsonObject data)
        : base(data)
    {
        Init ();
	}

	private void Init()
	{
		if (this.HasKey("type")) {
			actionType = (ActionType)GetInt("type");
		}
		
		if (this.HasKey("priority")) {
			priority = GetInt("priority");
		}
	}

	/// <summary>
	/// A plain ActionData matches only the very same instance, because data is typed object and ==
	/// compares references.
	/// </summary>
	public virtual bool IsSame(object data)
	{
		if (data is ActionData) {
			return this == data;
		}
		return false;
	}
}
