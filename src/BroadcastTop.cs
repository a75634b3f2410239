/*
 * Scrolling top banner for broadcast messages. OnChange receives the player's broadcast events,
 * drops useless ones, lets a time-ranged message through at most once per MAX_TIME seconds for
 * each pg_id, and queues the rest in Broadcast before trying to show the head. A message starts
 * only when none is running, the view is active and the game is not in review. setFristBroadcast
 * scrolls the text and removes it from the queue; when the tween finishes, setRunState(2) hides
 * the bar and starts the next message. The grab button appears only for flagged messages and acts
 * according to the message's action type.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;

public class BroadcastTop : View
{
    /// <summary>
    /// Minimum gap between two showings of a time-ranged message with the same pg_id.
    /// </summary>
    private const int MAX_TIME = 900; //15分钟 15*60=900秒
    private enum topRunState{
        topRunState_start,
        topRunState_run,
        topRunState_end,
    }
    public static BroadcastTop instance;
    /// <summary>
    /// Request routes keyed by kind; only the invite route is read from this table.
    /// </summary>
    private Dictionary<ChatModel.NetRequestType, string> netPath = new Dictionary<ChatModel.NetRequestType, string>
        {
            {ChatModel.NetRequestType.Ask, "player.clanHandler.ask"},
            {ChatModel.NetRequestType.invite, "player.clanHandler.invite"},
            {ChatModel.NetRequestType.ClanGiftGet, "player.redHandler.clanGiftGet"}

        };
    private UILabel label;
    private Transform bar;
    private UIButton qiang;
    private string text;
    /// <summary>
    /// True while a message is scrolling; new messages wait in Broadcast until it clears.
    /// </summary>
    private bool mStarted = false;
    private BroadcastTopModel topModel;
    private List<BroadcastTopModel> _broadcast = new List<BroadcastTopModel>();
    public List<BroadcastTopModel> Broadcast
    {
        get { return _broadcast; }
        set
        {
            if (_broadcast != value)
            {
                _broadcast = value;
            }
        }
    }
    /// <summary>
    /// Time of the last showing for each pg_id of a time-ranged message.
    /// </summary>
    private List<beforeTime> beforTimeList = new List<beforeTime>();

    struct beforeTime
    {
        public int id;
        public int before;

    }
    protected override void Start()
    {
        base.Start();
        instance = this;
        bar = Find("bar");
        label = FindLabel("text", bar);
        qiang = Util.Find<UIButton>(bar, "qiang");
        // State 0 hides the bar and the button without touching the queue.
        setRunState(0);
        Player.instance().OnBroadcastChange += OnChange;
        EventDelegate.Add(qiang.onClick, qiangHandler);
        EventDelegate.Add(label.GetComponent<TweenPosition>().onFinished, onTextMoveDone);

        app.broadcastTop = this;

    }
    private void qiangHandler()
    {
        // Acts on the message currently shown; MyPlay and Pay do nothing during a fight.
        switch (topModel.actionType)
        {
            case ChatModel.ActionType.ApplyGet:
                DoApply();
                break;
            case ChatModel.ActionType.DoGift:
                StartCoroutine(doGrab(topModel));
                break;
            case ChatModel.ActionType.Invitation:
                DoInvitation();
                break;
            case ChatModel.ActionType.MyPlay:
                if (app.CurrentCtrlId != ControllerId.Fight)
                {
                    ShowHongbao();
                }
                break;
            case ChatModel.ActionType.Pay:
                if (app.CurrentCtrlId != ControllerId.Fight)
                {
                    ChanToShop();
                }
                break;
            default:
                break;
        }
    }

    private void DoInvitation()
    {
        string p = netPath[ChatModel.NetRequestType.invite];
        JsonObject data = new JsonObject() { { "clan_id", Player.instance().clan_id }, { "tid", topModel.sender } };
        NetworkManager.request(p, data, (resp) =>
        {
            if (this == null)
            {
                return;
            }
            if (!resp.IsOk)
            {
                MessageBox.alert(resp.getErr());
                return;
            }
            MessageBox.alert("已邀请！");
        });
    }

    private void ShowHongbao() {
        ClanHongBaoPanel com = Util.CreateView<ClanHongBaoPanel>(string.Empty);
    }
    private void ChanToShop() {
        Shop_Jiuguan.defaultTab = 2;
        GameApplication.instance.SetController(ControllerId.Shop);
    }
    private void DoApply()
    {
        Player.instance().ApplyJoinClan(topModel.clan_id, (resp) =>
        {
            // If the view no longer exists when the reply comes back, a failure message is shown
            // instead.
            if (this == null)
            {
                MessageBox.alert("申请失败，请重试！");
                return;
            }
            if (!resp.IsOk)
            {
                MessageBox.alert(resp.getErr());
                return;
            }
            MessageBox.alert("已申请！");
        });
    }
    IEnumerator doGrab(BroadcastTopModel model)
    {
        var req = NetworkManager.instance.Request("player.redHandler.clanGiftGet", new JsonObject() { { "id", model.id } });
        while (!req.IsDone)
        {
            yield return null;
        }
        var resp = req.Response;
        if (!resp.IsOk)
        {
            MessageBox.alert(resp.getErr());
            yield break;
        }
        var data = resp.getData();
        // A reply containing an info object is queued as a HongBaoOpener popup with priority 3;
        // parse failures are only logged.
        if (data != null && data.ContainsKey("info")) {
            try
            {
                var hb = new MyHongBaoModel(data["info"] as JsonObject);
                app.actionQueueManager.AddAction(new ActionDataPopup( new JsonObject() { { "ext", typeof(HongBaoOpener) }, { "ext1", hb }, { "priority", 3 } }));
            }
            catch (System.Exception e)
            {
                Util.LogException(e);
                
            }
        }

    }

    private void setRunState(int s)
    {
        // States: 0 idle and hidden; 1 running, with the bar shown and the button only for flagged
        // messages; 2 finished, which hides everything and starts the next queued message, if
        // there is one.
        switch (s)
        {
            case 0:
                mStarted = false;
                qiang.gameObject.SetActive(false);
                bar.gameObject.SetActive(false);
                break;
            case 1:
                mStarted = true;
                qiang.gameObject.SetActive(IsRed());
                bar.gameObject.SetActive(true);
                break;
            case 2:
                mStarted = false;
                qiang.gameObject.SetActive(false);
                bar.gameObject.SetActive(false);
                if (Broadcast.Count > 0)
                {
                    setData(Broadcast[0]);
                }
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Precondition: topModel is set and is the head of Broadcast, because the head is removed here
    /// unconditionally.
    /// </summary>
    public void setFristBroadcast()
    {
        string c = string.Empty;
        if (IsRed())
        {
            c = topModel.FormatContent("ffd74c");
        }
        else
        {
            c = topModel.content;
        }

        label.text = c;
        var tp = label.GetComponent<TweenPosition>();
        label.AssumeNaturalSize();
        float w = label.lineWidth;
        tp.enabled = true;
        tp.ResetToBeginning();
        // The text scrolls from x 320 to the width of the text beyond -320. For example, a
        // 320-wide line moves from 320 to -640 over (320/640+1)*5 = 7.5 seconds, after a 0.5
        // second delay.
        tp.from = new Vector3(320, -18, 0);
        tp.to = new Vector3(-320 - w, -18, 0);
        tp.duration = (w / 640 + 1) * 5;
        tp.delay = 0.5f;
        tp.Play(true);
        Broadcast.RemoveAt(0);
        setRunState(1);
    }
    private IEnumerator OnDone()
    {
        yield return new WaitForSeconds(3f);
        setRunState(2);
    }
    public void onTextMoveDone()
    {
        setRunState(2);
    }

    private void NetRequest()
    {

    }
    private bool IsMy()
    {
        if (topModel.sender == Player.instance().pid)
        {
            return true;
        }
        return false;
    }
    private bool IsClan() {
        if (topModel.clan_id == Player.instance().clan_id && topModel.clan_id > 0)
        {
            return true;
        }
        return false;
    }
    private bool IsRed() {
        if (topModel.flag > 0)
        {
            return true;
        }
        return false;
    
    }
    private bool IsAccessRun()
    {
        if (!this.gameObject.activeInHierarchy) { return false; }
        // A new message may start only when the view is active in the hierarchy and no other
        // message is running.
        if (!mStarted) { return true; }
        return false;
    }

    private void OnChange(BroadcastTopModel model)
    {
        if (model.useLess) { return; }
        if (model.timeRange)
        {
            int cntTime = MAX_TIME;
            // The stored entry for this pg_id is removed and its age measured. With no entry,
            // cntTime stays at MAX_TIME and the message passes. For example, an entry from 600
            // seconds ago gives 600, which is under 900, so the message is dropped.
            beforTimeList.RemoveAll(m =>
            {
                if (m.id == model.pg_id)
                {
                    cntTime = Util.now() - m.before;
                    return true;
                }
                return false;
            });
            // A message that passes records the current time as the new reference for its pg_id.
            if (cntTime >= MAX_TIME)
            {
                beforeTime f = new beforeTime();
                f.before = Util.now();
                f.id = model.pg_id;
                beforTimeList.Add(f);
            }
            else
            {
                return;
            }
        }
        var broadcast = Broadcast;
        broadcast.Add(model);
        Broadcast = broadcast;
        // While disabled, the message only waits in the queue; OnEnable starts it later through
        // state 2.
        if (enabled == true)
        {
            setData(Broadcast[0]);
        }
    }


    private void setData(BroadcastTopModel model)
    {
		// During review nothing is shown, and messages stay queued.
		if (!Defines.InReview)
        {
            if (IsAccessRun())
            {
                topModel = model;
                setFristBroadcast();
            }
        }
    }
    private void OnEnable()
    {
        // bar is null until Start has run, so an enable that comes before Start is skipped.
        if (bar != null)
        {
            setRunState(2);
        }
    }
}
