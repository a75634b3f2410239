/*
 * A settings panel with three toggles and account buttons shown according to the SDK config. Start
 * sets each toggle from the saved state before it adds the onChange handlers, so the starting
 * values do not trigger them. Awake wires only the close button.
 */
using UnityEngine;

public class SettingSystem : View
{
    private ToggleButton tgBtn1;
    private ToggleButton tgBtn2;
    private ToggleButton tgBtn3;
    private UIButton btnLogout;
    private UIButton btnSwitchAccount;
    private UIButton btnExit;
    private UIButton close;

    void Start()
    {
        tgBtn1 = Find<ToggleButton>("Container/bg/back/btn1");
		tgBtn2 = Find<ToggleButton>("Container/bg/back/btn2");
		tgBtn3 = Find<ToggleButton>("Container/bg/back/btn3");

		// In review mode the third toggle, its row and the contact entries are hidden, and the
		// label and first two toggles are moved to fill the gap.
		if(Defines.InReview) {
			tgBtn3.gameObject.SetActive(false);
			Find("Container/bg/back/spHb").gameObject.SetActive(false);
			Find("Container/bg/email").gameObject.SetActive(false);
            Find("Container/bg/telep").gameObject.SetActive(false);
            Find("Container/bg/qq").gameObject.SetActive(false);
			Find("Container/bg/back/Label2").transform.localPosition = new Vector3(-125, 8, 0);
			Find("Container/bg/back/btn1").transform.localPosition = new Vector3(80, 46, 0);
			Find("Container/bg/back/btn2").transform.localPosition = new Vector3(80, -33, 0);
		}
		else {
			tgBtn3.gameObject.SetActive(true);
			Find("Container/bg/back/spHb").gameObject.SetActive(true);
			Find("Container/bg/email").gameObject.SetActive(true);
            Find("Container/bg/telep").gameObject.SetActive(true);
            Find("Container/bg/qq").gameObject.SetActive(true);
		}
		
		// Sound counts as on if either background music or effects is on.
		tgBtn1.value = SoundManager.playBgm || SoundManager.playSound;
        tgBtn2.value = Player.instance().pushEnabled;
		// The stored value is inverted: "0" or no value shows the toggle on, and any other value
		// shows it off, matching what ChangeQianghbToggle writes.
		if (!string.IsNullOrEmpty(Player.instance()[Defines.PlayerPrefType.OpenQiangHbPanel])){
			if(Player.instance() [Defines.PlayerPrefType.OpenQiangHbPanel] == "0"){
				tgBtn3.value = true;
			}
			else {
				tgBtn3.value = false;
			}
		}
		else {
			tgBtn3.value = true;
		}

		btnLogout = Find<UIButton>("Container/Grid/btnLogout");
		btnSwitchAccount = Find<UIButton>("Container/Grid/btnSwitchAccount");
		btnExit = Find<UIButton>("Container/Grid/btnExit");
        
        EventDelegate.Add(tgBtn1.onChange, new EventDelegate.Callback(MusicChange));
		EventDelegate.Add(tgBtn2.onChange, new EventDelegate.Callback(PushChange));
		EventDelegate.Add(tgBtn3.onChange, new EventDelegate.Callback(ChangeQianghbToggle));

        // The switch-account button depends on its own flag, while logout and exit are
        // alternatives, so only one of those two is activated and wired.
        if (SdkApadter.cfg.switchAccountEnabled) {
            btnSwitchAccount.gameObject.SetActive(true);
            EventDelegate.Add(btnSwitchAccount.onClick, new EventDelegate.Callback(switchAccount));
        }
        if(SdkApadter.cfg.logoutEnabled) {
            btnLogout.gameObject.SetActive(true);
            EventDelegate.Add(btnLogout.onClick, new EventDelegate.Callback(Logout));
        }
        else {
            btnExit.gameObject.SetActive(true);
            EventDelegate.Add(btnExit.onClick, new EventDelegate.Callback(ExitGame));
        }
        // Repositions after activation so the grid lays out only the buttons that are now active.
        Find<UIGrid>("Container/Grid").repositionNow = true;
    }

    protected override void Awake()
    {
        base.Awake();
        close = Find<UIButton>("Container/title/close");
        EventDelegate.Add(close.onClick, new EventDelegate.Callback(OnChoose));
    }

    private void OnChoose()
    {
        Close(AnimatorType.Scale);
    }
	
    private void MusicChange()
    {
        bool v = tgBtn1.value;
        SoundManager.playSound = v;
        SoundManager.playBgm = v;       //音效跟背景音乐一样
        // Starts the current controller's music if sound was turned on while no track was playing.
        if (v && SoundManager.CurrentBgm == null)
        {
            SoundManager.PlayBgm(app.CurrentController.bgm);
        }
	}

    private void switchAccount() {
        Close(AnimatorType.None);

        // Calls SwitchAccount on the current Android activity through the Unity player class; this
        // is an Android-only JNI call.
        using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                jo.Call("SwitchAccount");
            }
        }
    }

    private void Logout() {
        Close(AnimatorType.None);
        app.sdkApadter.SdkLogout();
    }

    private void ExitGame()
    {
        Close(AnimatorType.None);
        GameApplication.instance.ConfirmQuit();
    }

	//推送接受开关
	void PushChange(){
        Player.instance().SetPushSwitch(tgBtn2.value);
	}

	//抢红包自动弹出开关
	void ChangeQianghbToggle(){
		if (tgBtn3.value) {
			Player.instance() [Defines.PlayerPrefType.OpenQiangHbPanel] = "0";
		} else {
			Player.instance() [Defines.PlayerPrefType.OpenQiangHbPanel] = "1";
		}
	}
}
