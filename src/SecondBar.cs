using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bottom button bar for ranking, clan war, clan and red envelopes; the children named "0" to "3"
/// also carry the red unread dots.
/// </summary>
public class SecondBar : View
{
    private Transform mTran;
    private UIWidget mWidget;
    private UIGrid mGrid;
	private Transform btnContainer;
	private Player player;
	private ClanFight fight;
	private ClanHongbao hb_noclan;        //接收普通红包
	private ClanHongBaoPanel hb_hclan;    //抢红包
    private ClanPanel clanPanel;
    private MyClan myclan;
    private RankIndex rkIndex;

	void Start()
	{
		player = Player.instance ();
		player.onChange += OnPlayerChange;
        OnInit();
    }
	
	private void OnInit()
	{
		mTran = this.transform;
		mWidget = GetComponent<UIWidget>();
		mGrid = mTran.FindChild("buttons").GetComponent<UIGrid>();

		foreach(Transform t in mGrid.transform)
        {
            // Buttons start hidden and appear in OnRepositioned, after cell widths have been set,
            // so they never show at the old layout.
            t.gameObject.SetActive(false);
            UIButton btn = t.GetComponent<UIButton>();
            EventDelegate.Add(btn.onClick, OnBtnClicked);
        }

		btnContainer = mGrid.transform;
		
        mWidget.onChange += OnWidgetChange;
        mGrid.onReposition += OnRepositioned;

        setUnread(Player.UnreadMsgType.War, player.GetUnread(Player.UnreadMsgType.War));
		UpdateClanUnread ();
    }

    private void OnBtnClicked()
    {
        GameObject btn = UIButton.current.gameObject;
        switch (btn.name)
        {
            case "0":      //场景按钮 跳场景
                if (rkIndex == null)
                {
                    rkIndex = Util.CreateView<RankIndex>("");
                }
                break;
            case "1":       //公会战
				if (Player.instance().clan_id == 0)
				{
					UnityEngine.GameObject asset = Resources.Load("prefab2/Clan/NoClanFight")as GameObject;
					GameObject p = NGUITools.AddChild(GameApplication.instance.gameObject, asset);
				}
				else {
					if (fight == null)
					{
						fight = Util.CreateView<ClanFight>();
					}
				}
                break;
            case "2":      //公会创建或者进入不同的界面
				if (Player.instance().clan_id == 0)
				{
					if (clanPanel == null) 
                    {
                        clanPanel = Util.CreateView<ClanPanel>("");
                    }
				}
				else {
					if (myclan == null)
					{
						myclan = Util.CreateView<MyClan>("");
					}
				}
                break;
            case "3":
				if (Player.instance().clan_id == 0)
				{
					if (hb_noclan == null)
					{
						hb_noclan = Util.CreateView<ClanHongbao>("prefab2/Clan/Hongbao");
					}
				}
				else {
					if (hb_hclan == null) 
					{
						hb_hclan = Util.CreateView<ClanHongBaoPanel>("");
					}
				}
                break;
        }
    }

	//红点接取键值
	void OnPlayerChange(string key, object val){
		switch (key)
		{
			case "unread":
				// The value for "unread" must be a boxed KeyValuePair of type and count, otherwise
				// the cast throws.
				var arr = (KeyValuePair<Player.UnreadMsgType, int>)val;
				switch (arr.Key)
				{
					// These four types feed combined dots, so one change means recounting all of
					// them.
					case Player.UnreadMsgType.HongBao:
					case Player.UnreadMsgType.HongBaoStore:
					case Player.UnreadMsgType.ClanInvite:
					case Player.UnreadMsgType.ClanApply:
						UpdateClanUnread();
						break;
					default:
						setUnread(arr.Key, arr.Value);
						break;
				}
				break;
			case "mainMission":
				var mm = val as MissionModel;
				if (mm != null)
				{
					setUnread(Player.UnreadMsgType.MainMission, mm.isCompleted ? 1 : 0);
				}
				break;
		}
	}

	//红点统一调
	private void UpdateClanUnread(){

		// The clan button's dot sums applications, invites and both envelope counts.
		setUnread (Player.UnreadMsgType.ClanApply, player.GetUnread(Player.UnreadMsgType.ClanApply) + 
			player.GetUnread(Player.UnreadMsgType.ClanInvite) + player.GetUnread(Player.UnreadMsgType.HongBao) +
			player.GetUnread(Player.UnreadMsgType.HongBaoStore));

		// The envelope button's own dot is updated only for clan members; others keep its last
		// state.
		if (player.clan_id != 0)
		{
			setUnread(Player.UnreadMsgType.HongBao, player.GetUnread(Player.UnreadMsgType.HongBao) + 
				player.GetUnread(Player.UnreadMsgType.HongBaoStore));
		}
	}

	//判断红点显示对象
	private void setUnread(Player.UnreadMsgType type, int count)
	{
		Transform trans = null;
		// Types not listed here, including MainMission, have no dot on this bar and are ignored.
		switch (type)
		{
			case Player.UnreadMsgType.ClanApply:
				trans = Find("2", btnContainer);
				break;
			case Player.UnreadMsgType.HongBao: //红包
				trans = Find("3", btnContainer);
				break;
			case Player.UnreadMsgType.War: //公会战
				trans = Find("0", btnContainer);
				break;
		}
		
		if (trans != null)
		{
			setUnreadDisplay(trans, count > 0);
		}
	}

	private void setUnreadDisplay(Transform tran, bool showed) {
        tran.FindChild("light").gameObject.SetActive(showed);
	}
    private void OnWidgetChange()
    {
        Reposition();
    }

    private void OnRepositioned()
    {
        int cellWidth = (int)mGrid.cellWidth;
        BoxCollider col = null;
        UIWidget w = null;
        Vector3 scale = Vector3.zero;

        // 显示所有按钮
        foreach (Transform t in mGrid.transform)
        {
            // In review mode the envelope button stays hidden every time the grid repositions.
            if (Defines.InReview && t.name == "3")
            {
                t.gameObject.SetActive(false);
            }
            else
            {
                t.gameObject.SetActive(true);
            }

            w = t.GetComponent<UIWidget>();
            // A button wider than its cell gets its collider cropped to the cell width so taps
            // don't land on the neighbouring button.
            if (w.width > cellWidth)
            {
                col = t.GetComponent<BoxCollider>();
                scale = col.size;

                if (scale.x > cellWidth)
                {
                    scale.x = cellWidth;
                    col.size = scale;
                }
            }
        }
    }

    private void Reposition()
    {
        int childCount = mGrid.transform.childCount;
        if (childCount <= 0) return;

        int width = mWidget.width;
        // Cells split the widget width evenly, e.g. 640 wide with 4 buttons gives 160 each; hidden
        // children still count.
        int cellWidth = Mathf.FloorToInt((float)width / (float)childCount);

        mGrid.cellWidth = cellWidth;
        mGrid.enabled = true;
    }


	void OnDestroy(){
		// Unsubscribing keeps the long-lived Player from calling into a destroyed bar.
		Player.instance ().onChange -= OnPlayerChange;
	}

}
