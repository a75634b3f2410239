/*
 * Holds one row of a giving ranking read from idx, pname and total; text is not filled from JSON,
 * and is_give starts true.
 */
using SimpleJson;

public class ClanGiveRankingModel : Model
{
	public int ranking {
		get;
		set;
	}
	
	public string name{ get; set; }

	public string text{get; set;}

	public int total {
		get;
		set;
	}

	public bool is_give = true;

	public ClanGiveRankingModel() : base()
	{	
	}
	
	public ClanGiveRankingModel(JsonObject obj) : base(obj)
	{
		ranking = GetInt("idx");
		name = GetString("pname");
		total = GetInt("total");
	}
}
