/*
 * Holds a general's data parsed from a JSON object on top of the head-image model. Setting grow
 * recalculates grade through GetGrade, and setting country recalculates Country through
 * GetCountry, but only when the value actually changes. The JSON constructor reads its fields and
 * calls the virtual UpdateData to derive rate, then picks the army type. colorName and border are
 * recomputed on each read from grow, name and rate.
 */
using SimpleJson;

public class BaseGeneralModel : BaseHeadImageModel
{
	public string name{ get; protected set; }
	
	public int gid{ get; protected set; }
	
	protected int _grow;
	
	public enum Grade
	{
		Unknow = 0,
		Green,
		Blue,
		Purple
	}
	
	public Grade grade{ get; protected set; }
	
	public SgCountry Country { get; private set; }
	
	protected int _country;
	
	public int country {
		get {
			return _country;
		}
		protected set {
			if (_country != value) {
				_country = value;
				Country = GetCountry(value);
			}
		}
	}
	
	public int grow {
		get {
			return _grow;
		}
		protected set {
			// Because _grow starts at 0, assigning 0 is not a change and grade stays Unknow; any
			// other value goes through GetGrade.
			if (_grow != value) {
				_grow = value;
				grade = GetGrade(value);
			}
		}
	}
	
	public string desc { get; protected set; }
	
	public ArmyTypes armyType;
	
	public int tipo{ get; private set; }
	
	public int zhili{ get; private set; }
	
	public int wuli{ get; private set; }
	
	public GeneralRate rate;
	
	public BaseGeneralModel()
	{	}
	
	/// <summary>
	/// Grow 9 gives Green, 12 gives Blue, and 13 or more gives Purple; Unknow is never returned.
	/// </summary>
	public static Grade GetGrade(int p_grow)
	{
		if (p_grow < 10)
			return Grade.Green;
		if (p_grow < 13)
			return Grade.Blue;
		return Grade.Purple;
	}
	
	public static SgCountry GetCountry(int p_country)
	{
		return (SgCountry)p_country;
	}
	
	public BaseGeneralModel(JsonObject obj) : base(obj)
	{
		name = GetString("name");
		if (obj.ContainsKey("gid"))
			gid = GetInt("gid");
		if (obj.ContainsKey("grow"))
			grow = GetInt("grow");
		// sp_desc takes priority over desc; with neither key, desc stays null.
		if (obj.ContainsKey("sp_desc"))
			desc = GetString("sp_desc");
		else if (obj.ContainsKey("desc"))
			desc = GetString("desc");
		tipo = GetInt("tipo");
		zhili = GetInt("zhili");
		wuli = GetInt("wuli");
		UpdateData(obj);
		
		// gtype is preferred over type; a string value is skipped, so armyType keeps its current
		// value.
		var key = "gtype";
		if (!obj.ContainsKey(key))
			key = "type";
		if (obj.ContainsKey(key))
		{
			var obje = obj[key];
			if (!(obje is string))
				armyType = (ArmyTypes)GetInt(key);
		}
	}
	
	public string colorName
	{
		get {
			return GeneralModel.NameColor(grow, name);
		}
	}
	
	public string border
	{
		get
		{
			return GeneralModel.getBorderSpriteName(grow, rate);
		}
	}
	
	public virtual void UpdateData(JsonObject obj)
	{
		// evo is read only together with kind, and the pair looks up the rate.
		if (obj.ContainsKey("kind"))
		{
			var evo = GetInt("evo");
			rate = GeneralModel.getRate(GetString("kind"), evo);
		}
	}
}
