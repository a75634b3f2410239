/*
 * Fills an enlist-screen detail panel with one general's data. Start renders the model assigned to
 * the public field, if any, and UpdateGeneral can be called again later with any model to redraw.
 * Every value is written into child widgets found by fixed paths under this object's transform, so
 * those paths must match the panel's hierarchy. UpdateGeneral does not store its argument back
 * into the field.
 */
using UnityEngine;

public class EnlistGeneralDetail : View {
	/// <summary>
	/// Only read by Start; a value assigned before Start runs is drawn automatically, while later
	/// changes need an explicit UpdateGeneral call.
	/// </summary>
	public GeneralModel general = null;

	void Start () {
		if(general != null)
		{
			UpdateGeneral(general);
		}
	}

	/// <summary>
	/// The parameter shadows the field, so redrawing with a different model leaves the field
	/// unchanged.
	/// </summary>
	public void UpdateGeneral(GeneralModel general)
	{
		Transform parent = transform;
		// The four stat labels share this parent, so it is looked up once and the following
		// lookups use paths relative to it.
		Transform attr = Find("Container/title/back/Sprite/attr", parent).transform;
		Find<UILabel>("atk/value", attr).text = general.BaseAtk.ToString();
		Find<UILabel>("bra/value", attr).text = general.BaseBra.ToString();
		Find<UILabel>("hp/value", attr).text = general.BaseHp.ToString();
		Find<UILabel>("speed/value", attr).text = general.speed.ToString();
		// Level always shows 1 as the current value; for example a maxLevel of 60 shows "1/60".
		Find<UILabel>("Container/title/back/Sprite/levelBg/level", parent).text = "1/" + general.maxLevel;
		Find<UILabel>("Container/title/back/Sprite/skill/name", parent).text = general.skill.name;
		Find<UILabel>("Container/title/back/Sprite/skill/desc", parent).text = general.skill.desc;

		Find<UILabel>("Container/labelPanel/soloBorder/name", parent).text = general.colorNameTwo;

		UISprite star = Find<UISprite>("Container/labelPanel/soloBorder/name/evo", parent);
		star.spriteName = general.starSpriteName;
        // The star offset is chosen from the name's character count: 3 characters give (65, 1, 0),
        // 4 give (80, 2, 0), and any other length falls back to (55, 2, 0).
        if (general.name.Length == 3)
        {
            star.transform.localPosition = new Vector3(65f, 1f, 0f);
        }
        else if (general.name.Length == 4)
        {
            star.transform.localPosition = new Vector3(80f, 2f, 0f);
        }
        else
        {
            star.transform.localPosition = new Vector3(55f, 2f, 0f);
        }

        // Activated on every call, so the star is shown whatever state the panel was left in.
        star.gameObject.SetActive(true);


        Find<UILabel>("Container/labelPanel/soloBorder/wuli/num", parent).text = general.wuli.ToString();
		Find<UILabel>("Container/labelPanel/soloBorder/zhili/num", parent).text = general.zhili.ToString();
		Find<UILabel>("Container/labelPanel/soloBorder/tipo/num", parent).text = general.tipo.ToString();
		Find<UISprite>("Container/labelPanel/soloBorder/army", parent).spriteName = general.armySpriteName;
		Find<UISprite>("Container/labelPanel/soloBorder/country/Sprite", parent).spriteName = general.countrySpriteName;
	}
}
