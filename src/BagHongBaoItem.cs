/*
 * Shows one red-envelope entry in the bag list and counts down to its expiry. Start caches the
 * child widgets, wires the button, finds the enclosing BagHongBaoList and calls UpdateContent,
 * which sets endTime from the model's lefttime. ShowInvoke then runs every second: it updates the
 * countdown label and destroys the row once the time is up. Clicking the button opens either a
 * publishing view or an opening view, depending on the model type.
 */
using UnityEngine;

public class BagHongBaoItem : ListItem<MyHongBaoModel> {
	
	private UIButton btn;
	private UILabel lbName;
	private UILabel lbDesc;
	private UILabel lbCount;
    private UILabel lbTime;
    /// <summary>
    /// UTC moment the entry expires. UpdateContent sets it from the model's remaining seconds, and
    /// ShowInvoke compares it with the current UTC time on each tick.
    /// </summary>
    private System.DateTime endTime;
    private BagHongBaoList hbList;

	void Start() {
		Transform cacheTran = transform;

		btn = Util.Find<UIButton>(cacheTran, "btn");
		lbName = Util.Find<UILabel>(cacheTran, "ItemName");
		lbDesc = Util.Find<UILabel>(cacheTran, "itemDesc");
		lbCount = Util.Find<UILabel>(cacheTran, "NumLabel");
        lbTime = Util.Find<UILabel>(cacheTran, "lefttime");
		
		EventDelegate.Add(btn.onClick, OnBtnClick);

        // The row must sit under a BagHongBaoList for this lookup to succeed; UpdateContent needs
        // hbList when the count is zero.
        hbList = NGUITools.FindInParents<BagHongBaoList>(cacheTran);

		UpdateContent();

        // The first tick comes after half a second, then one per second until the object is
        // destroyed.
        InvokeRepeating("ShowInvoke", 0.5f, 1.0f);
	}


    void ShowInvoke()
    {
        // Whole seconds left, truncated toward zero; for example, 0.8 seconds remaining gives 0,
        // which counts as expired.
        int time = (int)(endTime - System.DateTime.UtcNow).TotalSeconds;

        if (time <= 0)
        {
            // The parent is captured before Destroy so its grid can still be told to re-lay out
            // the remaining rows.
            GameObject gb = gameObject.transform.parent.gameObject;
            Destroy(gameObject);
            gb.GetComponent<UIGrid>().repositionNow = true;
            return;
        }
        string s = Util.ClearTimeSpanToStr(endTime - System.DateTime.UtcNow);
        lbTime.text=string.Format("{0}后过期", s);

    }

	public override void UpdateContent() {
        // An entry with no count left is handed to the list for removal, and none of its fields
        // are filled.
        if (model.count <= 0) {
            hbList.RemoveItem(this, true);
            return;
        }
        // For example, a lefttime of 3600 puts endTime one hour after this call.
        endTime = System.DateTime.UtcNow.AddSeconds(Util.GetInt(model.lefttime));
        lbTime.gameObject.SetActive(true);
		UILabel lbLabel = Util.Find<UILabel>(btn.transform, "Label");

        if (model.type == MyHongBaoModel.Type.ToSend)
        {
            lbLabel.text = "发放";
            lbName.text = "待发红包";
            lbDesc.text = string.Format("[78523a]购买{0}获得的红包", model.good_desc);
            // An unsent envelope with day_left at zero gets a disabled button.
            if (model.day_left == 0)
            {
                btn.isEnabled = false;
            }
        }
        else
        {
            lbLabel.text = "打开";
            lbName.text = "红包";
            lbDesc.text = string.Format("{0}", model.content);
        }
        
		lbCount.text = string.Format("{0}", model.count);
	}

	private void OnBtnClick() {
		OpenHongBao();
	}

	public void OpenHongBao() {
        if (model.type == MyHongBaoModel.Type.ToSend) {
            Util.CreateView<HongBaoPublisher>(string.Empty).model = model;
        } else {
            Util.CreateView<HongBaoOpener>(string.Empty).model = model;
        }
	}
}
