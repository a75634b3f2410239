/*
 * A profile panel that fills its labels, progress bar, VIP badge and portrait from the Player
 * singleton once in Start, then refreshes the two food timers every third frame in LateUpdate. The
 * note input writes to Player.note on submit, or when the panel is closed if the text changed
 * after the last submit. Awake wires the close, submit and change handlers before Start runs.
 */
using UnityEngine;

public class PersonalData : View
{
    private UIButton close;
    private UIInput input;
    /// <summary>
    /// True while the input holds text not saved by a submit; it starts true, so closing without a
    /// submit still saves a non-empty input value.
    /// </summary>
    private bool mInput = true;
	// Use this for initialization
	void Start ()
    {
        ShowData();//显示数据
	}

	protected override void Awake ()
	{
		base.Awake ();
		close = Find<UIButton>("Container/title/close");
		EventDelegate.Add (close.onClick, new EventDelegate.Callback (OnChoose));
        input = Find<UIInput>("Container/bg/shuoming/Input");
        input.onReturnKey = UIInput.OnReturnKey.Submit;
        EventDelegate.Add(input.onSubmit, new EventDelegate.Callback(CloseFingerBoard));
        EventDelegate.Add(input.onChange, new EventDelegate.Callback(onUpdateNote));
	}

    public void CloseFingerBoard()
    {
        string tip = input.value;
        // Empty input is not saved, and the note keeps its previous text.
        if (tip != string.Empty)
        {
            Player.instance().note = tip;
            mInput = false;
        }
        input.RemoveFocus();
    }

    public void onUpdateNote()
    {
        mInput = true;
    }
    //显示数据
    private void ShowData() {
        Player player = Player.instance();
        Find<UILabel>("Container/bg/baseInfo/nameLabel").text = player.name;
        Find<UILabel>("Container/bg/baseInfo/power/powerLabel").text = player.power.ToString();
        Find<UILabel>("Container/bg/baseInfo/face/guoli").text = "Lv." + player.level.ToString();
        Find<UIProgressBar>("Container/bg/baseInfo/exp/expBg/exp").value = player.upProgress;
        // Experience is shown relative to the current level: exp 1500, level start 1200 and next
        // level 2000 give 300 / 800.
        float exp = (float)player.exp - (float)player.currLevelExp;
        float nextExp = (float)player.nextLevelExp - (float)player.currLevelExp; 
        Find<UILabel>("Container/bg/baseInfo/exp/expBg/value").text = exp.ToString() + " / " + nextExp.ToString();

        // The texture arrives through a callback; the this == null check skips it if the panel was
        // destroyed first, and a null texture leaves the old one.
        GeneralTextureManager.getTexture(player.mainGeneralPicId, "small", true, (Texture2D cb) => {
            if(this == null || cb == null) {
                return;
            }
            Find<UITexture>("Container/bg/baseInfo/face/Texture").mainTexture = cb;
        });
        
        UISprite vipSprite = Find<UISprite>("Container/bg/baseInfo/face/vipLevel");
        // The badge stays hidden in review mode, even for VIP players.
        if(player.vip > 0 && !Defines.InReview) {
            vipSprite.gameObject.SetActive(true);
            vipSprite.spriteName = "icon_vip_" + player.vip;
        }
        else {
            vipSprite.gameObject.SetActive(false);
        }
        
        Find<UILabel>("Container/bg/box1/gold/value").text = player.gold.ToString();
        Find<UILabel>("Container/bg/box1/wood/value").text = player.wood.ToString();
        Find<UILabel>("Container/bg/box1/gem/value").text = player.gem.ToString();
        Find<UILabel>("Container/bg/box1/gem1/value").text = player.gem_blue.ToString();
        Find<UILabel>("Container/bg/box1/sw/value").text = player.fp.ToString();
        Find<UILabel>("Container/bg/box1/clan_score/value").text = player.clan_score.ToString();
        Find<UILabel>("Container/bg/box2/food/value").text = player.food.ToString() + " / " + player.maxFood;
        // An empty note shows a placeholder prompt instead.
        Find<UILabel>("Container/bg/shuoming/Input/Label").text = player.note.Length > 0 ?  player.note : "点击输入个人说明";
    }

    void LateUpdate() {
        // Refreshing on every third frame limits the repeated Find lookups and time formatting.
        if(Time.frameCount % 3 == 0) {
            Player player = Player.instance();
            if(player.isFoodFull()) {
                Find<UILabel>("Container/bg/box2/foodTime1/value").text = "无";
                Find<UILabel>("Container/bg/box2/foodTime2/value").text = "无";
            }
            else {
                Find<UILabel>("Container/bg/box2/foodTime1/value").text = Util.ClearTimeSpanToStr(player.reFoodRestTime);
                Find<UILabel>("Container/bg/box2/foodTime2/value").text = Util.ClearTimeSpanToStr(player.foodFullRemainTime);
            }
        }
    }

    private void OnChoose()
	{
        Close(AnimatorType.Scale);
        // Saves only if the input changed after the last submit, so a submitted note is not
        // written twice.
        if (mInput)
        {
            string tip = input.value;
            if (tip != string.Empty)
            {
                Player.instance().note = tip;
            }
        }
    }
}
