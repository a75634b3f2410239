/*
 * Popup that shows one equipment item and buys it from the equipment shop. Start finds the UI
 * parts. If the caller did not set equipment, it loads the item by EquipId, then fills labels,
 * stat rows, the border and the picture. A second request fetches suit data and growth values, and
 * the height tween opens only when the suit has items. BuyEquip sends the purchase, closes the
 * popup on success and refreshes the shop list that opened it.
 */
using UnityEngine;
using System.Collections;
using SimpleJson;
using System.Collections.Generic;

public class EquipmentBuy :PopupView
{
    
    public EquipmentModel equipment;
    
    private EquipmentSuitModel suitModel;
    
    /// <summary>
    /// Id sent to the server as "eid" with type 1 when no equipment model was given before Start.
    /// </summary>
    public int EquipId;
    /// <summary>
    /// Shop entry id sent with the purchase request.
    /// </summary>
    public string buyId;
    /// <summary>
    /// Price data read by ShowInfo. It must hold "cnt" and must be set before Start. A "key2" entry
    /// switches to the two-cost layout.
    /// </summary>
    public JsonObject cost;
    public TeamView teamPanel;
    /// <summary>
    /// Set to true only after the server accepts a purchase.
    /// </summary>
    public bool isBuyEq;

    private UIButton buyBtn;
    private GameObject needNum;
    private UILabel lbName;           // 装备名
    private UILabel lbGrow;
    private UILabel lbLevel;    // 等级
    private UITexture texture;
    private UILabel desc;
    private Transform tran_info;

    protected override string btn_close_path { get { return "Container/title/btnClose"; } }
    private GameObject goSuit;
    private TweenHeight tweenHeight;
    private UITexture texBorder;

    /// <summary>
    /// Every child lookup must finish before ShowInfo, because ShowInfo writes to those labels and
    /// textures.
    /// </summary>
    IEnumerator Start()
    {
        base.Start();
        Transform tran_container = cacheTran.FindChild("Container");
        tran_info = tran_container.FindChild("base_info");

        desc= Util.Find<UILabel>(tran_info, "desc");
        lbName = Util.Find<UILabel>(tran_info, "name");
        lbGrow = Util.Find<UILabel>(tran_info, "grow");
        texture = Util.Find<UITexture>(tran_info, "pic");
        lbLevel = Util.Find<UILabel>(tran_info, "level");
        tweenHeight = tran_container.GetComponent<TweenHeight>();
        texBorder = Util.Find<UITexture>(tran_info, "border");
        buyBtn = Util.Find<UIButton>(tran_container, "buyBtn");
        EventDelegate.Add(buyBtn.onClick, BuyEquip);
        needNum = tran_container.Find("needNum").gameObject;
        goSuit = tran_container.FindChild("suit").gameObject;

        // A caller that passed a model skips this request. Otherwise ShowInfo needs the model that
        // the request creates.
        if (equipment == null)
        {
            yield return StartCoroutine(LoadEquipmentInfo());            
        }
        ShowInfo();

        // LoadEquipmentInfo sets suitModel every time its response is OK, to an empty model if
        // there is no "suit". So this second request runs mainly when the caller supplied
        // equipment.
        if (suitModel == null)
        {
            yield return StartCoroutine(LoadSuiteInfo());            
        }
        if (suitModel != null && suitModel.ItemCount>0)
        {
            tweenHeight.PlayForward();
        }
    }

    IEnumerator LoadEquipmentInfo()
    {
        
        var request = NetworkManager.instance.Request("player.equipHandler.detail", new JsonObject() { { "eid", EquipId }, { "type", 1 } }, null);
        while (!request.IsDone)
        {
            yield return null;
        }
        // Set once the request finishes, before the result is checked, so a failed response also
        // marks the view ready.
        _isReady = true;
        var response = request.Response;
        if (!response.IsOk) yield break;
        var data = response.getData();
        equipment = new EquipmentModel(data);

        if (data.ContainsKey("suit"))
        {
            suitModel = new EquipmentSuitModel(data["suit"] as JsonObject);
        }
        else {
            suitModel=new EquipmentSuitModel();
        }
    }

    

    private void BtnClickHandle()
    {
        var button = UIButton.current;
        switch (button.name)
        {
            case "btnChange":       // 更换装备
                Change();
                break;
            case "btnTakeOff":      // 卸下装备
                TakeOff();
                break;
            case "btnStrengthen":   // 强化
                OpenAdvance();
                break;
        }
    }

