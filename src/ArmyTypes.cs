/// <summary>
/// Army type codes with Unknow as zero; value 1 has no name.
/// </summary>
public enum ArmyTypes
{
	Unknow		= 0,
	PIKE		= 2,
	CAVALRY		= 3,
	ARCHER		= 4,

}
