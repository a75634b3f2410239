/*
 * List of the clan's HongBao entries from clanGiftList, plus bottom and ranking buttons that open
 * other views. The instance from the latest Awake is kept in a static field, so RefreshList can
 * reload it from elsewhere, as ClanHongBaoPublicList does after publishing. ShowList reorders and
 * trims models before the base renders them. Grabbing runs through doGrab, which on success can
 * open a HongBaoOpener and then reloads the list. The player's unread-change event re-lights the
 * public button and is unsubscribed in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJson;

public class ClanHongBaoList : ListView<HongBaoModel, ClanHongBaoItem>
{
    /// <summary>
    /// Upper bound on rows shown; ShowList drops the rest.
    /// </summary>
    const int MAX_CNT = 20;
	
    /// <summary>
    /// Set in Awake; RefreshList does nothing while it is null.
    /// </summary>
    static ClanHongBaoList mInstance;
	
	public bool btn_public_enable;
	
	private UIButton btnPublic;
    private UIButton btnStore;

    private UIButton btnPublishRanking;
    private UIButton btnGrabRanking;
	
    private Player player;

    public static void RefreshList()
    {
        if (mInstance != null)
        {
            mInstance.Reload();
        }
    }
    void Awake()
    {
        mInstance = this;
        base.Awake();
    }
    
    void ShowHongBaoPublicPanel()
    {
        Util.CreateView<ClanHongBaoPublicPanel>(string.Empty);
    }
    
    void ShowStoreList(){
        Util.CreateView<HongBaoStoreClan>(string.Empty);
    }

    /// <summary>
    /// Both ranking buttons share this handler, which picks the view by the clicked button's
    /// GameObject name; an unmatched name opens nothing.
    /// </summary>
    void ShowRanking()
    {
        var go = UIButton.current;
        switch (go.name)
        {
            case "btnHbGiveRanking":
                Util.CreateListView<ClanGiveRanking>();
                break;
            case "btnHbGrabRanking":
                Util.CreateListView<ClanGrabRankingPanel>();
                break;
        }
    }

    protected override string prefab_item_path
    {
        get
        {
            return "prefab2/Clan/ClanHongBaoItem";
        }
    }

    protected override PomeloRequest Query()
    {
        var req = NetworkManager.instance.Request("player.redHandler.clanGiftList");
        return req;
    }

    protected override List<JsonObject> ParseData(PomeloResponse resp)
    {
        var data = resp.getData();
        return Util.JsonArrayToList(data["list"] as List<object>);
    }

    protected override IEnumerator Start()
    {
        var tranBottomButton = this.cacheTran.FindChild("Container/bottomButtons");
        this.btnPublic = Util.Find<UIButton>(tranBottomButton, "Button_Public");
        this.btnPublic.gameObject.SetActive(true);
        // Re-lays out the grid after Button_Public is activated so the spacing includes it.
        tranBottomButton.GetComponent<UIGrid>().Reposition();
        EventDelegate.Add(this.btnPublic.onClick, ShowHongBaoPublicPanel);
        this.btnStore = Util.Find<UIButton>(tranBottomButton, "Button_Store");
        

        this.btnPublishRanking = Util.Find<UIButton>(this.cacheTran, "Container/btnHbGiveRanking");
        this.btnGrabRanking = Util.Find<UIButton>(this.cacheTran, "Container/btnHbGrabRanking");
        EventDelegate.Add(this.btnPublishRanking.onClick, ShowRanking);
        EventDelegate.Add(this.btnGrabRanking.onClick, ShowRanking);

        EventDelegate.Add(this.btnStore.onClick, ShowStoreList);

        this.player = Player.instance();
        // Lights the public button only for clan admins here; later unread changes go through
        // OnReadType.
        UpdateUnread();

        // Unsubscribed in OnDestroy so the player's event stops calling this list once it is
        // destroyed.
        this.player.onUnreadChange += this.OnReadType;

        yield return StartCoroutine(base.Start());
    }

    /// <summary>
    /// Stable partition: grabable models come first and the rest after, each group keeping server
    /// order, then the result is cut to MAX_CNT. For example, 25 models with 18 grabable keeps all
    /// 18 plus the first 2 of the others.
    /// </summary>
    public override void ShowList()
    {
        var used = new List<HongBaoModel>();
        var unused = new List<HongBaoModel>();
        for (var i = 0; i < models.Count; i++)
        {
            if (models[i].grabable)
            {
                used.Add(models[i]);
            }
            else
            {
                unused.Add(models[i]);
            }
        }
        used.AddRange(unused);
        if (used.Count > MAX_CNT)
        {
            this.models = used.GetRange(0, MAX_CNT);
        }
        else
        {
            this.models = used;
        }

        base.ShowList();
    }

    /// <summary>
    /// Ignores both arguments and re-reads the HongBaoStore unread count on every change of any
    /// type.
    /// </summary>
    void OnReadType(Player.UnreadMsgType utype, int count)
    {
        Util.SetLight(this.btnPublic.transform, player.GetUnread(Player.UnreadMsgType.HongBaoStore) > 0);
    }

    void UpdateUnread()
    {
        if (player.isClanAdmin)
        {
            Util.SetLight(this.btnPublic.transform, player.GetUnread(Player.UnreadMsgType.HongBaoStore) > 0);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        if(player != null)
        {
            player.onUnreadChange -= this.OnReadType;
        }
        
        if(this.btnPublic != null){
            EventDelegate.Remove(this.btnPublic.onClick, ShowHongBaoPublicPanel);
        }
        
        if (this.btnPublishRanking != null)
        {
            EventDelegate.Remove(this.btnPublishRanking.onClick, ShowRanking);
        }

        if (this.btnGrabRanking != null)
        {
            EventDelegate.Remove(this.btnGrabRanking.onClick, ShowRanking);
        }
    }

    public void GrabItem(ClanHongBaoItem item)
    {
        StartCoroutine(doGrab(item));
    }

    /// <summary>
    /// Sends the grab for this row's id and polls each frame. A server error is shown and the list
    /// is not reloaded. Otherwise an info object opens a HongBaoOpener in grab mode, and any
    /// exception while building it is logged so that Reload still runs.
    /// </summary>
    IEnumerator doGrab(ClanHongBaoItem item)
    {
        PomeloRequest req = NetworkManager.instance.Request("player.redHandler.clanGiftGet", new JsonObject { { "id", item.model.id } });
        while (!req.IsDone)
        {
            yield return null;
        }

        PomeloResponse resp = req.Response;
        if (!resp.IsOk)
        {
            MessageBox.alert(resp.getErr());
            yield break;
        }

        var data = resp.getData();

        if (data != null && data.ContainsKey("info"))
        {
            try
            {
                MyHongBaoModel hb = new MyHongBaoModel(data["info"] as JsonObject);

                HongBaoOpener opener = Util.CreateView<HongBaoOpener>(string.Empty);
                opener.is_grab = true;
                opener.model = hb;

            }
            catch (System.Exception exc)
            {
                Util.LogException(exc);
            }
        }

        Reload();
    }
}