    /// <summary>
    /// Shows only the rows with positive values. The grid then repositions so the visible rows
    /// close up.
    /// </summary>
    private void UpdateEquipValue(Transform container, int hp, int bra, int atk)
    {
        UpdateEquipValue(container.FindChild("hp"), hp);
        UpdateEquipValue(container.FindChild("bra"), bra);
        UpdateEquipValue(container.FindChild("atk"), atk);
        container.GetComponent<UIGrid>().Reposition();
    }

    /// <summary>
    /// Values of zero or less leave the row's label and active state unchanged. A later call can
    /// show a row but never hides one.
    /// </summary>
    private void UpdateEquipValue(Transform tran, int val)
    {
        UILabel label = Util.Find<UILabel>(tran, "Label");
        if (val > 0)
        {
            label.text = string.Format("+{0}", val);
            tran.gameObject.SetActive(true);
        }
    }

    // 更换装备
    private void Change()
    {        
        // Closes with no animation, then opens the setup panel for the same kind of equipment,
        // passing the team view and the current item.
        Close(AnimatorType.None, null, true, 0.2f, 0);
        EquipmentSetupPanel.Open(equipment.kind, teamPanel, equipment);
    }

    // 卸下装备
    private void TakeOff()
    {
        // Without a team view, nothing is taken off and the popup stays open.
        if (teamPanel != null)
        {
            teamPanel.TakeOffEquipment(equipment);
            Close(AnimatorType.None, null, true, 0.2f, 0);
        }
    }

    // 强化
    private EquipAdvance advance;

    private void OpenAdvance()
    {
        // The stored reference stops a second advance view from being created.
        if (advance == null)
        {
            advance = Util.CreateView<EquipAdvance>(string.Empty);           
            advance.idx = equipment.id;
            advance.equip = equipment;
            Close(AnimatorType.None, null, true, 0.2f, 0);
        }
    }



    IEnumerator LoadSuiteInfo()
    {
        // Items the player owns (id > 0) are asked for by id with type 0. Others are asked for by
        // template eid with type 1. For example, id 0 and eid 1005 sends {eid:1005, type:1}.
        var request = NetworkManager.instance.Request("player.equipHandler.detail", new JsonObject() { { "eid", equipment.id>0?equipment.id:equipment.eid }, { "type", equipment.id>0?0:1 } }, null);
        while (!request.IsDone)
        {
            yield return null;
        }

        var response = request.Response;
        if (!response.IsOk) yield break;
        var data = response.getData();

        if (data.ContainsKey("suit"))
        {
            suitModel = new EquipmentSuitModel(data["suit"] as JsonObject);
            
        }
        // Rebuilt from this response so the growth row shows the values returned here. They
        // overwrite the positive ones ShowInfo wrote.
        var eq=new EquipmentModel(data);
        UpdateEquipValue(tran_info.FindChild("values2"), eq.hp_grow, eq.bra_grow, eq.atk_grow);
    }

    public void ShowSuitInfo()
    {
        if (suitModel == null)
        { 
            return;
        }
        // The suit panel gets the model before it is made active.
        goSuit.GetComponent<EquipmentDetailSuit>().suitModel = suitModel;
        goSuit.SetActive(true);
    }
    /// <summary>
    /// 申请购买装备
    /// </summary>
    public void BuyEquip() {
        // Turned off so the request cannot be sent twice while it is pending. Both the success
        // path and the error path turn it back on.
        buyBtn.isEnabled = false;
        NetworkManager.request("player.shopHandler.shopBuy", new JsonObject(){{"type", "eqShop"}, {"id", buyId}} ,delegate(PomeloResponse obj) {
            if (obj.isOk())
            {
                isBuyEq = true;
                Close(AnimatorType.None, null, true, 0.2f, 0);
                MessageBox.alert("购买成功", 1);
                buyBtn.isEnabled = true;
                if (BuyEquipContainer.instance != null)
                {
                    // openType 0 refreshes the equip list and 1 refreshes the change list. Any
                    // other value refreshes nothing.
                    if (BuyEquipContainer.instance.openType == 0)
                    {
                        BuyEquipContainer.instance.equip.Refrush();
                    }
                    else if (BuyEquipContainer.instance.openType == 1)
                    {
                        BuyEquipContainer.instance.changeEquip.Refrush();
                    }
                }
            }
            else
            {
                buyBtn.isEnabled = true;
                MessageBox.alert(obj.getErr(), 1);
            }
        });
    }

