/*
 * Collects an account name and a password typed twice, checks them in order, and sends them to the
 * server to bind an account. Each failed check shows its own error label and stops; typing in any
 * field hides all error labels again. On success it opens the result panel with a mode derived
 * from the player's bind state and closes itself.
 */
using UnityEngine;
using SimpleJson;

public class Panel17Bangd : View 
{
	UITexture   pic;
	
	UIInput		zhanghao;
	UIInput		password1;
	UIInput		password2;	
	
	UIButton	btn;

	GameObject	lbFalse4;
	GameObject	lbFalse1;
	GameObject	lbFalse2;
	GameObject	lbFalse3;

	void Start () 
	{
		pic 	= Find <UITexture>		("Container/pic");
		
		zhanghao= Find <UIInput>		("Container/lbMain/Input");
		password1=Find <UIInput>		("Container/lbPassword/Input");
		password2=Find <UIInput>		("Container/lbPassword2/Input");

		EventDelegate.Add(zhanghao.onChange,SubmitLabel );
		EventDelegate.Add(password1.onChange,SubmitLabel );
		EventDelegate.Add(password2.onChange,SubmitLabel );

		btn		= Find <UIButton>      ("Container/btn");
		
		lbFalse4= Find ("Container/False4").gameObject;
		lbFalse1= Find ("Container/False1").gameObject;
		lbFalse2= Find ("Container/False2").gameObject;
		lbFalse3= Find ("Container/False3").gameObject;
		
		UIEventListener.Get(btn.gameObject).onClick += SendMessageBd;
	}
	/// <summary>
	/// Hooked to every input's change, so an error disappears once the user edits any field.
	/// </summary>
	void SubmitLabel()
	{
		lbFalse1.SetActive(false);
		lbFalse2.SetActive(false);
		lbFalse3.SetActive(false);
		lbFalse4.SetActive(false);
	}
	void SendMessageBd  (GameObject s)
	{
		// Every early return re-enables the button, so only a sent request keeps it disabled until
		// the reply.
		btn.isEnabled = false;
		if(string.IsNullOrEmpty(zhanghao.value)) 
		{
			Find<UILabel>("Label", lbFalse1.transform).text = "请输入账号";
			lbFalse1.SetActive(true);
			btn.isEnabled = true;
			return;
		}
		if(string.IsNullOrEmpty(password1.value))
		{
			Find<UILabel>("Label", lbFalse2.transform).text = "请输入密码";
			lbFalse2.SetActive(true);
			btn.isEnabled = true;
			return;
		}
		if(string.IsNullOrEmpty(password2.value))
		{
			Find<UILabel>("Label", lbFalse3.transform).text = "请再次输入密码";
			lbFalse3.SetActive(true);
			btn.isEnabled = true;
			return;
		}
		// Checked last, so both password fields are known to be non-empty here.
		if(password1.value != password2.value)
		{
			Find<UILabel>("Label", lbFalse4.transform).text = "两次输入密码不一致!";
			lbFalse4.SetActive(true);
			btn.isEnabled = true;
			return;
		}
		Find("loading").gameObject.SetActive(true);
		string cmd = "player.playerHandler.bind17GAccount";
		JsonObject ps = new JsonObject();


		ps.Add("acc", zhanghao.value);
		ps.Add("pwd", password1.value);

		NetworkManager.request (cmd, ps, (PomeloResponse cb) => {
			if (cb.isOk ()) 
			{
				
				Debug.LogError("here..");
				var panel = Util.CreateView<Panel17BangOk>(string.Empty);
				// Maps 100 to mode 0 and 199 or 200 to mode 1; any other state leaves the panel's
				// default of 0. It must be set before the new panel's Start reads it.
				switch (Player.instance().bindState) 
				{
				case 100:	 	
					panel.binState = 0;
					break;
				case 199:	//未绑定 也未领取
					panel.binState = 1;
					break;
				case 200:	 	
					panel.binState = 1;
					break;
				}
				btn.isEnabled = true;
				Find("loading").gameObject.SetActive(false);
				Close (View.AnimatorType.None, null,true, 0.2f, 0);
			} 
			else 
			{
				// Server errors reuse the mismatch label's slot.
				Find<UILabel>("Label", lbFalse4.transform).text = cb.getErr();
				lbFalse4.SetActive(true);
				Find("loading").gameObject.SetActive(false);
				btn.isEnabled = true;
			}
			return;
		});	

	}

	public void ClosePanel()
	{
		Close (View.AnimatorType.None, null,true, 0.2f, 0);
	}

}
