/*
 * Popup detail view for one piece of equipment, opened either with a ready EquipmentModel or with
 * only an id. The Start coroutine caches widgets, fetches the model from the server when none was
 * given, fills the labels, then fetches suit data and plays the container's height tween when the
 * suit has items. The three action buttons share one handler that dispatches on the clicked
 * button's name, and each action closes this popup before handing the equipment to a team view or
 * the advance view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;

public class EquipmentDetail : PopupView {

	public EquipmentModel equipment;
	public int EquipId;
	public TeamView teamPanel;
	public TeamPanel teamPopup;
	EquipmentSuitModel suitModel;

    UIButton btnChange;
    UIButton btnTakeOff;
    UIButton btnStrengthen;
    UILabel lbName;
    UILabel lbGrow;
    UILabel lbLevel;
    UITexture texture;
    UILabel desc;
    UIGrid gridBtns;
    Transform tran_info;
    GameObject goSuit;
    TweenHeight tweenHeight;
    UITexture texBorder;
    EquipAdvance advance;
	protected override string btn_close_path {
		get {
			return "Container/title/btnClose";
		}
	}
	
    IEnumerator Start() {
        base.Start();
        Transform tran_container = cacheTran.FindChild("Container");
		Transform tran_btns = tran_container.FindChild("btns");
		tran_info = tran_container.FindChild("base_info");
        desc = tran_info.Find<UILabel>("desc");
        lbName = tran_info.Find<UILabel>("name");
        lbGrow = tran_info.Find<UILabel>("grow");
        texture = tran_info.Find<UITexture>("pic");
        lbLevel = tran_info.Find<UILabel>("level");
        tweenHeight = tran_container.GetComponent<TweenHeight>();
        texBorder = tran_info.Find<UITexture>("border");
        

        btnChange = tran_btns.Find<UIButton>("btnChange");
        btnTakeOff = tran_btns.Find<UIButton>("btnTakeOff");
        btnStrengthen = tran_btns.Find<UIButton>("btnStrengthen");
        goSuit = tran_container.FindChild("suit").gameObject;
        
        EventDelegate.Add(btnChange.onClick, BtnClickHandle);
        EventDelegate.Add(btnTakeOff.onClick, BtnClickHandle);
        EventDelegate.Add(btnStrengthen.onClick, BtnClickHandle);

        gridBtns = tran_btns.GetComponent<UIGrid>();
		// Only the id-based Open leaves equipment null; a successful request here also fills
		// suitModel, which skips the second fetch below.
		if(equipment == null){
			yield return StartCoroutine(LoadEquipmentInfo());
		}
		
		ShowInfo();
		
		if(suitModel == null){
			yield return StartCoroutine(LoadSuiteInfo());
		}
		
		// The height tween only plays when the suit lists at least one item, so equipment without
		// a suit keeps the compact layout.
		if(suitModel!=null && suitModel.ItemCount>0){
			tweenHeight.PlayForward();
		}
    }
	
	IEnumerator LoadEquipmentInfo(){
		
		// Requests by EquipId with type 1, the same pairing LoadSuiteInfo uses when the model has
		// no positive id.
		PomeloRequest req = NetworkManager.instance.Request("player.equipHandler.detail",new JsonObject{
			{"eid",EquipId},
			{"type",1}
		});
		
		while(!req.IsDone){
			yield return null;
		}
		
		PomeloResponse resp = req.Response;
		
		if(!resp.IsOk){
			yield break;
		}
		
		
		JsonObject data= resp.getData();
		
		equipment = new EquipmentModel(data);
		
		if(data.ContainsKey("suit")){
			suitModel = new EquipmentSuitModel(data["suit"] as JsonObject);
		}
		else{
			// An empty suit model is stored when the response has no suit, so Start does not
			// request the details a second time.
			suitModel = new EquipmentSuitModel();
		}
		
	}

    void BtnClickHandle() {
        UIButton btn = UIButton.current;
        // Dispatch is by GameObject name, so a button renamed in the prefab falls through to the
        // default case and does nothing.
        switch (btn.name) {
            case "btnChange":
                Change();
                break;
            case "btnTakeOff":
                TakeOff();
                break;
            case "btnStrengthen":
                OpenAdvance ();
                break;
            default:
                break;
        }
	}

    void UpdateEquipValue(Transform container, int hp, int bra, int atk) {
        UpdateEquipValue(container.FindChild("hp"), hp);
        UpdateEquipValue(container.FindChild("bra"), bra);
        UpdateEquipValue(container.FindChild("atk"), atk);
        container.GetComponent<UIGrid>().Reposition();
    }

    /// <summary>
    /// Writes the value as +N and shows the row only when it is positive; a zero or negative value
    /// leaves the row's text and active state as they were.
    /// </summary>
    void UpdateEquipValue(Transform tran, int val) {

        UILabel lb = tran.Find<UILabel>("Label");
        if (val > 0) {
            lb.text = string.Format("+{0}", val);
            tran.gameObject.SetActive(true);
        }
    }
    void Change(){
        // The popup closes first, then the setup panel opens for the same kind and is handed the
        // same team popup reference.
        Close(AnimatorType.None);
		EquipmentSetupPanel.Open(equipment.kind,teamPanel,equipment).teamPopup = teamPopup;
    }
    void TakeOff(){
		// The team panel takes precedence over the team popup; with neither set nothing happens
		// and the popup stays open.
		if(teamPanel!=null){
			teamPanel.TakeOffEquipment(equipment);
			Close(AnimatorType.None);
		}else if(teamPopup!=null){
			teamPopup.TakeOffEquipment(equipment);
			Close(AnimatorType.None);
		}
    }
	
	void OpenAdvance(){
		// At most one advance view is created per detail popup, and this popup closes as soon as
		// it exists.
		if(advance==null){
			advance = Util.CreateView<EquipAdvance>();
			advance.idx = equipment.id;
			advance.equip = equipment;
			Close(AnimatorType.None);
		}
	}

    IEnumerator LoadSuiteInfo(){

        // Equipment with a positive id is requested by id with type 0, otherwise by eid with type
        // 1; for example id 0 and eid 57 sends eid 57 with type 1.
        PomeloRequest req = NetworkManager.instance.Request("player.equipHandler.detail",new JsonObject{
            {"eid",equipment.id>0?equipment.id:equipment.eid},
            {"type",equipment.id>0?0:1}
        });

        while(!req.IsDone){
            yield return null;
        }

        PomeloResponse resp = req.Response;

        if(!resp.IsOk){
            yield break;
        }

		JsonObject data= resp.getData();

        // An existing suitModel is only replaced when the response carries a suit.
        if(data.ContainsKey("suit")){
            suitModel = new EquipmentSuitModel(data["suit"] as JsonObject);
        }

        EquipmentModel eq = new EquipmentModel(data);
        // The growth row is rewritten from the fresh response rather than from the model ShowInfo
        // used.
        UpdateEquipValue(tran_info.FindChild("values2"), eq.hp_grow,eq.bra_grow,eq.atk_grow);
    }
    
    public void ShowSuitInfo(){
        // Does nothing until one of the fetches has stored suit data.
        if(suitModel == null){
            return;
        }
        goSuit.GetComponent<EquipmentDetailSuit>().suitModel = suitModel;
        goSuit.SetActive(true);
    }

    void ShowInfo() {

        lbName.text = string.Format("{0}", equipment.name);
        lbLevel.text = string.Format("Lv.{0}", equipment.level);
        lbGrow.text = string.Format("品质 {0}", equipment.grow);
        desc.text = string.Format("[78523a]{0}[-]", equipment.desc);

        UpdateEquipValue(tran_info.FindChild("values1"), equipment.hp, equipment.bra, equipment.atk);
        UpdateEquipValue(tran_info.FindChild("values2"), equipment.hp_grow,equipment.bra_grow,equipment.atk_grow);

        StartCoroutine(UpdateBorder());
        StartCoroutine(UpdateTexture());
        UpdateBtns();
    }
    IEnumerator UpdateBorder() {
        EquipmentModel.Grow grow = equipment.grow_level;
        string image = string.Empty;
        switch(grow){
            case EquipmentModel.Grow.Green:
                image = "bigbox_epuiq_green";
                break;
            case EquipmentModel.Grow.Blue:
                image = "bigbox_epuiq_blue";
                break;
            case EquipmentModel.Grow.Purple:
                image = "bigbox_epuiq_purple";
                break;
        }
        ResourceRequest req = Resources.LoadAsync<Texture2D>("images/bigbox_epuiq/"+image);
        yield return req;
        texBorder.mainTexture = req.asset as Texture2D;
        texBorder.enabled = true;
    }
    NetworkTexture nt;
    IEnumerator UpdateTexture() {
        nt = new NetworkTexture(equipment.bigPic);
        yield return StartCoroutine(nt.Execture());
        texture.mainTexture = nt.texture;
        texture.MakePixelPerfect();
    }
    void UpdateBtns() {
        // Change and take-off are only offered when opened from a team view or team popup;
        // strengthen needs a positive id.
        btnChange.gameObject.SetActive(teamPanel != null || teamPopup != null);
        btnStrengthen.gameObject.SetActive(equipment.id > 0);
        btnTakeOff.gameObject.SetActive(teamPanel != null || teamPopup != null);
        gridBtns.Reposition();
    }

    /// <summary>
    /// Releases the network texture loaded for the picture; OnDestroy calls it after the base
    /// teardown.
    /// </summary>
    void DisposeTexture() {
        if (nt != null) {
            nt.Dispose();
            nt = null;
        }
    }
	
	void OnDestroy(){
        base.OnDestroy();
        DisposeTexture();
    }
	
	public static EquipmentDetail Open(EquipmentModel equip){
		EquipmentDetail detail = Util.CreateView<EquipmentDetail>();
		detail.equipment = equip;
		return detail;
	}
	
	public static EquipmentDetail Open(int eid){
		EquipmentDetail detail = Util.CreateView<EquipmentDetail>();
		detail.EquipId = eid;
		return detail;
	}
	
}
