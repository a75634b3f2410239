/*
 * Popup for choosing how many envelopes from a MyHongBaoModel to put into the clan. Every UIButton
 * under Container/quantity steps count by 1 or 10 up or down, clamped to the range 1..day_left.
 * UpdateCount shows the count, today's quota and the contribution per_add * count. btnPut sends
 * that count to putToClan, and on success subtracts it from model.count and closes.
 */
using SimpleJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class HongBaoQuantityChoose : PopupView
{
    private UILabel lbCount;
    private UILabel lbDesc;
    private UIButton btnPut;

    public MyHongBaoModel model { get; set; }
    protected override string btn_close_path
    {
        get
        {
            return "Container/btnClose";
        }
    }

    /// <summary>
    /// Starts at 1 in Start; after that only OnQuantityBtnClick changes it.
    /// </summary>
    public int count { get; protected set; }

    protected override void Start()
    {
        base.Start();
        this.lbCount = Util.Find<UILabel>(this.cacheTran, "Container/quantity/Label");
        this.lbDesc = Util.Find<UILabel>(this.cacheTran, "Container/Label2");
        this.btnPut = Util.Find<UIButton>(this.cacheTran, "Container/btnPut");
        UIButton[] buttons = this.cacheTran.FindChild("Container/quantity").GetComponentsInChildren<UIButton>();
        foreach (UIButton btn in buttons)
        {
            EventDelegate.Add(btn.onClick, this.OnQuantityBtnClick);
        }
        this.count = 1;
        this.UpdateCount();
        EventDelegate.Add(this.btnPut.onClick, this.putToClan);
    }

    private void OnQuantityBtnClick()
    {
        // UIButton.current identifies the clicked button; names other than btn1 to btn4 leave the
        // step at 0, which still reapplies the clamp.
        UIButton tmpBtn = UIButton.current;
        int count = 0;
        switch (tmpBtn.name)
        {
            case "btn1":
                count = -10;
                break;
            case "btn2":
                count = -1;
                break;
            case "btn3":
                count = 1;
                break;
            case "btn4":
                count = 10;
                break;
        }
        // Max is applied first and Min last, so day_left wins. For example, count 5 with step +10
        // and day_left 12 gives 12, and day_left 0 gives 0 even though the lower bound is 1.
        this.count = Mathf.Min(Mathf.Max((int)(this.count + count), 1), this.model.day_left);
        this.UpdateCount();
    }
    private void putToClan()
    {
        base.StartCoroutine(this.doPutToClan());
    }
    /// <summary>
    /// A failure alerts and leaves the popup open with the same count.
    /// </summary>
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
                this.count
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
        }
        else
        {
            this.model.count -= this.count;
            base.Close(View.AnimatorType.Scale, null, true, 0.2f, 0f);
            MessageBox.alert("发送成功!", 1f, null);
        }
        yield break;
    }

    private void UpdateCount()
    {
        this.lbCount.text = string.Format("{0}", this.count);
        // The contribution is per_add times the chosen count; per_add 3 with count 4 shows 12.
        this.lbDesc.text = string.Format("[673d3d]今日可存入红包:  [-][ab3e3e]{0} / {1}[-]\n[673d3d]可获得军团贡献值:  [-][ab3e3e]{2}[-]", this.model.day_left, this.model.day_max, this.model.per_add * this.count);
    }
}
