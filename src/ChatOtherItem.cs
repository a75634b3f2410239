/*
 * Draws one chat message and handles its action button. Start picks the hongbaoItem, myItem or
 * otherItem child by message kind and sender and fills in the text. For red or fight messages it
 * labels and skins the button by actionType; other messages get a head whose click opens a private
 * chat target and a detail view. A click goes through AskForPublishHongbao, which opens panels,
 * sends an invite, or runs doGrab to poll a gift request and open a HongBaoOpener. Several actions
 * first close the ChatPanel, which must be among the item's parents.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;

public class ChatOtherItem : ListItem<ChatModel>
{
    /// <summary>
    /// Maps request kinds to server routes; DoInvitation looks up its route here.
    /// </summary>
    private Dictionary<ChatModel.NetRequestType, string> netPath;
    /// <summary>
    /// True by default; when false, Start shows the sender name without the channel color prefix.
    /// Start is the only reader, so the flag must be set before Start runs.
    /// </summary>
    public bool groupColor;
    private int btn_type;
    private UIButton btn;
    private UILabel btnLabel;
    private ClanPanel clanPanel;
    public ChatOtherItem()
    {
        Dictionary<ChatModel.NetRequestType, string> dict = new Dictionary<ChatModel.NetRequestType, string>();
        dict.Add(ChatModel.NetRequestType.Ask, "player.clanHandler.ask");
        dict.Add(ChatModel.NetRequestType.invite, "player.clanHandler.invite");
        dict.Add(ChatModel.NetRequestType.ClanGiftGet, "player.redHandler.clanGiftGet");
        this.netPath = dict;
        this.groupColor = true;
    }
    private void Start()
    {
        Transform transform = base.transform;
        string str = string.Empty;
        // Red and fight messages come before the own-message check, so the player's own red packet
        // still uses the hongbaoItem layout.
        if (this.model.IsRed() || this.model.IsFight())
        {
            str = "hongbaoItem";
        }
        else if (this.IsMy())
        {
            str = "myItem";
        }
        else
        {
            str = "otherItem";
        }
        Transform item = transform.FindChild(str);
        item.gameObject.SetActive(true);
        UISprite contentBg;
        UILabel contentLabel;
        Player player = Player.instance();
        if (player.isClanAdmin && this.model.clan_id == 0)
        {
            this.btn_type = 1;
        }
        else if (this.model.clan_id > 0 && player.clan_id == 0)
        {
            this.btn_type = 2;
        }
        if (this.model.IsRed() || this.model.IsFight())
        {
            contentBg = Util.Find<UISprite>(transform, str + "/content/bg");
            contentLabel = Util.Find<UILabel>(transform, str + "/content/Label");
            // [6b583d] is an NGUI color tag that colors the text after it.
            contentLabel.text = "[6b583d]" + this.model.FormatContent("d0461b");
            this.btn = Util.Find<UIButton>(base.transform, str + "/btn");
            this.btnLabel = Util.Find<UILabel>(base.transform, str + "/btn/Label");
            // One handler serves every action type; it reads actionType again on each click
            // instead of fixing it here.
            EventDelegate.Add(this.btn.onClick, AskForPublishHongbao);
            // Action types outside these cases leave the prefab's label text and sprites as they
            // are.
            switch (this.model.actionType)
            {
                case ChatModel.ActionType.ApplyGet:
                    {
                        this.btnLabel.text = "我要入会";
                        this.btnLabel.spacingX = 8;
                        this.btn.normalSprite = "btn_06";
                        this.btn.disabledSprite = "btn_06_disable";
                        break;
                    }
                case ChatModel.ActionType.DoGift:
                    {
                        this.btnLabel.text = "抢红包";
                        this.btnLabel.spacingX = 8;
                        this.btn.normalSprite = "btn_06";
                        this.btn.disabledSprite = "btn_06_disable";
                        break;
                    }
                case ChatModel.ActionType.Invitation:
                    {
                        this.btnLabel.text = "拉他入会";
                        this.btnLabel.spacingX = 8;
                        this.btn.normalSprite = "btn_06";
                        this.btn.disabledSprite = "btn_06_disable";
                        break;
                    }
                case ChatModel.ActionType.MyPlay:
                    {
                        // The label depends on whether the player sent the message, and this case
                        // uses a different sprite pair from the others.
                        if (this.model.IsMy())
                        {
                            this.btnLabel.text = "继续发";
                        }
                        else
                        {
                            this.btnLabel.text = "我也要发";
                        }
                        this.btnLabel.spacingX = 8;
                        this.btn.normalSprite = "btn_05_over";
                        this.btn.disabledSprite = "btn_05_disable";
                        break;
                    }
                case ChatModel.ActionType.Pay:
                    {
                        if (this.model.IsMy())
                        {
                            this.btnLabel.text = "继续充值";
                        }
                        else
                        {
                            this.btnLabel.text = "我要充值";
                        }
                        this.btnLabel.spacingX = 8;
                        this.btn.normalSprite = "btn_06";
                        this.btn.disabledSprite = "btn_06_disable";
                        break;
                    }
                case ChatModel.ActionType.AddClan:
                    {
                        this.btnLabel.text = "加入军团";
                        this.btnLabel.spacingX = 8;
                        this.btn.normalSprite = "btn_06";
                        this.btn.disabledSprite = "btn_06_disable";
                        break;
                    }
                case ChatModel.ActionType.belongRed:
                    {
                        this.btnLabel.text = "我还要抢";
                        this.btnLabel.spacingX = 8;
                        this.btn.normalSprite = "btn_06";
                        this.btn.disabledSprite = "btn_06_disable";
                        break;
                    }
                case ChatModel.ActionType.GoRankIndex:
                    {
                        this.btnLabel.text = "我还要打";
                        this.btnLabel.spacingX = 8;
                        this.btn.normalSprite = "btn_06";
                        this.btn.disabledSprite = "btn_06_disable";
                        break;
                    }
            }
        }
        else
        {
            GeneralHead generalHead = Util.Find<GeneralHead>(transform, str + "/GeneralHead");
            generalHead.playerModel = this.model;
            UILabel infoLabel = Util.Find<UILabel>(transform, str + "/info/Label");
            infoLabel.text = (this.groupColor ? (this.model.GetChannelColorText() + this.model.name) : ("" + this.model.name));
            contentLabel = Util.Find<UILabel>(transform, str + "/content/Label");
            contentBg = Util.Find<UISprite>(transform, str + "/content/bg");
            contentLabel.text = "[6b583d]" + this.model.content;
            // The head click is wired only for other players' messages, so clicking the player's
            // own head does nothing.
            if (!this.IsMy())
            {
                UIEventListener.Get(generalHead.gameObject).onClick += new UIEventListener.VoidDelegate(this.OnHeadClick);
            }
        }
        string wrapped;
        // Wrap lays the text out as the label would; if it fits on one line, the label shrinks to
        // its natural size instead of keeping its set width.
        contentLabel.Wrap(contentLabel.text, out wrapped);
        string[] lines = wrapped.Split(new char[]
        {
            '\n'
        });
        if (lines.Length == 1)
        {
            contentLabel.AssumeNaturalSize();
        }
        // The background is the label plus 40 on each axis, so a 200 by 30 label gets a 240 by 70
        // background.
        contentBg.SetDimensions(contentLabel.width + 40, contentLabel.height + 40);
    }
    /// <summary>
    /// Compares the sender pid with the logged-in player's; Start uses this, while the button texts
    /// ask the model's own IsMy.
    /// </summary>
    private bool IsMy()
    {
        return this.model.pid == Player.instance().pid;
    }
    public void AskForPublishHongbao()
    {
        switch (this.model.actionType)
        {
        case ChatModel.ActionType.ApplyGet:
            // Opens the clan panel only for a player without a clan, and only once per item
            // because the panel is kept in clanPanel; in Unity a destroyed panel compares equal to
            // null, so the check passes again after that.
            if (Player.instance().clan_id == 0 && this.clanPanel == null)
            {
                PopupView.CloseAll();
                clanPanel = Util.CreateView<ClanPanel>(string.Empty);
            }
            
            break;
        case ChatModel.ActionType.DoGift:
            // Opens the red packet panel and starts the grab request together; the coroutine runs
            // on this item, so it stops if the item is disabled or destroyed before the reply.
            this.ShowHongbao();
            base.StartCoroutine(this.doGrab(this.model));
            break;
        case ChatModel.ActionType.Invitation:
            this.DoInvitation();
            break;
        case ChatModel.ActionType.MyPlay:
            this.ShowHongbao();
            this.ShowHongBaoPublicPanel();
            break;
        case ChatModel.ActionType.belongRed:
            this.ShowHongbao();
            break;
        case ChatModel.ActionType.Pay:
            this.ChanToShop();
            break;
        case ChatModel.ActionType.AddClan:
            this.OpenClan();
            break;
        case ChatModel.ActionType.GoRankIndex:
            this.OpenRankIndex();
            break;
        }
    }
    private void OpenRankIndex()
    {
        this.CloseChatPanel();
        RankIndex.Open();
    }
    private void OpenClan()
    {
        this.CloseChatPanel();
        Util.CreateView<ClanPanel>(string.Empty);
    }
    private void DoInvitation()
    {
        string route = this.netPath[ChatModel.NetRequestType.invite];
        JsonObject jsonObject = new JsonObject();
        jsonObject.Add("clan_id", Player.instance().clan_id);
        jsonObject.Add("tid", this.model.sender);
        NetworkManager.request(route, jsonObject, delegate(PomeloResponse resp)
        {
            // In Unity a destroyed item compares equal to null, so a reply that arrives after the
            // item is gone changes nothing.
            if (this == null)
            {
				return;
            }
            MessageBox.alert("已邀请！", 1f, null);
            this.btnLabel.text = "已邀请";
            this.btn.isEnabled = false;
        });
    }
    private void ShowHongBaoPublicPanel()
    {
        Util.CreateView<ClanHongBaoPublicPanel>(string.Empty);
    }
    private void ShowHongbao()
    {
        this.CloseChatPanel();
        Util.CreateView<ClanHongBaoPanel>(string.Empty);
    }
    private void ChanToShop()
    {
        this.CloseChatPanel();
        // defaultTab is static and is set before the switch to the shop controller, so the value
        // is already in place when that switch runs.
        Shop_Jiuguan.defaultTab = 2;
        GameApplication.instance.SetController(ControllerId.Shop, false, true);
    }
    private void CloseChatPanel()
    {
        // Throws a NullReferenceException when the item has no ChatPanel among its parents.
        ChatPanel chatPanel = NGUITools.FindInParents<ChatPanel>(base.transform);
        chatPanel.Close(View.AnimatorType.None, null, true, 0.2f, 0f);
    }
    private void DoApply()
    {
        Player.instance().ApplyJoinClan(this.model.clan_id, delegate(PomeloResponse resp)
        {
            // This is true once the item has been destroyed; then only the failure alert shows and
            // the button is left alone.
            if (this == null)
            {
                MessageBox.alert("申请失败，请重试！", 1f, null);
            }
            else
            {
                MessageBox.alert("已申请！", 1f, null);
                this.btnLabel.text = "已申请";
                this.btn.isEnabled = false;
            }
        });
    }
    private void OnHeadClick(GameObject go)
    {
        ChatPanel chatPanel = NGUITools.FindInParents<ChatPanel>(base.transform);
        if (chatPanel != null)
        {
            chatPanel.OpenPrivateTarget(this.model);
        }
        // The detail view opens even without a ChatPanel, and then gets a null chatPanel.
        UserDetailChat userDetailChat = Util.CreateView<UserDetailChat>(string.Empty);
        userDetailChat.chatPanel = chatPanel;
        userDetailChat.player = this.model;
        userDetailChat.Show(View.AnimatorType.Fade, null, null, 0.2f, 0f);
    }
    private IEnumerator doGrab(ChatModel model)
    {
        NetworkManager instance = NetworkManager.instance;
        string route = "player.redHandler.clanGiftGet";
        JsonObject jsonObject = new JsonObject();
        jsonObject.Add("id", model.pg_id);
        PomeloRequest req = instance.Request(route, jsonObject, null);
        // Polls once per frame until the request finishes; there is no timeout, so the loop runs
        // as long as the request stays unfinished.
        while (!req.IsDone)
        {
            yield return null;
        }
        PomeloResponse resp = req.Response;
        // Server errors are shown in an alert; a success with no data or no "info" key does
        // nothing.
        if (!resp.IsOk)
        {
            MessageBox.alert(resp.getErr(), 1f, null);
        }
        else
        {
            JsonObject obj = resp.getData();
            if (obj != null)
            {
                if (obj.ContainsKey("info"))
                {
                    // Any exception while building the model or the opener is logged, and the chat
                    // panel stays open because CloseChatPanel runs last.
                    try
                    {
                        MyHongBaoModel HBmodel = new MyHongBaoModel(obj["info"] as JsonObject);
                        HongBaoOpener hongBaoOpener = Util.CreateView<HongBaoOpener>(string.Empty);
                        hongBaoOpener.is_grab = true;
                        hongBaoOpener.model = HBmodel;
                        this.CloseChatPanel();
                    }
                    catch (Exception ex)
                    {
                        Util.LogException(ex);
                    }
                }
            }
        }
    }
}