    private void ShowInfo()
    {
        lbName.text = string.Format("{0}", equipment.name);
        lbLevel.text = string.Format("Lv.{0}", equipment.level);
        lbGrow.text = string.Format("品质 {0}", equipment.grow);
        desc.text = string.Format("[78523a]{0}[-]", equipment.desc);
        // With "key2", the cost bar widens to 400, its label moves to -130, and the second cost
        // and the tip are shown. Both cost labels show the same "cnt".
        if (cost.ContainsKey("key2"))
        {
            needNum.GetComponent<UISprite>().width = 400;
            needNum.transform.FindChild("Label").localPosition = new Vector3(-130, 0, 0);
            needNum.transform.FindChild("Label/type/needNum").GetComponent<UILabel>().text = cost["cnt"].ToString();
            needNum.transform.FindChild("Label/blue").gameObject.SetActive(true);
            transform.FindChild("Container/costTip").gameObject.SetActive(true);
            needNum.transform.FindChild("Label/blue/needNum").GetComponent<UILabel>().text = cost["cnt"].ToString();
        }
        else {
            needNum.GetComponent<UISprite>().width = 300;
            needNum.transform.FindChild("Label").localPosition = new Vector3(-60, 0, 0);
            needNum.transform.FindChild("Label/type/needNum").GetComponent<UILabel>().text = cost["cnt"].ToString();
            needNum.transform.FindChild("Label/blue").gameObject.SetActive(false);
            transform.FindChild("Container/costTip").gameObject.SetActive(false);
        }

        UpdateEquipValue(tran_info.FindChild("values1"), equipment.hp, equipment.bra, equipment.atk);
        UpdateEquipValue(tran_info.FindChild("values2"), equipment.hp_grow, equipment.bra_grow, equipment.atk_grow);
        // The border and the picture load at the same time, after all the text is set.
        StartCoroutine(UpdateBorder());
        StartCoroutine(UpdateTexture());
    }

    /// <summary>
    /// 更新品质边框
    /// </summary>
    private IEnumerator UpdateBorder()
    {
        var grow = equipment.grow_level;
        string image = string.Empty;
        // Only Green, Blue and Purple map to a border image. Other grow levels leave the name
        // empty.
        switch (grow)
        {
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
        ResourceRequest req = Resources.LoadAsync<Texture2D>("images/bigbox_epuiq/" + image);
        yield return req;
        texBorder.mainTexture = req.asset as Texture2D;
        texBorder.enabled = true;
    }

    private IEnumerator UpdateTexture()
    {
        // Kept in a field so that DisposeTexture can release the download when the view is
        // destroyed.
        nt = new NetworkTexture(equipment.bigPic);
        yield return StartCoroutine(nt.Execture());
        texture.mainTexture = nt.texture;
        texture.MakePixelPerfect();
    }

    private void DisposeTexture()
    {
        if (nt != null)
        {
            nt.Dispose();
            nt = null;
        }
    }

    private static Dictionary<string, int> anr = new Dictionary<string, int>()
    {
        {"兵",0 },
        {"攻",1 },
        {"防",2 }
    };

    private NetworkTexture nt;

    /// <summary>
    /// Hides the base OnDestroy with new. It calls the base first, then frees the downloaded
    /// texture.
    /// </summary>
    protected new void OnDestroy()
    {
        base.OnDestroy();
        DisposeTexture();
    }
    /// <summary>
    /// Builds an EquipmentDetail view and sets its model, so no lookup by id is needed.
    /// </summary>
    public static EquipmentDetail Open(EquipmentModel equip)
    {
        EquipmentDetail ew = Util.CreateView<EquipmentDetail>(string.Empty);
        ew.equipment = equip;       
        return ew;
    }

    /// <summary>
    /// Builds an EquipmentDetail view that has only the id, for a later load.
    /// </summary>
    public static EquipmentDetail Open(int eid)
    {
        EquipmentDetail ew = Util.CreateView<EquipmentDetail>(string.Empty);
        ew.EquipId = eid;
        return ew;
    }
}
