/*
 * A popup action. The constructor forces ShowPopup whatever "type" says, keeps ext and ext1 as raw
 * JSON values, and casts an optional ctrlId int to ControllerId.
 */
using UnityEngine;
using SimpleJson;

public class ActionDataPopup : ActionData 
{
	public ControllerId ctrlId = ControllerId.None;

	public ActionDataPopup(JsonObject data) : base (data)
	{
		actionType = ActionType.ShowPopup;

		if (data.ContainsKey ("ext")) {
			ext = data ["ext"];
		}
		
		if (data.ContainsKey ("ext1")) {
			ext1 = data ["ext1"];
		}

		if (data.ContainsKey ("ctrlId")) {
			ctrlId = (ControllerId)((int)data["ctrlId"]);
		}
	}
	
	/// <summary>
	/// Two popups match when their ext values are the same reference.
	/// </summary>
	public override bool IsSame(object data)
	{
		if (data is ActionDataPopup) {
			ActionDataPopup d = (ActionDataPopup)data;
			return this.ext == d.ext;
		}
		return false;
	}
}
