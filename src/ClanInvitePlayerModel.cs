/*
 * Adds no fields; both constructors only run the player model's parsing.
 */
using SimpleJson;

public class ClanInvitePlayerModel : BasePlayerModel
{
	
	public ClanInvitePlayerModel() : base()
	{	
	}
	
	public ClanInvitePlayerModel(JsonObject obj) : base(obj)
	{
	}
}
