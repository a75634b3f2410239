/*
 * Mail list popup. Open creates or reuses one instance, and Start requests the list from the
 * server. OnMailListLoaded turns each JSON entry into a MailModel and a MailItem row in a UITable.
 * The claim-all button is active only when some mail can be fetched; FetchAll claims everything
 * through Player and then switches every row to its claimed state. A repeating call refreshes the
 * rows' relative time labels every 30 seconds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MailBox : PopupView
{
    private List<MailModel> maillist = new List<MailModel>();
    private List<MailItem> mailItems = new List<MailItem>();

    private GameObject goGrid;
    private UITable grid;
    private UIScrollView scrollView;
    private UIButton btnClose;
    private UIButton btnGetAll;
    /// <summary>
    /// Open creates this on first use and reuses it afterwards; once the component is destroyed,
    /// Unity's overloaded null check makes the next Open create a new one.
    /// </summary>
    public static MailBox instance;

	void Start() 
    {
        goGrid = Find("Container/Scroll View/Grid").gameObject;
        grid = goGrid.GetComponent<UITable>();
        scrollView = Find<UIScrollView>("Container/Scroll View");
        btnClose = Find<UIButton>("Container/btnClose");
        // Each time the table lays out its rows, the scroll view is reset so the list starts from
        // the beginning.
        grid.onReposition = OnGridRepositioned;

        btnGetAll = Find<UIButton>("Container/btnGetAll");

        EventDelegate.Add(btnClose.onClick, () => { Close(View.AnimatorType.Scale, null, true, 0.2f, 0); });
        EventDelegate.Add(btnGetAll.onClick, FetchAll);

        // Kept disabled until the list arrives, so no claim is sent before the server reports a
        // fetchable mail.
        btnGetAll.isEnabled = false;
        LoadMailList();
		// First call comes 30 seconds after Start, then one every 30 seconds.
		InvokeRepeating("UpdateTime", 30, 30);
    }

	private void UpdateTime()
	{
		mailItems.ForEach( (MailItem item) => {
			item.UpdateTime();
		});
	}

    private void OnGridRepositioned()
	{
		scrollView.ResetPosition();
	}

    void LoadMailList()
    {
        NetworkManager.instance.Request("player.msgHandler.list",OnMailListLoaded);
    }

	void OnMailListLoaded (PomeloResponse resp)
    {
        // The reply can arrive after the popup was destroyed; Unity's overloaded equality then
        // reports null and the handler stops.
        if (this == null)
        {
            return;
        }

        maillist.Clear();
		List<SimpleJson.JsonObject> MailList = resp.getList ();
		MailList.ForEach ((SimpleJson.JsonObject json) => {
			maillist.Add(new MailModel(json));
		});
		ShowMailList ();
	}

	void ShowMailList()
	{
        bool canFetchAll = false;
        if (maillist.Count > 0)
        {
            this.Find("Container/bg/emptySprite").gameObject.SetActive(false);
            maillist.ForEach((MailModel mail) =>
            {
                MailItem item = MailItem.Create(goGrid, mail);
				if (mail.canFetch)
                {
                    canFetchAll = true;
                }

                mailItems.Add(item);
            });
            if (canFetchAll)
            {
                btnGetAll.isEnabled = true;
            }
            else
            {
                btnGetAll.gameObject.SetActive(false);
            }
            grid.repositionNow = true;
        }
        else
        {
            Find("Container/bg/emptySprite").gameObject.SetActive(true);
            Find("Container/btnGetAll").gameObject.SetActive(false);
        }

        // This check has the final word on the button: it is active exactly when at least one mail
        // has canFetch, whatever the branches above did.
        if (canFetchAll)
        {
            Find("Container/btnGetAll").gameObject.SetActive(true);
        }
        else
        {
            Find("Container/btnGetAll").gameObject.SetActive(false);
        }
	}

    void FetchAll()
    {
        // Disabled at once so a second click cannot send another claim while one is pending.
        btnGetAll.isEnabled = false;
        Player player = Player.instance();
        player.FetchAllMailPrize((PomeloResponse resp) =>
        {
            if(!resp.isOk())
            {
                MessageBox.alert(String.Format("抱歉，发生错误，请稍候再试。（{0}）", resp.getErr()),1.0f, null);
            }
            else
            {
                // SetBtn(false) returns early for rows without prizes, so only prize rows change.
                mailItems.ForEach(delegate(MailItem item)
                {
                    item.SetBtn(false);
                });
                MessageBox.alert("领取成功！", 1.0f, null);
            }
        });
    }

    static public MailBox Open()
    {
        if (instance == null)
        {
            var childPrefab = Resources.Load<GameObject>("prefab2/common/MailBox");

            GameObject parent = GameApplication.instance.gameObject;
            var newChild = NGUITools.AddChild(parent, childPrefab);

            instance = newChild.AddComponent<MailBox>();
        }

        instance.Show(View.AnimatorType.None, null, null, 0.2f, 0);

        return instance;
    }
}
