/*
 * Shows the player's five-slot lineup: one member's stats, skill and four equipment slots, plus
 * buttons to swap, strengthen or evolve that member. Start waits until the panel is shown, loads
 * the team into arrTeam, copies each member's gear into posEquipments, wires every handler and
 * then shows slot 0. Selecting a member moves the selection frame, and when it arrives
 * OnHeadFocused shows the portrait and refreshes the info and equipment slots. Equipment and
 * lineup edits change the local models first and then send requests to the server. Portrait
 * textures are cached per gid and disposed when a member is replaced and in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using SimpleJson;

/// 武将阵型面板
public partial class TeamPanel : PopupView {
	/// <summary>
	/// Set in Awake; Open reuses it while it is still alive instead of creating a second panel.
	/// </summary>
	public static TeamPanel instance;

	private GameObject goBtnEvo;
	private GameObject goBtnChange;
	private GameObject goBtnQhua;
	private GameObject goBtnGeneralList;
	private GameObject goLoading;
	private GameObject goPicLoading;
	/// <summary>
	/// Overwritten in Start with player.teamSize; slots whose index is at or above it get the
	/// Disabled style.
	/// </summary>
	private int generalLimit = 3;
	private Transform select_tran;
	private TweenPosition select_tween;
	private UITexture picTexture;

	private UIWidget wgContainer;
	private UIPanel panel;

	private bool mInited = false;


	Player player;
	public List<Transform> teamTran = new List<Transform>();
	UILabel lbPower;

	UIWidget wSolo;
	private Transform info;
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
	/// Five fixed slots, where index i matches button m(i+1) and teamTran[i], and null means an
	/// empty slot.
	/// </summary>
	public GeneralModel[] arrTeam = new GeneralModel[5];

	// 每一个阵型下的装备
	private Dictionary<EquipmentModel.Kind, EquipmentModel>[] posEquipments = new Dictionary<EquipmentModel.Kind, EquipmentModel>[]{
		new Dictionary<EquipmentModel.Kind, EquipmentModel>(){
			{EquipmentModel.Kind.Helmet, null},
			{EquipmentModel.Kind.Wrist, null},
			{EquipmentModel.Kind.Weapon, null},
			{EquipmentModel.Kind.Armor, null}
		},
		new Dictionary<EquipmentModel.Kind, EquipmentModel>(){
			{EquipmentModel.Kind.Helmet, null},
			{EquipmentModel.Kind.Wrist, null},
			{EquipmentModel.Kind.Weapon, null},
			{EquipmentModel.Kind.Armor, null}
		},
		new Dictionary<EquipmentModel.Kind, EquipmentModel>(){
			{EquipmentModel.Kind.Helmet, null},
			{EquipmentModel.Kind.Wrist, null},
			{EquipmentModel.Kind.Weapon, null},
			{EquipmentModel.Kind.Armor, null}
		},
		new Dictionary<EquipmentModel.Kind, EquipmentModel>(){
			{EquipmentModel.Kind.Helmet, null},
			{EquipmentModel.Kind.Wrist, null},
			{EquipmentModel.Kind.Weapon, null},
			{EquipmentModel.Kind.Armor, null}
		},
		new Dictionary<EquipmentModel.Kind, EquipmentModel>(){
			{EquipmentModel.Kind.Helmet, null},
			{EquipmentModel.Kind.Wrist, null},
			{EquipmentModel.Kind.Weapon, null},
			{EquipmentModel.Kind.Armor, null}
		}
		};
		
		private Dictionary<EquipmentModel.Kind, TeamEquuipmentItem> equipmentItems = new Dictionary<EquipmentModel.Kind, TeamEquuipmentItem>();
		private Dictionary<int, GeneralModel> teamIdList = new Dictionary<int, GeneralModel>();
		/// <summary>
		/// Builds a new list on each read and skips empty slots, so its indexes do not match
		/// arrTeam indexes.
		/// </summary>
		public List<GeneralModel> teamList {
			get{
				List<GeneralModel> list = new List<GeneralModel>();
				foreach(var gen in arrTeam){
					if(gen==null)continue;
					list.Add(gen);
				}
				return list;
			}
		}
		private TweenHeight soloTw;
		private Transform frontPanel;

		/// <summary>
		/// Set inside the getTeam callback; ShowMember ignores every call until it is true.
		/// </summary>
		private bool mTeamLoaded;
		/// <summary>
		/// Stays -1 until a member is first shown; while it is -1, CurrentGeneral and
		/// CurrentEquipments return null.
		/// </summary>
		private int mCurrentMemberIndex = -1;
		/// <summary>
		/// Stats of the current member as they were after the last equipment refresh;
		/// OnEquipmentChange subtracts them to get the change it shows.
		/// </summary>
		private int org_atk;
		private int org_hp;
		private int org_bra;
		

		private List<EquipmentModel> topFreeEquipments = new List<EquipmentModel>();

		/// <summary>
		/// Keyed by gid. An entry is added before its download finishes, so a later load request
		/// for the same gid finds it and does not download again.
		/// </summary>
		private Dictionary<int, NetworkTexture> small_textures = new Dictionary<int, NetworkTexture>();
		private Dictionary<int, NetworkTexture> big_textrues = new Dictionary<int, NetworkTexture>();

		/// <summary>
		/// The order of steps matters: the team must be loaded before slot styles read arrTeam,
		/// layout needs panel, wSolo and grid, and ShowMember(0) needs select_tween and the info
		/// widgets, so _isReady is set last.
		/// </summary>
		private IEnumerator Start(){
			base.Start();

			goLoading = cacheTran.FindChild("loading").gameObject;
			goLoading.SetActive(true);
			
			wgContainer = Find<UIWidget>("Container", null);
			panel = GetComponent<UIPanel>();
			wSolo = Find<UIWidget>("Container/solo", null);

			picTexture = Util.Find<UITexture>(cacheTran, "Container/PicPanel/pic");
			goPicLoading = cacheTran.FindChild("Container/PicPanel/loading").gameObject;

			// 加载自己的阵容
			player = Player.instance();
			generalLimit = player.teamSize;

			// 等待面板打开
			while(ViewState != State.Showed){
				yield return null;
			}

			// Runs only after the panel has finished showing, and blocks until the team callback
			// has filled arrTeam.
			yield return StartCoroutine(LoadTeam());


			var poss = new string[]{
				"m1",
				"m2",
				"m3",
				"m4",
				"m5"
			};
			int index=0;
			foreach(var pos in poss){
				var tran = Find("team/" + pos, wgContainer.transform);
				teamTran.Add(tran);
				var sItem = tran.GetComponent<TeamFaceItem>();
				EventDelegate.Add ( tran.GetComponent<UIButton>().onClick, teamItemClickHandle);
				// With teamSize 3, m1 to m3 get Default when filled or Add when empty, and m4 and
				// m5 get Disabled.
				if(index<generalLimit){
					var gen = arrTeam[index];
					if(gen!=null){
						sItem.style = TeamFaceItem.Style.Default;
					}else{
						sItem.style = TeamFaceItem.Style.Add;
					}
				}else{
					sItem.style = TeamFaceItem.Style.Disabled;
				}
				index++;
			}
			grid = Find<UIGrid>("team", wgContainer.transform);
			// Sorting by name keeps teamTran[i] paired with m(i+1), which click handling and
			// small-texture placement rely on.
			teamTran.Sort(UIGrid.SortByName);

			// 右边武将信息
			info = Find("Container/info", null);
			frontPanel = Find("Container/FrontPanel", null);

			// 装备信息、六围
			var equip = frontPanel.FindChild("equipments");

			equipmentItems.Add(EquipmentModel.Kind.Helmet, Util.Find<TeamEquuipmentItem>(frontPanel, "equipments/Helmet"));
			equipmentItems.Add(EquipmentModel.Kind.Armor, Util.Find<TeamEquuipmentItem>(frontPanel, "equipments/Armor"));
			equipmentItems.Add(EquipmentModel.Kind.Weapon, Util.Find<TeamEquuipmentItem>(frontPanel, "equipments/Weapon"));
			equipmentItems.Add(EquipmentModel.Kind.Wrist, Util.Find<TeamEquuipmentItem>(frontPanel, "equipments/Wrist"));

			foreach (var item in equipmentItems.Values) {
				UIEventListener.Get(item.gameObject).onClick += OnEquipmentItemClick;
			}

			UIEventListener.Get(equip.FindChild("btnAutoChange").gameObject).onClick += OnAutoChangeClick;

			lbName = FindLabel("name", frontPanel);
			evoName = Find<UISprite>("name/evo", frontPanel);

			wuli = FindLabel("wuli/num", frontPanel);
			zhili = FindLabel("zhili/num", frontPanel);
			tipo = FindLabel("tipo/num", frontPanel);

			lbPower = FindLabel("Container/FrontPanel/powerBg/power",null);


			spArmy = Find<UISprite>("army", frontPanel);
			spCountry = Find<UISprite>("country/Sprite", frontPanel);
			

			lbLevel = Find<UILabel>("level", info);
			skillName = Find<UILabel>("skill/name", info);
			skillDesc = Find<UILabel>("skill/desc", info);
			lbAtk = Find<UILabel>("attr/atk/value", info);
			lbBra = Find<UILabel>("attr/bra/value", info);
			lbHp = Find<UILabel>("attr/hp/value", info);
			lbSpeed = Find<UILabel>("attr/speed/value", info);
			lbGrow = Find<UILabel>("attr/grow/value", info);

			// 选中框
			select_tran = Find("team/selected", wgContainer.transform);
			select_tween = select_tran.GetComponent<TweenPosition>();
			EventDelegate.Add(select_tween.onFinished, OnHeadFocused);

			container = transform.FindChild("Container").gameObject;
			goBtnGeneralList = transform.FindChild("Container/team/mBtnGeneralList").gameObject;
			UIEventListener.Get(goBtnGeneralList.gameObject).onClick+=Choose;
			updateLayout();
			
			// These widgets stay hidden until updateGeneralInfo fills them for a selected member.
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

			goBtnEvo = transform.FindChild("Container/info/btnEvo").gameObject;
			goBtnEvo.gameObject.SetActive(true);
			// Only the look changes while merging is locked; the button still takes clicks, and
			// OnEvoClick checks the unlock itself.
			if(!player.isGeneralMergeUnlock){
				var btn=goBtnEvo.GetComponent<UIButton>();
				btn.normalSprite=btn.disabledSprite;
			}
			
			goBtnChange = cacheTran.FindChild("Container/FrontPanel/equipments/btnChange").gameObject;
			goBtnQhua = cacheTran.FindChild("Container/info/btnQh").gameObject;
			UIEventListener.Get(picTexture.gameObject).onClick += OnPicClick;
			EventDelegate.Add(goBtnChange.GetComponent<UIButton>().onClick, OnChangeClick);
			EventDelegate.Add(goBtnEvo.GetComponent<UIButton>().onClick, OnEvoClick);
			EventDelegate.Add(goBtnQhua.GetComponent<UIButton>().onClick, OnQianghuaClick);

			goLoading.SetActive(false);
			LoadTextures();
			// If slot 0 is empty nothing gets selected, because ShowMember needs a filled slot
			// unless it is forced.
			ShowMember(0);

			StartCoroutine(CheckTopFreeEquipment(true));

			_isReady = true;
		}
		protected override void Awake(){
			base.Awake();
			instance = this;
		}
		
		/// <summary>
		/// Copies each member's four equipped items into that slot's dictionary. Empty slots keep
		/// their earlier entries, which start as null.
		/// </summary>
		private void UpdateEquipmentFromTeam(){
			GeneralModel gen = null;
			for(int i=0, count=arrTeam.Length; i<count; i++){
				gen = arrTeam[i];
				if(gen==null){
					continue;
				}
				posEquipments[i][EquipmentModel.Kind.Helmet] = gen.Helmet;
				posEquipments[i][EquipmentModel.Kind.Wrist] = gen.Wrist;
				posEquipments[i][EquipmentModel.Kind.Weapon] = gen.Weapon;
				posEquipments[i][EquipmentModel.Kind.Armor] = gen.Armor;
			}
		}

		/// <summary>
		/// getTeam may answer later, so the loop yields one frame at a time until the callback sets
		/// mTeamLoaded. The team is copied from index 0, so it must fit in five slots.
		/// </summary>
		private IEnumerator LoadTeam(){
			player.getTeam(team => {
				team.CopyTo(arrTeam);
				ValidTeamPosition();
				UpdateEquipmentFromTeam();
				mTeamLoaded = true;
			}, false);
			while(!mTeamLoaded){ yield return null; }
		}

		public GeneralModel CurrentGeneral{
			get{
				return mCurrentMemberIndex > -1 ? arrTeam[mCurrentMemberIndex] : null;
			}
		}

		public Dictionary<EquipmentModel.Kind, EquipmentModel> CurrentEquipments{
			get{
				return mCurrentMemberIndex > -1 ? posEquipments[mCurrentMemberIndex] : null;
			}
		}
		/// <summary>
		/// Clamps the index to 0..4, so ShowMember(5) becomes 4 and ShowMember(-1) becomes 0.
		/// Because &amp;&amp; binds tighter than ||, force on its own is enough to reselect;
		/// otherwise the slot must be filled and differ from the current one.
		/// </summary>
		public void ShowMember(int index, bool force = false){
			if(!mTeamLoaded) return;

			if(index < 0){
				index = 0;
			}else if(index >= arrTeam.Length){
				index = arrTeam.Length - 1;
			}
			if(arrTeam[index]!=null && index != mCurrentMemberIndex || force){
				mCurrentMemberIndex = index;
				focus(index);
			}
		}
		private void OnPicClick(GameObject go){
			var gen = CurrentGeneral;
			if(gen!=null){
				GeneralDetailPanel.Open(CurrentGeneral);
			}
		}
		/// <summary>
		/// If the frame is hidden or already on the target, OnHeadFocused runs at once. Otherwise
		/// the tween moves from where the frame is now, and OnHeadFocused runs from the tween's
		/// onFinished, which Start registered.
		/// </summary>
		private void focus(int index){
			var tran = teamTran[index];
			var selected = select_tween.gameObject;
			if(!selected.activeSelf){
				selected.SetActive(true);
				select_tran.localPosition = tran.localPosition;
				OnHeadFocused();
			}else{
				if(tran.localPosition == select_tran.localPosition){
					OnHeadFocused();
				}else{
					select_tween.SetStartToCurrentValue();
					select_tween.to = tran.localPosition;
					select_tween.ResetToBeginning();
					select_tween.PlayForward();
				}
			}
		}

		/// <summary>
		/// With show_tip, the info is refreshed and the difference from the last snapshot is shown.
		/// For example, atk going from 120 to 150 shows +30. The snapshot is then reset, so the
		/// next change is measured from here. Needs a current general.
		/// </summary>
		private void OnEquipmentChange(bool show_tip=false, bool check_top_equip = false){
			
			var gen = CurrentGeneral;

			// update color info show comparsion result
			if(show_tip){
				updateGeneralInfo();
				ShowGeneralPropertyChange(gen.hp - org_hp, gen.bra - org_bra, gen.atk - org_atk);
			}
			
			org_atk = gen.atk;
			org_hp = gen.hp;
			org_bra = gen.bra;

			if(check_top_equip){
				CheckAndActiveSuiteLight();
				StartCoroutine(CheckTopFreeEquipment(true));
			}
		}

		/// <summary>
		/// Restarts the suite_light animation on each slot whose CheckSuiteActive returns true.
		/// </summary>
		private void CheckAndActiveSuiteLight(){
			var btw = 	(from it in equipmentItems.Values where it.CheckSuiteActive() select it).ToList();
			
			btw.ForEach(it=>{
				var light = Util.Find<UISpriteAnimation>(it.transform, "suite_light");
				light.Reset();
			});
		}

		private void OnMemberChange(){
			updateGeneralInfo();
			CheckAndActiveSuiteLight();
			// Called here only to take a new stat snapshot for the newly shown member, so later
			// diffs compare against that member and not the previous one.
			OnEquipmentChange(false, false);

			StartCoroutine(CheckTopFreeEquipment(true));
		}

		/// <summary>
		/// Asks the server to re-equip the slot at loc. Each returned item is applied without its
		/// own tip, then one combined tip covers the whole batch.
		/// </summary>
		private void OnAutoChangeClick(GameObject go){
			NetworkManager nw = NetworkManager.instance;
			string url = "player.equipHandler.changeAll";

			JsonObject data = new JsonObject();
			data.Add("loc", mCurrentMemberIndex);

			nw.Request(url, data, (PomeloResponse resp)=>{
				// Unity reports a destroyed object as null, so a reply that arrives after the
				// panel is gone does nothing.
				if(this == null)return;
				if(!resp.IsOk)return;

				var list = resp.getList();

				if(list.Count == 0)return;

				list.ForEach(d => SetupEquipment(new EquipmentModel(d), false));

				OnEquipmentChange(true, true); // show tips and check top_equipment
			});
		}

		/// <summary>
		/// Maps the slot widget's name to a kind. Slots in Default state, meaning no member is
		/// selected, ignore clicks; a filled slot opens details and an empty one opens the setup
		/// panel for its kind.
		/// </summary>
		private void OnEquipmentItemClick(GameObject go){
			var name = go.name;
			EquipmentModel.Kind kind = EquipmentModel.Kind.Unknow;
			switch(name){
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
			
			var item = go.GetComponent<TeamEquuipmentItem>();

			if(kind == EquipmentModel.Kind.Unknow || item == null || item.state == TeamEquuipmentItem.State.Default){
				// do nothing
			}else{
				if(item.equipment != null){
					ShowEquipmentDetail(item.equipment);
				}else{
					OpenEquipmentSetupPanel(kind);
				}
			}
		}

		
		private void ShowEquipmentDetail(EquipmentModel equip){
			var view = Util.CreateView<EquipmentDetail>(string.Empty);
			view.equipment = equip;
			view.teamPopup = this;
			view.Show(View.AnimatorType.Fade);
		}

		/// <summary>
		/// The ignoreEquipment argument is passed on as the setup view's equipment.
		/// </summary>
		private void OpenEquipmentSetupPanel(EquipmentModel.Kind kind, EquipmentModel ignoreEquipment = null){
			var view = Util.CreateView<EquipmentSetupPanel>(string.Empty);
			view.kind = kind;
			view.equipment = ignoreEquipment;
			view.teamPopup = this;
			view.Show(View.AnimatorType.Fade);
		}

		// 更改所有阵型里相同装备情况，去掉重复的装备
		private void setPositionEquipment(EquipmentModel eq){
			// Searches the five slots for an item of the same kind with the same id, takes it off
			// that slot's general, clears it and stops at the first match. The item is then placed
			// in the current slot, so an item sits in at most one slot. Needs mCurrentMemberIndex
			// to be 0 or more.
			for(int i=0, count = arrTeam.Length; i < count; i++){
				var tmp_equips = posEquipments[i];
				if(tmp_equips[eq.kind]!=null && tmp_equips[eq.kind].id == eq.id){
					if(arrTeam[i] !=null){
						arrTeam[i].TakeOffEquipment(tmp_equips[eq.kind]);
					}

					tmp_equips[eq.kind]=null;
					break;
				}
			}

			posEquipments[mCurrentMemberIndex][eq.kind] = eq;
		}

		/// <summary>
		/// Removes duplicates first, then equips the current general, then saves. Batch callers
		/// pass showChange false and show one tip at the end.
		/// </summary>
		public void SetupEquipment(EquipmentModel equip, bool showChange = true){
			setPositionEquipment(equip);
			CurrentGeneral.SetupEquipment(equip);
			SaveChangeEquipment(equip);
			if(showChange)
				OnEquipmentChange(true, true);
		}

		/// <summary>
		/// Recalculates the current member's fight stats and shows the difference, without the
		/// suite-light or top-equipment checks.
		/// </summary>
		public void RefreshGeneralInfo(){
			GeneralModel gen = CurrentGeneral;
			if(gen == null) return;

			gen.RecalcFightProperty();

			OnEquipmentChange(true);
		}

		/// <summary>
		/// Clones the hidden PowerChangeLabel template as a child and writes one colored line for
		/// each stat that changed. For example, hp_change -50 gives a red "兵力 -50" line. The clone
		/// is destroyed after 2 seconds.
		/// </summary>
		private void ShowGeneralPropertyChange(int hp_change, int bra_change, int atk_change){
			var frontBg = frontPanel.FindChild("PowerChangeLabel");
			var tip = NGUITools.AddChild(frontPanel.gameObject, frontBg.gameObject);
			var lb = tip.GetComponent<UILabel>();
			var lines = new List<string>();
			// 兵力上升为绿色，下降为红色，数值0则不变
			if(hp_change!=0){
				var color = (hp_change > 0) ? "46ff1b" : "ff3e3e";
				var sign = (hp_change > 0) ? "+" : "-";
				var value = Mathf.Abs(hp_change);
				lines.Add(string.Format("[{0}]兵力 {1}{2}[-]", color, sign, value));
			}
			// 智力
			if(bra_change!=0){
				var color = (bra_change > 0) ? "46ff1b" : "ff3e3e";
				var sign = (bra_change > 0) ? "+" : "-";
				var value = Mathf.Abs(bra_change);
				lines.Add(string.Format("[{0}]谋略 {1}{2}[-]", color, sign, value));
			}
			// 攻击
			if(atk_change!=0){
				var color = (atk_change > 0) ? "46ff1b" : "ff3e3e";
				var sign = (atk_change > 0) ? "+" : "-";
				var value = Mathf.Abs(atk_change);
				lines.Add(string.Format("[{0}]攻击 {1}{2}[-]", color, sign, value));
			}
			lb.text = string.Join("\n", lines.ToArray());
			tip.SetActive(true);
			Destroy(tip, 2.0f);
		}

		/// <summary>
		/// Updates the slot, the general and the tip locally first, then sends the unload request
		/// with no callback, so the UI does not wait for the server.
		/// </summary>
		public void TakeOffEquipment(EquipmentModel equip){
			var equips = CurrentEquipments;
			equips[equip.kind] = null;
			var gen = CurrentGeneral;
			gen.TakeOffEquipment(equip);
			OnEquipmentChange(true, true);

			// call server to save
			var nw = NetworkManager.instance;
			var url = "player.equipHandler.unload";
			var data = new JsonObject();
			data.Add("eid", equip.id);
			nw.Request(url, data, null);
		}

		/// <summary>
		/// Saves one item to the current slot (loc) without a callback.
		/// </summary>
		private void SaveChangeEquipment(EquipmentModel model){
			var url = "player.equipHandler.changeOne";

			var data = new JsonObject();
			data.Add("loc", mCurrentMemberIndex);
			data.Add("eid", model.id);
			NetworkManager.instance.Request(url, data);
		}

		#region 武将头像图片缩放和大图加载
		/// <summary>
		/// Clears the old portrait and shows the cached big texture if it has loaded; otherwise it
		/// shows the loading indicator until LoadBigTexture finishes and calls CheckAndShowPic.
		/// Info and equipment are then refreshed for the new member.
		/// </summary>
		private void OnHeadFocused(){
			var gen = CurrentGeneral;

			picTexture.mainTexture = null;
			NetworkTexture ntex = null;
			// if big texture is loaded
			if(big_textrues.TryGetValue(gen.gid, out ntex) && ntex.isDone){
				ShowPic(ntex.texture);
			}else{
				goPicLoading.SetActive(true);
			}

			OnMemberChange();
		}

		private void ShowPic(Texture2D tex){
			picTexture.mainTexture = tex;
			goPicLoading.SetActive(false);
		}

		/// <summary>
		/// Starts every small download before any big one. It is called again after a member
		/// changes, and cached gids are not downloaded twice.
		/// </summary>
		void LoadTextures(){
			foreach(var gen in arrTeam){
				if(gen == null)continue;
				StartCoroutine(LoadSmallTexture(gen.gid, gen.small_uri));
			}

			foreach(var gen in arrTeam){
				if(gen == null)continue;
				StartCoroutine(LoadBigTexture(gen.gid, gen.png_uri));
			}
		}
		/// <summary>
		/// A new gid downloads and is then applied. A cached, finished one is applied again at
		/// once. A cached one still loading stops here, because the coroutine that started it will
		/// apply it.
		/// </summary>
		private IEnumerator LoadSmallTexture(int gid, string uri){
			NetworkTexture st = null;
			small_textures.TryGetValue(gid, out st);
			if(st == null){
				st = new NetworkTexture(uri);
				small_textures.Add(gid, st);
				yield return StartCoroutine(st.Execture());
			}else{
				if(!st.isDone)
					yield break;
			}
			OnSmallTextureLoaded(gid, st.texture);
		}
		/// <summary>
		/// Applies the texture to every slot whose general has this gid.
		/// </summary>
		void OnSmallTextureLoaded(int gid, Texture2D tex){
			GeneralModel gen = null;
			for(int i=0, count=arrTeam.Length; i<count; i++){
				gen = arrTeam[i];
				if(gen != null && gen.gid == gid){
					SetSmallTexture(gen,teamTran[i], tex);
				}
			}
		}
		/// <summary>
		/// Hides the empty-slot background and shows the border and face.
		/// </summary>
		private void SetSmallTexture(GeneralModel gen, Transform tran, Texture2D tex){
			var bg = tran.FindChild("bg").gameObject;
			var border = Util.Find<UISprite>(tran, "border");
			border.spriteName = gen.border;
			var face = Util.Find<UITexture>(tran, "face");
			face.mainTexture = tex;

			bg.SetActive(false);
			border.gameObject.SetActive(true);
			face.gameObject.SetActive(true);
		}
		private IEnumerator LoadBigTexture(int gid, string uri){
			NetworkTexture bt = null;
			big_textrues.TryGetValue(gid, out bt);
			if(bt == null){
				bt = new NetworkTexture(uri);
				big_textrues.Add(gid, bt);
				yield return StartCoroutine(bt.Execture());
			}else{
				if(!bt.isDone)
					yield break;
			}

			CheckAndShowPic(gid, bt.texture);
		}
		/// <summary>
		/// Only shows the texture if its gid still belongs to the current member, so a late
		/// download for a member who is no longer shown is not displayed.
		/// </summary>
		void CheckAndShowPic(int gid, Texture2D tex){
			var gen = CurrentGeneral;
			if(gen!=null && gen.gid == gid){
				ShowPic(tex);
			}
		}
		#endregion

		/// <summary>
		/// When the clip height is below 1072, solo shrinks by the shortfall plus 20 from 640; for
		/// example, a height of 960 gives 640 - 112 - 20 = 508. A TweenHeight is added to grow it
		/// back to 640, and vertical swipes play it. Widths of 768 or more use 117-wide grid cells.
		/// </summary>
		private void updateLayout() {
			Vector4 finalClip = panel.finalClipRegion;

			//'solo' position
			float origHeight = 1072f;
			if(finalClip.w < origHeight){
				int offset = (int)origHeight - Mathf.RoundToInt(finalClip.w);
				wSolo.height = 640 - offset - 20;
				soloTw = wSolo.gameObject.AddComponent<TweenHeight>();
				soloTw.enabled = false;
				soloTw.from = wSolo.height;
				soloTw.to = 640;
				soloTw.duration = 0.25f;
			}

			if(finalClip.z >= 768f){
				grid.cellWidth = 117;
			}
		}

		/// <summary>
		/// Acts only on a button named btnClose.
		/// </summary>
		private void buttonClickHandler(){
			var btn = UIButton.current;
			if(btn == null) return;

			switch(btn.name){
				case "btnClose":
					Close();
				break;
			}
		}

		/// 更换武将按钮点击
		void OnChangeClick() {
			// No index is passed, so the chosen general replaces the current member.
			ShowUpGenerals();
		}

		/// <summary>
		/// An index above -1 fills that empty slot; -1 replaces the current member. This panel
		/// hides while ChangeGeneral is open and is shown again, followed by UpGeneral, only when a
		/// general was selected.
		/// </summary>
		public void ShowUpGenerals(int index = -1) {
			up_index = index > -1 ? index : -1;
			this.Hide();
			ChangeGeneral cg = ChangeGeneral.Open(this.arrTeam, up_index > -1 ? up_index : mCurrentMemberIndex);
			cg.onClosed += (isHide) => {
				if(cg != null && cg.list != null && cg.list.GeneralSelected != null) {
					Show();
					UpGeneral(cg.list.GeneralSelected);
				}
			};
		}

		/// <summary>
		/// -1 means the next UpGeneral replaces the current member; any other value is the empty
		/// slot to fill. UpFilter reads it too.
		/// </summary>
		int up_index = -1;

		/// 强化按钮点击
		void OnQianghuaClick() {
			ShowQianghGenerals();
		}

		/// <summary>
		/// Disables the button for two seconds so repeated taps do not open several panels.
		/// </summary>
		public void ShowQianghGenerals(int index = -1) {
			up_index = index > -1 ? index : -1;
			goBtnQhua.GetComponent<UIButton>().isEnabled = false;
			StartCoroutine(BtnEnable(goBtnQhua));
			GeneralQianghua.Open(CurrentGeneral);
		}
		
		/// 培养或进化按钮点击
		void OnEvoClick() {
			// Fetches the generals first; the advance panel opens inside the callback with the
			// member captured at click time.
			if(!player.checkMergeUnlock()) {
				return;
			}
			var thismodel = CurrentGeneral;
			if(thismodel == null){
				return;
			}

			player.getGenerals(list => {
				teamIdList = list;
				goBtnEvo.GetComponent<UIButton>().isEnabled = false;
				StartCoroutine(BtnEnable(goBtnEvo));
				GeneralAdvance.Open(thismodel);
			}, false);
		}

		/// <summary>
		/// Start registers this only on mBtnGeneralList, and it routes by the clicked object's
		/// name. The btnEvo branch reads the general that updateGeneralInfo stored as the button
		/// parameter.
		/// </summary>
		void Choose(GameObject s) {
			Util.LogWarning("[TeamPanel] {0} {1}", "Choose 1", s.name);
			switch(s.name) {
				case "btnEvo":
					if(!player.checkMergeUnlock()) {
						return;
					}

					GeneralModel thismodel = UIEventListener.Get(s).parameter as GeneralModel;

					
					Util.LogWarning("[TeamPanel] {0}", "getGenerals 1");
					player.getGenerals(list => {
						Util.LogWarning("[TeamPanel] {0}", "getGenerals 2");
						teamIdList = list;
						s.GetComponent<UIButton>().isEnabled = false;
						StartCoroutine(BtnEnable(s));
						GeneralAdvance.Open(thismodel);
						Util.LogWarning("[TeamPanel] {0}", "getGenerals 6");
					}, false);
				break;
				case "btnChange":
				break;
				case "mBtnGeneralList":
					var view =Util.CreateView<TeamPositionSetting>(string.Empty);
					view.generals=teamList;

				break;
				default:
				break;
			}
			Util.LogWarning("[TeamPanel] {0}", "Choose end");

		}

		/// <summary>
		/// Turns the button back on after the two-second block.
		/// </summary>
		private IEnumerator BtnEnable(GameObject s) {
			yield return new WaitForSeconds(2.0f);
			s.GetComponent<UIButton>().isEnabled = true;
		}

		public void Delete() {
			Close();
		}

		/// <summary>
		/// Shows or hides both this panel's container and the sibling mainPanel(Clone).
		/// </summary>
		public void booltoggle(bool res) {
			container.SetActive(res);
			transform.parent.FindChild("mainPanel(Clone)").gameObject.SetActive(res);
		}

		private void ShowNextMember(){
			ShowMember(mCurrentMemberIndex + 1);
		}
		private void ShowPrevMember(){
			ShowMember(mCurrentMemberIndex - 1);
		}
		/// <summary>
		/// Ignored unless this panel is on top. Right swipes go to the previous member and left
		/// swipes to the next. Since ShowMember clamps and skips empty slots, swiping past either
		/// end or onto an empty slot keeps the current member. Down and up expand or shrink solo if
		/// updateLayout created its tween.
		/// </summary>
		private void OnSwipe(SwipeGesture gesture){
			if(!isTop)return;
			switch(gesture.Direction) {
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
					if(soloTw != null) soloTw.PlayForward();
				break;
				case FingerGestures.SwipeDirection.Up:
					if(soloTw != null) soloTw.PlayReverse();
				break;
			}
		}

		/// <summary>
		/// A filled slot is shown. An empty slot that is not disabled opens the general picker to
		/// fill that slot.
		/// </summary>
		private void teamItemClickHandle(){
			var btn = UIButton.current;

			int index = -1;
			switch(btn.name){
				case "m1":
					index = 0;
					break;
				case "m2":
					index = 1;
					break;
				case "m3":
					index = 2;
					break;
				case "m4":
					index = 3;
					break;
				case "m5":
					index = 4;
					break;
			}
			if(arrTeam[index]!=null){
				ShowMember(index);
			}else if(teamTran[index].GetComponent<TeamFaceItem>().style != TeamFaceItem.Style.Disabled){
				ShowUpGenerals(index);
			}
		}

		int changeIndex = -1;

		/// <summary>
		/// Stores the slot that changeGeneral will write to, then slides this panel out to the
		/// left.
		/// </summary>
		public void ShowChangePanel(int index) {
			changeIndex = index;
			this.Hide(View.AnimatorType.Move, Vector3.left);
		}

		/// 阵型位置整理，使武将排列不空格
		void ValidTeamPosition(){
			//排位置
			var gen_need_reposition=new List<GeneralModel>();
			// Positions run from 0 to 8. In arrTeam order, each general keeps its position if it
			// is in range and not yet claimed; the others get the lowest free positions. For
			// example, positions 2, 2 and 10 become 2, 0 and 1.
			var all_pos_index = new List<int>{0,1,2,3,4,5,6,7,8};
			teamList.ForEach(gen=>{
				if(all_pos_index.Exists(p=>p==gen.position)){
					all_pos_index.Remove(gen.position);
				}else{
					gen_need_reposition.Add(gen);
				}
			});

			foreach(var gen in gen_need_reposition){
				if(all_pos_index.Count==0)break;

				var pos=all_pos_index[0];
				all_pos_index.Remove(pos);
				gen.position=pos;
			}

		}

		/// <summary>
		/// Replacing disposes the outgoing general's cached textures. Filling sets the empty slot,
		/// clears the portrait, marks the slot Enabled and resets up_index. Either way, the slot's
		/// stored gear is then put on the new general so its stats include it, before a forced
		/// ShowMember, texture loading and the save.
		/// </summary>
		public void UpGeneral(GeneralModel gen) {
			bool isJustChange = up_index > -1;
			int index = isJustChange ? up_index : mCurrentMemberIndex;

			if(!isJustChange){
				// not empty, remove loaded texture
				var orgGen = CurrentGeneral;
				if(orgGen != null){
					var gid = orgGen.gid;
					if(small_textures.ContainsKey(gid)){
						small_textures[gid].Dispose();
						small_textures.Remove(gid);
					}
					if(big_textrues.ContainsKey(gid)){
						big_textrues[gid].Dispose();
						big_textrues.Remove(gid);
					}
				}
				arrTeam[index] = gen;
			}else{
				arrTeam[index]=gen;

				// clear big texture;
				picTexture.mainTexture = null;
				// change teamItem
				var item = teamTran[index].GetComponent<TeamFaceItem>();
				item.style = TeamFaceItem.Style.Enabled;
				up_index = -1;
			}

			// 为了计算六围
			foreach(var e in posEquipments[index]){
				if(e.Value != null){
					gen.SetupEquipment(e.Value);
				}
			}
			ShowMember(index, true);
			// load texture
			LoadTextures();

			saveTeam();
			ValidTeamPosition();
		}

		public void changeGeneral(GeneralModel gen) {
			// Writes to the slot chosen by ShowChangePanel and shows the panel again.
			arrTeam[changeIndex] = gen;
			Show(View.AnimatorType.Move);
			saveTeam();
		}

		/// <summary>
		/// Sends only filled slots and skips the request when the team is empty. On success, the
		/// reply maps general ids to positions, which are written back to the matching generals in
		/// arrTeam.
		/// </summary>
		void saveTeam(){
			var gens = new List<GeneralModel>(arrTeam).Where(g => g!= null).ToList();
			if(gens.Count>0)
				player.saveTeam(gens, resp=>{
					if(this!=null && resp.IsOk){
						var orgmap = new Dictionary<int, GeneralModel>();
						foreach(var gen in arrTeam){
							if(gen==null)continue;
							if(!orgmap.ContainsKey(gen.id)){
								orgmap.Add(gen.id, gen);
							}
						}
						var data = resp.getData();
						foreach(var item in data){
							int gid = Util.GetInt(item.Key);
							int pos = Util.GetInt(item.Value);
							if(orgmap.ContainsKey(gid)){
								
								orgmap[gid].position = pos;
							}
						}
					}
				});
		}

		/// <summary>
		/// Falls back to the current member. The evolution sprite shows only when rate is above 0,
		/// and its x offset depends on name length: 3 characters give 65, 4 give 80, any other
		/// length gives 55. The equipment slots always follow the current member, not the gen
		/// argument.
		/// </summary>
		void updateGeneralInfo(GeneralModel gen = null) {
			if(gen == null){
				gen = CurrentGeneral;
			}
			spCountry.spriteName = gen.countrySpriteName;
			lbName.text = gen.colorNameTwo;
			
			bool isevo = false;
			if(gen.rate > 0){
				evoName.spriteName = gen.starSpriteName;
				isevo = true;
			}

			if(gen.name.Length==3){ 
				evoName.transform.localPosition = new Vector3(65f, 1, 0);
			} else if (gen.name.Length == 4){
				evoName.transform.localPosition = new Vector3(80f, 2, 0);	
			} else {
				evoName.transform.localPosition = new Vector3(55f, 2, 0);
			}

			wuli.text = gen.wuli.ToString();
			zhili.text = gen.zhili.ToString();
			tipo.text = gen.tipo.ToString();
			
			UIEventListener.Get(goBtnEvo.gameObject).parameter = gen;
			
			if(!player.isGeneralMergeUnlock){
				var btn=goBtnEvo.GetComponent<UIButton>();
				btn.normalSprite=btn.disabledSprite;
			}
			goBtnChange.SetActive(true);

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
			evoName.gameObject.SetActive(isevo);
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
		/// With no member selected, every slot goes to Default, which OnEquipmentItemClick ignores.
		/// Otherwise each of the four kinds becomes Empty or Full with its item.
		/// </summary>
		private void UpdateEquipmentInfo(){
			var equips = CurrentEquipments;
			if(equips == null){
				foreach(var slot in equipmentItems.Values){
					slot.state = TeamEquuipmentItem.State.Default;
				}
				return;
			}
			EquipmentModel equip = null;
			TeamEquuipmentItem item = null;
			var kind = EquipmentModel.Kind.Unknow;
			foreach(var pair in equips){
				kind = pair.Key;
				item = equipmentItems[kind];
				equip = pair.Value;
				if(equip == null){
					item.state = TeamEquuipmentItem.State.Empty;
					item.equipment = null;
				}else{
					item.state = TeamEquuipmentItem.State.Full;
					item.equipment = pair.Value;
				}
			}
		}
		/// <summary>
		/// Releases every cached texture and destroys any open ChangeGeneral view.
		/// </summary>
		void OnDestroy () {
			foreach(var item in small_textures.Values){
				item.Dispose();
			}
			foreach(var item in big_textrues.Values){
				item.Dispose();
			}
			small_textures.Clear();
			big_textrues.Clear();

			var tmp = ChangeGeneral.instance;
			if(tmp != null && tmp.gameObject != null)
				Destroy (tmp.gameObject);
		}

		/// 武将上阵过滤：重复上阵
		public bool UpFilter(GeneralModel gen) {
			// When filling an empty slot there is no general being replaced, so only the
			// duplicate-type rule applies.
			return CanGeneralJoinTeam(arrTeam, up_index > -1 ? null : CurrentGeneral, gen);
		}
		
		/// <summary>
		/// Allows a general of the same type but a different id as the one being replaced, or any
		/// general whose type no slot holds yet. For example, replacing one type-7 general with
		/// another type-7 is allowed, but adding a type-7 when another slot already holds one is
		/// not.
		/// </summary>
		public static bool CanGeneralJoinTeam(GeneralModel[] arrTeam, GeneralModel currGeneral, GeneralModel gen){
			return (currGeneral != null && gen.typeId == currGeneral.typeId && gen.id != currGeneral.id) || !Array.Exists(arrTeam, g => g != null && g.typeId == gen.typeId);
		}

		/// <summary>
		/// Copies the dictionary's values into an array and applies the same rule.
		/// </summary>
		public static bool CanGeneralJoinTeam(Dictionary<int, GeneralModel> team, GeneralModel currGeneral, GeneralModel gen){
			GeneralModel[] arrTeam = new GeneralModel[team.Count];
			team.Values.CopyTo(arrTeam, 0);
			return CanGeneralJoinTeam(arrTeam, currGeneral, gen);
		}

		/// <summary>
		/// Shows the live instance if there is one; otherwise it creates and shows a new panel.
		/// </summary>
		public static TeamPanel Open(View.AnimatorType type = View.AnimatorType.None){
			if(instance!=null && instance.isAlive){
                instance.Show(type);
				return instance;
			}

			var view = Util.CreateView<TeamPanel>(string.Empty);
			view.Show(type);
			return view;
		}

		public static void CloseIfExist () {
			if(instance != null)
				instance.Close();
		}

		
	}
