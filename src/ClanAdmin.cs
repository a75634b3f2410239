/*
 * Action panel for the clan leader. Open creates it with the clan model. Start shows the dissolve
 * button only when ClanAdmin is 1 and the exit button only when it is 2, and lights the approve
 * button when clan applications are unread. The public methods are button targets that open the
 * apply list, the invite view or the dissolve confirmation, and most of them close this panel.
 */
using UnityEngine;

/**
 * 会长操作面板
 */
public class ClanAdmin: PopupView
{
	ClanModel model;
	

	//---- 会长同意按钮
	Transform tranBtnApprove;
	Transform tranDissolveBtn;
	UIButton btnExit;
	void Start()
	{
		base.Start ();
		tranBtnApprove = cacheTran.FindChild ("Container/approveBtn");
		tranDissolveBtn = cacheTran.FindChild ("Container/dissolveBtn");
		btnExit = Util.Find<UIButton> (cacheTran, "Container/btnExit");
		Player me = Player.instance ();
		tranDissolveBtn.gameObject.SetActive (me.ClanAdmin == 1);
		btnExit.gameObject.SetActive (me.ClanAdmin == 2);
		
		Util.SetLight (tranBtnApprove, me.GetUnread (Player.UnreadMsgType.ClanApply) > 0);
	}

	public void Exit()
	{
		MyClan view = GameObject.FindObjectOfType<MyClan>();
		if (view != null)
		{
			view.ShowExitPanel();
		}
	}

	public static ClanAdmin Open(ClanModel model)
	{
		ClanAdmin view = Util.CreateView<ClanAdmin>();
		view.model = model;
		return view;
	}
	public void CreatApplyList()
	{
        ClanApplyList.Open(model);
        this.Close(AnimatorType.None, null, true, 0.2f);
	}

	public void AddPlayer()
	{
        var view = Util.CreateListView<ClanInvite>();
        view.Show(AnimatorType.None, null, null, 0.2f);
        this.Close(AnimatorType.None, null, true, 0.2f);
	}

	public void DissClan()
	{
		MessageBox.confirm("[78523a]是否解散军团?[-]", DissClanTrue);
	}
	private void DissClanTrue(bool isTrue)
	{
		// Runs only when the confirm dialog reports true.
		if (isTrue)
		{
			NetworkManager.request("player.clanHandler.destroy", new SimpleJson.JsonObject()
			                       {
				{"clan_id", Player.instance().clan_id}
			}, delegate(PomeloResponse cb) {
				// Skips the reply if this panel was destroyed while waiting.
				if (this == null) return;
				if (cb.isOk())
				{
					MessageBox.alert("军团已解散", 1f, null);
					Util.CreateView<ClanPanel>();
					this.Close(AnimatorType.None, null, true, 0.2f);
					// On success a new ClanPanel is created, this panel closes, and the enclosing
					// MyClan object is destroyed. A failed reply changes nothing here.
					Destroy(GetComponentInParent<MyClan>().gameObject);
				}
			});
		}
	}
	public void ClosePanel()
	{
		this.Close(AnimatorType.None, null, true, 0.2f);

	}



}
