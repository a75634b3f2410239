/*
 * Equipment inventory list with a recycle mode. ListView loads rows from the
 * player.equipHandler.list request; the toggle button switches every row between normal and check
 * mode and shows the recycle bar, where rows can be picked singly or by grade and sent off to be
 * broken down. Row toggles only set a flag, and the chosen count is recounted in LateUpdate. After
 * all rows are shown a buy entry is appended to the grid once per load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;

public class EquipmentList : ListView<EquipmentModel,EquipmentListItem> {

    UIButton btnToggle;
    GameObject goBarRecycle;
    UILabel  lbChooseCount;
	bool bAddBuyItem = true;
    bool choose_count_need_update;

    protected override string content_panel_path {
        get {
            return "ContentPanel";
        }
    }
	
	static string icon_normal = "icon_explode";
	static string icon_back = "icon_explode_back";
	
    void Start()
    {
        btnToggle = Util.Find<UIButton>(cacheTran, "btnToggle");
        StartCoroutine(base.Start());
        Transform tran_barRecyle = this.cacheTran.FindChild("barFenjie");
        goBarRecycle = tran_barRecyle.gameObject;
        lbChooseCount = Util.Find<UILabel>(tran_barRecyle, "Choose_number/sell_label/choose_number");

        EventDelegate.Add(btnToggle.onClick, ToggleMode);
        EventDelegate.Add(Util.Find<UIButton>(tran_barRecyle, "btnRecycle").onClick, RecycleItem);
        UIEventListener.Get(tran_barRecyle.FindChild("btnGreen").gameObject).onClick += ChooseAll;
        UIEventListener.Get(tran_barRecyle.FindChild("btnBlue").gameObject).onClick += ChooseAll;

    }

    void ToggleMode() {
		
        // The button's current sprite holds the mode: icon_normal means check mode is off, so this
        // click turns it on.
        bool open = btnToggle.normalSprite == icon_normal;
        goBarRecycle.SetActive(open);
        if (open) {
            ShowAll();
        }
        items.ForEach(it=> {
            it.mode = open ? EquipmentListItem.Mode.Check : EquipmentListItem.Mode.Normal;
        });

        btnToggle.normalSprite = open ? icon_back:icon_normal;

		// The buy entry is hidden while selecting and shown again on leaving check mode.
		if (BuyInstance != null) {
			BuyInstance.gameObject.SetActive(!open);		
		}
    }

    public void OnItemToggle(EquipmentListItem item) {
        choose_count_need_update = true;
    }

    /// <summary>
    /// Several row toggles in one frame lead to a single recount.
    /// </summary>
    void LateUpdate() {
        if (choose_count_need_update) {
            UpdateChooseCount();
            choose_count_need_update = false;
        }
    }

    protected override bool IsNeedReload() {
		// On a pending reload the existing buy entry is destroyed and flagged to be added again
		// after the new rows are shown.
		if (ReloadNow && BuyInstance != null) {
			BuyInstance.DesGameObj();
			bAddBuyItem = true;
		}
        return base.IsNeedReload();
    }

    void UpdateChooseCount() {
        int count = items.FindAll(it=>it.Checked).Count;
        lbChooseCount.text = string.Format("{0}",count);
    }

    public void ChooseAll(GameObject go) {
        EquipmentModel.Grow grow_level = EquipmentModel.Grow.Green;
        // btnGreen and any unknown name select Green, btnBlue selects Blue; rows already checked
        // stay checked, and rows whose Checked setter refuses stay unchecked.
        switch (go.name) {
            case "btnGreen": break;
            case "btnBlue": grow_level = EquipmentModel.Grow.Blue; break;
            default: break;
        }
        items.ForEach(it=> {
            if (it.model.grow_level == grow_level) {
                it.Checked = true;
            }
        });

    }

    public void RecycleItem() {
        StartCoroutine(doRecycle(items.FindAll(it=>it.Checked)));
    }

    IEnumerator doRecycle(List<EquipmentListItem> recycle_items) {
        if (recycle_items.Count == 0) {
            MessageBox.alert("请选择欲分解装备", 1);
            yield break;
        }

        List<string> ids = new List<string>();
        int growAdd =0;
        recycle_items.ForEach(it => {
            ids.Add(it.model.id.ToString());
            // Grades of 16 and above count as purple; one such item is enough to ask for
            // confirmation before sending.
            if(it.model.grow>=16){
                growAdd++;
            }
        });

        // Ids go out as one comma-separated string, e.g. ids 5, 9 and 12 become 5,9,12.
        string id_list = string.Join(",", ids.ToArray());
        if(growAdd>0){
            bool is_done = false;
            bool is_ok = false;
            MessageBox.confirm("[78523a]列表中存在[ab3e3e]紫色装备[-]\n是否确定分解!",(bool ok)=>{
                is_ok = ok;
                is_done = true;
            },"分  解");
            
            // Polls until the confirm callback fires; declining ends the coroutine without any
            // request.
            while(!is_done){
                yield return null;
            }
            if(!is_ok){
                yield break;
            }
        }
        PomeloRequest req = NetworkManager.instance.Request("player.equipHandler.resolve", new JsonObject {
            {"eid", id_list}
        });

        while (!req.IsDone) {
            yield return null;
        }

        PomeloResponse resp = req.Response;
        if (!resp.IsOk) {
            MessageBox.alert(resp.getErr(), 1);
            yield break;
        }
        // Rows are removed only after the server accepts, and the count is refreshed at once
        // because removal raises no toggle event.
        RemoveItems(recycle_items);
        UpdateChooseCount();

        EquipmentRecycleResult rst = Util.CreateView<EquipmentRecycleResult>();
        rst.data = resp.getData();
        rst.num = ids.Count;
        rst.Show();
    }

    protected override string prefab_item_path {
        get {
            return "prefab2/equipment/EquipmentListItem";
        }
    }

    protected override bool Enable_Show_More {
        get {
            return true;
        }
    }
    //显示完成后追加购买装备item
    protected override void OnAllShowed() {
        // Adds the buy entry once per load, and not while a reload is pending.
        if (bAddBuyItem && ReloadNow == false) {
            bAddBuyItem = false;
            BuyInstance = BuyEquipContainer.open(grid.gameObject, this);
            BuyInstance.empty = Bempty;
        }
		grid.Reposition();
    }

	BuyEquipContainer BuyInstance;
	//刷新列表
	public void Refrush(){
		// Leaves check mode by hiding the bar and resetting the toggle sprite, drops the buy entry
		// and reloads; bAddBuyItem is set again so the entry returns after the new rows appear.
		if (BuyInstance != null) {
            BuyInstance.DesGameObj();
        }
		this.transform.FindChild ("barFenjie").gameObject.SetActive (false);
		this.transform.FindChild ("btnToggle").GetComponent<UIButton> ().normalSprite = icon_normal;
			
		Reload ();
		bAddBuyItem = true;
	}

    protected override PomeloRequest Query() {
        return NetworkManager.instance.Request("player.equipHandler.list", null);
    }

    protected override List<JsonObject> ParseData(PomeloResponse resp) {

        JsonObject data = resp.getData();

		return Util.JsonArrayToList(data["list"]);
    }

}
