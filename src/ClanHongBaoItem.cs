/// <summary>
/// Row for one HongBaoModel. Start fills the name, the left/total count and the head, and disables
/// the grab button when grabable is false. It then either shows content at once or, when left_time
/// is positive, calls UpdateContentText every second as a countdown. Clicking grab hands this row
/// to the enclosing ClanHongBaoList, and nothing happens if there is none.
/// </summary>
public class ClanHongBaoItem : ListItem<HongBaoModel>
{
    UILabel lbContent;
    UILabel lbName;
    UILabel lbCount;

    UIButton btnGrab;

    GeneralHead head;

    void Start()
    {
        var tra = transform;
        lbContent = Util.Find<UILabel>(tra, "content");
        lbName = Util.Find<UILabel>(tra, "name");
        lbCount = Util.Find<UILabel>(tra, "LabelLeftValue");
        head = Util.Find<GeneralHead>(tra, "GeneralHead");
        head.playerModel = model;
        UpdateContent();

        btnGrab = Util.Find<UIButton>(tra, "btnGrab");
        EventDelegate.Add(btnGrab.onClick, GrabHongBao);
        if (!model.grabable)
        {
            btnGrab.isEnabled = false;
        }

        if (model.left_time > 0)
        {
            // Absolute end time in Util.now units; for example, left_time 90 at now 1000 gives
            // 1090, so a tick at 1030 shows 60 remaining.
            _go_time = Util.now() + model.left_time;
            InvokeRepeating("UpdateContentText", 0, 1);
        }
        else
        {
            lbContent.text = model.content;
        }
    }

    void UpdateContent()
    {
        lbName.text = model.name;
        lbCount.text = string.Format("{0} / {1}", model.left_count, model.count);
    }

    void GrabHongBao()
    {
        var list = NGUITools.FindInParents<ClanHongBaoList>(transform);
        if (list != null)
        {
            list.GrabItem(this);
        }
    }

    int _go_time;

    void UpdateContentText()
    {
        var delta = _go_time - Util.now();
        // At zero or below, the repeating call stops, the final content shows, and grab is enabled
        // unless model.is_my is set.
        if(delta >0){
            lbContent.text = parseContent2(delta, model.content2);
        }
        else{
            CancelInvoke("UpdateContentText");
            lbContent.text = model.content;
            if(!model.is_my){
                btnGrab.isEnabled = true;
            }
        }
    }

    string parseContent2(int time, string str)
    {
        return str.Replace("$sendTime", Util.TimeSpanToStr(time));
    }
}
