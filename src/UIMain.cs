/*
 * Drives the main screen: a static instance set in Awake, button wiring in Init, and Player event
 * handlers subscribed in Start and removed in OnDestroy. Controller changes hide the container,
 * top info and chat icons during a fight. Purchase notifications are queued and shown one at a
 * time by a coroutine that waits for each result panel to close. Level, unlock and unread events
 * push actions or popups onto the app's action queue, and unread equipment lights the team button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;

/// <summary>
/// 主界面
/// </summary>
public class UIMain : View
{
    #region 成员

    /// <summary>
    /// Set in Awake; the most recently awakened UIMain overwrites it.
    /// </summary>
    public static UIMain instance;

    public GameObject Container;
    public GameObject Broadcast, Chat/*聊天模块*/;
    public GameObject topInfo;
    #endregion

    #region 控件

    /// <summary>
    /// Each of these properties runs a fresh Find on its path on every access; nothing is cached.
    /// </summary>
    public BottomBar bottomBar { get { return Find<BottomBar>("Container/BottomPanel/BottomBar", null); } }
    public Transform gold { get { return Find("TopInfoPanel/TopUserInfo/gold", null); } }
    public Transform wood { get { return Find("TopInfoPanel/TopUserInfo/wood", null); } }
    public Transform gem { get { return Find("TopInfoPanel/TopUserInfo/gem", null); } }
    public Transform food { get { return Find("Container/TopUserInfo/food", null); } }

    #endregion

    /// <summary>
    /// Purchase notifications waiting to be shown; pur_result_showing keeps only one coroutine
    /// drawing them at a time.
    /// </summary>
    private Queue<PurchaseNotifyModel> purNotify = new Queue<PurchaseNotifyModel>();
    private Transform tranBtnTeam, tranBtnBag;
    public MoreBtns moreBtns;
    /// <summary>
    /// mStarted lets OnEnable reapply the controller state only after Start has run, since Start
    /// does this itself the first time.
    /// </summary>
    private bool mStarted = false, pur_result_showing = false;
    private bool mInited = false;

    #region Uinty

    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    void Start()
    {
        // Set first so that any OnEnable after this point refreshes visibility.
        mStarted = true;
        Init();
        base.Start();
        Player player = Player.instance();
        player.onChange += OnPlayerChange;
        Transform tranC = cacheTran.FindChild("Container");
        tranBtnTeam = tranC.FindChild("BtnPanel/TeamButton");
        tranBtnBag = tranC.FindChild("BtnPanel/MenuButton");
        moreBtns = Find<MoreBtns>("Container/MoreBtns", null);
        player.onUnreadChange += OnUnreadChange;
        player.onPurchaseNotify += OnPurchaseNotify;
        player.onLevelUp += OnPlayerLevelUp;
        player.onUnlock += OnPlayerUnlock;

        // Applies the current controller's visibility once, as if switching from None.
        onControllerChange(ControllerId.None, app.CurrentCtrlId);
    }

    private void OnPlayerChange(string type, object val)
    {
        // Reaching exactly level 5 queues a free-enlist action.
        if (type == "level" && Util.GetInt(val) == 5)
        {
            app.actionQueueManager.AddAction(new ActionData(ActionData.ActionType.FreeEnlist, 1));
        }
    }

    void OnEnable()
    {
        if (app != null)
        {
            app.onControllerChange += onControllerChange;
            // On first activation OnEnable runs before Start, so the refresh here waits until
            // Start has set mStarted.
            if (mStarted)
                onControllerChange(ControllerId.None, app.CurrentCtrlId);
        }
    }

    void OnDisable()
    {
        if (app != null)
            app.onControllerChange -= onControllerChange;
    }

    void onControllerChange(ControllerId oid, ControllerId nid)
    {
        // Only the Fight controller hides the main UI; any other id shows it again.
        bool inFight = nid == ControllerId.Fight;
        Container.SetActive(!inFight);
        topInfo.SetActive(!inFight);
        if (Chat != null)
        {
            ChatWidget cw = Util.Find<ChatWidget>(Chat.transform, "ChatWidget");
            if (cw != null)
                cw.IconDisplay = !inFight;
        }
    }

    #endregion

    void OnPurchaseNotify(PurchaseNotifyModel model)
    {
        purNotify.Enqueue(model);
        // While disabled the model stays queued and is shown by the coroutine of a later
        // notification.
        if (enabled)
            StartCoroutine(CheckShowPurchaseResult());
    }

    /// <summary>
    /// Shows one queued purchase result, waiting on each panel's onClosed before going on, then
    /// restarts itself to drain the queue. Example: two notifications arrive together and start two
    /// coroutines; the second sees pur_result_showing true and exits, and the first takes the
    /// second model when it restarts.
    /// </summary>
    IEnumerator CheckShowPurchaseResult()
    {
        if (pur_result_showing || purNotify.Count == 0)
            yield break;

        PurchaseNotifyModel model = purNotify.Dequeue();
        // A null model ends this run without restarting; remaining entries wait for the next
        // notification.
        if (model == null)
        {
            pur_result_showing = false;
            yield break;
        }

        pur_result_showing = true;
        bool gonext = true;

        // A gem purchase with a wbType uses the ChongZhiPanel, otherwise a plain SuccessPanel;
        // either way the coroutine yields each frame until onClosed sets gonext.
        if (model.gem > 0)
        {
            if (!string.IsNullOrEmpty(model.wbType))
            {
                var success = Util.CreateView<ChongZhiPanel>(string.Empty);
                success.models = new List<DropItemModel>() { new DropItemModel(GameItemType.Gem, model.gem) };
                success.weibo = model.weibo;
                success.title = "充值成功";
                success.wbType = model.wbType;
                success.Show(View.AnimatorType.Scale);
                gonext = false;
                success.onClosed += delegate(bool h) { gonext = true; };
                while (!gonext) yield return null;
            }
            else
            {
                var success = Util.CreateView<SuccessPanel>(string.Empty);
                success.models = new List<DropItemModel>() { new DropItemModel(GameItemType.Gem, model.gem) };
                success.title = "充值成功";
                success.Show(View.AnimatorType.Scale);
                gonext = false;
                success.onClosed += delegate(bool h) { gonext = true; };
                while (!gonext) yield return null;
            }
        }

        // Each prize list gets its own panel, shown only after the previous one closes; in review
        // mode prizes and hong_bao are skipped.
        if (model.prizes.Count > 0 && !Defines.InReview)
        {
            foreach (var prize in model.prizes)
            {
                var success = Util.CreateView<SuccessPanel>(string.Empty);
                success.models = prize;
                success.title = "累计充值";
                success.Show(View.AnimatorType.Scale);
                gonext = false;
                success.onClosed += delegate(bool h) { gonext = true; };
                while (!gonext) yield return null;
            }
        }

        if (model.hong_bao != null && !Defines.InReview)
        {
            // This panel is not waited on, so the next queued result can appear while it is still
            // open.
            var p = Util.CreateView<HongBaoPublisher>(string.Empty);
            p.model = model.hong_bao;
            p.is_pur = true;
            p.Show(View.AnimatorType.Scale);
        }

        // The flag is cleared before restarting so the new coroutine can take the next model; an
        // empty queue makes it exit at once.
        pur_result_showing = false;
        StartCoroutine(CheckShowPurchaseResult());
    }

    private void Init()
    {
        // The flag keeps the click handlers from being added twice.
        if (mInited) return;
        mInited = true;
        EventDelegate.Add(Find<UIButton>("Container/BtnPanel/TeamButton", null).onClick, OnClickHandler);
        EventDelegate.Add(Find<UIButton>("Container/BtnPanel/MenuButton", null).onClick, OnClickHandler);
        EventDelegate.Add(Find<UIButton>("Container/MoreBtns/CaiDanButton", null).onClick, app.PopupTest);
    }

    private void OnPlayerUnlock(Player.LockType type)
    {
        // Only GeneralMerge unlocks queue a general action, carrying type 3, is_unlock 1 and a
        // dialog line.
        if (type == Player.LockType.GeneralMerge)
        {
            ActionQueueManager aqm = app.actionQueueManager;
            JsonObject ghdata = new JsonObject();
            ghdata.Add("type", 3);
            ghdata.Add("is_unlock", 1);
            ghdata.Add("dialog", "恭喜主公，解锁了进阶功能，去看看吧。");
            aqm.AddAction(new ActionDataGeneral(ghdata));
        }
    }

    private void OnPlayerLevelUp(int level, List<Building> newSpaces, string mapId)
    {
        // Levels 15 and 25 queue a team-limit action with value 2.
        if (level == 15 || level == 25)
        {
            ActionQueueManager aqm = app.actionQueueManager;
            aqm.AddAction(new ActionData(ActionData.ActionType.TeamLimit, 2));
        }
    }

    private void OnUnreadChange(Player.UnreadMsgType type, int cnt)
    {
        Transform btn = null;
        switch (type)
        {
            case Player.UnreadMsgType.Equipment:
                {
                    btn = tranBtnTeam; //编制按钮
                }
                break;

            // Outside review mode, a positive count queues the QiangHbPanel popup unless the
            // OpenQiangHbPanel preference is "1".
            case Player.UnreadMsgType.HongBao:
                {
                    if (!Defines.InReview)
                    {
                        Player p = Player.instance();
                        if (cnt > 0 && p[Defines.PlayerPrefType.OpenQiangHbPanel] != "1")
                        {
                            ActionQueueManager aqm = app.actionQueueManager;
                            JsonObject hbdata = new JsonObject();
                            hbdata.Add("priority", 3);
                            hbdata.Add("ext", typeof(QiangHbPanel));
                            aqm.AddAction(new ActionDataPopup(hbdata));
                        }
                    }
                }
                break;

            case Player.UnreadMsgType.ClanInvite:
                {
                    // Any positive invite count queues the invitation popup at priority 3.
                    if (cnt > 0)
                    {
                        ActionQueueManager aqm = app.actionQueueManager;
                        JsonObject hbdata = new JsonObject();
                        hbdata.Add("priority", 3);
                        hbdata.Add("ext", typeof(ClanInvitationOpen));
                        aqm.AddAction(new ActionDataPopup(hbdata));
                    }
                }
                break;
        }

        // Only the equipment case sets btn, so only it toggles a light; a count of 0 turns it off.
        if (btn != null)
            Util.SetLight(btn, cnt > 0);
    }

    void setUnread(int sum)
    {
        if (sum > 0)
        {
            Find("Container/BtnPanel/MenuButton/light", null).gameObject.SetActive(true);
        }
        else
        {
            Find("Container/BtnPanel/MenuButton/light", null).gameObject.SetActive(false);
        }
    }

    BagPanel bagPanel;
    void OnClickHandler()
    {
        UIButton widget = UIButton.current;
        // City views are closed first when the CityHome controller is current, before a panel
        // opens.
        if (GameApplication.instance.CurrentCtrlId == ControllerId.CityHome) CityView.CloseAll();
        // Dispatches on the clicked button's GameObject name; UIButton.current is set only during
        // the click callback.
        switch (widget.name)
        {
            case "TeamButton":
                ShowTeamPanel();
                break;

            case "MenuButton":
                ShowGeneralPanel();
                break;
        }
    }

    public TeamPanel ShowTeamPanel()
    {
        return TeamPanel.Open(View.AnimatorType.Scale);
    }

    void ShowGeneralPanel()
    {
        // The bag panel is created once and shown again on later clicks.
        if (bagPanel == null)
        {
            bagPanel = Util.CreateView<BagPanel>(string.Empty);
        }
        bagPanel.Show(View.AnimatorType.Fade);
    }
	
#region MonoBehaviour

	void OnDestroy()
	{
		base.OnDestroy ();
		// Removes each Player handler added in Start so Player stops calling into a destroyed
		// view.
		Player player = Player.instance();
		if (player != null)
		{
			player.onChange -= OnPlayerChange;
			player.onLevelUp -= OnPlayerLevelUp;
			player.onUnlock -= OnPlayerUnlock;
			player.onPurchaseNotify -= OnPurchaseNotify;
			player.onUnreadChange -= OnUnreadChange;
		}
	}
	
#endregion
}
