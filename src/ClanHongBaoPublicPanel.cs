/*
 * Popup hosting a ClanHongBaoPublicList with its close button at Container/btnClose; TimingItem
 * replaces it with a ClanHongbaoTimingPanel that carries the chosen model.
 */
using UnityEngine;

public class ClanHongBaoPublicPanel : PopupView
{
    /// <summary>
    /// close button path
    /// </summary>
    override protected string btn_close_path { get { return "Container/btnClose"; } }

    void Awake()
    {
        base.Awake();
        NGUITools.AddMissingComponent<ClanHongBaoPublicList>(this.gameObject);
    }

    public void TimingItem(ClanHongBaoPublishModel item)
    {
        // Closes without animation before the timing panel opens.
        this.Close(AnimatorType.None, null, true);
        ShowHongBaoTimingPanel(item);
    }

    void ShowHongBaoTimingPanel(ClanHongBaoPublishModel item)
    {
        ClanHongbaoTimingPanel pbl = Util.CreateView<ClanHongbaoTimingPanel>(string.Empty);
        pbl.hongbaoModel = item;
    }
}
