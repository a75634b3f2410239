/*
 * Popup shown either after a purchase (is_pur) or for an owned MyHongBaoModel, offering to put ten
 * envelopes into the player's clan or to publish them. Start decides what the two buttons do: a
 * purchaser with no clan gets create-clan and join-clan actions, and every other case gets
 * PutToClan and PublishNow. UpdateContent writes text for those cases and adds the model's
 * sendPrize items to the receive grid. Both server actions post to putToClan. On success they open
 * a HongbMPrize view with the prize list and per_value * 10, subtract 10 from model.count and
 * close.
 */
using SimpleJson;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;
public class HongBaoPublisher : PopupView
{
    private UILabel lbTitle;
    private UILabel lbDesc;
    private UILabel lbDesc2;
    private Player player;
    private UIButton btn1;
    private UIButton btn2;
    private UIGrid getGrid;
    private MyClan myclan;
    private ClanPanel clanpanel;
    public string pur_desc = string.Empty;

    /// <summary>
    /// Selects the purchase wording and, together with clan_id &lt;= 0, the clan-joining button
    /// actions; it must be set before Start.
    /// </summary>
    public bool is_pur;
    public MyHongBaoModel model { get; set; }
    protected override string btn_close_path
    {
        get
        {
            return "Container/btnClose";
        }
    }

    protected override void Start()
    {
        this.player = Player.instance();
        base.Start();
        this.lbTitle = Util.Find<UILabel>(this.cacheTran, "Container/bg_di/Label");
        this.lbDesc = Util.Find<UILabel>(this.cacheTran, "Container/bg_di/Label2");
        this.lbDesc2 = Util.Find<UILabel>(this.cacheTran, "Container/Label");
        this.btn1 = Util.Find<UIButton>(this.cacheTran, "Container/btnPutClan");
        this.btn2 = Util.Find<UIButton>(this.cacheTran, "Container/btnGiveFriend");
        this.getGrid = Util.Find<UIGrid>(this.cacheTran, "Container/bg_di/Receive/Grid");
        // Only a purchaser without a clan is redirected to clan actions. A non-purchase opening
        // always gets the put and publish actions, even with no clan, in which case PutToClan
        // shows an alert.
        if (is_pur && this.player.clan_id <= 0)
        {
            EventDelegate.Add(this.btn1.onClick, this.GotoCreateClan);
            EventDelegate.Add(this.btn2.onClick, this.GotoClan);
            Util.Find<UILabel>(this.btn1.transform, "Label").text = "创建军团";
            Util.Find<UILabel>(this.btn2.transform, "Label").text = "加入军团";
        }
        else
        {
            EventDelegate.Add(this.btn1.onClick, this.PutToClan);
            EventDelegate.Add(this.btn2.onClick, this.PublishNow);
        }
        this.UpdateContent();
    }

    private void UpdateContent()
    {
        if (this.is_pur)
        {
            this.lbTitle.text = "恭喜您充值成功！";
            this.lbDesc.text = "发红包，与大家一起分享吧！";
            // This test is the complement of the one in Start, so the text matches the buttons
            // chosen there.
            if (this.player.clan_id > 0)
            {
                this.lbDesc2.text = "[673d3d]您可以选择放入军团或直接发放. 一次发10个红包.[-]";
            }
            else
            {
                this.lbDesc2.text = "[673d3d]加入军团后，才可以发放红包，立即创建或加入吧！[-]";
            }
        }
        else
        {
            // The non-purchase path leaves lbTitle unchanged and describes the good and its total
            // count.
            this.lbDesc.text = string.Format("购买{0}获得{1}个红包", this.model.good_desc, this.model.count_total);
            this.lbDesc2.text = "[673d3d]您可以选择放入军团或直接发放. 一次发10个红包.[-]";
        }
        // Each sendPrize entry becomes a DropItem child of the grid at depth 5; Reposition
        // afterwards lays them out.
        this.model.sendPrize.ForEach(delegate (JsonObject pItem) {
            DropItemModel model = new DropItemModel(pItem);
            DropItem item = DropItem.Create(this.getGrid.gameObject, model, new Vector2(), new Vector2());
            item.depth = 5;
        });
        this.getGrid.Reposition();
    }
    /// <summary>
    /// Closes this popup, then opens the clan panel only when clan_id is 0 and no panel has been
    /// opened from here yet.
    /// </summary>
    private void GotoClan()
    {
        base.Close(View.AnimatorType.None, null, true, 0.2f, 0f);
        if ((this.player.clan_id == 0) && (this.clanpanel == null))
        {
            this.clanpanel = Util.CreateView<ClanPanel>(string.Empty);
        }
    }

