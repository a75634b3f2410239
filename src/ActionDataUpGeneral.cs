/// <summary>
/// Parameters for the UpGeneral guide. The JSON constructor always reassigns force and sorter from
/// their keys, but dialog_first and dialog_end change only when their keys exist. The int
/// constructor sets only type and priority.
/// </summary>
public class ActionDataUpGeneral : ActionData
{
	private int upGeneralId;
	public bool force;
	public string dialog_first = "主公，您可以通过上阵更多的武将，提升战斗力。";
	public string dialog_end;
	public string sorter = "战斗力";

	public ActionDataUpGeneral(int up_id, int prio = 1) : base (ActionType.UpGeneral, prio)
	{
	}

	public ActionDataUpGeneral(SimpleJson.JsonObject data) : base (data)
	{
		this.force = GetBool ("force");
		this.sorter = GetString ("sorter");
		if (data.ContainsKey ("dialog_first")) {
			this.dialog_first = GetString ("dialog_first");
		}

		if (data.ContainsKey ("dialog_end")) {
			this.dialog_end = GetString ("dialog_end");
		}
	}
}
