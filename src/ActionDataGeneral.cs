/*
 * Adds general-related fields read from JSON: gid stays 0 when absent, is_unlock is read when
 * present, and dialog replaces its default line only if the key exists.
 */
using SimpleJson;

public class ActionDataGeneral : ActionData
{
    public int gid;
    public bool isUnlock;
    public string dialog = "主公，进阶武将可以大幅度的提升战斗力，快去看看吧。";

    public ActionDataGeneral(JsonObject data)
        : base(data)
    {
        if (data.ContainsKey("gid"))
        {
            gid = GetInt("gid");
        }

	    if (HasKey ("is_unlock"))
	    {
		    isUnlock = GetBool ("is_unlock");
	    }

	    if (HasKey ("dialog"))
	    {
		    dialog = GetString ("dialog");
	    }
    }
}
