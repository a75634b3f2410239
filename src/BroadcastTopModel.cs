/*
 * Extends a chat message with an optional second text, content2, which stays null when the key is
 * absent.
 */
using SimpleJson;

public class BroadcastTopModel : ChatModel
{
	public string content2{ get; protected set; }

	public BroadcastTopModel() : base()
	{	
	}
	
	public BroadcastTopModel(JsonObject obj) : base(obj)
	{
		if (obj.ContainsKey("content2"))
		{
			content2 = GetString("content2");
		}
	}
}
