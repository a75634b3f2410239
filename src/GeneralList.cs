/*
 * Shows the player's generals in a paged list with sorting, a country filter and a decompose mode.
 * Start waits for the team to load so each created item can be flagged as in-team, then runs the
 * base loading and wires the buttons. general_list holds the unfiltered server list, while models
 * holds the filtered, sorted subset on screen. In decompose mode, checked items collect in
 * item_selected_list. After a confirm for high-grow generals, they are sent for decomposition and
 * removed from the view and from general_list.
 */
using SimpleJson;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GeneralList : ListView<GeneralModel, GeneralItem>
{

	UIPopupList popList;
    private UILabel lbGeneralCount;
    private Player player;
    GameObject goGeneralBottom;
    GameObject goGeneralFenjie;
    GameObject goExtendAdded;

    UIButton btnFeijieToggle;
    UIButton btnFenjie;
    UIButton btnExtend;
	UIButton mingJiangBtn;

    UILabel fenjieCountLabel;

    private Dictionary<int, GeneralModel> team = new Dictionary<int, GeneralModel>();
    private List<GeneralItem> item_selected_list = new List<GeneralItem>();
    private static string fenjie_sprite_name = "icon_explode";
    private static string fenjie_back = "icon_explode_back";
    private List<GeneralModel> general_list = new List<GeneralModel>();

    UILabel lbCountryFilter;
    UIPopupList filterPopup;


    private bool bgreen = false;
    private bool bblue = false;

    protected override IEnumerator Start()
    {
		

        player = Player.instance();
        Transform tran_bottom = cacheTran.FindChild("bottom");
        goGeneralBottom = tran_bottom.gameObject;
        popList = Util.Find<UIPopupList>(tran_bottom, "choose_Popup");
		// Restores the sort key saved in the player's preferences. The onChange handler is added
		// after this assignment, so OnPopupListChange does not run for it.
		popList.value = player[Defines.PlayerPrefType.General_Sort_Key];
        goExtendAdded = tran_bottom.FindChild("add").gameObject;

        Transform tran_country_filter = tran_bottom.FindChild("country_filter");
        lbCountryFilter = Util.Find<UILabel>(tran_country_filter, "Label");
        filterPopup = tran_country_filter.GetComponent<UIPopupList>();

        EventDelegate.Add(popList.onChange, OnPopupListChange);

        Transform tran_fenjie = cacheTran.FindChild("fenjie");
        goGeneralFenjie = tran_fenjie.gameObject;
        fenjieCountLabel = Util.Find<UILabel>(tran_fenjie, "sell_label/choose_number");
        btnFenjie = Util.Find<UIButton>(tran_fenjie, "SellDownBtn");
        lbGeneralCount = Util.Find<UILabel>(tran_bottom, "wujiang_label");

        // team must be filled before base.Start creates items, because OnItemCreated reads it. The
        // loop yields a frame at a time until the getTeam callback sets the flag, which it also
        // does when the team list is null.
        bool team_loaded = false;
        player.getTeam((ls) =>
        {
            if (ls != null)
            {
                ls.ForEach((g) =>
                {
                    team.Add(g.id, g);
                });
            }
            team_loaded = true;
        }, false);
        while (!team_loaded)
        {
            yield return null;
        }
        // The base coroutine loads and shows the list. The buttons below are wired only after it
        // finishes.
        yield return StartCoroutine(base.Start());

        btnFeijieToggle = Util.Find<UIButton>(cacheTran, "btns/sell_button");
        btnExtend = Util.Find<UIButton>(cacheTran, "btns/add_button");
		mingJiangBtn = Util.Find<UIButton>(cacheTran, "btns/mingJiangBtn");

		if (Defines.InReview) {
			
			mingJiangBtn.gameObject.SetActive(false);
		}
		else {

			mingJiangBtn.gameObject.SetActive(true);
		}
        EventDelegate.Add(btnExtend.onClick, ShowExtend);
		EventDelegate.Add (mingJiangBtn.onClick, OpenSJPanel);
        EventDelegate.Add(btnFeijieToggle.onClick, OnFenjieClick);
        EventDelegate.Add(btnFenjie.onClick, Fenjie);
        EventDelegate.Add(filterPopup.onChange, OnCountryFilterChange);
        UpdateGeneralCount();
    }

	/// <summary>
	/// Last sort value applied. It starts empty, so the first non-empty choice passes the duplicate
	/// check in OnPopupListChange.
	/// </summary>
	string mCurrentSortVal = string.Empty;

    #region ListView实现

    protected override string prefab_item_path
    {
        get { return "prefab2/General/GeneralItem"; }
    }

    protected override string content_panel_path
    {
        get { return "ListViewPanel"; }
    }

    protected override bool Enable_Show_More
    {
        get
        {
            return true;
        }
    }

    protected override PomeloRequest Query()
    {
        return NetworkManager.instance.Request("player.generalHandler.list");
    }

    protected override string empty_tips_path
    {
        get { return "empty"; }
    }

    protected override List<JsonObject> ParseData(PomeloResponse resp)
    {
        JsonObject data = resp.getData();
        return Util.JsonArrayToList(data["list"]);
    }

    protected override bool OnDataLoaded(List<GeneralModel> model_list)
    {
        general_list = model_list;
        // general_list keeps the list as loaded, and the base is given a separate list instance
        // built from it.
        return base.OnDataLoaded(new List<GeneralModel>(model_list));
    }

    protected override void OnItemCreated(GeneralItem item)
    {
        // An item is marked in-team when its id is among the team loaded in Start.
        item.InTeam = team.ContainsKey(item.model.id);
    }

    protected override GeneralModel CreateModel(JsonObject obj)
    {
        return new GeneralModel(obj, player, true);
    }

    #endregion ListView实现

    void OnFenjieClick()
    {
        // The button's sprite is the mode state. The explode icon means decompose mode is off, so
        // this click turns it on and shows the back icon; the reverse click restores it.
        bool to_open = btnFeijieToggle.normalSprite == fenjie_sprite_name;
        btnFeijieToggle.normalSprite = to_open ? fenjie_back : fenjie_sprite_name;
        if (to_open)
        {
            ShowAll();
        }
        items.ForEach(item =>
        {
            item.SetActionMode(to_open ? GeneralItem.ActionMode.Select : GeneralItem.ActionMode.None);
        });
        // The normal bottom bar and the decompose bar are shown one at a time. Leaving the mode
        // refreshes the count label.
        goGeneralBottom.SetActive(!to_open);

        goGeneralFenjie.SetActive(to_open);
        if (!to_open)
        {
            UpdateGeneralCount();
        }
    }

    /// <summary>
    /// Items report their check changes here. The list holds whatever was added, so each check is
    /// expected to be matched by one uncheck.
    /// </summary>
    public void OnItemSelect(GeneralItem item, bool is_check)
    {
        if (is_check)
        {
            item_selected_list.Add(item);
        }
        else
        {
            item_selected_list.Remove(item);
        }
        UpdateFenjieInfo();
    }

    private void UpdateFenjieInfo()
    {
        // Selected count over the unfiltered total; for example, 3 checked out of 40 generals
        // shows "3/40".
        fenjieCountLabel.text = string.Format("{0}/{1}",item_selected_list.Count, general_list.Count);
    }

    public void OnBtnFenjieSelect(string name)
    {
        if (name == "green")
        {
            // Each grade button flips its own flag, so a second "green" click sets every green
            // item unchecked again.
            bgreen = !bgreen; 
            FenjieSelect(BaseGeneralModel.Grade.Green, bgreen);
        }
        else if (name == "blue")
        {
            bblue = !bblue;
            FenjieSelect(BaseGeneralModel.Grade.Blue, bblue);
        }
    }

    private void FenjieSelect(BaseGeneralModel.Grade grade, bool bstate)
    { 
        items.ForEach(it =>
        {
            if (it.model.grade == grade)
            {
                it.isCheck = bstate;
            }
        });
    }

    void OnPopupListChange()
    {
		string val = popList.value;
		// Repeated values are ignored, so the preference is saved and the list re-sorted only on a
		// real change.
		if (mCurrentSortVal == val) {
			return;
		}
		Util.Find<UILabel> (popList.transform, "Label").text = val;
		player [Defines.PlayerPrefType.General_Sort_Key] = val;
		mCurrentSortVal = val;
		// The comparer is kept in sorter so CountryFilter can apply it again after filtering.
		sorter = GeneralModel.GetSorter(val);
        Sort();
    }

    public void UpdateGeneralCount()
    {
        // Counts the models currently shown, so with a country filter active it reports the
        // filtered number against player.maxGen.
        lbGeneralCount.text = string.Format("武将数: {0} / {1}",models.Count,player.maxGen);
    }

    public void Fenjie()
    {
        if (item_selected_list.Count == 0)
        {
            MessageBox.alert("请选择欲分解武将");
            return;
        }
        StartCoroutine(doFenjie());
    }

    void OnCountryFilterChange()
    {
        string v = filterPopup.value;
        lbCountryFilter.text = v;
        // Any value other than the four country names leaves Unknow, which shows every general.
        SgCountry c = SgCountry.Unknow;
        if (v == "魏")
        {
            c = SgCountry.WEI;
        }
        else if (v == "蜀")
        {
            c = SgCountry.SU;
        }
        else if (v == "吴")
        {
            c = SgCountry.WU;
        }
        else if (v == "群")
        {
            c = SgCountry.QUN;
        }
        CountryFilter(c);
    }
    
    
    void CountryFilter(SgCountry c)
    {
        ClearItems();
        if (c == SgCountry.Unknow)
        {
            // Unknow assigns general_list itself rather than a copy, so the Sort below also
            // reorders general_list.
            models = general_list;
        }
        else
        {
            // FindAll builds a new list, so a filtered view leaves general_list's order alone.
            models = general_list.FindAll(g =>
            {
                return g.Country == c;
            });
        }
        if (sorter != null)
        {
            models.Sort(sorter);
        }
        ShowList();
        UpdateGeneralCount();
    }

    void ShowExtend()
    {
        ExtendGeneralLimit s = Util.CreateView<ExtendGeneralLimit>();
        // The result animation plays only if the extend view reports a positive extend_num when it
        // closes.
        s.onClosed += (h) =>
        {
            if (s.extend_num > 0)
            {
                ShowExtendResult(s.extend_num, s.max_gen);
            }
        };
    }
	
	private void OpenSJPanel() {
		// Sj holds the created view; while it is non-null, further clicks create nothing.
		if (this.Sj == null) {
			this.Sj = Util.CreateView<ShenJiang> (string.Empty);
		}
	}

	ShenJiang Sj;

    void ShowExtendResult(int num,int max)
    {
        // Clones the "add" label as a sibling, so each extension gets its own "+N" label; only the
        // clone is activated.
        GameObject go = NGUITools.AddChild(goExtendAdded.transform.parent.gameObject, goExtendAdded);
        UILabel lab = go.GetComponent<UILabel>();
        lab.text = string.Format("+ {0}", num);
        go.SetActive(true);
        // The stored maximum is updated at once, but the count label is refreshed only when the
        // clone's position tween finishes.
        if (max > 0)
        {
            Player.instance().maxGen = max;
            TweenPosition p = go.GetComponent<TweenPosition>();
            EventDelegate.Add(p.onFinished, () =>
            {
                UpdateGeneralCount();
            });
        }
    }

    IEnumerator doFenjie()
    {
        List<GeneralModel> gens = new List<GeneralModel>();
        item_selected_list.ForEach(it =>
        {
            gens.Add(it.model);
        });
        int growAdd = 0;
        foreach (var item in gens)
        {
            // A grow of 13 or more puts a general in the group the confirm dialog warns about; one
            // such selection is enough to require confirmation.
            if (item.grow >= 13)
            {
                growAdd++;
            }
        }
        if (growAdd > 0)
        {
            bool is_done=false;
            bool is_ok=false;
            MessageBox.confirm("[78523a]列表中存在[ab3e3e]紫色武将,\n同名武将[-]可用于高等进阶,\n是否确定分解!",ok=>
            {
                is_ok = ok;
                is_done = true;
            },"分  解");
            // Waits frame by frame for the dialog callback. Cancelling ends the coroutine without
            // sending anything.
            while (!is_done)
            {
                yield return null;   
            }
            if (!is_ok)
            {
                yield break;
            }
        }
        PomeloRequest req = player.GeneralDecomepose(gens);
        while (!req.IsDone)
        {
            yield return null;
        }
        PomeloResponse resp = req.Response;
        // On failure the selection and both lists stay as they were, so the user can try again.
        if (!resp.IsOk)
        {
            MessageBox.alert(resp.getErr());
            yield break;
        }

        // The decomposed generals are removed from the view, then from the selection, then from
        // the unfiltered list. The counter then reads 0 selected.
        RemoveItems(item_selected_list);
        item_selected_list.Clear();
        gens.ForEach(g =>
        {
            general_list.Remove(g);
        });

        UpdateFenjieInfo();
        JsonObject data = resp.getData();
        GeneralFenjie rst = Util.CreateView<GeneralFenjie>();
        // The result view receives how many generals were decomposed and the raw response data.
        rst.num = gens.Count;
        rst.json = data;
        rst.Show(View.AnimatorType.Scale);
    }
}
