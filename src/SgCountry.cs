/// <summary>
/// A general's kingdom, cast from the server's country code 0..3. Unknow means no country (no filter in GeneralList).
/// </summary>
public enum SgCountry
{
	Unknow	= -1,
	WEI		= 0,	// 魏
	SU		= 1,	// 蜀
	WU		= 2,	// 吴
	QUN		= 3,	// 群
}
