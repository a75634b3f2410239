/*
 * Adds brother and sharing fields to a player model; when shareGen is present it is parsed as a
 * nested GeneralModel, otherwise sharedGeneral stays null.
 */
using SimpleJson;

public class BrotherGeneralShareModel : BasePlayerModel
{	
	public int brotherId;
	public bool shared;
	public GeneralModel sharedGeneral;
	public string tips;
	
	public BrotherGeneralShareModel () : base ()
	{	}
	
	public BrotherGeneralShareModel (JsonObject obj) : base (obj)
	{
		brotherId = GetInt("brother");
		shared = GetBool("shared");
		if(obj.ContainsKey("shareGen")){
			sharedGeneral = new GeneralModel(obj["shareGen"] as JsonObject);
		}
		tips = GetString("tips");
	}
}
