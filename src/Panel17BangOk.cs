/*
 * Shows the result panel after account binding and, when pressed, either updates the player's bind
 * state locally or asks the server for the prize first. The mode comes from binState, which must
 * be set before Start runs: Start picks the texture and texts from it, and BtnOnclick picks the
 * action from it. On success the new state is written to the player and to the city panel's button
 * together.
 */
using UnityEngine;

public class Panel17BangOk : View
{
	//     0 已领取过 	   
	//     1 未绑定  		
	//   101 不领取 	 
	//   201 领取  	
	// 1以上的需要请求绑定新建账号 	 1以下可以直接领取
	public int binState = 0;
	/// <summary>
	/// Assigned in every listed case; for any other binState it stays null and the picture is
	/// cleared.
	/// </summary>
	Texture2D Pic2D;
	void Start () 
	{
		switch (binState) {
		case 0://已领取过
		case 1://未绑定
			Find("Container/lbGet").gameObject.SetActive(true);
			Pic2D = Resources.Load<Texture2D> ("UI/bg_fb/pic_17g_06"); //未领取
			Find<UILabel> ("Container/Sprite/Label").text ="恭喜! 注册并绑定成功!";
			Find<UILabel> ("Container/btn/Label").text ="确 定";
			break;
		case 101://不领取 	
		case 201://领取 	
			// Request modes get a taller background.
			Find<UISprite> ("Container/back").height =  560;
			Pic2D = Resources.Load<Texture2D> ("UI/bg_fb/pic_17g_06"); //未领取
			
			Find<UILabel> ("Container/Sprite/Label").text = "恭喜! 注册并绑定成功!";
			Find<UILabel> ("Container/btn/Label").text = "领取奖励";
			break;
		case 211:
			Pic2D = Resources.Load<Texture2D> ("UI/bg_fb/pic_17g_05"); //已领取
			Find<UISprite> ("Container/back").height =  560;
			Find<UILabel> ("Container/back_title/title").text = "17G豪礼";
			Find<UILabel> ("Container/Sprite/Label").text ="恭喜! 您已是17G用户啦!";
			Find<UILabel> ("Container/btn/Label").text = "领取奖励";
			break;
		}
		Find<UITexture> ("Container/pic").mainTexture = Pic2D;
		EventDelegate.Add (Find<UIButton> ("Container/btn").onClick, BtnOnclick);

	}
	
	public void ClosePanel()
	{
		Close (View.AnimatorType.None, null,true, 0.2f, 0);

	}
	public void BtnOnclick()
	{
		// Disabled first so repeated taps don't send several requests; only a failed reply enables
		// it again.
		Find<UIButton> ("Container/btn").isEnabled = false;
		switch (binState) 
		{
		// Modes 0 and 1 need no request and only record the new state: 0 gives 111, 1 gives 211.
		case 0:	 	
			if(CityUIPanel.instance != null){
				Debug.LogError("here");
				// The player state changes only when the city panel exists, keeping the two in
				// step.
				Player.instance().bindState = 111;
				CityUIPanel.instance.Btn17GState(111);
			}
			break;
		case 1:	 	
			if(CityUIPanel.instance != null){
				Debug.LogError("here");
				Player.instance().bindState = 211;
				CityUIPanel.instance.Btn17GState(211);
			}
			break;
		// Prize modes wait for the server; on success 101 maps to 111, 201 to 211 and 211 back to
		// 0.
		case 101:	 	
			NetworkManager.request ("player.playerHandler.fetch17GPrize", (PomeloResponse cb) => {
				if (cb.isOk ()) 
				{
					MessageBox.alert ("领取成功", 1);
					if(CityUIPanel.instance != null){
						Debug.LogError("here");
						Player.instance().bindState = 111;
						CityUIPanel.instance.Btn17GState(111);
					}
				} 
				else 
				{
					MessageBox.alert (cb.getErr (), 1);
					Find<UIButton> ("Container/btn").isEnabled = true;
				}

			});	
			break;
		case 201:	 	
			NetworkManager.request ("player.playerHandler.fetch17GPrize", (PomeloResponse cb) => {
				if (cb.isOk ()) 
				{
					MessageBox.alert ("领取成功", 1);
					if(CityUIPanel.instance != null){
						Debug.LogError("here");
						Player.instance().bindState = 211;
						CityUIPanel.instance.Btn17GState(211);
					}
				} 
				else 
				{
					MessageBox.alert (cb.getErr (), 1);
					Find<UIButton> ("Container/btn").isEnabled = true;
				}
				
			});	
			break;
		case 211:	 	
			NetworkManager.request ("player.playerHandler.fetch17GPrize", (PomeloResponse cb) => {
				if (cb.isOk ()) 
				{
					MessageBox.alert ("领取成功", 1);
					if(CityUIPanel.instance != null){
						Player.instance().bindState = 0;
						CityUIPanel.instance.Btn17GState(0);
					}
				} 
				else 
				{
					MessageBox.alert (cb.getErr (), 1);
					Find<UIButton> ("Container/btn").isEnabled = true;
				}
				
			});	
			break;

		}
		// Runs as soon as the request is sent, not when the reply arrives.
		Close (View.AnimatorType.None, null,true, 0.2f, 0);
	}

	/// <summary>
	/// Same request and reply handling as mode 211 in BtnOnclick.
	/// </summary>
	void SendGetPrize()
	{
		NetworkManager.request ("player.playerHandler.fetch17GPrize", (PomeloResponse cb) => {
			if (cb.isOk ()) 
			{
				MessageBox.alert ("领取成功", 1);
				if(CityUIPanel.instance != null){
					Player.instance().bindState = 0;
					CityUIPanel.instance.Btn17GState(0);
				}
			} 
			else 
			{
				MessageBox.alert (cb.getErr (), 1);
				Find<UIButton> ("Container/btn").isEnabled = true;
			}
			
		});	
	}
}
