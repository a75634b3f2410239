/*
 * One row in the mail list, showing title, content and a relative time. Mails with prizes also get
 * a prize list, a claim button and a claimed mark. Create picks the prize or text-only prefab by
 * prize count and sets mail, which Start reads on the first frame. FetchPrize claims through
 * Player, and SetBtn switches between the claim button and the claimed mark. MailBox calls
 * UpdateTime and SetBtn on each row from outside.
 */
using UnityEngine;
using System;

public class MailItem : View {

	public MailModel mail;
	private UILabel lbTitle;
	private UILabel lbContent;
	private UILabel lbTime;
    private UIButton btn;
    private GameObject getDown;
    private PrizeList prizeList;
    /// <summary>
    /// Set in Start from the prize count; btn and getDown are looked up only when it is true, which
    /// is why SetBtn and FetchPrize return early when it is false.
    /// </summary>
    private bool hasPrize = false;
    MoveSpritePanel spPanel;

	// Use this for initialization
	void Start() {
		if (mail.prizes.Count > 0) hasPrize = true;
		else hasPrize = false;
		lbTitle = FindLabel ("title");
		lbContent = FindLabel ("content");
		lbTime = FindLabel ("time");

		if (hasPrize) {
			btn = Find<UIButton> ("btnGet/btnGet");
			getDown = Find ("btnGet/getDown").gameObject;
		}
		lbTitle.text = mail.title;
		lbContent.text = mail.content;

		if (hasPrize) {
			prizeList = Find<PrizeList> ("PrizeBg/PrizeList");
			prizeList.list = mail.prizes;

            UISprite bg = Find<UISprite>("PrizeBg");
            // Prizes are laid out three per row and x is the row count: 7 prizes give ceil(7/3) =
            // 3 rows, so the bottom anchor is -135 - 2*100 = -335, moving 100 units for each extra
            // row.
            int x = Mathf.CeilToInt((float)mail.prizes.Count / 3f);
            bg.bottomAnchor.absolute = -135 + -1 * (x-1)  * 100;

			EventDelegate.Add (btn.onClick, FetchPrize);
            SetBtn(mail.canFetch);
        }

        UIEventListener.Get(lbContent.gameObject).onClick = OnContentClick;

        UpdateTime();
	}

    void OnContentClick(GameObject go)
    {
        // Takes the link under the last touch point in the label text and opens it; a click on
        // plain text does nothing.
        string url = lbContent.GetUrlAtPosition(UICamera.lastHit.point);
        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }
    }

	public void UpdateTime ()
	{
		if (lbTime != null && mail != null) {
			lbTime.text = Util.DateStringFromNow( mail.time );
		}
	}

	/// <summary>
	/// 提取附件。
	/// </summary>
	void FetchPrize ()
	{
        if (!hasPrize)
        {
            return;
        }

		// The button is hidden and the claimed animation plays before the server replies; on
		// failure SetBtn(true) brings the button back.
		btn.gameObject.SetActive( false );
		MoveSpritePanel.GetDown(getDown.gameObject, 0.2f, 2.5f);

        Player player = Player.instance();
        player.FetchMailPrize(mail.id, delegate(PomeloResponse resp)
		{
            // Stops if this row was destroyed before the reply arrived.
            if (this == null)
            {
                return;
            }

            if (resp.isOk())
            {
                if (player.GetUnread(Player.UnreadMsgType.Mail) <= 1)
                {
                    // Three parents up from the row (Grid, then Scroll View, then Container) is
                    // the mailbox container that holds btnGetAll, which is hidden once at most one
                    // unread mail remains.
                    base.transform.parent.parent.parent.FindChild("btnGetAll").gameObject.SetActive(false);
                }
            }
            else
            {
                MessageBox.alert(String.Format("抱歉，领取失败，请稍候再试。（{0}）", resp.getErr()), 2.0f, null);
                SetBtn(true);
            }
        });
    }
    

    #region test
    /// <summary>
    /// Creates the MoveSpritePanel once, then plays a move animation for every prize icon found
    /// under the prize list.
    /// </summary>
    void PlayMove()
    {
        if (spPanel == null)
        {

            GameObject go1 = NGUITools.AddChild(GameApplication.instance.gameObject, Resources.Load("prefab2/guide/MoveSpritePanel") as GameObject);
            spPanel = go1.GetComponent<MoveSpritePanel>();
        }

        GameObject go = this.gameObject.transform.FindChild("PrizeBg/Panel/PrizeList").gameObject;
        foreach (Transform child in go.transform)
        {
            Transform t = Find("border/icon", child);
            if (t != null)
            {
                GameObject child1 = t.gameObject;
                string spriteName = child1.GetComponent<UISprite>().spriteName;
                MoveSpritePanel.instance.PlayAnimationMove(child1,spriteName);
            }
            
        }
    }
    #endregion
	
	public void SetBtn( bool isEnabled )
	{
        if (!hasPrize)
        {
            return;
        }

        btn.isEnabled = isEnabled;
        UILabel label = FindLabel("Label",btn.transform);
		// Enabled shows the claim button with its caption and spacing and hides the claimed mark;
		// disabled does the reverse.
		if (isEnabled) {
				btn.gameObject.SetActive (true);
				getDown.gameObject.SetActive (false);
				label.text = "领取";
                label.spacingX = 10;
				return;
		}
		btn.gameObject.SetActive (false);
		getDown.gameObject.SetActive (true);
	}
	
	public static MailItem Create( GameObject parent, MailModel model )
    {
		// The prefab is chosen by the same prize-count test that Start uses for hasPrize.
		var childPrefab = UnityEngine.Resources.Load<GameObject>(
			(model.prizes.Count > 0 ? "prefab2/common/MailItem" : "prefab2/common/MailItemTextOnly")
        );
        var childGo = NGUITools.AddChild(parent, childPrefab);
        var item = childGo.GetComponent<MailItem>();
        item.mail = model;
        return item;
    }
	
}
