/*
 * Adds count, title and content to a red-packet model and builds a coloured label from type.
 */
using SimpleJson;

public class ClanHongBaoPublishModel : MyHongBaoModel
{	
	public int count{ get; protected set; }
	
	public string title{ get; protected set; }
	
	public string content{ get; protected set; }

	public string typeString{ get; protected set; }

	public ClanHongBaoPublishModel () : base ()
	{	}
	
	public ClanHongBaoPublishModel (JsonObject obj) : base (obj)
	{
		var type = GetInt("type");
		count = GetInt ("cnt");
		title = GetString ("title");
		content = GetString ("content");
		// type 1 picks the first label, and any other value picks the second.
		typeString = type == 1 ? "[40392f]我的[-][ff0000]红包[-]" : "[40392f]军团的[-][ff0000]红包[-]";
	}
}
