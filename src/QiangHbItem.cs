/*
 * Row for one HongBaoModel in the clan grab list. Start fills the name and the left/total count,
 * and disables grabbing when the model is not grabable. When left_time is positive, a per-second
 * countdown puts the remaining time into content2 until it reaches zero. It then shows content and
 * enables grabbing unless the envelope is the player's own. The grab button hands this row to the
 * nearest parent QiangHbList.
 */
using SimpleJson;
using System;
using UnityEngine;
public class QiangHbItem : ListItem<HongBaoModel>
{
    private UILabel lbContent;
    private UILabel lbName;
    private UILabel lbCount;
    private UIButton btnGrab;
    private GeneralHead head;
    /// <summary>
    /// Absolute Util.now() time at which the countdown ends.
    /// </summary>
    private int _go_time;

    private void Start()
    {
        Transform tranCur = this.transform;
        this.lbContent = Util.Find<UILabel>(tranCur, "content");
        this.lbName = Util.Find<UILabel>(tranCur, "name");
        this.lbCount = Util.Find<UILabel>(tranCur, "LabelLeftValue");
        this.head = Util.Find<GeneralHead>(tranCur, "GeneralHead");
        this.head.playerModel = this.model;
        this.UpdateContent();
        this.btnGrab = Util.Find<UIButton>(tranCur, "btnGrab");
        EventDelegate.Add(this.btnGrab.onClick, this.GrabHongBao);
        if (!model.grabable)
        {
            this.btnGrab.isEnabled = false;
        }
        if (this.model.left_time > 0)
        {
            this._go_time = Util.now() + this.model.left_time;
            base.InvokeRepeating("UpdateContentText", 0f, 1f);
        }
        else
        {
            this.lbContent.text = this.model.content;
        }
    }
    private void UpdateContent()
    {
        this.lbName.text = this.model.name;
        this.lbCount.text = string.Format("{0} / {1}", this.model.left_count, this.model.count);
    }
    private void UpdateContentText()
    {
        int timeLeft = this._go_time - Util.now();
        if (timeLeft > 0)
        {

            // Replaces the $sendTime placeholder in content2 with the formatted remaining seconds.
            this.lbContent.text = this.parseContent2(timeLeft, this.model.content2);
        }
        else
        {
            base.CancelInvoke("UpdateContentText");
            this.lbContent.text = this.model.content;
            // Own envelopes stay disabled after the countdown; other envelopes are enabled here
            // even if grabable was false at Start.
            if (!this.model.is_my)
            {
                this.btnGrab.isEnabled = true;
            }
        }
    }
    private string parseContent2(int time, string str)
    {
        return str.Replace("$sendTime", Util.TimeSpanToStr(time));
    }
    private void GrabHongBao()
    {
        // Searches up the hierarchy; with no parent list the click does nothing.
        QiangHbList list = NGUITools.FindInParents<QiangHbList>(this.transform);
        if (list != null)
        {
            list.GrabItem(this);
        }
    }
}
