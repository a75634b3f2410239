/*
 * Shows a reward panel whose picture, texts and button layout depend on the player's bindState
 * read at Start. States 199, 200 and 100 share the register-and-bind layout, and 111 shows the
 * download layout. The button click disables the button and shows loading, then dispatches on the
 * same state to a registration view, to opening the player's download URL, or to an SDK account
 * bind. goldValue is shown as the reward count.
 */
using UnityEngine;
using SimpleJson;

public class Panel17G : View
{
	private UITexture pic;						//图片
	private UILabel lbcnt;						//获得钻石数
	public int bind;							//绑定状态
	private GameObject lbGet;					//获得
	private GameObject lbXiazai;				//等待下载
	private GameObject loading;					//Loding
	private UIButton btn;						//按钮
	private Texture2D Pic2D;					
	/// <summary>
	/// NonSerialized keeps the inspector from overriding the 288 default.
	/// </summary>
	[System.NonSerialized]
	public int goldValue = 288;					//随机金币数

	void Start ()
	{
		pic = Find<UITexture>("Container/pic");
		lbcnt = Find<UILabel>("Container/lbGet/num");
		btn = Find<UIButton>("Container/btn");
		lbGet = Find("Container/lbGet").gameObject;
		lbXiazai = Find("Container/lbXiazai").gameObject;
		loading = Find("loading").gameObject;
        bind = Player.instance().bindState;
		// Any other state leaves Pic2D null and the labels hidden.
		switch(bind){
		case 199://注册账号
		case 200://绑定17G账号
		case 100:
			Pic2D = Resources.Load<Texture2D>("UI/bg_fb/pic_17g_01");
			lbGet.SetActive(true);
			Find<UILabel>("Label", btn.transform).text = "注册并绑定17G账号";
			Find<UISprite>("Background", btn.transform).width = 255;
			Find<UISprite>("Background", btn.transform).height = 74;
			Find<UISprite>("light", btn.transform).height = 92;
			Find<UISprite>("light", btn.transform).width = 290;

			break;

		case 111://领取礼包
			Pic2D = Resources.Load<Texture2D>("UI/bg_fb/pic_17g_04");
			Find<UILabel>("Container/back_title/title").text = "17G豪礼";
			lbXiazai.SetActive(true);
			Find<UILabel>("Label", btn.transform).text="立即下载";
			break;
		}
		pic.mainTexture = Pic2D;
		lbcnt.text = goldValue.ToString();
		pic.gameObject.SetActive(true);
		UIEventListener.Get(btn.gameObject).onClick += PanelToChange;
	}

	public void ClosePanel ()
	{
		Close (AnimatorType.None);
	}

	void PanelToChange (GameObject s)
	{
		btn.isEnabled = false;
		loading.SetActive (true);
		// The state captured in Start picks the action, so a later change to bindState does not
		// affect this click.
		switch (bind) {
		case 199://注册
		case 100:
			SendMessageZC();
			break;
		case 111://打开链接
			DownGameApk();
			break;
        case 200://绑定账号
            GameApplication.instance.sdkApadter.BindAccount((obj) =>
            {
                // Only code 1 counts as success. It opens the bind-success view with binState 1,
                // closes this panel and asks the server to sync. Any other code just closes the
                // panel.
                if (Util.GetInt(obj["code"]) == 1)
                {
                    btn.isEnabled = true;
			        loading.SetActive (false);
                    var bindingSuc= Util.CreateView<Panel17BangOk>();
                    bindingSuc.binState = 1;
                    //关闭当前界面
                    Close (AnimatorType.None);

                    //同步17G Vip 信息
                    NetworkManager.request("player.playerHandler.sync17g", (cb) =>
                    {
                    });
                }
                else
                {
                    Close(AnimatorType.None);
                }
            });
            break;
		}
	}
	//下载游戏APK
	void DownGameApk ()
	{
		Debug.LogError("url: "+Player.instance().url17G);
		// An empty URL opens nothing, and the button and loading state stay as PanelToChange set
		// them.
		if(!string.IsNullOrEmpty(Player.instance().url17G)){
			Application.OpenURL (Player.instance().url17G);
			loading.SetActive (false);
			btn.isEnabled = true;
		}
	}

	//发送注册信息
	void SendMessageZC ()
	{
		// Hands registration to Panel17Bangd, then restores the button, hides loading and closes
		// this panel.
		Util.CreateView<Panel17Bangd>();

        btn.isEnabled = true;
		Find ("loading").gameObject.SetActive (false);
        //关闭当前界面
        Close (AnimatorType.None);
		return;

	}


}
