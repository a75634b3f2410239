/*
 * Clan war screen. Start caches the opened, not-open, rules and loading objects, wires the record,
 * prize and rules buttons, sets the static instance and starts LoadInfo. LoadInfo queries
 * cwarHandler.index and uses the returned state to show either the opened part (state 2, fed a
 * ClanFightInfoModel) or the not-open part (any other state). Prize entries from the same reply
 * are kept in prize for OpenJiangli. OnDisable restores the current controller's music, replacing
 * the track Start switched to.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;
using static Defines;

public class ClanFight : PopupView
{
	TabControl tab;
	UIButton btnTab1;
	UIButton btnTab2;

	GameObject goOpened;//已经开战
	GameObject goNotOpen;//没有开战
	GameObject rankShuoming;//军团战排行说明
	UITexture shuoming;//军团战说明图

	GameObject goLoading;

	public static ClanFight instance;

	ClanFightNotOpen clanFightNotOpen;
	ClanFightOpen opponent;

	ClanFightInfoModel info;//军团战信息对象
	/// <summary>
	/// Last state from the server. 2 means the war is open, 1 marks the clan as signed up, and any
	/// other value shows the not-open part as not applied.
	/// </summary>
	public int fightState = 0;

	public List<JsonObject> prize = new List<JsonObject> ();

	fightRecord record;

	void Start ()
	{
		instance = this;

		goOpened = cacheTran.FindChild ("Container/opened").gameObject;//军团战开始
		goNotOpen = cacheTran.FindChild ("Container/not_open").gameObject;//军团战未开始

		rankShuoming = cacheTran.FindChild ("Container/rankShuoming").gameObject;//军团战规则说明
		shuoming = Util.Find<UITexture> (rankShuoming.transform, "Container/backtitle/View/Texture");

		goLoading = cacheTran.FindChild ("loading").gameObject;

		clanFightNotOpen = goNotOpen.GetComponent<ClanFightNotOpen> ();
		opponent = goOpened.GetComponent<ClanFightOpen> ();

		tab = GetComponent<TabControl> ();
		EventDelegate.Add (Find<UIButton> ("Container/btnRecord").onClick, OpenRecord);
		EventDelegate.Add (Find<UIButton> ("Container/btnJiangli").onClick, OpenJiangli);
		EventDelegate.Add (Find<UIButton> ("Container/btnShuoming").onClick, OpenShuoming);
		EventDelegate.Add (Find<UIButton> ("Container/btnClose", rankShuoming.transform).onClick, CloseShuoming);

		base.Start ();
		StartCoroutine (LoadInfo ());
        SoundManager.PlayBgm("bgm/04");

	}

	static System.Action<PomeloResponse> ach;

	public UnityEngine.Coroutine Reload ()
	{
		return StartCoroutine (LoadInfo ());
	}

	IEnumerator LoadInfo ()
	{
		goLoading.SetActive (true);

		var req = NetworkManager.instance.Request ("player.cwarHandler.index");
		while (!req.IsDone)
			yield return null;

		PomeloResponse resp = req.Response;
		if (!resp.IsOk) {
			MessageBox.alert (resp.getErr (), 1f, null);
			yield break;
		}

		JsonObject data = resp.getData ();
		int left_time = 0;

		// The state key must be present in the reply; left_time and prize are read only if they
		// exist.
		int state = Util.GetInt (data ["state"]);

		fightState = state;

		if (data.ContainsKey ("left_time"))
			left_time = Util.GetInt (data ["left_time"]);

		if (data.ContainsKey ("prize")) {
			List<object> prizes = (List<object>)data ["prize"];
			prizes.ForEach (item =>
			{
				prize.Add ((JsonObject)item);
			});
		}
		// Example: state 1 gives t_open false and applyed true, so the not-open part shows with
		// its sign-up already recorded.
		bool t_open = (state == 2);

		if (!t_open) {
			clanFightNotOpen.applyed = (state == 1);
		} else {
			info = new ClanFightInfoModel (data);
			opponent.model = info;

			if (data.ContainsKey ("my")) {
				var my = data ["my"] as JsonObject;
			}
		}

		goLoading.SetActive (false);

		// After a successful load exactly one of the two parts is active.
		goOpened.SetActive (t_open);
		goNotOpen.SetActive (!t_open);

	}

	void Relive () {
		NetworkManager.instance.Request ("player.cwarHandler.relive", resp => {
			if (resp.IsOk) {
				MessageBox.alert("OK", 1f, null);
			} else {
				MessageBox.alert(resp.getErr(), 1f, null);
			}
		});
	}

	void Fight () {
		NetworkManager.instance.Request ("player.cwarHandler.cwStart", new JsonObject () {{"clan_id", Player.instance().clan_id}}, 
		                                 resp => {
			if (!resp.IsOk) {
				MessageBox.alert(resp.getErr(), 1f, null);
				return;
			}

			// On success the reply data starts a clan-type battle with the normal loading screen.
			app.StartBattle(BattleType.Battle_Type_Clan, resp.getData(), BattleLoading.Type.Normal);
		});
    }

    void UpdateFightInfo () {

	}


	//跳转到排行战记录
	public void OpenRecord () {
		// Only one record view is created per panel; later clicks do nothing while record holds
		// it.
		if (record == null)
		{
			record = Util.CreateView<fightRecord>();
	    }
    }

	//说明
	public void OpenShuoming()
	{
		var url = ServerCfg.Instance.cwarNotePic;
		// The rules image is fetched from the URL in ServerCfg. The rules overlay is shown and
		// sized to the texture only if a texture arrives.
		NetworkResourceLoader.Instance.GetResource (url, tex => {
			if (tex != null) {
				rankShuoming.SetActive (true);
                shuoming.mainTexture = tex;
                shuoming.width = tex.width;
                shuoming.height = tex.height;
			}
		}, true);
	}

	//关闭
	public void ClosePanel()
	{
		Close();
	}

	//关闭发帖框
	public void ClosePosKuang()
	{
		Find("Container/opened/PostKuang").gameObject.SetActive(false);
	}

    public void OpenJiangli () {
        var panel = Util.CreateView<ClanJiang>();
        // The prize list is handed over as the same List object that LoadInfo fills.
        panel.prize = prize;
	}

	void OnDisable () {

        base.OnDisable();
        // Replaces the bgm/04 track started in Start with the current controller's music.
        SoundManager.PlayBgm(app.CurrentController.bgm);
	}
	public void CloseShuoming () {
		rankShuoming.SetActive (false);
	}

}
