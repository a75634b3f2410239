/*
 * A row for a ClanHongBaoPublishModel that shows count, type name, content and a day counter, with
 * a timing button and a give button. Each button hands the model or the row to the nearest
 * ClanHongBaoPublicPanel or ClanHongBaoPublicList up the hierarchy, and that parent does the work.
 */
using UnityEngine;
using SimpleJson;

public class HongBaoPublishItem : ListItem<ClanHongBaoPublishModel> {
    
    private UILabel lbCount;
    private UILabel lbName;
    private UILabel lbContent;
    private UILabel txt_day_send;
    private UIButton btnTiming;
    private UIButton btnGive;

    void Start()
    {
        Transform node = this.transform;
        this.lbCount = Util.Find<UILabel>(node, "LabelNum");
        this.lbName = Util.Find<UILabel>(node, "LabelName");
        this.lbContent = Util.Find<UILabel>(node, "LabelContent");
        this.txt_day_send = Util.Find<UILabel>(node, "txt_day_send");
        this.btnTiming = Util.Find<UIButton>(node, "btnTiming");
        this.btnGive = Util.Find<UIButton>(node, "btnGive");
        this.UpdateContent();
        EventDelegate.Add(this.btnTiming.onClick, this.timingHandler);
        EventDelegate.Add(this.btnGive.onClick, this.Publish);
    }

    void UpdateContent()
    {
        this.lbCount.text = string.Format("x{0}", this.model.count);
        this.lbName.text = this.model.typeString;
        this.lbContent.text = this.model.content;
        // ToSend entries show day_left/day_max, and other types show count/count; for example, a
        // count of 3 gives 3/3.
        if(this.model.type == MyHongBaoModel.Type.ToSend){
        	this.txt_day_send.text = string.Format("[78523a]{0}/{1}[-]", this.model.day_left, this.model.day_max);
        }else{
        	this.txt_day_send.text = string.Format("[78523a]{0}/{1}[-]", model.count, model.count);
        }
        // Give is enabled for an id above 0, or for a pur_id above 0 with days left. For example,
        // id 0, pur_id 5 and day_left 0 disable give while timing stays enabled.
        this.btnGive.isEnabled = this.model.id > 0 || (this.model.pur_id > 0 && this.model.day_left > 0);
        this.btnTiming.isEnabled = this.model.id >0 || this.model.pur_id > 0;
    }
    
    private void timingHandler()
    {
        ClanHongBaoPublicPanel pannel = NGUITools.FindInParents<ClanHongBaoPublicPanel>(this.transform);
        // Without such a parent the click does nothing.
        if (pannel != null)
            pannel.TimingItem(this.model);
    }

    private void Publish()
    {
        ClanHongBaoPublicList list = NGUITools.FindInParents<ClanHongBaoPublicList>(this.transform);
        if (list != null)
            list.PublishItem(this);
    }
}