    /// <summary>
    /// Works like GotoClan but first presets ClanPanel.tab_on_start to Create before creating the
    /// view.
    /// </summary>
    private void GotoCreateClan()
    {
        base.Close(View.AnimatorType.None, null, true, 0.2f, 0f);
        if ((this.player.clan_id == 0) && (this.clanpanel == null))
        {
            ClanPanel.tab_on_start = ClanPanel.TabId.Create;
            this.clanpanel = Util.CreateView<ClanPanel>(string.Empty);
        }
    }

    /// <summary>
    /// Both buttons are disabled before the clan check, so they stay disabled after the no-clan
    /// alert as well as while the request runs.
    /// </summary>
    private void PutToClan()
    {
        this.btn1.isEnabled = false;
        this.btn2.isEnabled = false;
        if (this.player.clan_id == 0)
        {
            MessageBox.alert("您还没有加入军团!", 1f, null);
        }
        else
        {
            base.StartCoroutine(this.doPutToClan());
        }
    }
    /// <summary>
    /// Sends pur_id with cnt 10; on failure it only alerts, and the buttons stay disabled. On
    /// success it shows HongbMPrize with type 2 and cnt per_value * 10 (per_value 8 gives 80),
    /// deducts 10 from the shared model count and closes.
    /// </summary>
    private IEnumerator doPutToClan()
    {
        PomeloRequest req = NetworkManager.instance.Request("player.redHandler.putToClan", new JsonObject { { "pur_id", this.model.pur_id }, { "cnt", 10 } }, null);
        while (!req.IsDone)
        {
            yield return null;
        }
        if (!req.Response.IsOk)
        {
            MessageBox.alert(req.Response.getErr(), 1f, null);
        }
        else
        {
            HongbMPrize hbPrize = Util.CreateView<HongbMPrize>(string.Empty);
            hbPrize.prize = this.model.sendPrize;
            hbPrize.type = 2;
            hbPrize.cnt = this.model.per_value * 10;
            this.model.count -= 10;
            base.Close(View.AnimatorType.None, null, true, 0.2f, 0f);
        }
    }

    private void PublishNow()
    {
        base.StartCoroutine(this.doPublish());
    }

    /// <summary>
    /// Uses the same route as doPutToClan but sends type 1 instead of cnt, and the prize view gets
    /// type 1. Here the count is deducted before the prize view is created.
    /// </summary>
    private IEnumerator doPublish()
    {
        this.btn1.isEnabled = false;
        this.btn2.isEnabled = false;
        PomeloRequest req = NetworkManager.instance.Request("player.redHandler.putToClan", new JsonObject
        {
            {
                "pur_id",
                this.model.pur_id
            },
            {
                "type",
                1
            }
        }, null);
        while (!req.IsDone)
        {
            yield return null;
        }
        PomeloResponse resp = req.Response;
        if (!resp.IsOk)
        {
            MessageBox.alert(resp.getErr(), 1f, null);
            yield break;
        }
        this.model.count -= 10;
        HongbMPrize hbPrize = Util.CreateView<HongbMPrize>(string.Empty);
        hbPrize.prize = this.model.sendPrize;
        hbPrize.type = 1;
        hbPrize.cnt = this.model.per_value * 10;
        base.Close(View.AnimatorType.None, null, true, 0.2f, 0f);
        yield break;
    }
}
