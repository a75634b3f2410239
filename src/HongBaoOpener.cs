/*
 * Popup that shows one MyHongBaoModel and lets the player open it either for free or by paying
 * gems for a multiplied reward. Start wires the buttons, fills the value label chosen by is_grab,
 * and launches getDetail. getDetail fetches the cost and multiplier from the server, and only then
 * reveals the paid-open label and enables the paid button. Both open buttons run doOpen, which
 * sends the request, decrements model.count on success and swaps the unopened container for the
 * opened one showing the prize count. The opened container's confirm button closes the popup and
 * switches to the shop.
 */
using SimpleJson;
using System.Collections;
using UnityEngine;
public class HongBaoOpener : PopupView
{
    /// <summary>
    /// Chooses which label UpdateContent fills; it is read in Start, so callers set it before the
    /// first frame, as QiangHbList.doGrab does.
    /// </summary>
    public bool is_grab;
    /// <summary>
    /// Set to true in doOpen as soon as an open request is sent, before the reply arrives.
    /// </summary>
    public bool isOpen;
    /// <summary>
    /// Holds the server-side cost and multiplier and stays null until getDetail succeeds. The paid
    /// path of doOpen reads detail.cost, which is why btnPur starts disabled.
    /// </summary>
    private MyHongBaoDetail detail;
    private UIButton btnOpen;
    private UIButton btnPur;
    private UIButton btnClose;
    private UIButton btncloseT;
    private UIButton btnOk;
    private Transform container;
    private Transform open_container;
    private UILabel label1;
    private UILabel label2;
    private UILabel label3;
    private UILabel lbCost;
    /// <summary>
    /// Points to the most recently started opener; each new instance overwrites it in Start.
    /// </summary>
    public static HongBaoOpener instance;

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
        HongBaoOpener.instance = this;
        base.Start();
        this.container = this.cacheTran.FindChild("Container");
        this.open_container = this.cacheTran.FindChild("ContainerOpened");
        this.btnOpen = Util.Find<UIButton>(this.cacheTran, "Container/Button_Free");
        this.btnPur = Util.Find<UIButton>(this.cacheTran, "Container/Button_Pur");
        this.btnOk = Util.Find<UIButton>(this.open_container, "btn");
        this.btnClose = Util.Find<UIButton>(this.open_container, "btnClose");
        this.btncloseT = Util.Find<UIButton>(this.open_container, "btnCloseT");
        this.label1 = Util.Find<UILabel>(this.cacheTran, "Container/bg_di/Label");
        this.label2 = Util.Find<UILabel>(this.cacheTran, "Container/bg_di/Label2");
        this.label3 = Util.Find<UILabel>(this.cacheTran, "Container/bg_di/Label3");
        this.lbCost = Util.Find<UILabel>(this.cacheTran, "Container/Label");
        // The cost label is hidden and the paid button disabled until getDetail has filled in
        // detail.
        this.lbCost.gameObject.SetActive(false);
        this.btnPur.isEnabled = false;
        this.UpdateContent();
        EventDelegate.Add(this.btnOpen.onClick, this.OpenHongBao);
        EventDelegate.Add(this.btnPur.onClick, this.OpenPur);
        EventDelegate.Add(this.btnClose.onClick, delegate {
            base.Close(View.AnimatorType.None, null, true, 0.2f, 0f);
        }, true);
        EventDelegate.Add(this.btncloseT.onClick, delegate {
            base.Close(View.AnimatorType.None, null, true, 0.2f, 0f);
        }, true);
        EventDelegate.Add(this.btnOk.onClick, this.ChangeToShop);
        // Detail arrives asynchronously, so until it returns only the free open is usable.
        base.StartCoroutine(this.getDetail());
    }

    /// <summary>
    /// Polls the request once per frame until it is done. On failure it stops silently, leaving the
    /// paid option hidden and disabled. On success it builds MyHongBaoDetail from the data and
    /// writes the cost, the multiplier and per_value * multi into child labels, so per_value 5 with
    /// multi 3 shows 15, then reveals them.
    /// </summary>
    private IEnumerator getDetail()
    {
        PomeloRequest req = NetworkManager.instance.Request("player.redHandler.myGiftInfo", new JsonObject
        {
            { 
                "gift_id",
                this.model.id
            }
        }, null);
        while (!req.IsDone)
        {
            yield return null;
        }
        PomeloResponse resp = req.Response;
        if (!resp.IsOk)
        {
            yield break;
        }
        // _isReady is inherited and is set only on a successful reply.
        this._isReady = true;
        this.detail = new MyHongBaoDetail(resp.getData());
        this.lbCost.text = string.Format("花费{0}元宝豪华开启,即可", this.detail.cost);
        this.Find<UILabel>("Label1", this.lbCost.transform).text = string.Format("[ab3e3e]领取{0}倍奖励[-]", this.detail.multi);
        this.Find<UILabel>("Sprite/num", this.lbCost.transform).text = (this.model.per_value * this.detail.multi).ToString();
        this.lbCost.gameObject.SetActive(true);
        this.btnPur.isEnabled = true;
        yield break;
    }

    private void UpdateContent()
    {
        // Grabbed envelopes fill label2 and the others fill label3; both put model.per_value in
        // their "num" child.
        if (this.is_grab)
        {
            this.Find<UILabel>("num", this.label2.transform).text = this.model.per_value.ToString();
            this.label2.gameObject.SetActive(true);
        }
        else
        {
            this.Find<UILabel>("num", this.label3.transform).text = this.model.per_value.ToString();
            this.label3.gameObject.SetActive(true);
        }
    }

    public void OpenHongBao()
    {
        base.StartCoroutine(this.doOpen(true));
    }
    public void OpenPur()
    {
        base.StartCoroutine(this.doOpen(false));
    }

    /// <summary>
    /// A paid open first compares the Player gem balance with detail.cost and shows the gem tip
    /// instead of sending. Because of short-circuiting, the free path never touches detail. The
    /// route is openMyGift for free and moneyOpen for paid, both keyed by gift_id. On failure the
    /// server error is shown and the unopened view stays.
    /// </summary>
    private IEnumerator doOpen(bool free)
    {
        if ((!free && Player.instance().gem < this.detail.cost))
        {
            MessageBox.GemTips(this.detail.cost);
        }
        else
        {            
            string route = string.Format("player.redHandler.{0}", free? "openMyGift" : "moneyOpen");
            PomeloRequest req = NetworkManager.instance.Request(route,new JsonObject
            {
                { "gift_id", this.model.id }
            }, null);
            isOpen = true;
            while (!req.IsDone)
            {
                yield return null;
            }
            PomeloResponse resp = req.Response;
            if (resp.IsOk)
            {
                // model is a reference shared with whoever assigned it, so that holder sees the
                // decremented count.
                model.count--;
                JsonObject data = resp.getData();
                JsonObject prize = (JsonObject)data["prize"];
                this.container.gameObject.SetActive(false);
                this.open_container.gameObject.SetActive(true);
                UILabel lbResult = Util.Find<UILabel>(this.open_container, "styleCommon/Label");
                lbResult.gameObject.SetActive(true);
                // Formatting with an empty argument array just returns the literal text.
                lbResult.text = free ? string.Format("恭喜您,免费开启红包", new object[] { }) : string.Format("恭喜您,豪华开启红包", new object[] { });
                // The prize count comes from the reply's prize.cnt, not from the locally shown
                // multiplier.
                this.Find<UILabel>("num", lbResult.transform).text = prize["cnt"].ToString();
            }
            else
            {
                MessageBox.alert(resp.getErr(), 1f, null);
            }
        }
        yield break;
    }

    /// <summary>
    /// Performs the same container swap as doOpen's success path, but with caller-supplied text and
    /// without touching the num child.
    /// </summary>
    private void ShowResult(string note)
    {
        this.container.gameObject.SetActive(false);
        this.open_container.gameObject.SetActive(true);
        UILabel label = Util.Find<UILabel>(this.open_container, "styleCommon/Label");
        label.text = note;
    }

    /// <summary>
    /// Order: close this popup, preset Shop_Jiuguan.defaultTab, then switch to the shop controller.
    /// </summary>
    public void ChangeToShop()
    {
        Close(View.AnimatorType.None, null, true, 0.2f, 0f);
        Shop_Jiuguan.defaultTab = 3;
        GameApplication.instance.SetController(ControllerId.Shop, false, true);
    }

    /// <summary>
    /// Extends the base model with cost and multi read from the same JSON; the constructor
    /// overwrites multi's initial value of 1 with whatever GetInt returns.
    /// </summary>
    private class MyHongBaoDetail : MyHongBaoModel
    {
        public int cost;
        public int multi = 1;

        public MyHongBaoDetail(JsonObject obj) : base(obj)
        {
            this.cost = base.GetInt("cost");
            this.multi = base.GetInt("multi");
        }
    }
}
