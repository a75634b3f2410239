/*
 * Popup that lists a dungeon node's star reward and lets the player claim it. Open loads the
 * prefab, stores the node detail and wraps the close callback. Start then runs Init, which builds
 * one DropItem per prize entry and sets up the claim button from prize_state. doReceive sends the
 * claim request and, on success, marks the node as claimed and closes the popup after two seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;
using System;

public class FbReward : View 
{
	/// <summary>
	/// Makes Init run its body once, so listeners and prize cells are not added twice.
	/// </summary>
	private bool mInited;
	private UIButton btnConfirm;
	private GameObject getDown;

	public static FbReward instance;
	private FbPanel.FbNodeDetail mFbDetail;
	/// <summary>
	/// Set only after a successful claim response, and passed to the onclosed callback when the
	/// panel closes.
	/// </summary>
	public bool ReceiveSuccssed;
	
	void Start()
	{
		Init();
	}

	void Awake()
	{
		if(instance == null)
			instance = this;
	}

	void Init()
	{
		if(mInited)
			return;
		
		btnConfirm = Find<UIButton>("Container/btnPrize");
		getDown = Find("Container/getDown").gameObject;

		EventDelegate.Add(btnConfirm.onClick,doReceive);
		EventDelegate.Add(Find<UIButton>("Container/bg/close").onClick,ClosePanel);
		FindLabel("Container/content/numValue").text =  mFbDetail.maxStar.ToString();
		foreach (JsonObject obj in  mFbDetail.prize) {
			DropItemModel item = new DropItemModel(obj);
			DropItem dItem = DropItem.Create(Find("Container/PrizeList").gameObject,item);
		}

		// State 1 shows the claim button. State 2 hides it and shows the claimed mark with its
		// scale tween disabled. Any other value hides the button.
		if(mFbDetail.prize_state == 1)
		{
			Find<UIButton>("Container/btnPrize").enabled=true;
			Find("Container/btnPrize").gameObject.SetActive(true);
		}	
		else if(mFbDetail.prize_state == 2)
		{
			Find("Container/btnPrize").gameObject.SetActive(false);
			Find("Container/getDown").gameObject.SetActive(true);
			Find<TweenScale>("Container/getDown").enabled = false;
		}
        else
        {
            Find("Container/btnPrize").gameObject.SetActive(false);
        }

		mInited = true;
	}

	void ClosePanel()
	{
		Close(View.AnimatorType.Scale,null,true,0.2f,0f);
	}

	//关闭面板
	IEnumerator doClosePanel() {
		yield return new WaitForSeconds(2f);
		ClosePanel();
	}

	//领取奖励
	void doReceive () {
		// Only state 1 sends a request. Writing 2 back into mFbDetail on success makes later
		// clicks do nothing.
		if(mFbDetail.prize_state == 1) {
			Player.instance().fbPrize(mFbDetail.id,(PomeloResponse resp) => {
				if(resp.isOk()) {
					ReceiveSuccssed = true;
					btnConfirm.isEnabled = false;
					getDown.gameObject.SetActive(true);
					mFbDetail.prize_state = 2;
					StartCoroutine(doClosePanel());
				}else{
					MessageBox.alert("发生错误,请稍候再试.",3f);
					btnConfirm.isEnabled = true;
				}
			});
		}
	}

	public static FbReward Open(FbPanel.FbNodeDetail fbDetail,Action<bool> onclosed = null) {
		GameObject prefab = Resources.Load("prefab2/common/fbRewardPanel") as GameObject;
		GameObject go = NGUITools.AddChild(GameApplication.instance.gameObject,prefab);
		FbReward reward = go.GetComponent<FbReward>();
		reward.mFbDetail = fbDetail;

		if(onclosed != null) {
			// The wrapper ignores isHide and reports ReceiveSuccssed as it stands when the panel
			// closes.
			reward.onClosed = (bool isHide) => {
				onclosed(reward.ReceiveSuccssed);
			};
		}

		reward.Show(View.AnimatorType.Scale,null,null,0.2f,0f);

		return reward;
	}

	public void Delete()
	{
		Close(View.AnimatorType.None,null,true,0.2f,0f);  
	}
}
