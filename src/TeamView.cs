/*
 * Runs the team screen, where the player views the generals in five team slots and manages their
 * equipment. Start waits for LoadTeam to copy the player's team into arrTeam, then wires up the
 * slots, the four equipment items and the info widgets, and shows slot 0. Choosing a member slides
 * a highlight tween to that slot; when the tween finishes, OnHeadFocused shows the portrait and
 * OnMemberChange refreshes stats, equipment and upgrade hints. Equipment is tracked per position
 * in posEquipments alongside each general's own slots, and each change is also sent to the server.
 * Face and portrait textures are cached by gid and released when a general is replaced or the view
 * is destroyed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;

using Type = System.Type;

public class TeamView : View {
	/// <summary>
	/// Set in Awake; CloseIfExist uses it to close the open screen.
	/// </summary>
	public static TeamView instance;

	GameObject goBtnEvo, goBtnChange, goBtnQhua, goBtnGeneralList;
	public GameObject goLoading;
	GameObject goPicLoading;

	public Transform tran_equipments;

	Transform select_tran;
	TweenPosition select_tween;

	UITexture picTexture;

	/// <summary>
	/// Replaced by player.teamSize in Start; slots at or beyond this index are shown as Disabled.
	/// </summary>
	private int generalLimit = 3;


	private UIWidget wgContainer;
	private UIPanel panel;
    private bool mInited = false;
	private Player player;
	public List<Transform> teamTran = new List<Transform>();
	private UILabel lbPower;
	private UIWidget wSolo;
	public Transform info;
	private UILabel lbName;
	private UISprite evoName;
	private UILabel wuli;
	private UILabel zhili;
	private UILabel tipo;
	private UISprite spCountry;
    private UISprite spArmy;
	private UISprite aiSprite;
	private UILabel lbLevel;
	private UILabel skillName;
	private UILabel skillDesc;
	private UILabel lbAtk;
	private UILabel lbBra;
	private UILabel lbHp;
	private UILabel lbSpeed;
	private UILabel lbGrow;
	private UIGrid grid;
	public GameObject container;

	/// <summary>
	/// Five fixed slots, null when empty; index i lines up with teamTran[i] (after sorting) and
	/// posEquipments[i].
	/// </summary>
	public GeneralModel[] arrTeam = new GeneralModel[5];
	/// <summary>
	/// One map per team position, pre-seeded with all four kinds so indexer reads never throw. The
	/// map belongs to the position, not the general, so UpGeneral can dress a new general in the
	/// equipment the slot already held.
	/// </summary>
	private Dictionary<EquipmentModel.Kind, EquipmentModel>[] posEquipments = {
		new Dictionary<EquipmentModel.Kind, EquipmentModel>{
			{ EquipmentModel.Kind.Helmet, null }, 
			{ EquipmentModel.Kind.Wrist, null }, 
			{ EquipmentModel.Kind.Weapon, null }, 
			{ EquipmentModel.Kind.Armor, null }, 
		},
		new Dictionary<EquipmentModel.Kind, EquipmentModel>{
			{ EquipmentModel.Kind.Helmet, null }, 
			{ EquipmentModel.Kind.Wrist, null }, 
			{ EquipmentModel.Kind.Weapon, null }, 
			{ EquipmentModel.Kind.Armor, null }, 
		},
		new Dictionary<EquipmentModel.Kind, EquipmentModel>{
			{ EquipmentModel.Kind.Helmet, null }, 
			{ EquipmentModel.Kind.Wrist, null }, 
			{ EquipmentModel.Kind.Weapon, null }, 
			{ EquipmentModel.Kind.Armor, null }, 
		},
		new Dictionary<EquipmentModel.Kind, EquipmentModel>{
			{ EquipmentModel.Kind.Helmet, null }, 
			{ EquipmentModel.Kind.Wrist, null }, 
			{ EquipmentModel.Kind.Weapon, null }, 
			{ EquipmentModel.Kind.Armor, null }, 
		},
		new Dictionary<EquipmentModel.Kind, EquipmentModel>{
			{ EquipmentModel.Kind.Helmet, null }, 
			{ EquipmentModel.Kind.Wrist, null }, 
			{ EquipmentModel.Kind.Weapon, null }, 
			{ EquipmentModel.Kind.Armor, null }, 
		},
	};

	public Dictionary<EquipmentModel.Kind, TeamEquuipmentItem> equipmentItems =
		new Dictionary<EquipmentModel.Kind, TeamEquuipmentItem>();

	/// <summary>
	/// Created only when updateLayout finds a narrow clip region, so it stays null otherwise and
	/// the swipe handlers check for that.
	/// </summary>
	TweenHeight soloTw;

	Transform frontPanel;

	private bool mTeamLoaded = false;
	/// <summary>
	/// Stays -1 until the first successful ShowMember; while it is -1, CurrentGeneral and
	/// CurrentEquipments return null.
	/// </summary>
	private int mCurrentMemberIndex = -1;
	/// <summary>
	/// Snapshot of the current general's stats from the last OnEquipmentChange, used to compute the
	/// deltas shown after a change.
	/// </summary>
	private int org_atk;
	private int org_hp;
	private int org_bra;
	/// <summary>
	/// Holds the first free equipment of each kind from the last freeEquips response;
	/// CheckTopFreeEquipment skips the request when this is non-empty and clear is false.
	/// </summary>
	private List<EquipmentModel> topFreeEquipments = new List<EquipmentModel>();
	private Dictionary<int, NetworkTexture> small_textures = new Dictionary<int, NetworkTexture>();
	private Dictionary<int, NetworkTexture> big_textrues = new Dictionary<int, NetworkTexture>();

	/// <summary>
	/// Builds a new list on every read, holding the non-null slots in slot order.
	/// </summary>
	public List<GeneralModel> teamList {
		get {
			List<GeneralModel> list = new List<GeneralModel>();
			foreach(var g in arrTeam){
				if (g == null)
					continue;
				list.Add(g);
			}
			return list;
		}
	}

	/// <summary>
	/// Slot being filled from ShowUpGenerals; -1 means the current member is being replaced
	/// instead. UpGeneral resets it after filling an empty slot.
	/// </summary>
	private int up_index = -1;
	private int changeIndex = -1;

	/// <summary>
	/// Order matters here: the team must be loaded before slot styles read arrTeam, and ShowMember
	/// does nothing until mTeamLoaded is true.
	/// </summary>
	IEnumerator Start() {
        base.Start();

        wgContainer = Find<UIWidget>("Container");
        panel = GetComponent<UIPanel>();
        wSolo = Find<UIWidget>("Container/solo");

        picTexture = Util.Find<UITexture>(cacheTran, "Container/pic");
        goPicLoading = cacheTran.FindChild("Container/loading").gameObject;

        // Kept visible while the team loads and the widgets are wired, and hidden again just
        // before the first member is shown.
        goLoading.SetActive(true);

        player = Player.instance();
        generalLimit = player.teamSize;

        yield return StartCoroutine(LoadTeam());

        List<string> containers = new List<string>()
        {
            "m1"
            , "m2"
            , "m3"
            , "m4"
            , "m5"
        };

        // For example, with teamSize 3, slots m1 to m3 become Default or Add depending on whether
        // a general is present, and m4 and m5 become Disabled.
        int idx = 0;
        for (int i = 0; i < containers.Count; i++)
        {
            string gameObjectName = containers[i];
            var tran = Find("team/" + gameObjectName, wgContainer.transform);
            teamTran.Add(tran);
            var item = tran.GetComponent<TeamFaceItem>();
            EventDelegate.Add(tran.GetComponent<UIButton>().onClick, teamItemClickHandle);
            if (idx < generalLimit)
            {
                if (arrTeam[idx] != null)
                {
                    item.style = TeamFaceItem.Style.Default;
                }
                else
                {
                    item.style = TeamFaceItem.Style.Add;
                }
            }
            else
            {
                item.style = TeamFaceItem.Style.Disabled;
            }
            idx++;
        }

        grid = Find<UIGrid>("team", wgContainer.transform);
        // Sorting by name makes teamTran[i] the object "m{i+1}", which teamItemClickHandle and the
        // texture code rely on.
        teamTran.Sort(UIGrid.SortByName);

        //右侧the panel
        frontPanel = Find("Container/FrontPanel");

        this.equipmentItems.Add(EquipmentModel.Kind.Helmet, Util.Find<TeamEquuipmentItem>(frontPanel, "equipments/Helmet"));
        this.equipmentItems.Add(EquipmentModel.Kind.Armor, Util.Find<TeamEquuipmentItem>(frontPanel, "equipments/Armor"));
        this.equipmentItems.Add(EquipmentModel.Kind.Weapon, Util.Find<TeamEquuipmentItem>(frontPanel, "equipments/Weapon"));
        this.equipmentItems.Add(EquipmentModel.Kind.Wrist, Util.Find<TeamEquuipmentItem>(frontPanel, "equipments/Wrist"));
        foreach (TeamEquuipmentItem equip_item in equipmentItems.Values)
        {
            UIEventListener.Get(equip_item.gameObject).onClick += OnEquipmentItemClick;
        }
        UIEventListener.Get(frontPanel.FindChild("info/btnAutoChange").gameObject).onClick += OnAutoChangeClick;

        lbName = FindLabel("info/name", frontPanel);
        evoName = Find<UISprite>("info/name/evo", frontPanel);
        wuli = FindLabel("info/wuli/num", frontPanel);
        zhili = FindLabel("info/zhili/num", frontPanel);
        tipo = FindLabel("info/tipo/num", frontPanel);
        lbPower = FindLabel("info/powerBg/power", frontPanel);
        spArmy = Find<UISprite>("info/army", frontPanel);
        spCountry = Find<UISprite>("info/country/Sprite", frontPanel);

        lbLevel = Find<UILabel>("level", info);
        skillName = Find<UILabel>("skill/name", info);
        skillDesc = Find<UILabel>("skill/desc", info);
        lbAtk = Find<UILabel>("attr/atk/value", info);
        lbBra = Find<UILabel>("attr/bra/value", info);
        lbHp = Find<UILabel>("attr/hp/value", info);
        lbSpeed = Find<UILabel>("attr/speed/value", info);
        lbGrow = Find<UILabel>("attr/grow/value", info);


        select_tran = Find("team/selected", wgContainer.transform);
        select_tween = select_tran.GetComponent<TweenPosition>();
        // The member refresh runs only when the highlight finishes moving, so the panel changes
        // after the animation ends.
        EventDelegate.Add(select_tween.onFinished, OnHeadFocused);
        container = transform.FindChild("Container").gameObject;



        goBtnGeneralList = transform.FindChild("Container/team/mBtnGeneralList").gameObject;
        UIEventListener.Get(goBtnGeneralList.gameObject).onClick += Choose;

        // Needs panel, wSolo and grid, so it must run after those are found.
        updateLayout();

        // The info widgets stay hidden until updateGeneralInfo fills them and shows them again.
        spArmy.gameObject.SetActive(false);
        spCountry.gameObject.SetActive(false);
        lbName.gameObject.SetActive(false);
        evoName.gameObject.SetActive(false);
        tipo.gameObject.SetActive(false);
        wuli.gameObject.SetActive(false);
        zhili.gameObject.SetActive(false);
        lbLevel.gameObject.SetActive(false);
        skillName.gameObject.SetActive(false);
        skillDesc.gameObject.SetActive(false);
        lbAtk.gameObject.SetActive(false);
        lbBra.gameObject.SetActive(false);
        lbHp.gameObject.SetActive(false);
        lbSpeed.gameObject.SetActive(false);
        lbGrow.gameObject.SetActive(false);

        goBtnEvo = info.FindChild("btnEvo").gameObject;
        goBtnEvo.gameObject.SetActive(true);
        // When merging is locked, the button stays clickable but uses the disabled look;
        // OnEvoClick checks the unlock state itself.
        if (!player.isGeneralMergeUnlock)
        {
            UIButton btn = goBtnEvo.GetComponent<UIButton>();
            btn.normalSprite = btn.disabledSprite;
        }
        goBtnChange = info.FindChild("btnChange").gameObject;
        goBtnQhua = info.FindChild("btnQh").gameObject;

        UIEventListener.Get(picTexture.gameObject).onClick += OnPicClick;
        EventDelegate.Add(goBtnChange.GetComponent<UIButton>().onClick, OnChangeClick);
        EventDelegate.Add(goBtnEvo.GetComponent<UIButton>().onClick, OnEvoClick);
        EventDelegate.Add(goBtnQhua.GetComponent<UIButton>().onClick, OnQianghuaClick);

        goLoading.SetActive(false);

        // ShowMember(0) only focuses slot 0 if it holds a general; otherwise no member is selected
        // yet.
        LoadTextures();
        ShowMember(0);
        StartCoroutine(CheckTopFreeEquipment(true));
        _isReady = true;
    }

	/// <summary>
	/// Sets the static instance before Start runs.
	/// </summary>
	protected override void Awake(){
		base.Awake();
		instance = this;
	}

	/// <summary>
	/// Copies each present general's four equipment slots into that position's map; positions whose
	/// slot is empty keep their previous entries.
	/// </summary>
	void UpdateEquipmentFromTeam(){
		GeneralModel gm = null;
		for (int idx = 0, c = arrTeam.Length; idx < c; idx++) {
			gm = arrTeam[idx];
			if(gm == null)
				continue;
			posEquipments[idx][EquipmentModel.Kind.Helmet] = gm.Helmet;
			posEquipments[idx][EquipmentModel.Kind.Wrist] = gm.Wrist;
			posEquipments[idx][EquipmentModel.Kind.Weapon] = gm.Weapon;
			posEquipments[idx][EquipmentModel.Kind.Armor] = gm.Armor;
		}
	}

	/// <summary>
	/// Polls once per frame until the getTeam callback sets mTeamLoaded. List.CopyTo throws if the
	/// returned team has more than the five slots.
	/// </summary>
	IEnumerator LoadTeam(){
		player.getTeam(delegate(List<GeneralModel> team) {
			team.CopyTo (arrTeam);
			ValidTeamPosition ();
			UpdateEquipmentFromTeam();
			mTeamLoaded = true;
		}, false);
		while(!mTeamLoaded)
			yield return null;
	}

	public GeneralModel CurrentGeneral {
		get{ return mCurrentMemberIndex > -1 ? arrTeam [mCurrentMemberIndex] : null;}
	}

	public Dictionary<EquipmentModel.Kind, EquipmentModel> CurrentEquipments {
		get { return mCurrentMemberIndex > -1 ? this.posEquipments[mCurrentMemberIndex] : null; }
	}

	/// <summary>
	/// Clamps the index to 0..4, so a swipe past either end stays on the edge slot. It refocuses
	/// only when the slot has a general and differs from the current one, unless force is set.
	/// </summary>
	public void ShowMember ( int index, bool force = false ) {
		if(!mTeamLoaded)
			return;
		if (index < 0)
			index = 0;
		else if (index >= arrTeam.Length)
			index = arrTeam.Length - 1;
		if (arrTeam [index] != null && index != mCurrentMemberIndex
			|| force
			) {
			mCurrentMemberIndex = index;
			focus (index);
		}
	}



	void OnPicClick ( GameObject go ) {
		GeneralModel gen = CurrentGeneral;
		if (gen != null) {
			GeneralDetailPanel.Open(CurrentGeneral);
		}
	}

	/// <summary>
	/// First focus places the highlight directly and refreshes at once. The same position also
	/// refreshes at once, because no tween would run to fire onFinished. Otherwise it tweens from
	/// its current spot, and OnHeadFocused runs when the tween finishes.
	/// </summary>
	void focus(int index){
		Transform tran = teamTran [index];
		GameObject go = select_tween.gameObject;
		if (!go.activeSelf) {
			go.SetActive(true);
			select_tran.localPosition = tran.localPosition;
			OnHeadFocused ();
		} else {
			if (tran.localPosition == select_tran.localPosition) {
				OnHeadFocused ();
			} else {
				select_tween.SetStartToCurrentValue ();
				select_tween.to = tran.localPosition;
				select_tween.ResetToBeginning ();
				select_tween.PlayForward ();
			}
		}
	}


	/// <summary>
	/// With show_tip, the info panel is redrawn and the change against the snapshot is shown; for
	/// example, atk going from 120 to 150 shows +30. The snapshot is then retaken, so every call
	/// needs a current general.
	/// </summary>
	void OnEquipmentChange(bool show_tip = false, bool check_top_equip = false){
		GeneralModel gm = CurrentGeneral;
		if (show_tip) {
			updateGeneralInfo(null);
			ShowGeneralPropertyChange(gm.hp - org_hp, gm.bra - org_bra, gm.atk - org_atk);
		}
		org_atk = gm.atk;
		org_hp = gm.hp;
		org_bra = gm.bra;
		if (check_top_equip) {
			CheckAndActiveSuiteLight();
			StartCoroutine(CheckTopFreeEquipment(true));
		}
	}

	/// <summary>
	/// Restarts the suite_light animation on every equipment item whose CheckSuiteActive reports
	/// true.
	/// </summary>
	void CheckAndActiveSuiteLight(){
		List<TeamEquuipmentItem> suite_items = new List<TeamEquuipmentItem> ();
		foreach (TeamEquuipmentItem item in equipmentItems.Values) {
			if(item.CheckSuiteActive()){
				suite_items.Add(item);
			}
		}
		suite_items.ForEach (it => {
			var light = Util.Find<UISpriteAnimation>(it.transform, "suite_light");
			light.Reset();
		});
	}

	/// <summary>
	/// OnEquipmentChange is called without a tip here, so it only retakes the stat snapshot; the
	/// next delta is then measured against the newly shown member.
	/// </summary>
	void OnMemberChange(){
		updateGeneralInfo (null);
		CheckAndActiveSuiteLight ();
		OnEquipmentChange();
		StartCoroutine(CheckTopFreeEquipment(true));
	}

	/// <summary>
	/// The server picks equipment for the current position. Each returned item is applied without
	/// its own refresh, and one refresh with a tip follows. The this == null test catches a view
	/// destroyed before the response arrives.
	/// </summary>
	void OnAutoChangeClick(GameObject go){
		NetworkManager.instance.Request ("player.equipHandler.changeAll", new JsonObject {
			{"loc", mCurrentMemberIndex }
		}, resp => {
		   if(this == null){
				return;
		   }
			if(!resp.IsOk){
				return;
			}
			var list = resp.getList();
			if(list.Count == 0){
			    return;
			}
			list.ForEach (d => {
				SetupEquipment(new EquipmentModel(d), false);
			});
			OnEquipmentChange(true, true);
		});
	}

	/// <summary>
	/// Maps the clicked object's name to an equipment kind. Unknown names and items in Default
	/// state, which is set when no member is selected, are ignored. A filled slot opens the detail
	/// view, and an empty one opens the setup panel.
	/// </summary>
	void OnEquipmentItemClick(GameObject go){
		EquipmentModel.Kind kind = EquipmentModel.Kind.Unknow;

		string kstring = go.name;
		switch (kstring) {
		case "Weapon":
			kind = EquipmentModel.Kind.Weapon;
		    break;
		case "Armor":
			kind = EquipmentModel.Kind.Armor;
			break;
		case "Helmet":
			kind = EquipmentModel.Kind.Helmet;
			break;
		case "Wrist":
			kind = EquipmentModel.Kind.Wrist;
			break;
		}
		TeamEquuipmentItem item = go.GetComponent<TeamEquuipmentItem>();
		if (kind == EquipmentModel.Kind.Unknow || item == null || item.state == TeamEquuipmentItem.State.Default) {
			return;	
		}
		if (item.equipment != null) {
			ShowEquipmentDetail(item.equipment);
		} else {
			OpenEquipmentSetupPanel(kind);
		}
	}

	void ShowEquipmentDetail(EquipmentModel equip){
		var panel = Util.CreateView<EquipmentDetail>(String.Empty);
		panel.equipment = equip;
		panel.teamPanel = this;
		panel.Show(AnimatorType.Fade);
	}

	void OpenEquipmentSetupPanel(EquipmentModel.Kind kind, EquipmentModel ignoreEquipment = null){
		var panel = Util.CreateView<EquipmentSetupPanel>(String.Empty);
		panel.kind = kind;
		panel.equipment = ignoreEquipment;
		panel.teamPanel = this;
		panel.Show(AnimatorType.Fade);
	}

	/// <summary>
	/// Keeps each equipment id on one position at most. It searches every position, including the
	/// current one, for that id and removes it from the holder's map and general, stopping at the
	/// first match. It then places the item on the current position.
	/// </summary>
	void setPositionEquipment(EquipmentModel eq){
		for (int i = 0, c = arrTeam.Length; i < c; i++) {
			Dictionary<EquipmentModel.Kind, EquipmentModel> kv = this.posEquipments[i];
			if(kv[eq.kind] != null && kv[eq.kind].id == eq.id) {
				if(arrTeam[i] != null) {
					arrTeam[i].TakeOffEquipment(kv[eq.kind]);
				}
				kv[eq.kind] = null;
				break;
			}
		}
		this.posEquipments[mCurrentMemberIndex][eq.kind] = eq;
	}

	/// <summary>
	/// Local state is updated first, then the change is sent to the server. OnAutoChangeClick
	/// passes showChange false so that a batch ends with one refresh.
	/// </summary>
	public void SetupEquipment(EquipmentModel equip, bool showChange = true){
		setPositionEquipment(equip);
		CurrentGeneral.SetupEquipment(equip);
	    SaveChangeEquipment(equip);
		if (showChange) {
			OnEquipmentChange(true, true);
		}
	}

	/// <summary>
	/// Recalculates the current general's fight stats and shows the difference from the last
	/// snapshot.
	/// </summary>
	public void RefreshGeneralInfo(){
		var cg = CurrentGeneral;
		if (cg == null) {
			return;
		}
		cg.RecalcFightProperty();
		OnEquipmentChange(true);
	}

	/// <summary>
	/// Groups free equipment by kind from the server, then turns on topLight for each Full slot
	/// whose kind has a free item with higher grow. For example, an equipped weapon with grow 5 and
	/// free weapons with grow 3 and 7 light the weapon slot. When the request is skipped, the
	/// grouping stays empty and no light changes.
	/// </summary>
	IEnumerator CheckTopFreeEquipment(bool clear = false){
		Dictionary<EquipmentModel.Kind, List<EquipmentModel>> dic_free_equips = 
			new Dictionary<EquipmentModel.Kind, List<EquipmentModel>>();
		int size = topFreeEquipments.Count;
		EquipmentModel fixEquip = null;
		Dictionary<string, object> kv = null;
		if (clear || size == 0) {
			yield return NetworkManager.instance.Request("player.equipHandler.freeEquips").waitDone(response => {
				var list = response.getList();
				fixEquip = null;
				size = list.Count;
				for (int i = 0; i < size; i ++){
					kv = list[i];
					fixEquip = new EquipmentModel((JsonObject)kv);
					if(!dic_free_equips.ContainsKey(fixEquip.kind)){
						dic_free_equips.Add(fixEquip.kind, new List<EquipmentModel>{ fixEquip });
					}else{
						dic_free_equips[fixEquip.kind].Add(fixEquip);
					}
				}
				topFreeEquipments.Clear();
				foreach(var kvp in dic_free_equips){
					if(kvp.Value.Count == 0)
						continue;
					topFreeEquipments.Add(kvp.Value[0]);
				}
			});
		}
		// Only Full slots are checked, so empty slots never change their topLight here.
		foreach (KeyValuePair<EquipmentModel.Kind, TeamEquuipmentItem> kvp in equipmentItems) {
			TeamEquuipmentItem item = kvp.Value;
			if (item.state == TeamEquuipmentItem.State.Full) {
				if(!dic_free_equips.ContainsKey(kvp.Key))
					continue;
				equipmentItems [kvp.Key].topLight.gameObject.SetActive(false);
				var lst = dic_free_equips[kvp.Key];
				size = lst.Count;
				for(int i = 0; i < size; i++){
					var eq = lst[i];
					if(eq.kind == kvp.Key && eq.grow > equipmentItems[kvp.Key].equipment.grow){
						equipmentItems [kvp.Key].topLight.gameObject.SetActive(true);
						break;
					}else{
						equipmentItems [kvp.Key].topLight.gameObject.SetActive(false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Clones the hidden PowerChangeLabel template and writes one colored line per nonzero change,
	/// with sign and absolute value. For example, hp_change -40 gives a line ending in "-40" in the
	/// loss color. The clone destroys itself after 2 seconds.
	/// </summary>
	void ShowGeneralPropertyChange(int hp_change, int bra_change, int atk_change){
		GameObject label = frontPanel.FindChild("PowerChangeLabel").gameObject;
		GameObject go = NGUITools.AddChild(frontPanel.gameObject, label);
		UILabel l =  go.GetComponent<UILabel>();
		List<string> lines = new List<string>();
		if(hp_change != 0){
			lines.Add(string.Format("[{0}]兵力 {1}{2}[-]", hp_change > 0 ? "46ff1b" : "ff3e3e", hp_change > 0 ? "+" : "-", Mathf.Abs(hp_change)));
		}
		if(bra_change != 0){
			lines.Add(string.Format("[{0}]谋略 {1}{2}[-]", bra_change > 0 ? "46ff1b" : "ff3e3e", bra_change > 0 ? "+" : "-", Mathf.Abs(bra_change)));
		}
		if(atk_change != 0){
			lines.Add(string.Format("[{0}]攻击 {1}{2}[-]", atk_change > 0 ? "46ff1b" : "ff3e3e", atk_change > 0 ? "+" : "-", Mathf.Abs(atk_change)));
		}
		l.text = string.Join("\n", lines.ToArray<string>());
		go.SetActive(true);
		Destroy(go, 2f);
	}

	/// <summary>
	/// Updates the position map and the general first, refreshes with a tip, and then tells the
	/// server; the response is not read.
	/// </summary>
	public void TakeOffEquipment(EquipmentModel equip){
		var equips = this.CurrentEquipments;
		equips[equip.kind] = null;
		GeneralModel gen = CurrentGeneral;
		gen.TakeOffEquipment (equip);
		OnEquipmentChange (true, true);
		NetworkManager.instance.Request ("player.equipHandler.unload", new JsonObject{
			{ "eid", equip.id }
		});
	}

  /// <summary>
  /// Sends the current position and the equipment id; the response is not read.
  /// </summary>
  private void SaveChangeEquipment(EquipmentModel model) {
    NetworkManager.instance.Request ("player.equipHandler.changeOne", new JsonObject {
      { "loc", mCurrentMemberIndex },
      { "eid", model.id }
    });
  }

	/// <summary>
	/// Clears the old portrait first. A cached, finished texture is shown at once; otherwise the
	/// spinner stays until LoadBigTexture calls CheckAndShowPic.
	/// </summary>
	void OnHeadFocused () {
		GeneralModel gen = CurrentGeneral;
		picTexture.mainTexture = null;
		NetworkTexture nt = null;
		if(big_textrues.TryGetValue(gen.gid, out nt) && nt.isDone) {
			ShowPic(nt.texture);
		}else{
			goPicLoading.SetActive(true);
		}
		OnMemberChange ();
	}

	void ShowPic(Texture2D tex) {
		picTexture.mainTexture = tex;
		goPicLoading.SetActive(false);
	}

	/// <summary>
	/// Queues all face downloads before any portrait download; gids already in a cache are not
	/// downloaded again.
	/// </summary>
	void LoadTextures () {
		foreach (var gen in arrTeam) {
			if (gen != null) {
				StartCoroutine(LoadSmallTexture(gen.gid, gen.small_uri));
			}
		}
		foreach (var gen in arrTeam) {
			if (gen != null) {
				StartCoroutine(LoadBigTexture(gen.gid, gen.png_uri));
			}
		}
	}

  /// <summary>
  /// A new entry goes into the cache before its download is awaited, so a later call for the same
  /// gid sees it in flight and exits, leaving the first coroutine to apply it. A finished entry is
  /// applied right away.
  /// </summary>
  IEnumerator LoadSmallTexture(int gid, string uri){
      NetworkTexture st = null;
      small_textures.TryGetValue(gid, out st);
      if(st == null) {
          st = new NetworkTexture(uri);
          small_textures.Add(gid, st);
          yield return StartCoroutine(st.Execture());
      }else if(!st.isDone) {
          yield break;
      }
      OnSmallTextureLoaded(gid, st.texture);
  }

  /// <summary>
  /// Applies the texture to every slot whose general has this gid, not just the first one found.
  /// </summary>
  void OnSmallTextureLoaded(int gid, Texture2D tex) {
	GeneralModel gen = null;
	for (int idx = 0, c = arrTeam.Length; idx < c; idx++) {
		gen = arrTeam[idx];
		if(gen != null && gen.gid == gid) {
			SetSmallTexture(gen, teamTran[idx], tex);
		}
	}
  }
  /// <summary>
  /// Hides the placeholder background and shows the border and face once a texture exists.
  /// </summary>
  void SetSmallTexture(GeneralModel gen, Transform tran, Texture2D tex) {
		GameObject bg = tran.FindChild("bg").gameObject;
		UISprite border = Util.Find<UISprite>(tran, "border");
		border.spriteName = gen.border;
		UITexture face = Util.Find<UITexture>(tran, "face");
		face.mainTexture = tex;

		bg.SetActive(false);
		border.gameObject.SetActive(true);
		face.gameObject.SetActive(true);
  }

  /// <summary>
  /// Uses the same cache rules as LoadSmallTexture, with the portrait cache.
  /// </summary>
  IEnumerator LoadBigTexture(int gid, string uri){
	NetworkTexture bt = null;
	big_textrues.TryGetValue (gid, out bt);
	if (bt == null) {
		bt = new NetworkTexture (uri);
		big_textrues.Add (gid, bt);
		yield return StartCoroutine (bt.Execture ());
	} else if (!bt.isDone) {
		yield break;
	}
	CheckAndShowPic (gid, bt.texture);
  }

  /// <summary>
  /// Shows the portrait only if its general is still the selected one, so a late download does not
  /// replace another member's picture.
  /// </summary>
  private void CheckAndShowPic(int gid, Texture2D tex){
	GeneralModel gen = CurrentGeneral;
	if(gen != null && gen.gid == gid) {
		ShowPic(tex);
	}
  }

  /// <summary>
  /// For example, a clip width of 1000 gives offset 1072 - 1000 = 72 and a solo height of 640 - 72
  /// - 20 = 548, and the added tween can grow it back to 640 in 0.25 s. A clip z of 768 or more
  /// widens the grid cells.
  /// </summary>
  void updateLayout() {
		Vector4 clip = panel.finalClipRegion;
		float width = 1136 - 64;
		if (clip.w < width) {
			int offset = (int)width - Mathf.RoundToInt (clip.w);
			wSolo.height = 640 - offset - 20;
			soloTw = wSolo.gameObject.AddComponent<TweenHeight>();
			soloTw.enabled = false;
			soloTw.from = wSolo.height;
			soloTw.to = 640;
			soloTw.duration = 0.25f;
		}
		if (clip.z >= 768) {
			grid.cellWidth = 117;
		}
	}

	void OnChangeClick () {
		ShowUpGenerals (-1);
	}

	/// <summary>
	/// A non-negative index means an empty slot is being filled; otherwise the picker opens on the
	/// current member. Whatever is selected when the picker closes goes to UpGeneral.
	/// </summary>
	public void ShowUpGenerals(int index = -1) {
		up_index = index > -1 ? index : -1;
		ChangeGeneral cg = ChangeGeneral.Open(this.arrTeam, up_index > -1 ? up_index : mCurrentMemberIndex);
		cg.onClosed += (isHide) => {
			if(cg != null && cg.list != null && cg.list.GeneralSelected != null) {
				UpGeneral(cg.list.GeneralSelected);
			}
		};
	}

	void OnQianghuaClick () {
		ShowQianghGenerals (-1);
	}

	/// <summary>
	/// Disables the button for two seconds through BtnEnable so that repeated taps cannot open the
	/// screen twice.
	/// </summary>
	public void ShowQianghGenerals(int index = -1) {
		this.up_index = index > -1 ? index : -1;
		goBtnQhua.GetComponent<UIButton> ().isEnabled = false;
		StartCoroutine (BtnEnable (this.goBtnQhua));
		GeneralQianghua.Open (CurrentGeneral);
	}
	
	/// <summary>
	/// Leaves when merging is locked or no member is selected, then uses the same two-second button
	/// lock as ShowQianghGenerals.
	/// </summary>
	void OnEvoClick () {
		if (!player.checkMergeUnlock())
			return;
		GeneralModel gen = CurrentGeneral;
		if(gen == null)
			return;
		goBtnEvo.GetComponent<UIButton>().isEnabled = false;
		StartCoroutine(BtnEnable(goBtnEvo));
		GeneralAdvance.Open(gen);

	}

	/// <summary>
	/// Start registers this only for mBtnGeneralList; the btnEvo case reads the general that
	/// updateGeneralInfo stores as the listener parameter.
	/// </summary>
	void Choose(GameObject s) {
		Util.LogWarning("[TeamPanel] {0} {1}", "Choose 1", s.name);
		switch (s.name) {
		case "btnEvo":
			if(!player.checkMergeUnlock())
				return;
			GeneralModel gen = UIEventListener.Get(s).parameter as GeneralModel;
			s.GetComponent<UIButton>().isEnabled = false;
			StartCoroutine(BtnEnable(s));
			GeneralAdvance.Open(gen);
			break;
		case "btnChange":

			break;
		case "mBtnGeneralList":
			var tsp = Util.CreateView<TeamPositionSetting>(String.Empty);
			tsp.generals = this.teamList;
			break;
		}
	}

	IEnumerator BtnEnable(GameObject s) {
		yield return new WaitForSeconds(2f);
		s.GetComponent<UIButton>().isEnabled = true;
	}

	public void Delete () {
		Close(AnimatorType.None);
	}

	/// <summary>
	/// Toggles this view's container together with a sibling found by name under the same parent.
	/// </summary>
	public void booltoggle(bool res){
		container.SetActive(res);
		transform.parent.FindChild("mainPanel(Clone)").gameObject.SetActive(res);
	}

	void ShowNextMember(){
		ShowMember(mCurrentMemberIndex + 1);
	}

	void ShowPrevMember(){
		ShowMember (mCurrentMemberIndex - 1);
	}

	/// <summary>
	/// Swipes are ignored while any popup is open. Right swipes go to the previous member and left
	/// swipes to the next, while down and up play the solo height tween forward or back.
	/// </summary>
	void OnSwipe(SwipeGesture gesture){
		if (PopupView.ViewList.Count > 0)
			return;
		switch (gesture.Direction) {
			case FingerGestures.SwipeDirection.Right:
			case FingerGestures.SwipeDirection.UpperRightDiagonal:
			case FingerGestures.SwipeDirection.LowerRightDiagonal:
				ShowPrevMember();
				break;
			case FingerGestures.SwipeDirection.Left:
			case FingerGestures.SwipeDirection.UpperLeftDiagonal:
			case FingerGestures.SwipeDirection.LowerLeftDiagonal:
				ShowNextMember();
				break;
			case FingerGestures.SwipeDirection.Down:
				if (soloTw != null)
					soloTw.PlayForward();
				break;
			case FingerGestures.SwipeDirection.Up:
				if (soloTw != null)
					soloTw.PlayReverse();
				break;
		}
	}

	/// <summary>
	/// Maps slot names m1 to m5 to indexes 0 to 4. A filled slot is shown, and an empty slot that
	/// is not Disabled opens the picker to fill it.
	/// </summary>
	void teamItemClickHandle(){
		var button = UIButton.current;
		int idx = -1;
		switch (button.name) {
		case "m1":
			idx = 0;
			break;
		case "m2":
			idx = 1;
			break;
		case "m3":
			idx = 2;
			break;
		case "m4":
			idx = 3;
			break;
		case "m5":
			idx = 4;
			break;
		}
		if (arrTeam[idx] != null) {
			ShowMember(idx);
		} else if(this.teamTran[idx].GetComponent<TeamFaceItem> ().style != TeamFaceItem.Style.Disabled) {
			ShowUpGenerals(idx);
		}
	}

	/// <summary>
	/// Remembers the slot that changeGeneral will fill and slides this view out.
	/// </summary>
	public void ShowChangePanel (int index) {
		changeIndex = index;
		Hide (AnimatorType.Move, Vector3.left);
	}

	/// <summary>
	/// Valid positions are 0 to 8. A general keeps its position if it is in range and not yet taken
	/// by an earlier general; the others get the lowest free ones in order. For example, positions
	/// 2, 2 and 11 become 2, 0 and 1.
	/// </summary>
	private void ValidTeamPosition() {
		List<GeneralModel> teamList = this.teamList;
		List<int> positions = new List<int> {0,1,2,3,4,5,6,7,8};
		List<GeneralModel> gen_need_reposition = new List<GeneralModel> ();
		teamList.ForEach(gen => {
			if(positions.Exists(p => p == gen.position)) {
				positions.Remove (gen.position);
			}else{
				gen_need_reposition.Add(gen);
			}
		});
		int toPos;
		foreach (GeneralModel gen in gen_need_reposition) {
			if(positions.Count == 0)
				break;
			toPos = positions[0];
			positions.Remove(toPos);
			gen.position = toPos;
		}
	}

	/// <summary>
	/// In replace mode, the old member's cached textures are released before the slot is
	/// overwritten. In fill mode, the slot's style is enabled and up_index is cleared.
	/// </summary>
	public void UpGeneral(GeneralModel gen) {
		//change the general
		bool is_up = this.up_index > -1;
		int up_index = is_up ? this.up_index : this.mCurrentMemberIndex;
		if(!is_up){
			var curr = this.CurrentGeneral;
			if(curr != null){
				int gid = curr.gid;
				if(small_textures.ContainsKey(gid)) {
					small_textures[gid].Dispose();
					small_textures.Remove(gid);
				}
				if(big_textrues.ContainsKey(gid)) {
					big_textrues[gid].Dispose();
					big_textrues.Remove(gid);
				}
			}
			arrTeam[up_index] = gen;
		}else {
			arrTeam[up_index] = gen;
			picTexture.mainTexture = null;
			teamTran[up_index].GetComponent<TeamFaceItem> ().style = TeamFaceItem.Style.Enabled;
			this.up_index = -1;
		}

		//让新英雄穿上旧英雄所拥有的装备
		foreach (KeyValuePair<EquipmentModel.Kind, EquipmentModel> kvp in this.posEquipments[up_index]) {
			if(kvp.Value != null)
				gen.SetupEquipment(kvp.Value);
		}

		// force is needed because the index often equals mCurrentMemberIndex, and ShowMember would
		// otherwise skip the refresh.
		ShowMember(up_index, true);
		LoadTextures();
		saveTeam();
		ValidTeamPosition();
	}

	/// <summary>
	/// Fills the slot remembered by ShowChangePanel, brings this view back and saves.
	/// </summary>
	public void changeGeneral(GeneralModel gen) {
		arrTeam [changeIndex] = gen;
		Show (AnimatorType.Move);
		saveTeam ();
	}

	/// <summary>
	/// Nothing is sent when the team is empty. The response maps general id to position, which is
	/// applied to the matching generals; if an id appears twice in the team, only its first general
	/// is updated.
	/// </summary>
	private void saveTeam(){
		var team = new List<GeneralModel>(arrTeam).Where (g => g != null).ToList ();
		if (team.Count > 0) {
			player.saveTeam(team, resp => {
				if(this != null && resp.IsOk){
					var mapping = new Dictionary<int, GeneralModel> ();
					foreach(var g in arrTeam){
						if (g == null)
							continue;
						if (!mapping.ContainsKey (g.id)) {
							mapping.Add (g.id, g);
						}
					}
					var newPositions = resp.getData();
					foreach(var kv in newPositions){
						int gen_id = Util.GetInt(kv.Key);
						int position = Util.GetInt(kv.Value);
						if(mapping.ContainsKey(gen_id)){
							mapping[gen_id].position = position;
						}
					}
				}
			});
		}
	}

	/// <summary>
	/// A null argument means the current general. The name label is shifted left when a star sprite
	/// is shown next to it.
	/// </summary>
	void updateGeneralInfo(GeneralModel gen = null) {
		if (gen == null) {
			gen = this.CurrentGeneral;
		}
		spCountry.spriteName = gen.countrySpriteName;
		lbName.text = gen.colorNameTwo;
		bool hasEvoSprite = false;
		if ((int)gen.rate > 0) {
			lbName.transform.localPosition = new Vector3(-59, 89, 0);
			evoName.spriteName = gen.starSpriteName;
			hasEvoSprite = true;
		} else {
			lbName.transform.localPosition = new Vector3(-30, 89, 0);
		}
		wuli.text = gen.wuli.ToString();
		zhili.text = gen.zhili.ToString();
		tipo.text = gen.tipo.ToString();

		//启用整合
		UIEventListener.Get(goBtnEvo.gameObject).parameter = gen;
		if(!player.isGeneralMergeUnlock) {
			UIButton btn = goBtnEvo.GetComponent<UIButton>();
			btn.normalSprite = btn.disabledSprite;
		}
		goBtnChange.SetActive (true);

		//右侧属性显示
		spArmy.spriteName = gen.armySpriteName;
		lbAtk.text = gen.atk.ToString();
		lbBra.text = gen.bra.ToString();
		lbHp.text = gen.hp.ToString();
		lbSpeed.text = gen.speed.ToString();
		lbGrow.text = gen.grow.ToString();

		skillName.text = gen.skill.name;
		skillDesc.text = gen.skill.desc;
		lbLevel.text = string.Format("{0} / {1}", gen.level, gen.maxLevel);
		lbPower.text = gen.power.ToString();
		
		spArmy.gameObject.SetActive(true);
		spCountry.gameObject.SetActive(true);
		lbName.gameObject.SetActive(true);
		evoName.gameObject.SetActive(hasEvoSprite);
		tipo.gameObject.SetActive(true);
		wuli.gameObject.SetActive(true);
		zhili.gameObject.SetActive(true);
		lbLevel.gameObject.SetActive(true);
		skillName.gameObject.SetActive(true);
		skillDesc.gameObject.SetActive(true);
		lbAtk.gameObject.SetActive(true);
		lbBra.gameObject.SetActive(true);
		lbHp.gameObject.SetActive(true);
		lbSpeed.gameObject.SetActive(true);
		lbGrow.gameObject.SetActive(true);

		UpdateEquipmentInfo();
	}

	/// <summary>
	/// With no current member, every item goes to Default, which makes OnEquipmentItemClick ignore
	/// clicks. Otherwise each kind becomes Full or Empty from the position map.
	/// </summary>
	void UpdateEquipmentInfo(){
		Dictionary<EquipmentModel.Kind, EquipmentModel> temp = this.CurrentEquipments;
		if (temp == null) {
			foreach(TeamEquuipmentItem item in this.equipmentItems.Values) {
				item.state = TeamEquuipmentItem.State.Default;
			}
			return;
		}
		EquipmentModel em = null;
		TeamEquuipmentItem tei = null;
		EquipmentModel.Kind kind = EquipmentModel.Kind.Unknow;
		foreach(KeyValuePair<EquipmentModel.Kind, EquipmentModel> kvp in temp) {
			kind = kvp.Key;
			tei = this.equipmentItems[kind];
			em = kvp.Value;
			if(em == null) {
				tei.state = TeamEquuipmentItem.State.Empty;
				tei.equipment = null;
			}else {
				tei.state = TeamEquuipmentItem.State.Full;
				tei.equipment = kvp.Value;
			}
		}
	}
		
    /// <summary>
    /// Releases every cached texture and also destroys any open ChangeGeneral instance.
    /// </summary>
    void OnDestroy() {
        foreach(NetworkTexture nt in small_textures.Values) {
            nt.Dispose();
        }
		foreach (NetworkTexture nt in big_textrues.Values) {
			nt.Dispose();
		}
        small_textures.Clear();
		big_textrues.Clear ();
		ChangeGeneral cg = ChangeGeneral.instance;
		if (cg != null && cg.gameObject != null) {
			Destroy (cg.gameObject);
		}
    }
	/// <summary>
	/// In fill mode there is no general being replaced, so only the rule against duplicate types
	/// applies.
	/// </summary>
	public bool UpFilter(GeneralModel gen) {
		return CanGeneralJoinTeam (arrTeam, up_index > -1 ? null : CurrentGeneral, gen);
	}

	public static bool CanGeneralJoinTeam(GeneralModel[] arrTeam, int index, GeneralModel gen) {
		return CanGeneralJoinTeam (arrTeam, arrTeam[index], gen);
	}
	/// <summary>
	/// A general may join if it is the same type as the one it replaces but a different one, or if
	/// no team member shares its type. For example, replacing a general of type 7 with another
	/// general of type 7 is allowed, while adding a type already on the team elsewhere is not.
	/// </summary>
	public static bool CanGeneralJoinTeam (GeneralModel[] arrTeam, GeneralModel currGeneral, GeneralModel gen) {
		return	currGeneral != null && gen.typeId == currGeneral.typeId && gen.id != currGeneral.id
				|| !Array.Exists (arrTeam, g => g != null && g.typeId == gen.typeId);
	}

	/// <summary>
	/// Copies the dictionary's values into an array and applies the same rule.
	/// </summary>
	public static bool CanGeneralJoinTeam(Dictionary<int, GeneralModel> team, GeneralModel currGeneral, GeneralModel gen) {
		GeneralModel[] arrTeam = new GeneralModel[team.Count];
		team.Values.CopyTo (arrTeam, 0);
		return CanGeneralJoinTeam (arrTeam, currGeneral, gen);
	}

	/// <summary>
	/// Closes the open screen, if there is one, without animation.
	/// </summary>
	public static void CloseIfExist() {
		if (instance != null) {
			instance.Close (AnimatorType.None);
		}
	}
}
