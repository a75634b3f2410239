/*
 * Adds group fields to a player model; pname and vip are read again into Pname and Vip next to the
 * base name and vip properties.
 */
using SimpleJson;

public class BrotherGroupModel : BasePlayerModel
{	
	public int ClanId;
	public int MemberLimit;
	public int Count;
	public bool Invite;
	public string Pname;
	public int Vip;
	
	public BrotherGroupModel() : base ()
	{	}
	
	public BrotherGroupModel(JsonObject obj) : base (obj)
	{
		ClanId = GetInt("clan_id");
		Count = GetInt("cnt");
		MemberLimit = GetInt("max_men");
		Invite = GetBool("invite");
		Pname = GetString("pname");
		Vip = GetInt("vip");
	}
}
