/*
 * Builds the equipment popup with two tabs, an equipment list and a piece list, plus the lists and
 * popups opened from it. EquipmentPanel wires the tabs, keeps the last chosen tab in a static
 * field, and lights the piece tab badge from the player's unread counter. Piece items merge pieces
 * through the server and then call back into the panel so the equipment list reloads.
 * EquipmentSetupPanel is opened with a kind and an equipment to leave out; its EquipmentSetupList
 * reads those fields to filter the server list, and choosing an item hands it back to the team
 * view or popup that opened it.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using SimpleJson;

public class EquipmentPanel : PopupView
{

	public enum TabId
	{
		None,
		Equip,
		Piece,
	}

	/// <summary>
	/// Static, so the last selected tab outlives the panel; the panel opens on that tab.
	/// </summary>
	public static TabId tab_on_show = TabId.Equip;

	TabControl tab;
	EquipmentList equipList;

	void Start()
	{
		base.Start();
		// Subscribed here and removed in OnDestroy, so the badge follows unread changes only while
		// the panel exists.
		Player.instance().onUnreadChange += OnReadChange;

		tab = GetComponent<TabControl>();
		tab.onSelect += OnTabSelected;

		Transform Container = cacheTran.FindChild("Container");
		Transform equipPanel = Container.FindChild("EquipmentPanel");
		// Tab buttons are registered as btn1 then btn2, and getTabId maps those same names back to
		// TabId values.
		tab.AddTab(Util.Find<UIButton>(Container, "title/Tabs/btn1"), equipPanel.gameObject);

		Transform piecePanel = Container.FindChild("PiecePanel");
		tab.AddTab(Util.Find<UIButton>(Container, "title/Tabs/btn2"), piecePanel.gameObject);

		equipList = equipPanel.GetComponent<EquipmentList>();


		// Sets the badge's starting state, since OnReadChange only fires on later changes.
		if (Player.instance().GetUnread(Player.UnreadMsgType.EquipmentPieceFull) > 0)
		{
			transform.FindChild("Container/title/Tabs/btn2/light").gameObject.SetActive(true);
		}
		// getTabId returns None for a button name it does not know, and in that case no tab is
		// selected here.
		if (tab_on_show != TabId.None) {
			tab.SelectTab(tab_on_show == TabId.Piece ? "btn2" : "btn1");
		}

	}
	void OnReadChange(Player.UnreadMsgType utype, int count)
	{
		if (utype == Player.UnreadMsgType.EquipmentPieceFull)
		{
			transform.FindChild("Container/title/Tabs/btn2/light").gameObject.SetActive(count > 0);
		}
	}
	protected override void OnDestroy()
	{
		Player.instance().onUnreadChange -= OnReadChange;
		base.OnDestroy();
	}
	public void SelectTab(TabId tabId)
	{
		if (tab != null)
		{
		}
	}
	public void OnEquipmentMade()
	{
		if (equipList != null)
		{
			// Flags the equipment list to reload so the merged item appears, hides the barFenjie
			// object and sets the btnToggle sprite back to icon_explode.
			equipList.ReloadNow = true;
			transform.FindChild("Container/EquipmentPanel/barFenjie").gameObject.SetActive(false);
			transform.FindChild("Container/EquipmentPanel/btnToggle").GetComponent<UIButton>().normalSprite = "icon_explode";
		}
	}

	void OnTabSelected(string name, GameObject go)
	{
		// Stored in the static field so the next panel instance opens on this tab.
		tab_on_show = getTabId(name);
	}
	static TabId getTabId(string name)
	{
		switch (name)
		{
			case "btn1":
				return TabId.Equip;
			case "btn2":
				return TabId.Piece;
		}
		return TabId.None;
	}
}

public class EquipmentPieceList : ListView<EquipmentPieceModel, EquipmentPieceListItem>
{

	protected override string prefab_item_path { get { return "prefab2/equipment/EquipmentPieceItem"; } }
	protected override string empty_tips_path { get { return "empty"; } }

	void Start()
	{
		contentPanel = GetComponent<UIPanel>();
		StartCoroutine(base.Start());
	}
	protected override PomeloRequest Query()
	{
		return NetworkManager.instance.Request("player.equipHandler.listSp", null);
	}
	protected override bool OnDataLoaded(List<EquipmentPieceModel> model_list)
	{
		// Sorts by completion ratio times 1000 plus grow, highest first. Example: 10 of MixCount
		// 10 with grow 1 scores 1001, ahead of 5 of 10 with grow 2 at 502, so stacks that can be
		// merged come first.
		model_list = model_list.OrderByDescending(m => (float)m.Count / (float)m.MixCount * 1000f + m.grow).ToList();
		return base.OnDataLoaded(model_list);
	}
}

public class EquipmentPieceListItem : EquipmentItem<EquipmentPieceModel>
{
	public UILabel lbCount;
	public UIButton btnMix;
	public UIButton btnBuy;

	public int NowCount;

	EquipmentPanel equipPanel;
	EquipMerry merry;
	void Start()
	{
		Transform t = base.transform;
		lbCount = Util.Find<UILabel>(t, "lbCount");
		btnMix = Util.Find<UIButton>(t, "btnMix");
		EventDelegate.Add(btnMix.onClick, new EventDelegate.Callback(BtnOnclick));
		btnBuy = Util.Find<UIButton>(t, "btnBuy");
		EventDelegate.Add(btnBuy.onClick, new EventDelegate.Callback(BtnBuyClick));
		base.Start();
		// Cached for the merge callback, which tells the panel to reload its equipment list; it is
		// null when the item is not under an EquipmentPanel.
		equipPanel = NGUITools.FindInParents<EquipmentPanel>(t);
	}
	public override void UpdateContent()
	{
		base.UpdateContent();
		lbCount.text = string.Format("[ab3e3e]{0} / {1}[-]", model.Count, model.MixCount);
		// NowCount is a local running count; merges subtract from it without reloading the list.
		NowCount = model.Count;
		// When there are fewer pieces than one merge needs, the merge button is swapped for the
		// buy button.
		if (model.Count < model.MixCount)
		{
			btnMix.gameObject.SetActive(false);
			btnBuy.gameObject.SetActive(true);
		}
		else {
			btnMix.gameObject.SetActive(true);
			btnBuy.gameObject.SetActive(false);
		}
	}
	public void BtnBuyClick()
	{
		// The buy view opens only when the item is short of a merge, and it receives the model,
		// the current count and this item's object.
		if (NowCount < model.MixCount)
		{
			BuySuipian panel = Util.CreateView<BuySuipian>();
			panel.model = this.model;
			panel.current = NowCount;
			panel.obj = gameObject;
		}
	}
	public void BtnOnclick()
	{
		// Stays disabled until the server answers, so repeated clicks cannot send several merge
		// requests.
		btnMix.isEnabled = false;
		string action = "player.equipHandler.mergeSp";
		JsonObject param = new JsonObject();
		param.Add("item_id", model.itemId);

		NetworkManager.request(action, param, delegate(PomeloResponse cb)
		{
			if (cb.isOk())
			{
				// Only the first successful merge from this item opens the result view.
				if (merry == null)
				{
					EquipmentModel equip = new EquipmentModel(cb.getData());
					merry = Util.CreateView<EquipMerry>(string.Empty);
					merry.model = equip;
				}

				// Example: 25 pieces with MixCount 10 leave 15, and merge stays available. A
				// second merge leaves 5, which swaps merge for buy. A count that reaches exactly 0
				// removes the row from the list.
				NowCount = NowCount - model.MixCount;

				if (NowCount == 0)
				{
					EquipmentPieceList list = NGUITools.FindInParents<EquipmentPieceList>(transform);
					if (list != null)
					{
						list.RemoveItem(this);
					}
				}
				else if (NowCount < model.MixCount)
				{
					btnMix.gameObject.SetActive(false);
					btnBuy.gameObject.SetActive(true);
				}

				lbCount.text = string.Format("[ab3e3e]{0} / {1}[-]", NowCount, model.MixCount);

				btnMix.isEnabled = true;
			}
			else {
				btnMix.isEnabled = true;
			}
			// Runs whether or not the merge succeeded.
			if (equipPanel != null)
			{
				equipPanel.OnEquipmentMade();
			}
		});
	}
}

public class EquipmentRecycleResult : PopupView
{
	/// <summary>
	/// num and data are set by the creator before Start runs; data maps item-type keys to counts.
	/// </summary>
	public int num;
	public JsonObject data;
	GameObject goGrid;
	protected override string btn_close_path { get { return "btnClose"; } }

	void Start()
	{
		Transform grid = cacheTran.FindChild("Grid");
		goGrid = grid.gameObject;
		base.Start();
		
		Util.Find<UILabel>(cacheTran, "number").text = string.Format("{0}", num);

		List<DropItemModel> models = new List<DropItemModel>();

		// Each key becomes an item type through GameItemTools and each value becomes a count,
		// giving one drop icon per entry.
		foreach (KeyValuePair<string, object> it in data)
		{
			models.Add(new DropItemModel(GameItemTools.getItemType(it.Key), Util.GetInt(it.Value)));
		}
		models.ForEach((it) => {
			DropItem.Create(goGrid, it);
		});
		// Repositioned once, after all icons exist, so the grid lays them out together.
		goGrid.GetComponent<UIGrid>().Reposition();
	}

}

public class EquipmentSetupItem : EquipmentItem<EquipmentModel>
{
	UIButton btnSetup;
	UILabel lbSetup;

	void Start()
	{
		Transform t = base.transform;
		btnSetup = Util.Find<UIButton>(t, "btnSetup");
		lbSetup = Util.Find<UILabel>(t, "lbSetup");
        
		base.Start();
		EventDelegate.Add(btnSetup.onClick, setupClick);
		btnSetup.gameObject.SetActive(true);
	}
	public override void UpdateContent()
	{
		base.UpdateContent();
		// Shows the gname owner text only when gname is set.
		if(!String.IsNullOrEmpty(model.gname))
		{
			lbSetup.text = String.Format("[ffffff]装备于{0}[-]", model.gname);
			lbSetup.gameObject.SetActive(true);
		}
	}

	void setupClick()
	{
		// Hands the chosen model to the enclosing setup panel, which passes it on to the team view
		// or popup and then closes.
		EquipmentSetupPanel panel = NGUITools.FindInParents<EquipmentSetupPanel>(transform);
		if (panel != null)
		{
			panel.Setup(model);
		}
	}

}

public class EquipmentSetupList : ListView<EquipmentModel, EquipmentSetupItem>
{
	protected override string prefab_item_path { get { return "prefab2/equipment/EquipmentListItem"; } }

	EquipmentSetupPanel setupPanel;

	void Start()
	{
		setupPanel = GetComponent<EquipmentSetupPanel>();
		StartCoroutine(base.Start());
	}
	protected override PomeloRequest Query()
	{
		return NetworkManager.instance.Request("player.equipHandler.list", null);
	}
	protected override List<JsonObject> ParseData(PomeloResponse resp)
	{
		JsonObject data = resp.getData();
		// The server nests the equipment array under the "list" key.
		return Util.JsonArrayToList(data["list"]);
	}


	protected override bool OnDataLoaded(List<EquipmentModel> model_list)
	{
		// Keeps equipment of the panel's kind and drops the one already equipped, matched by id.
		// When no equipment is set, only the kind is checked.
		var targetModelList = model_list.FindAll(
			eq => eq.kind == setupPanel.kind && (setupPanel.equipment == null || eq.id != setupPanel.equipment.id));
		return base.OnDataLoaded(targetModelList);
	}

	/// <summary>
	/// Lets the trailing buy entry be added once per load; Refrush sets it again.
	/// </summary>
	bool bAddBuyItem = true;
	BuyEquipContainer BuyInstance;

	protected override void OnAllShowed()
	{
		// Skipped while ReloadNow is set, so the buy entry is not appended during a reload.
		if (bAddBuyItem && !ReloadNow)
		{
			bAddBuyItem = false;
			BuyInstance = BuyEquipContainer.open(grid.gameObject, this, setupPanel.kind);
			BuyInstance.empty = Bempty;
		}
		// Called every time so the buy entry is laid out along with the items.
		grid.Reposition();
	}

	public void Refrush()
	{
		if (BuyInstance != null)
		{
			// The old buy entry is destroyed before reloading so the list does not end up with two
			// of them.
			BuyInstance.DesGameObj();
		}
		Reload();
		bAddBuyItem = true;
	}
}

public class EquipmentSetupPanel : PopupView
{
	public TeamView teamPanel;
	public TeamPanel teamPopup;

	public EquipmentModel.Kind kind;
	public EquipmentModel equipment;
	EquipmentSetupList list;

	void Start()
	{
		base.Start();
		list = GetComponent<EquipmentSetupList>();
        
		// Enabling the list starts its load, which reads kind and equipment; Open sets both before
		// this runs.
		list.enabled = true;
	}

	public void Setup(EquipmentModel model)
	{
		// teamPanel takes priority over teamPopup. With neither set, nothing happens and the panel
		// stays open.
		if (teamPanel != null)
		{
			teamPanel.SetupEquipment(model);
			Close(AnimatorType.None);
		}
		else if (teamPopup != null)
		{
			teamPopup.SetupEquipment(model);
			Close(AnimatorType.None);
		}
	}

	/// <summary>
	/// Open sets only teamPanel, so teamPopup has to be assigned by the caller afterwards to route
	/// the choice to a popup.
	/// </summary>
	public static EquipmentSetupPanel Open(EquipmentModel.Kind kind, TeamView teamPanel = null, EquipmentModel ignoreEquipment = null)
	{

		EquipmentSetupPanel panel = Util.CreateView<EquipmentSetupPanel>();
		panel.kind = kind;
		panel.equipment = ignoreEquipment;
		panel.teamPanel = teamPanel;
		panel.Show(AnimatorType.Fade);
		return panel;
	}
}
