/*
 * Extends a player model with a clan's invitation data.
 */
using SimpleJson;

public class ClanInvitationModel : BasePlayerModel
{
	public int clan_member_count{ get; protected set; }
	
	public string clan_admin_name{ get; protected set; }
	
	public int red_gift{ get; protected set; }

	public int has_cnt{ get; protected set; }

	public int not_cnt{ get; protected set; }

	public string clan_member_max{ get; protected set; }
	
	public ClanInvitationModel() : base()
	{
		
	}
	
	public ClanInvitationModel(JsonObject obj) : base(obj)
	{
		clan_member_count = GetInt ("mem_cnt");
		
		// When the JSON has no name key, the base name is also filled from pname.
		clan_admin_name = GetString ("pname");
		
		red_gift = GetInt ("red_gift");

		// Overwrites the power value that the base constructor read.
		power = GetInt ("total");

		if (obj.ContainsKey ("has_cnt")) {
			has_cnt = GetInt("has_cnt");
		}

		if (obj.ContainsKey ("not_cnt")) {
			not_cnt = GetInt("not_cnt");
		}
		if (obj.ContainsKey ("max_mem")) {
			// max_mem is kept as a string, unlike the integer counts.
			clan_member_max = GetString("max_mem");
		}
	}
}
