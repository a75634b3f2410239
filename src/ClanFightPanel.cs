/*
 * Clan battle panel that loads the battle index from the server and shows either the not-yet-open
 * view or the opened view with enemy and report tabs. LoadInfo waits for the request and records
 * the state for child lists. For states below 2 it feeds the open countdown, prizes and
 * application flag to ClanFightNotOpen; otherwise it builds a ClanFightInfoModel and shows its
 * damage multiplier. Three buttons send relive, fight and multiplier requests, and the panel can
 * also open a fight record view and a rules picture.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;

public class ClanFightPanel : PopupView
{

	private TabControl tab;
	private UIButton btnTab1;
	private UIButton btnTab2;
	
	private GameObject goOpened;
	private GameObject goNotOpen;

    private GameObject rankShuoming;
    private UITexture shuoming;
    GameObject goLoading;
    private ClanFightNotOpen clanFightNotOpen;
	private ClanFightOpponentList opponentList;
	private ClanFightInfoModel	info;
    /// <summary>
    /// Server state from the last LoadInfo. ClanFightOpponentList exposes it to its rows, which
    /// refuse to fight at 3.
    /// </summary>
    public int fightState;
    fightRecord record;
	// Use this for initialization
	void Start () 
	{
		goOpened = cacheTran.FindChild("Container/opened").gameObject;
		goNotOpen = cacheTran.FindChild("Container/not_open").gameObject;
        rankShuoming = cacheTran.FindChild("Container/rankShuoming").gameObject;
        shuoming = Util.Find<UITexture>(rankShuoming.transform, "Container/backtitle/View/Texture");
        goLoading = cacheTran.FindChild("loading").gameObject;
        clanFightNotOpen = goNotOpen.GetComponent<ClanFightNotOpen>();

		Transform tOpen = goOpened.transform;
        Transform tNotOpen = goNotOpen.transform;
        // TabControl must be on this same object; btn1 and btn2 under Tabs switch between the
        // enemy list and the report panel.
        tab = GetComponent<TabControl>();
        btnTab1 = Util.Find<UIButton>(tOpen, "Tabs/btn1");
        btnTab2 = Util.Find<UIButton>(tOpen, "Tabs/btn2");
		GameObject goTabPanelRank = tOpen.FindChild("TabEnemies").gameObject;
		GameObject goTabPanelReport = tOpen.FindChild("ReportPanel").gameObject;
        tab.AddTab(btnTab1, goTabPanelRank);
        tab.AddTab(btnTab2, goTabPanelReport);

        opponentList = goTabPanelRank.GetComponent<ClanFightOpponentList>();
        base.Start();
		
		StartCoroutine(LoadInfo());

        SoundManager.PlayBgm("bgm/04");

        EventDelegate.Add(Util.Find<UIButton>(tOpen, "btn1").onClick, Relive);
        EventDelegate.Add(Util.Find<UIButton>(tOpen, "btn2").onClick, Fight);
        EventDelegate.Add(Util.Find<UIButton>(tOpen, "btn3").onClick, Multi);
    }

	/// <summary>
	/// Lets other code reload the info and wait on the returned Coroutine.
	/// </summary>
	public Coroutine Reload()
	{
		return StartCoroutine(LoadInfo());
	}

	IEnumerator LoadInfo()
	{
        goLoading.SetActive(true);
        PomeloRequest req = NetworkManager.instance.Request("player.cwarHandler.index", null);
		// Polls the request once per frame until it is done. On an error, the alert is shown and
		// the coroutine stops with the loading object still visible and neither container toggled.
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

        JsonObject data = resp.getData();

        int left_time = 0;
        int state = Util.GetInt(data["state"]);
        this.fightState = state;
        if (data.ContainsKey("left_time"))
        {
            left_time = Util.GetInt(data["left_time"]);
        }

        // State 0 means not open and not applied, 1 means not open but applied, and 2 or more
        // means open. left_time defaults to 0 when absent, which puts the open time at now.
        bool not_open = (state < 2);
		if (not_open)
		{
            clanFightNotOpen.OpenTime = System.DateTime.UtcNow.AddSeconds(left_time);
            if (data.ContainsKey("prize"))
            {
                clanFightNotOpen.SetPrizes(Util.JsonArrayToList(data["prize"]));
            }
			clanFightNotOpen.applyed = (state > 0);
		}
		else
		{
			info = new ClanFightInfoModel(data);
			UpdateFightInfo();
		}

        goLoading.SetActive(false);
        goOpened.SetActive(!not_open);
        goNotOpen.SetActive(not_open);
    }

	void Relive()
	{
        NetworkManager.instance.Request("player.cwarHandler.relive", (PomeloResponse resp) =>
        {
            if (this == null)
            {
                return;
            }

            if (resp.IsOk)
            {
                MessageBox.alert("OK");
                return;
            }

            MessageBox.alert(resp.getErr());
        });
	}

	void Fight()
	{
        NetworkManager.instance.Request("player.cwarHandler.cwStart", new JsonObject
        {
            { "clan_id", Player.instance().clan_id },
        }, (PomeloResponse resp) =>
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

            app.StartBattle(Defines.BattleType.Battle_Type_Clan, resp.getData(),BattleLoading.Type.Normal);
        });
	}

	void Multi()
	{
        // Stores the returned multiplier in info and redraws its label; failures are ignored. info
        // is set only after LoadInfo has seen an open state.
        NetworkManager.instance.Request("player.cwarHandler.multi", (PomeloResponse resp) =>
        {
            if (this == null)
            {
                return;
            }

            if (resp.IsOk)
            {
                JsonObject data = resp.getData();
				info.injuryMulti = Util.GetInt(data["multi"]);
                UpdateFightInfo();
            }
        });
	}

	void UpdateFightInfo()
	{
		// For example, an injuryMulti of 3 shows as X3.
		Util.Find<UILabel>(goOpened.transform, "LabelMulti").text = string.Format("X{0}", info.injuryMulti);
	}

    public void OpenRecord()
    {
        // Opens at most one record view while record still refers to it.
        if (record == null)
        {
            record = Util.CreateView<fightRecord>(string.Empty);
        }
    }

    public void OpenShuoming()
    {
        // Fetches the rules picture from the path in the server config. The overlay opens only
        // when a texture arrives, sized to the image's own width and height.
        string path = ServerCfg.Instance.cwarNotePic;
        NetworkResourceLoader.Instance.GetResource(path, delegate(Texture2D tex) 
        {
            if (tex != null)
            {
                rankShuoming.SetActive(true);
                shuoming.mainTexture = tex;
                shuoming.width = tex.width;
                shuoming.height = tex.height;
            }
        }, true);
    }

    new void OnDisable()
    {
        base.OnDisable();
        // Restores the current controller's music, replacing the bgm set in Start.
        SoundManager.PlayBgm(app.CurrentController.bgm);
    }

    public void CloseShuoming()
    {
        rankShuoming.SetActive(false);
    }
}
