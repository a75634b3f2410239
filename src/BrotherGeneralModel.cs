/*
 * Adds sharing data to a general: cnt becomes ShareCount, max_share becomes ShareLimit and invite
 * becomes applyed.
 */
using SimpleJson;

public class BrotherGeneralModel : GeneralModel
{
	public int ShareCount;
	public int ShareLimit;
	public bool applyed;
	
	public BrotherGeneralModel () : base ()
	{	}
	
	public BrotherGeneralModel (JsonObject obj) : base (obj)
	{
		ShareCount = GetInt ("cnt");
		ShareLimit = GetInt ("max_share");
		applyed = GetBool ("invite");

	}
}
