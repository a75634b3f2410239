/// <summary>
/// A general's quality and evolution step. GeneralModel.getRate adds evo to N, R or SR, so each base
/// is followed by its steps; (int)rate is the "+n" badge, so N is 0 and Unknow is below it. SS is the last value.
/// </summary>
public enum GeneralRate
{
	Unknow	= -1,
	N		= 0,
	N1		= 1,
	R		= 2,
	R1		= 3,
	SR		= 4,
	SR1		= 5,
	SR2		= 6,
	SS		= 7,
}
