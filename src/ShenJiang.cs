/*
 * Shows the player's generals in a list that can be filtered by country, army type and quality.
 * ShenJiang adds a ShenJiangList component and forwards its public UI callbacks to it.
 * ShenJiangList requests "player.generalHandler.story", sorts the reply by max_power from highest
 * to lowest, keeps every general in list_all and shows the first 50. OkOnclick refilters list_all
 * by the checked toggles in all three groups and shows up to 50 matches after half a second.
 * ShenJiangItem fills one row's widgets from its GeneralModel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;
using System;

public class ShenJiang : PopupView
{
    private ShenJiangList shenJiangList;
    /// <summary>
    /// Path of the close button that the base popup wires up.
    /// </summary>
    protected override string btn_close_path
    {
        get
        {
            return "Container/close_button";
        }
    }
    private void Awake ()
    {
        base.Awake ();

        // AddMissingComponent reuses a ShenJiangList already on the object instead of adding a
        // second one.
        this.shenJiangList = NGUITools.AddMissingComponent<ShenJiangList> (gameObject);
    }

    public void OpenChoosePanel()
    {
        shenJiangList.OpenChoosePanel ();
    }
    public void OkOnclick()
    {
        shenJiangList.OkOnclick ();
    }
    public void HideChoosePanel()
    {
        shenJiangList.HideChoosePanel ();
    }

    public void CountryAll()
    {
        shenJiangList.CountryAll ();
    }

    public void TypeAll()
    {
        shenJiangList.TypeAll ();
    }

    public void GrowAll()
    {
        shenJiangList.GrowAll ();
    }
}

public class ShenJiangList : ListView<GeneralModel,ShenJiangItem>
{   
    private GameObject togglePanel;
    private Transform country;
    private Transform type;
    private Transform grow;
    private UIToggle countryall;
    private UIToggle typeall;
    private UIToggle growall;
    private UIToggle[] CTtoggle;
    private UIToggle[] TPtoggle;
    private UIToggle[] GRtoggle;
    /// <summary>
    /// Names of the checked toggles in each group. They persist between OkOnclick calls and
    /// ChangeList updates them in place.
    /// </summary>
    List<string> countrys = new List<string>();
    List<string> types = new List<string>();
    List<string> grows = new List<string>();
    List<GameObject> objs = new List<GameObject>();
    List<GeneralModel> newList = new List<GeneralModel>();
    /// <summary>
    /// Every parsed general, unfiltered and not limited to 50; OkOnclick filters from this list.
    /// </summary>
    List<GeneralModel> list_all = new List<GeneralModel>();

    protected override string content_panel_path
    {
        get
        {
            return "Container/List_Panel";
        }
    }
    protected override string prefab_item_path
    {
        get
        {
            return "prefab2/main/item_shenjiang";
        }
    }
    protected override string loading_path
    {
        get
        {
            return "Container/loading";
        }
    }
    /// <summary>
    /// The toggles are found and wired before base.Start, so they already have handlers when the
    /// list loads.
    /// </summary>
    protected override IEnumerator Start ()
    {
        var tran = transform;
        this.togglePanel = tran.FindChild("Container/togglePanel").gameObject;
        this.country = tran.FindChild("Container/togglePanel/back/title/countrys");
        this.type = tran.FindChild("Container/togglePanel/back/title/types");
        this.grow = tran.FindChild("Container/togglePanel/back/title/grows");
        //总筛选按钮一组
        this.countryall = Util.Find<UIToggle>(country, "all");
        this.typeall = Util.Find<UIToggle>(type, "all");
        this.growall = Util.Find<UIToggle>(grow, "all");
        //总筛选按钮下的Toggles存储到list并添加各自事件
        this.CTtoggle = country.GetComponentsInChildren<UIToggle>(true);
        this.TPtoggle = type.GetComponentsInChildren<UIToggle>(true);
        this.GRtoggle = grow.GetComponentsInChildren<UIToggle>(true);
        foreach (var t in CTtoggle)
        {
            UIEventListener.Get(t.gameObject).parameter = t;
            UIEventListener.Get(t.gameObject).onClick=ToggleOnclick;
        }
        foreach (var t in TPtoggle)
        {
            UIEventListener.Get(t.gameObject).parameter = t;
            UIEventListener.Get(t.gameObject).onClick=ToggleOnclick;
        }       
        foreach (var t in GRtoggle)
        {
            UIEventListener.Get(t.gameObject).parameter = t;
            UIEventListener.Get(t.gameObject).onClick=ToggleOnclick;
        }
        yield return StartCoroutine(base.Start());
    }

    protected override PomeloRequest Query()
    {
        return NetworkManager.instance.Request("player.generalHandler.story");
    }

    private void ToggleOnclick(GameObject s)
    {
        // Unchecking any toggle clears its group's "all" toggle; checking one does not set "all"
        // again.
        var tg = UIEventListener.Get(s).parameter as UIToggle;
        if (!tg.value)
        {
            tg.transform.parent.Find("all").GetComponent<UIToggle>().value = false;
        }
    }

    public void OkOnclick()
    {
        ClearItems();
        newList.Clear();
        ChangeList(CTtoggle, countrys);
        ChangeList(TPtoggle, types);
        ChangeList(GRtoggle, grows);
        foreach (var s in list_all)
        {
            // A general is kept only if its country sprite name, armyType text and quality each
            // match the name of a checked toggle, so toggle object names must equal those values.
            // A group with nothing checked filters out everyone.
            if (countrys.Contains(s.countrySpriteName) && types.Contains(s.armyType.ToString()) && grows.Contains(s.quality))
            {
                newList.Add(s);
            }
        }
        HideChoosePanel();
        models.Clear();
        // Like the initial load, the filtered list is capped at its first 50 entries, which keep
        // the power order.
        if (newList.Count > 50)
        {
            models.AddRange(newList.GetRange(0, 50));
        }
        else
        {
            models.AddRange(newList);
        }
        // Started by name, so ShowNewInfo must keep that name; it shows the list after 0.5 s.
        StartCoroutine("ShowNewInfo");
        
    }
    IEnumerator ShowNewInfo()
    {
        yield return new WaitForSeconds(0.5f);
        ShowList();
    }
    /// <summary>
    /// Adds the names of checked toggles other than "all" and removes unchecked ones. The Contains
    /// checks keep each name in the list only once.
    /// </summary>
    private void ChangeList(UIToggle[] toggles, List<string> slist)
    {
        foreach (var s in toggles)
        {          
            if (s.value && !slist.Contains(s.gameObject.name) && s.gameObject.name !="all")
            {
                slist.Add(s.gameObject.name);
            }
            else if (!s.value && slist.Contains(s.gameObject.name))
            {
                slist.Remove(s.gameObject.name);
            }
        }       
    }

	public void HideChoosePanel()
	{
        this.togglePanel.SetActive(false);
	}

	public void OpenChoosePanel()
	{
		this.togglePanel.SetActive(true);
	}

	/// <summary>
	/// Sets every toggle in the country group, "all" included, to the "all" toggle's current value;
	/// TypeAll and GrowAll do the same for their groups.
	/// </summary>
	public void CountryAll()
	{
		if (countryall.value)
		{
			ToggleState(CTtoggle,true);
		}
		else
		{
			ToggleState(CTtoggle,false);
		}
	}

	public void TypeAll()
	{
		if (typeall.value)
		{
			ToggleState(TPtoggle,true);
		}
		else
		{
			ToggleState(TPtoggle,false);
		}
	}

	public void GrowAll()
	{
		if (growall.value)
		{
			ToggleState(GRtoggle,true);
		}
		else
		{
			ToggleState(GRtoggle,false);
		}
	}
	private void ToggleState(UIToggle[] toggles , bool bState)
	{
		foreach (UIToggle toggle in toggles)
		{
			toggle.value = bState;
		}
	}

    /// <summary>
    /// Sorts the whole reply by power and adds a GeneralModel for every entry to list_all, but
    /// returns only the first 50 entries for display.
    /// </summary>
    protected override List<JsonObject> ParseData(PomeloResponse resp)
    {
        var arr = base.ParseData(resp);
        arr.Sort(power);
        foreach (var item in arr)
        {
            GeneralModel model = new GeneralModel(item);
            list_all.Add(model);
        }
        List<JsonObject> rs = new List<JsonObject>();
        if (arr.Count > 50)
        {            
            rs.AddRange(arr.GetRange(0, 50));
            return rs;
        }
        return arr;
        
    }
    /// <summary>
    /// The parameters are taken in swapped order, so higher power sorts first. For power(a, b) with
    /// a = 900 and b = 700, s1power is 700, which is less than 900, so the result is -1 and a comes
    /// first.
    /// </summary>
    protected int power(JsonObject s2, JsonObject s1)
    {
        int s1power = Convert.ToInt32(s1["max_power"]);
        int s2power = Convert.ToInt32(s2["max_power"]);

        if (s1 != null && s2 != null)
        {
            if (s1power > s2power)
            {
                return 1;
            }
            else if (s1power < s2power)
            {
                return -1;
            }
            return 0;
        }
        return 0;
    }
}

/// <summary>
/// One list row. Start finds the widgets, then ShowItem writes the model's name, stats, power,
/// skill and country into them, shows bSprite when hasGet is true, and passes the model to the head
/// widget.
/// </summary>
public class ShenJiangItem : ListItem<GeneralModel>
{
    UILabel name;
    UILabel skill;
    UILabel wuli;
    UILabel zhili;
    UILabel tipo;
    UILabel power;
    UILabel grow;
    GameObject bSprite;
    UISprite country;
    GeneralHead head;
	

	// Use this for initialization
	void Start ()
    {
        Transform tran = this.transform;

        name = Util.Find<UILabel>(tran, "name_label");
        grow = Util.Find<UILabel>(tran, "grow/num");
        wuli = Util.Find<UILabel>(tran, "wuli/num");
        zhili = Util.Find<UILabel>(tran, "zhili/num");
        tipo = Util.Find<UILabel>(tran, "tipo/num");
        power = Util.Find<UILabel>(tran, "power");
        head = Util.Find<GeneralHead>(tran, "GeneralHead");
        bSprite = tran.Find("bSprite").gameObject;
        country = Util.Find<UISprite> (tran, "country");
        skill = Util.Find<UILabel>(tran, "skillBack/skill");

        ShowItem();
	}
    void ShowItem()
    {
        name.text = model.colorName;
        grow.text = model.grow.ToString();
        wuli.text =model.wuli.ToString();
        zhili.text =model.zhili.ToString();
        tipo.text =model.tipo.ToString();
        power.text = model.max_power.ToString();
        skill.text = model.skill.name;
        country.spriteName = model.countrySpriteName;
		country.gameObject.SetActive(true);
        bSprite.SetActive(model.hasGet);
        head.general = this.model;
    }
}
