/*
 * The main panel for the player's own clan. Awake caches the labels and the note-change button and
 * sets the static instance. The Start coroutine queries the clan, builds the ClanModel, shows or
 * hides the admin controls by player.ClanAdmin, fills the labels and wires the buttons that open
 * chat, shop, ranking, HongBao, fights, members, invites and disbanding. Unread counts light the
 * HongBao and apply buttons, first through UpdateUnread and then through the player's
 * onUnreadChange event, which OnDestroy unsubscribes. _isReady is set only after all of this has
 * succeeded.
 */
using SimpleJson;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MyClan : Clan
{
    private static Player.UnreadMsgType[] MainLightTypes = {
        Player.UnreadMsgType.ClanChat,
        Player.UnreadMsgType.ClanApply,
        Player.UnreadMsgType.ClanInvite,
        Player.UnreadMsgType.HongBao,
        Player.UnreadMsgType.HongBaoStore
    };

	public  static MyClan instance;
    private UILabel clanName;
    private UILabel leader;
    private UILabel memberSum;
    private UILabel powers;
    private UILabel Number;
    public UILabel note;
    private GameObject changeBtn;
    private UITexture pic;
    private GameObject changePrefb;
    private UIButton btnChat;
    private UIButton btnShop;
    private Player player;
    private Transform tranBtnHongBao;

    private ChatPanel chat;
    private int nowcount;
    private ClanNoteChange clanNote;
    private ClanInvite invite;

    private static Dictionary<string, int> adl;

    IEnumerator Start()
    {
        base.Start();

        player = Player.instance();

        // backright is shown only when Defines.InReview is false.
        if (!Defines.InReview)
        {
            Find("Container/backright").gameObject.SetActive(true);
        }
        else
        {
            Find("Container/backright").gameObject.SetActive(false);
        }
        Transform tranCnt = transform.FindChild("Container");
        // The loading node stays visible until ShowMyClan hides it after a successful query.
        Find("Container/loading").gameObject.SetActive(true);
        
        btnChat = Util.Find<UIButton>(tranCnt, "btns/talkBtn");
        btnShop = Util.Find<UIButton>(tranCnt, "btns/shopBtn");
        tranBtnHongBao = tranCnt.FindChild("btns/huodongBtn");

        // With InReview the HongBao button is hidden, and FightBtn, shopBtn and rankBtn are moved
        // to x -150, 30 and 210.
        if (Defines.InReview)
        {
            tranBtnHongBao.gameObject.SetActive(false);
            tranCnt.FindChild("btns/FightBtn").localPosition = new Vector3(-150, 0, 0);
            btnShop.transform.localPosition = new Vector3(30, 0, 0);
            tranCnt.FindChild("btns/rankBtn").localPosition = new Vector3(210, 0, 0);
        }
        else
        {
            tranBtnHongBao.gameObject.SetActive(true);
        }

        // Waits frame by frame for the clan query. On error the coroutine ends with the loading
        // node still shown, no buttons wired and _isReady still false.
        PomeloRequest rst = player.QueryClan();
        while (!rst.isDone)
            yield return null;

        PomeloResponse cb = rst.response;
        if (!cb.isOk())
            yield break;
        
        model = new ClanModel(cb.getData());

        // ClanAdmin 1 and 2 both show changeBtn and the admin block, and 2 also hides exitBtn
        // inside it. Any other value hides both.
        if (player.ClanAdmin == 1)
        {
            changeBtn.gameObject.SetActive(true);
            transform.Find("Container/ClanInfo/admin").gameObject.SetActive(true);
        }
        else if (player.ClanAdmin == 2)
        {
            changeBtn.gameObject.SetActive(true);
            transform.Find("Container/ClanInfo/admin").gameObject.SetActive(true);
            transform.Find("Container/ClanInfo/admin/exitBtn").gameObject.SetActive(false);
        }
        else
        {
            changeBtn.gameObject.SetActive(false);
            transform.Find("Container/ClanInfo/admin").gameObject.SetActive(false);
        }
        ShowMyClan();
        
        EventDelegate.Add(btnShop.onClick, OnShopBtnClick);
        EventDelegate.Add(btnChat.onClick, OnTalkBtnClick);
        EventDelegate.Add(Util.Find<UIButton>(tranCnt, "btns/rankBtn").onClick, ShowClanRanking);
        EventDelegate.Add(tranBtnHongBao.GetComponent<UIButton>().onClick, ShowHongbao);
        EventDelegate.Add(Util.Find<UIButton>(tranCnt, "btns/FightBtn").onClick, ShowClanFighting);
        EventDelegate.Add(Util.Find<UIButton>(tranCnt, "btns/xdBtn").onClick, ShowXd);
        EventDelegate.Add(Util.Find<UIButton>(tranCnt, "ClanInfo/members").onClick, ShowMembers);
        EventDelegate.Add(Util.Find<UIButton>(tranCnt, "ClanInfo/admin/ApproveBtn").onClick, CreatApplyList);
        EventDelegate.Add(Util.Find<UIButton>(tranCnt, "ClanInfo/admin/inviteBtn").onClick, OpenInvite);
        EventDelegate.Add(Util.Find<UIButton>(tranCnt, "ClanInfo/admin/exitBtn").onClick, DissClan);

        // UpdateUnread sets the starting lights, the event keeps them current, and OnDestroy
        // removes the handler.
        UpdateUnread();
        player.onUnreadChange += OnUnreadChange;

        this._isReady = true;
    }

    void OnUnreadChange(Player.UnreadMsgType type, int count)
    {
        SetUnread(type, count);
    }

    void SetUnread(Player.UnreadMsgType type, int count)
    {
        Transform tran = null;
        // Only HongBao, HongBaoStore and ClanApply are handled; any other type leaves tran null
        // and changes nothing.
        switch (type)
        {
            // Both HongBao types recompute the combined light instead of using the count that was
            // passed in.
            case Player.UnreadMsgType.HongBao:
            case Player.UnreadMsgType.HongBaoStore:
                UpdateHongBaoUnread();
                break;
            case Player.UnreadMsgType.ClanApply:
                tran = transform.FindChild("Container/ClanInfo/admin/ApproveBtn");
                break;
        }

        if (tran != null)
            Util.SetLight(tran, count > 0);
    }

    void UpdateHongBaoUnread()
    {
        List<Player.UnreadMsgType> types = 
            new List<Player.UnreadMsgType>(){Player.UnreadMsgType.HongBao};
        // HongBaoStore counts only for admins. For example, 2 HongBao and 1 HongBaoStore unread
        // light the button for any player, while 0 and 3 light it only for an admin.
        if (player.ClanAdmin > 0)
            types.Add(Player.UnreadMsgType.HongBaoStore);
        int count = types.Sum((Player.UnreadMsgType t) => player.GetUnread(t));
        Util.SetLight(tranBtnHongBao, count > 0);
    }

    void UpdateManagerBtnUnread()
    {
        // ClanAdmin 0 leaves the ApproveBtn light untouched.
        if (player.ClanAdmin == 0)
            return;
        int count = player.GetUnread(Player.UnreadMsgType.ClanApply);
        Util.SetLight(transform.FindChild("Container/ClanInfo/admin/ApproveBtn"), count > 0);
    }

    void UpdateUnread()
    {
        UpdateHongBaoUnread();
        UpdateManagerBtnUnread();
    }

    void Awake()
    {
        base.Awake();
		// The static instance points at the most recent MyClan to wake.
		instance = this;

        Transform tranCnt = transform;
        clanName = Util.Find<UILabel>(tranCnt, "Container/ClanName");
        note = Util.Find<UILabel>(tranCnt, "Container/ClanName/clanMessage");
        pic = Util.Find<UITexture>(tranCnt, "Container/pic");

        leader = Util.Find<UILabel>(tranCnt, "Container/ClanInfo/leader/name");
        memberSum = Util.Find<UILabel>(tranCnt, "Container/ClanInfo/members/num");
        powers = Util.Find<UILabel>(tranCnt, "Container/ClanInfo/powers/num");
        Number = Util.Find<UILabel>(tranCnt, "Container/ClanInfo/paihang/num");

        changeBtn = tranCnt.Find("Container/ClanName/ChangeMessBtn").gameObject;
        UIEventListener.Get(changeBtn).onClick += OnBtnClick;

        // The note-change prefab is loaded once here and instantiated on the first ChangeMessBtn
        // click.
        changePrefb = Resources.Load("prefab2/Clan/ClanNoteChange") as GameObject;
    }

    private void OnTalkBtnClick()
    {
        // The chat panel is opened once, switched to the clan channel, and reused on later clicks.
        if (chat == null)
        {
            chat = ChatPanel.Open(ChatPanel.Channel.None);
            chat.ChangeChannel(ChatPanel.Channel.Clan);
        }
        chat.Show(View.AnimatorType.None, null, null, 0.2f, 0f);
    }

    private void OnShopBtnClick()
    {
        ClanShop shop = Util.CreateListView<ClanShop>();
    }

	public void CreatApplyList()
    {
        ClanApplyList.Open(this.model);
	}
		
	public void AddPlayer()
    {
        //创建邀请
        Util.CreateListView<ClanInvite>().Show(View.AnimatorType.None, null, null, 0.2f, 0f);
	}

	public void ChangeMemberLength(int idx)
	{
		
		// nowcount changes by idx, and the label shows it clamped to 0..member_limit. For example,
		// with a limit of 30, a count of 29 and idx +2 gives 31, shown as 30 / 30, while nowcount
		// keeps 31.
		nowcount += idx;


		if (nowcount > model.member_limit) {
			memberSum.text = string.Format ("{0} / {1}", model.member_limit, model.member_limit);
		} else if (nowcount <= 0) {
			memberSum.text = string.Format ("0 / {0}", model.member_limit);
		} else {
			memberSum.text = string.Format ("{0} / {1}", nowcount, model.member_limit);
		}
	}

    public void ShowMembers()
    {
        // Does nothing until Start has built the model.
        if (this.model == null)
            return;
        ClanMembers pannel = Util.CreateListView<ClanMembers>();
        pannel.GetComponent<ClanMembersList>().clan = this.model;
    }

    public void ShowXd()
    {
        if (this.model == null)
            return;
        ClanGroupIndexPanel pannel = Util.CreateListView<ClanGroupIndexPanel>();
	}

	public void ShowHongbao()
    {
        ClanHongBaoPanel pannel = Util.CreateView<ClanHongBaoPanel>("");
        
	}

	public void ShowAdmin()
    {
        ClanAdmin.Open(this.model);
	}

	public void DissClan()
    {
		MessageBox.confirm ("[78523a]是否解散军团?[-]", DissClanTrue);
	}

	private void DissClanTrue(bool isTrue)
    {
		// The destroy request with the player's clan_id is sent only after the player confirms.
		if (isTrue) {
			NetworkManager.request ("player.clanHandler.destroy", new JsonObject () {
				{ "clan_id", Player.instance ().clan_id }
			}, (PomeloResponse cb) => {

				// The callback may arrive after this panel was destroyed, and Unity's overloaded
				// == makes this check return early in that case.
				if (this == null)
					return;
                // On success a ClanPanel is created and this panel closes; any failure shows a
                // fixed alert.
                if (cb.isOk())
                {
                    MessageBox.alert("军团已解散", 1);
                    Util.CreateView<ClanPanel>("");
                    Close(View.AnimatorType.None, null, true, 0.2f, 0f);
                }
                else
                {
                    MessageBox.alert("异常", 1);
                }
			});
		}
	}

	public void ShowExitPanel()
    {
		Debug.LogError ("exit");
		MessageBox.confirm("[78523a]是否退出军团?[-]" , BtnExit);
	}

	private void BtnExit(bool isExit)
    {
		if (isExit) {
			// Sends quit with no parameters. On success, as with disbanding, a ClanPanel replaces
			// this panel.
			NetworkManager.request ("player.clanHandler.quit", (PomeloResponse obj) => {

				if (this == null)
					return;
				if (obj.isOk ()) {
                    Util.CreateView<ClanPanel>("");
                    Close(View.AnimatorType.None, null, true, 0.2f, 0f);
				} else {
					MessageBox.alert ("异常", 1);
				}
			});
		}
	}


	private void ShowMyClan()
    {
        Find("Container/loading").gameObject.SetActive(false);
		clanName.text = model.name;

		// An empty desc keeps whatever text the note label already had.
		if (!string.IsNullOrEmpty(model.desc))
        {
			note.text = model.desc;
		}
		// nowcount starts from the server's member_count, and after that only ChangeMemberLength
		// changes it.
		nowcount = model.member_count;
		leader.text = model.president.name;
		memberSum.text = string.Format("{0} / {1}", model.member_count, model.member_limit);
        powers.text = model.power.ToString();
		Number.text = model.ranking.ToString();
		
		// The texture arrives through a callback. The this check skips it if the panel is gone,
		// and with InReview a loaded texture hides the pic object.
		GeneralTextureManager.getTexture("45_2", "png", false, delegate(Texture2D texture) {
            if (this == null)
                return;
			if (texture != null && Defines.InReview) {
				pic.gameObject.SetActive(false);
			}
			pic.mainTexture = texture;
		});
	}

	public void OpenInvite()
    {
        //创建邀请
        if (this.invite == null)
            this.invite = Util.CreateListView<ClanInvite>();
        this.invite.Show(View.AnimatorType.None, null, null, 0.2f, 0f);
	}

    public void ShowClanRanking()
    {
        Util.CreateView<ClanRanking>("");
	}
    public void ShowClanFighting()
    {
        Util.CreateView<ClanFight>("");
	}

	private void OnBtnClick(GameObject s)
    {
		// Only ChangeMessBtn is handled, and the note popup is created once and given the current
		// note text.
		switch (s.name)
        {
			case "ChangeMessBtn":
			if (clanNote == null)
            {
				GameObject go = NGUITools.AddChild(gameObject, changePrefb);
				clanNote = go.GetComponent<ClanNoteChange>();
				clanNote.Notes = note.text;
                clanNote.Show(View.AnimatorType.Scale, null, null, 0.2f, 0f);
			}
			break;
			default:
			break;
		}
	}

    public void OpenFuli()
    {
        // OpenFuli and CloseFuli only toggle the HaochuTkuang node.
        Find("Container/HaochuTkuang").gameObject.SetActive(true);
    }

    public void CloseFuli()
    {
        Find("Container/HaochuTkuang").gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        base.OnDestroy();
        // player stays null if Start never ran, so there is nothing to unsubscribe then.
        if (this.player != null)
            this.player.onUnreadChange -= this.OnUnreadChange;

    }
}
