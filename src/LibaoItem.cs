using System.Collections.Generic;

/// <summary>
/// One gift pack shown in the gift-code panel: its picture URL and the items it holds.
/// </summary>
public class LibaoItem
{
    public string pic;
    public List<DropItemModel> models = new List<DropItemModel>();
}
