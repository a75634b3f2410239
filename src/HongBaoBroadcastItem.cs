/*
 * A list row that shows a broadcast's content text. Its apply button closes all popups and may
 * open a ClanPanel.
 */
using UnityEngine;
using SimpleJson;

public class HongBaoBroadcastItem : ListItem<HongBaoBroadcastModel> {
    
    private UILabel lbContent;
    private UIButton btn;
    private ClanPanel clanpanel;

    void Start()
    {
        Transform node = this.transform;
        this.lbContent = Util.Find<UILabel>(node, "inputer/Label");
        this.btn = Util.Find<UIButton>(node, "ApplyBtn");
        EventDelegate.Add(this.btn.onClick, this.OnApplyBtn);
        this.UpdateContent();
    }

    void UpdateContent()
    {
        this.lbContent.text = this.model.content;
    }

    private void OnApplyBtn()
    {
        PopupView.CloseAll();
        // Opens the panel only when clan_id is 0 and this row has not already created one.
        if (Player.instance().clan_id == 0 && clanpanel==null)
        {
            clanpanel = Util.CreateView<ClanPanel>("");     
        }
    }

    public void SetApplyed()
    {
        // Disables the button and changes its label text, and nothing here turns it back on.
        this.btn.isEnabled = false;
        Util.Find<UILabel>(this.btn.transform, "Label").text = "已申请";
    }
}
