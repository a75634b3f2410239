/*
 * Parses a player's profile from JSON on top of the head-image fields. Most keys are read only
 * when present, so absent ones keep their current values, but vip is read without a presence
 * check. rate is not stored; it is looked up from kind and evo on each read.
 */
using SimpleJson;

public class BasePlayerModel : BaseHeadImageModel{
	
	public int pid{ get; protected set; }
	
	public int clan_id{ get; protected set; }
	
	public string name{ get; protected set; }
	
	public int level{ get; protected set; }
	
	public string note{ get; protected set; }
	
	public string gpic{ get; protected set; }

	public int evo{ get; protected set; }

	public int grow{ get; protected set; }
	
	public string kind{ get; protected set; }
	
	public int power{ get; protected set; }

	/// <summary>
	/// Recomputed on every access, so it follows any later change to kind or evo.
	/// </summary>
	public GeneralRate rate {
		get	{
			return GeneralModel.getRate (kind, evo);
		}
	}
	
	public int vip{ get; protected set; }

	public string place{ get; protected set;}

	public int intFriend{ get; set; }
	
	public BasePlayerModel () {
	}
	
	public BasePlayerModel (JsonObject obj) : base (obj)
	{
		if(obj == null){
			return;
		}
		if (obj.ContainsKey ("pid"))
		{
			pid = GetInt ("pid");
		}
		
		if (obj.ContainsKey ("place"))
		{
			place = GetString ("place");
		}
		
		if (obj.ContainsKey ("friend"))
		{
			intFriend = GetInt ("friend");
		}

		// Falls back to pname when name is absent.
		if (obj.ContainsKey ("name"))
		{
			name = GetString ("name");
		}
		else if(obj.ContainsKey("pname"))
		{
			name = GetString ("pname");
		}
		
		if (obj.ContainsKey ("level"))
		{
			level = GetInt ("level");
		}
		
		if (obj.ContainsKey ("note"))
		{
			note = GetString ("note");
		}
		
		if (obj.ContainsKey ("evo"))
		{
			evo = GetInt ("evo");
		}
		if (obj.ContainsKey ("grow"))
		{
			grow = GetInt ("grow");
		}
		// gpic can also be the picture key in the base constructor; here it is kept as its own
		// field as well.
		if (obj.ContainsKey ("gpic"))
		{
			gpic = GetString ("gpic");
		}
		if (obj.ContainsKey ("kind"))
		{
			kind = GetString ("kind");
		}
		if (obj.ContainsKey ("power"))
		{
			power = GetInt ("power");
		}
		
		if (obj.ContainsKey ("clan_id"))
		{
			clan_id = GetInt ("clan_id");
		}

		vip = GetInt ("vip");
	}
}
