/*
 * Popup that shows a general's stats, three attributes, skill and portrait, with strengthen and
 * evolve buttons for owned generals. Each Open overload creates the view and sets one input:
 * model, dropItem or gid. Start looks up every widget under Container/List_Panel and starts
 * LoadAndShow. If model is missing, LoadAndShow fetches it from the server by gid, fills the
 * labels through UpdateContent, then waits for the big portrait texture. Both buttons close this
 * panel before opening their own view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJson;

/// <summary>
/// 武将详情面板。
/// </summary>
public class GeneralDetailPanel : PopupView
{
	/// <summary>
	/// Set only by Open(int). It is used when neither model nor dropItem was given.
	/// </summary>
	private int gid;
	
	private UITexture texture;
	private UISprite spArmy;
	private UISprite spCountry;
	
	private UILabel lbName;
	private UISprite spRate;
	private UILabel lbSpeed;
	private UILabel lbHp;
	private UILabel lbBra;
	private UILabel lbAtk;
	private UILabel lbGrow;
	private UILabel lbLevel;
	
	private UILabel lbTipo;
	private UILabel lbWuli;
	private UILabel lbZhili;
	
	private UIButton btnQh;
	private UIButton btnEvo;
	
	private UILabel lbSkillName;
	private UILabel lbSkillType;
	private UILabel lbSkillSpeed;
	private UILabel lbSkillHurt;
	private UILabel lbSkillPower;
	private UILabel lbSkillAttr;
	private UILabel lbSkillDesc;
	
	private UIScrollView scrollView;
	
	private Transform tranSv;
	
	//获取武将的细节信息。
	public GeneralModel model
	{ get; set;}
	
	//物品中的武将信息。
	public DropItemModel dropItem
	{ get; set; }
	//设置按钮隐藏
	protected override string btn_close_path
	{
		get
		{
			return "Container/btnClose";
		}
	}

	/// <summary>
	/// Start is a coroutine so it can wait one frame after starting LoadAndShow before calling
	/// ResetPosition on the scroll view.
	/// </summary>
	IEnumerator Start () 
	{
		base.Start ();

		tranSv = cacheTran.FindChild("Container/List_Panel");
		
		spArmy = Util.Find<UISprite>(tranSv, "soloBorder/army");
		texture = Util.Find<UITexture>(tranSv, "soloBorder/pic");
		spCountry = Util.Find<UISprite>(tranSv,"soloBorder/country/Sprite");
		
		lbName = Util.Find<UILabel>(tranSv,"soloBorder/name");
		spRate = Util.Find<UISprite>(tranSv, "soloBorder/name/evo");
		lbSpeed = Util.Find<UILabel>(tranSv, "box1/attr/speed/value");
		lbHp = Util.Find<UILabel>(tranSv, "box1/attr/hp/value");
		lbBra = Util.Find<UILabel>(tranSv, "box1/attr/bra/value");
		lbGrow = Util.Find<UILabel>(tranSv, "box1/attr/grow/value");
		lbAtk = Util.Find<UILabel>(tranSv, "box1/attr/atk/value");
		lbLevel = Util.Find<UILabel>(tranSv, "box1/levelBg/level");
		
		lbTipo = Util.Find<UILabel>(tranSv, "box1/sanwei/tipo/num");
		lbWuli = Util.Find<UILabel>(tranSv, "box1/sanwei/wuli/num");
		lbZhili = Util.Find<UILabel>(tranSv, "box1/sanwei/zhili/num");
		
		lbSkillName = Util.Find<UILabel>(tranSv, "box2/attr/nameBg/name");
		lbSkillType = Util.Find<UILabel>(tranSv, "box2/attr/type/value");
		lbSkillSpeed = Util.Find<UILabel>(tranSv, "box2/attr/speed/value");
		lbSkillHurt = Util.Find<UILabel>(tranSv, "box2/attr/hurt");
		lbSkillPower = Util.Find<UILabel>(tranSv, "box2/attr/hurt/value");
		lbSkillAttr = Util.Find<UILabel>(tranSv, "box2/attr/attr/value");
		lbSkillDesc = Util.Find<UILabel>(tranSv, "box2/attr/descBg/desc");

		scrollView = tranSv.GetComponent<UIScrollView>();

		btnQh = Util.Find<UIButton>(tranSv, "box1/btnQh");
		btnEvo = Util.Find<UIButton>(tranSv, "box1/btnEvo");

		base.Start ();

		StartCoroutine (LoadAndShow());

		yield return null;
			
		scrollView.ResetPosition ();
	}
	
	IEnumerator LoadAndShow ()
	{
		//如果model没传递过来
		if(model == null){
			// dropItem's gid takes precedence over the gid field; with neither, the field's
			// default of 0 is sent.
			int tmp_gid = (dropItem == null ? this.gid : dropItem.gid);

			PomeloRequest req = NetworkManager.instance.Request("player.generalHandler.ginfo", new JsonObject() { {"gid",tmp_gid} },null);
			// Polls once per frame until the request completes. A failed response ends the
			// coroutine with nothing filled in.
			while(!req.IsDone) {
				yield return null;
			}
			PomeloResponse resp = req.Response;
			
			if(!resp.IsOk)
				yield break;
			
			// Only the first element of the response list is used.
			model = new GeneralModel(resp.getList()[0]);
		}

        //设置内容
        UpdateContent();
        // The texture callback may fire in a later frame, so the flag lets the coroutine wait per
        // frame with the loading indicator shown, then assign whatever texture arrived, which may
        // be null.
        bool tex_loaded = false;
        Find("loading", tranSv).gameObject.SetActive(true);
        Texture2D res_tex = null;
        
        GeneralTextureManager.getTexture(model,"big", (Texture2D tex) => {
            tex_loaded = true;
            res_tex = tex;
        });
        while (!tex_loaded)
        {
            yield return null;
        }
        Find("loading", tranSv).gameObject.SetActive(false);
        texture.mainTexture = res_tex;
    }

    // 设置武将详细信息。
	void UpdateContent () {
		spArmy.spriteName = model.armySpriteName;
		spCountry.spriteName = model.countrySpriteName;

		//设置武将的名字，品质，速度，战力，血量，智力，力量，智力，等级
		lbName.text = model.colorNameTwo;
		spRate.spriteName = model.starSpriteName;
		lbSpeed.text = string.Format("{0}",model.speed);
		lbHp.text = string.Format("{0}", model.hp);
		lbBra.text = string.Format("{0}", model.bra);
		lbGrow.text = string.Format("{0}", model.grow);
		lbAtk.text = string.Format("{0}", model.atk);
		lbLevel.text = string.Format("{0} / {1}", model.level, model.maxLevel);

		//设置武将的内政，武力，智力
		lbTipo.text = string.Format("{0}",model.tipo);
		lbWuli.text = string.Format("{0}",model.wuli);
		lbZhili.text = string.Format("{0}",model.zhili);
		
		//设置武将的技能信息
		GeneralSkill gs = model.skill;
		// Without a skill, the skill labels keep their prefab text.
		if(gs != null ) {
			lbSkillName.text = gs.name;
			lbSkillType.text = gs.typedesc;
			lbSkillSpeed.text = gs.spelldesc;
			lbSkillHurt.text = gs.effectdescName;
			lbSkillPower.text = gs.effectdescValue;
			lbSkillDesc.text = gs.desc;
			lbSkillAttr.text = gs.propertydesc;
		}
		SetContentVisable(true); //设置所有界面显示
        // Only a general with a positive id gets the strengthen and evolve listeners and visible
        // buttons; otherwise the buttons stay as the prefab has them.
        if(model.id > 0 ){ //强化 ＆ 进化按钮
			EventDelegate.Add(btnQh.onClick, OpenQiangHua);
			EventDelegate.Add(btnEvo.onClick, OpenAdvance);
			btnQh.gameObject.SetActive(true);
			btnEvo.gameObject.SetActive(true);
		}
	}
	
	//打开武将进化界面。
	void OpenAdvance() {
		//等级不够提示
		if (!Player.instance().isUnlock(Player.LockType.GeneralMerge, true))
		{
			// If general merging is not unlocked, the click does nothing.
			return; 
		}
		// Closes this panel first, then opens the evolve view for the same model.
		Close(View.AnimatorType.None, null, true, 0.2f, 0f);
		GeneralAdvance.Open(model);
	}
	
	public void OpenQiangHua()
	{
		Close(View.AnimatorType.None, null, true, 0.2f, 0f);
		
		// The view is shown first, and CreatePanel then fills it with the model.
		GeneralQianghua qiangHua = Util.CreateView<GeneralQianghua>(string.Empty);
		qiangHua.Show(View.AnimatorType.Scale, null, null, 0.2f ,0f);
		
		qiangHua.CreatePanel(model);
	}
	
	// 是否显示其他组件
	void SetContentVisable(bool vis) {
		// Activates each listed widget's object and sets its enabled flag to vis; the skill labels
		// are not in this list.
		MonoBehaviour[] mClears = {spArmy, spCountry, lbName, spRate, lbSpeed, lbHp, lbBra, lbGrow, lbAtk, lbLevel, lbTipo, lbWuli, lbZhili};
		foreach(MonoBehaviour m in mClears) {
			m.gameObject.SetActive(true);
			m.enabled = vis;
		}
	}
	
	//打开武将详情面板。
	public static GeneralDetailPanel Open(DropItemModel item)
	{
		GeneralDetailPanel detail = Util.CreateView<GeneralDetailPanel>(string.Empty);
		// In LoadAndShow, a set model wins over dropItem, and dropItem wins over gid.
		detail.dropItem = item; // item gid
		detail.Show(View.AnimatorType.None, null, null, 0.2f ,0f);
		return detail;
	}
	
	//打开武将详情面板。
	public static GeneralDetailPanel Open(GeneralModel model)
	{
		GeneralDetailPanel detail = Util.CreateView<GeneralDetailPanel>(string.Empty);
		detail.model = model;
		detail.Show(View.AnimatorType.None, null, null, 0.2f ,0f);
		
		return detail;
	}

	public static GeneralDetailPanel Open(int gid) {
		GeneralDetailPanel detail = Util.CreateView<GeneralDetailPanel>(string.Empty);
		detail.gid = gid;
		detail.Show(View.AnimatorType.None, null, null, 0.2f ,0f);
		
		return detail;
	}
}
