/*
 * List row for one MyHongBaoModel in the store list, showing content, remaining and total count,
 * today's remaining and maximum quota, and a ticking time-left label. UpdateContent turns the
 * model's lefttime seconds into an absolute UTC end time. ShowInvokeInfo compares that end time
 * with the current time every second, starting after half a second. The give button posts ten
 * envelopes to putToClan and, on success, opens the prize view, shows the quota as used up and
 * disables the button.
 */
using SimpleJson;
using System;
using System.Collections;
using UnityEngine;
public class HongBaoStoreClanItem : ListItem<MyHongBaoModel>
{
    private UIButton btnGive;
    private UILabel lbContent;
    private UILabel lbfree;
    private UILabel lbCount;
    private UILabel lbCountTotal;
    private UILabel left_time;
    /// <summary>
    /// UTC deadline recomputed on every UpdateContent from lefttime, so the countdown restarts from
    /// the model's value at that moment.
    /// </summary>
    private DateTime endTime;

    private void Start()
    {
        Transform tran = base.transform;
        this.lbContent = Util.Find<UILabel>(tran, "LabelContent");
        this.left_time = Util.Find<UILabel>(tran, "Label3/num");
        this.lbCount = Util.Find<UILabel>(tran, "Label1/num");
        this.lbfree = Util.Find<UILabel>(tran, "Label2/num");
        this.lbCountTotal = Util.Find<UILabel>(tran, "LabelNum");
        this.btnGive = Util.Find<UIButton>(tran, "btnGive");
        EventDelegate.Add(this.btnGive.onClick, this.ShowPut);
        this.UpdateContent();
        // The method is invoked by its name as a string, so renaming ShowInvokeInfo stops the
        // timer without a compile error.
        base.InvokeRepeating("ShowInvokeInfo", 0.5f, 1f);
    }
    private void ShowInvokeInfo()
    {
        // Once endTime has passed the span is negative; its rendering is left to
        // Util.ClearTimeSpanToStr.
        string info = Util.ClearTimeSpanToStr((TimeSpan)(this.endTime - DateTime.UtcNow));
        this.left_time.text = info;
    }
    private void ShowPut()
    {
        base.StartCoroutine(doPutToClan());
    }
    private IEnumerator doPutToClan()
    {
        PomeloRequest req = NetworkManager.instance.Request("player.redHandler.putToClan", new JsonObject
        {
            {
                "pur_id",
                this.model.pur_id
            },
            {
                "cnt",
                10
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
        HongbMPrize hbPrize = Util.CreateView<HongbMPrize>(string.Empty);
        hbPrize.prize = this.model.sendPrize;
        hbPrize.type = 2;
        hbPrize.cnt = this.model.per_value * 10;
        // Only the label changes here; the model's day_left and count keep their values.
        this.lbfree.text = string.Format("{0}/{1}", 0, this.model.day_max);
        this.btnGive.isEnabled = false;
        yield break;
    }

    public override void UpdateContent()
    {
        this.lbContent.text = model.content;
        this.lbCount.text = string.Format("{0}/{1}", this.model.count, this.model.count_total);
        this.lbfree.text = string.Format("{0}/{1}", this.model.day_left, this.model.day_max);
        this.lbCountTotal.text = string.Format("x{0}", this.model.count);
        this.lbCountTotal.gameObject.SetActive(false);
        // Giving needs at least one remaining daily slot.
        this.btnGive.isEnabled = this.model.day_left > 0;
        this.endTime = DateTime.UtcNow.AddSeconds((double)Util.GetInt(this.model.lefttime));
    }
}
