/*
 * Pre-battle versus screen. Start finds five card sprites and three labels for each side. It
 * builds pvp data from battleData when none was assigned, fills names, win rates, levels and
 * general heads through setData, then enables the animator. The first general of each side gets a
 * picture from LoadPng, whose NetworkTexture is kept in nt_top or nt_down so OnDestroy can dispose
 * it. SetPause freezes or resumes both animators, and StartBattle only raises IsEnd.
 */
using UnityEngine;
using System.Collections;
using SimpleJson;
using System.Collections.Generic;

public class BattleStartPanel : PopupView
{
    UILabel topLable1;
    UILabel topLable3;
    UILabel topLable5;

    UILabel bottomLable1;
    UILabel bottomLable3;
    UILabel bottomLable5;

    UISprite topSprite1;
    UISprite topSprite2;
    UISprite topSprite3;
    UISprite topSprite4;
    UISprite topSprite5;

    UISprite bottomSprite1;
    UISprite bottomSprite2;
    UISprite bottomSprite3;
    UISprite bottomSprite4;
    UISprite bottomSprite5;
	/// <summary>
	/// setData replaces both lists with the ones from the pvp data, so these empty lists only hold
	/// until Start runs.
	/// </summary>
	public List<GeneralModel> enemies = new List<GeneralModel> ();
	public List<GeneralModel> team = new List<GeneralModel> ();
    /// <summary>
    /// Start fills each list with the five card sprites in order; slot i shows the general at index
    /// i of team (top) or enemies (bottom).
    /// </summary>
    public List<UISprite> top_ary = new List<UISprite>();
    public List<UISprite> bottom_ary = new List<UISprite>();
	public BattleFightPvpData pvpData;
	/// <summary>
	/// Set only by StartBattle; nothing in this class clears it.
	/// </summary>
	public bool IsEnd{ get; private set;}
	public JsonObject battleData;
	bool mIsPause;
	public bool isPause{ get { return mIsPause; } }
	Animator selfAnimator;
	Animator vsAnimator;
	void Start ()
	{
		base.Start ();
		Transform t = gameObject.transform;
		topLable1 = t.Find ("top_txt/Label1").GetComponent<UILabel> ();
		topLable3 = t.Find ("top_txt/Label3").GetComponent<UILabel> ();
		topLable5 = t.Find ("top_txt/Label5").GetComponent<UILabel> ();
	
		bottomLable1 = t.Find ("bottom_txt/Label1").GetComponent<UILabel> ();
		bottomLable3 = t.Find ("bottom_txt/Label3").GetComponent<UILabel> ();
		bottomLable5 = t.Find ("bottom_txt/Label5").GetComponent<UILabel> ();

		topSprite1 = t.Find ("poker_top/Sprite1").GetComponent<UISprite> ();
		topSprite2 = t.Find ("poker_top/Sprite2").GetComponent<UISprite> ();
		topSprite3 = t.Find ("poker_top/Sprite3").GetComponent<UISprite> ();
		topSprite4 = t.Find ("poker_top/Sprite4").GetComponent<UISprite> ();
		topSprite5 = t.Find ("poker_top/Sprite5").GetComponent<UISprite> ();
	
		bottomSprite1 = t.Find ("poker_bottom/Sprite1").GetComponent<UISprite> ();
		bottomSprite2 = t.Find ("poker_bottom/Sprite2").GetComponent<UISprite> ();
		bottomSprite3 = t.Find ("poker_bottom/Sprite3").GetComponent<UISprite> ();
		bottomSprite4 = t.Find ("poker_bottom/Sprite4").GetComponent<UISprite> ();
		bottomSprite5 = t.Find ("poker_bottom/Sprite5").GetComponent<UISprite> ();

		top_ary.Add(topSprite1);
		top_ary.Add(topSprite2);
		top_ary.Add(topSprite3);
		top_ary.Add(topSprite4);
		top_ary.Add(topSprite5);
        
		bottom_ary.Add(bottomSprite1);
		bottom_ary.Add(bottomSprite2);
		bottom_ary.Add(bottomSprite3);
		bottom_ary.Add(bottomSprite4);
		bottom_ary.Add(bottomSprite5);
		// pvpData may be assigned before Start; only when it is still null is it built from
		// battleData, so one of the two must be set beforehand.
		if (pvpData == null) {
			pvpData =new BattleFightPvpData(battleData);
		}
		// setData walks top_ary and bottom_ary, so it has to run after both lists are filled
		// above.
		setData (pvpData);

		selfAnimator = GetComponent<Animator>();
		vsAnimator = Util.Find<Animator>(t, "BattleStartVs");
		selfAnimator.enabled = true;


		// Only the first general of each side gets a large picture; an empty side keeps its
		// placeholder sprite.
		if (pvpData.team.Count > 0) {
			StartCoroutine (LoadPng(pvpData.team[0],true));
		}
		if (pvpData.enemies.Count > 0) {
			StartCoroutine (LoadPng(pvpData.enemies[0],false));
		}
	}
	/// <summary>
	/// Any value other than 1 resumes. Speed 0 freezes both animators where they are, and mIsPause
	/// is what isPause reports.
	/// </summary>
	public void SetPause(int is_pause){
		if (is_pause == 1) {
			selfAnimator.speed = 0;
			vsAnimator.speed = 0;
			mIsPause = true;
		} else {
			selfAnimator.speed = 1;
			vsAnimator.speed = 1;
			mIsPause = false;
		}
	}
	NetworkTexture nt_top;
	NetworkTexture nt_down;
	/// <summary>
	/// The loader is stored in a field before the first yield so OnDestroy can dispose it even
	/// while the download is still running.
	/// </summary>
	IEnumerator LoadPng(GeneralModel gen,bool is_top){

		NetworkTexture nt = new NetworkTexture (gen.png_uri);
		GameObject go_sprite = null;
		if (is_top) {
			nt_top = nt;
			go_sprite = transform.FindChild ("pic_top/Sprite").gameObject;
		} else {
			nt_down = nt;
			go_sprite = transform.FindChild ("pic_bottom/Sprite").gameObject;
		}

		yield return StartCoroutine (nt.Execture ());
		Texture2D tex = nt.texture;
		// When no texture arrives, the placeholder UISprite stays visible and no UITexture is
		// added.
		if(tex==null){
			yield break;
		}

		// The placeholder sprite is hidden and a 400 by 400 UITexture at depth 13 is added to the
		// same object to show the downloaded picture.
		go_sprite.GetComponent<UISprite>().enabled = false;
		UITexture ui_tex = go_sprite.AddComponent<UITexture>();
		ui_tex.SetDimensions (400,400);
		ui_tex.depth = 13;
		ui_tex.mainTexture = tex;


	}
	/// <summary>
	/// Both players' name, win rate as text plus '%' (55 becomes "55%") and level go into the
	/// labels. Every head is hidden first, then one is shown per general, so slots past the roster
	/// stay hidden: with three team members, slots 0–2 show heads and slots 3–4 stay hidden.
	/// </summary>
	void setData(BattleFightPvpData p_data)
	{
		topLable1.text = p_data.myInfo.name.ToString ();
		topLable3.text = p_data.myInfo.pct_win.ToString () + "%";
		topLable5.text = p_data.myInfo.level.ToString ();
        
		bottomLable1.text = p_data.taInfo.name.ToString ()   ;
		bottomLable3.text = p_data.taInfo.pct_win.ToString () + "%" ;
		bottomLable5.text = p_data.taInfo.level.ToString ();

        enemies = p_data.enemies;
        team = p_data.team;
        for (int i = 0; i < top_ary.Count; i++)
        {
            UISprite sp = top_ary[i];
			GeneralHead head = sp.transform.Find("GeneralHead").GetComponent<GeneralHead>();
			head.Hide (View.AnimatorType.None,null,(float)0.2f,0.0f);
        }
        for (int i = 0; i < team.Count; i++)
        {
            GeneralModel gen = team[i];
            UISprite sp = top_ary[i];
			GeneralHead head = sp.transform.Find ("GeneralHead").GetComponent<GeneralHead> ();
			UILabel name_label = sp.transform.Find ("Label").GetComponent<UILabel> ();
            
			name_label.text = gen.colorName;
			head.Show (View.AnimatorType.None,null,null,(float)0.2f,0.0f);
			head.general = gen;
			sp.spriteName = "bg_wjcard_normal";
        }
		for (int i = 0; i < bottom_ary.Count; i++)
		{
			UISprite sp = bottom_ary[i];
			GeneralHead head = sp.transform.Find ("GeneralHead").GetComponent<GeneralHead>();
			head.Hide (View.AnimatorType.None,null,(float)0.2f,0.0f);
		}
        for (int i = 0; i < enemies.Count; i++)
        {
            GeneralModel gen = enemies[i];
            UISprite sp = bottom_ary[i];
			GeneralHead head = sp.transform.Find ("GeneralHead").GetComponent<GeneralHead> ();
			UILabel name_label = sp.transform.Find ("Label").GetComponent<UILabel> ();
			name_label.text = gen.colorName;

			head.Show (View.AnimatorType.None,null,null,(float)0.2f,0.0f);
			head.general = gen;
			sp.spriteName = "bg_wjcard_normal";
        }
    }

    /// <summary>
    /// Either loader may be null if that side had no generals or LoadPng never started.
    /// </summary>
    private void OnDestroy()
    {
		if (nt_top != null) {
			nt_top.Dispose ();
			nt_top = null;
		}
		if (nt_down != null) {
			nt_down.Dispose ();
			nt_down = null;
		}
    }

	public void StartBattle(){
		IsEnd = true;
	}
}
