/*
 * Builds image paths for a picture key read from JSON, with pic preferred over gpic.
 */
using System;


public class BaseHeadImageModel :Model{
	
	public string pic{ get; set; }
	
	public string small_uri {
		get {
			return getPicUri (PicType.Small);
		}
	}
	
	public string png_uri {
		get {
			return getPicUri (PicType.Png);
		}
	}
	
	public string big_uri {
		get {
			return getPicUri (PicType.Big);
		}
	}
	
	/// <summary>
	/// The folder is the lower-cased PicType name, and the extension is png for Png and Up and jpg
	/// otherwise, so pic abc with Small gives small/abc.jpg.
	/// </summary>
	public string getPicUri (PicType type)
	{
		string ext = "jpg";
		switch (type) {
		case PicType.Png:
		case PicType.Up:
			ext = "png";
			break;
		default:
			break;
		}
		
		
		String path = type.ToString ().ToLower ();
		
		return string.Format ("{0}/{1}.{2}", path, pic, ext);
	}
	
	public BaseHeadImageModel (SimpleJson.JsonObject obj) : base (obj)
	{
		if (obj.ContainsKey ("pic"))
		{
			pic = GetString ("pic");
		}
		else if(obj.ContainsKey("gpic"))
		{
			pic = GetString("gpic");
		}
	}
	
	public BaseHeadImageModel () {
	}



}
