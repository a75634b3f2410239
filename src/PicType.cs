/// <summary>
/// The picture kinds of a head image. BaseHeadImageModel.getPicUri uses the lowercased name as the folder.
/// </summary>
public enum PicType
{
	Small,
	Big,
	Png,
	Up,
}
