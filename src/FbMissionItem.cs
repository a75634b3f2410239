/*
 * Fills one stage entry from its FbInfo: the name with an id prefix, the win condition, the food
 * cost, the cleared mark and up to three stars. Both backgrounds are tinted when the player lacks
 * the food. Child widgets are looked up once in OnInit, which must run before UpdateInfo.
 */
using UnityEngine;
public class FbMissionItem : View
{
	public FbPanel.FbInfo info;
	UILabel lbName;
	UILabel lbTitle;
	UILabel lbCondition;
	UILabel lbFood;

	UISprite spStar1;
	UISprite spStar2;
	UISprite spStar3;

	GameObject isCleared;

	UISprite spBg1;
	UISprite spBg2;

	Transform mTran;

	bool mInited = false;
	UISprite[] spStars = new UISprite[3];
	void Start()
	{
		OnInit();
		UpdateInfo();
	}

	void UpdateInfo()
	{
		if (info != null)
		{
			lbName.text = info.id.ToString() + "." + info.name;
			lbTitle.gameObject.SetActive(false);
			lbCondition.text = "胜利条件：" + info.win;
			lbFood.text = info.food.ToString();
			isCleared.SetActive(info.cleared);
			SetStars(info.star);
			checkFood(info.food);
		}
		else
		{
			lbName.text = string.Empty;
			lbTitle.text = string.Empty;
			lbTitle.gameObject.SetActive(false);
			lbCondition.text = string.Empty;
			lbFood.text = "0";
			isCleared.SetActive(false);
			SetStars(0);


		}

	}

	public void checkFood(int needFood)
	{
		// Both current food and maximum food must cover the cost; otherwise the alternate
		// background is shown.
		if (needFood <= Player.instance().food && needFood <= Player.instance().maxFood)
		{
			spBg1.spriteName = "bg_fb_reel";
			spBg2.spriteName = "bg_fb_reel";
		}
		else
		{
			spBg1.spriteName = "bg_fb_reel_02";
			spBg2.spriteName = "bg_fb_reel_02";
		}
	}

	void SetStars(int starCnt = 0)
	{
		// Shifts the count to a zero-based index. Example: 2 stars gives 1, which lights indices 0
		// and 1. A count of 0 lights none, and any value above 3 lights all three.
		starCnt--;
		for (int i = 0; i < 3; i++)
		{
			setStar(spStars[i], i <= starCnt);
		}
	}

	void setStar(UISprite sp, bool bActive)
	{
		sp.spriteName = bActive ? "icon_star_01" : "icon_star_02";
		sp.MakePixelPerfect();
	}




	void OnInit()
	{
		if (mInited)
			return;

		mInited = true;

		lbName = Find<UILabel>("name");
		lbTitle = Find<UILabel>("title");
		lbCondition = Find<UILabel>("condition");
		lbFood = Find<UILabel>("food");
		spStar1 = Find<UISprite>("star_1");
		spStar2 = Find<UISprite>("star_2");
		spStar3 = Find<UISprite>("star_3");
		spStars[0] = spStar1;
		spStars[1] = spStar2;
		spStars[2] = spStar3;

		isCleared = Find("is_cleared").gameObject;
		spBg1 = Find<UISprite>("bg1");
        spBg2 = Find<UISprite>("bg2");
	}
}
