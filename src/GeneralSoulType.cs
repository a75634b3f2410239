/// <summary>
/// The colour of the soul (武魂) a general needs to evolve, cast from the server's "nextType".
/// Unknow (0) means it cannot evolve.
/// </summary>
public enum GeneralSoulType
{
	Unknow	= 0,
	Green	= 1,	// wuhunN
	Blue	= 2,	// wuhunR
	Purple	= 3,	// wuhunS
}
