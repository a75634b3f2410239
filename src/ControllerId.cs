/// <summary>
/// Controller identifiers numbered from Welcome at 0, with None set to -1.
/// </summary>
public enum ControllerId
{
	None = -1, 
	Welcome = 0, 	
	CityHome = 1, 	
	Fb = 2, 	
	Activity = 3, 	
	Fight = 4, 	
	Rank = 5, 	 	
	clan = 6,
	Shop = 7,
	Team = 8,
	Bag = 9,
}
