/*
 * Shows the detail view of one stage and starts its battle or sweep. With fbPanel set it uses info
 * and offers fight, sweep and back buttons; otherwise it uses wznode and wzinfo and offers fight
 * and back only. A click disables the pressed button and checks the stage's food against the
 * player's current and maximum food. It then starts a coroutine that polls a server request each
 * frame and, on success, starts the battle or opens the sweep result. sweepDone turns the buttons
 * back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJson;
public class FbDetail : View
{
	public FbPanel fbPanel;
	public ActivityPanel wzPanel;

	public FbPanel.FbInfo info;
	public ActivityPanel.WzNode wznode;
	public ActivityPanel.WzInfo wzinfo;

	private bool mInited = false;

	void Start()
	{
		Init();
	}

	void Init()
	{
		// Guarded so the click handler is added only once, even if Init runs again.
		if (mInited)
			return;

		mInited = true;
		UIButton[] btns;
		if (fbPanel != null)
		{
			btns = new UIButton[] { 
			Find<UIButton>("btnFight"),
			Find<UIButton>("btnBack"),
			Find<UIButton>("btnQuickAttack")};
		}
		else
		{
			btns = new UIButton[] { 
			Find<UIButton>("btnFight"),
			Find<UIButton>("btnBack")};
		}
		foreach (var b in btns)
		{
			EventDelegate.Add(b.onClick, ClickHandler);
		}
	}
	protected override void OnShow()
	{
		UIButton[] btns;
		if (fbPanel != null)
		{
			btns = new UIButton[] { 
			Find<UIButton>("btnFight"),
			Find<UIButton>("btnBack"),
			Find<UIButton>("btnQuickAttack")};
			// Sweep looks active only when the server enables sweeping and the stage has three
			// stars. Otherwise the disabled sprite is shown, though the button can still be
			// clicked.
			if (ServerCfg.Instance.isOpenSweep() && info.star >= 3)
			{
				Find<UIButton>("btnQuickAttack").normalSprite = "btn_05";
			}
			else
			{
				Find<UIButton>("btnQuickAttack").normalSprite = "btn_05_disable";
			}
		}
		else
		{
			btns = new UIButton[] { 
			Find<UIButton>("btnFight"),
			Find<UIButton>("btnBack")};
		}
		// Re-enables any buttons that ClickHandler disabled on an earlier visit.
		foreach (var b in btns)
		{
			b.isEnabled = true;
		}
	}



	void ClickHandler()
	{
		UIButton curBtn = UIButton.current;
		// Disabled at once to stop double clicks; sweepDone or a later OnShow enables it again.
		curBtn.isEnabled = false;
		switch (curBtn.name)
		{
			case "btnFight":
				int food = 0;
				if (fbPanel != null)
					food = info.food;
				else
					food = wzinfo.food;
				// If the cost is above the player's current food, the buy-food view opens. If it
				// is above the maximum, food cannot be bought, so an alert is shown instead. In
				// both cases the buttons are re-enabled first.
				if (food > Player.instance().food || food > Player.instance().maxFood)
				{
					sweepDone();
					if (food > Player.instance().maxFood)
					{
						MessageBox.alert("粮草总量不足，请先升级农田！", 3);
						return;
					}
					BuyFood.Open(delegate (bool isScuues)
					{
						if (isScuues)
						{
						}
					});
				}
				else
				{
					StartCoroutine(doStartFbFight());
				}
				break;
			case "btnQuickAttack":
				if (info.food > Player.instance().food || info.food > Player.instance().maxFood)
				{
					sweepDone();
					if (info.food > Player.instance().maxFood)
					{
						MessageBox.alert("粮草总量不足，请先升级农田！", 3);
						return;
					}
					BuyFood.Open(delegate (bool isScuues)
					{
						if (isScuues)
						{
						}
					});
				}
				else
				{
					StartCoroutine(doStartQuickFight());
				}
				break;
			case "btnBack":
				Find("faceborder/face").gameObject.SetActive(false);
				if (fbPanel != null)
				{
					fbPanel.ReturnToFbList();
				}
				else if (wzPanel != null)
				{
					wzPanel.titleObj.gameObject.SetActive(true);
					wzPanel.ReturnToFbList();
				}
				break;
		}
	}

	/// <summary>
	/// Returns the coroutine so callers can yield until the battle has started.
	/// </summary>
	public Coroutine StartFbFight()
	{
		return StartCoroutine(doStartFbFight());
	}

	IEnumerator doStartQuickFight()
	{
		if (fbPanel != null)
		{
			// When sweeping is closed, the alert shows the sweep_level and sweep_vip_level values
			// from ServerCfg.
			if (!ServerCfg.Instance.isOpenSweep())
			{
				Find<UIButton>("btnQuickAttack").isEnabled = true;
				MessageBox.alert(string.Format("需要国力达到{0}级,或VIP等级大于{1}开放扫荡功能！", ServerCfg.Instance.sweep_level, ServerCfg.Instance.sweep_vip_level), 2, sweepDone);
			}
			else if (info.star < 3)
			{
				MessageBox.alert("需要三星通过本关，才可进行扫荡！", 2, sweepDone);
			}
			else
			{
				var msg = new JsonObject();
				msg.Add("fbid", info.id);

				GameObject mLoading = fbPanel.Find("Load").gameObject;
				mLoading.SetActive(true);
				PomeloRequest req = NetworkManager.request("player.warHandler.sweep", msg);
				// Polled once per frame while the Load indicator is shown.
				while (!req.isDone)
				{
					yield return null;
				}
				mLoading.SetActive(false);
				PomeloResponse resp = req.response;
				if (!resp.isOk())
				{
					MessageBox.alertRequestError(req);
					yield break;
				}
				var sweep_data = resp.getData();
				// The Sweep view's close callback re-enables the buttons.
				Sweep.Open(sweep_data,
					delegate
					{
						sweepDone();
					});
			}
			yield return null;
		}
		else
		{
			// Sweeping is supported only in fbPanel mode.
			MessageBox.alert("错误，请稍后再试！", 1, null);
		}
	}

	void sweepDone()
	{
		if (fbPanel != null)
		{
			Find<UIButton>("btnQuickAttack").isEnabled = true;
		}
		Find<UIButton>("btnFight").isEnabled = true;
	}

	IEnumerator doStartFbFight()
	{
		if (fbPanel != null)
		{
			var msg = new JsonObject();
			msg.Add("fbid", info.id);
			msg.Add("ext", new JsonObject {{"map", 1}});
			GameObject mLoading = fbPanel.Find("Load").gameObject;
			mLoading.SetActive(true);
			PomeloRequest req = NetworkManager.request("player.warHandler.start", msg);
			while (!req.isDone)
			{
				yield return null;
			}

			mLoading.SetActive(false);

			PomeloResponse resp = req.response;
			if (!resp.isOk())
			{
				MessageBox.alertRequestError(req);
				yield break;
			}
			// The start event is sent before the battle begins, with the stage info as its
			// argument.
			GameEventManager.Notify(GameEventManager.GameEventType.Fb_Start, info);
			var data = resp.getData();
			yield return app.StartBattle(Defines.BattleType.Battle_Type_Pve, data, BattleLoading.Type.Normal);
		}
		else
		{
			// wz stages send both the node id and the stage id, and they show no loading
			// indicator.
			var msg = new JsonObject();
			msg.Add("wzid", wznode.id);
			msg.Add("fbid", wzinfo.id);
            msg.Add("ext", new JsonObject { { "map", 1 } });
			PomeloRequest req = NetworkManager.request("player.wzHandler.start", msg);
			while (!req.isDone)
			{
				yield return null;
			}
			
			PomeloResponse resp = req.response;
			if (!resp.isOk())
			{
				MessageBox.alertRequestError(req);
				yield break;
			}
			var data = resp.getData();
			GameEventManager.Notify(GameEventManager.GameEventType.Fb_Start, wzinfo);
			yield return app.StartBattle(Defines.BattleType.Battle_Type_Pve_Wz, data, BattleLoading.Type.Normal);
		}
	}
}
