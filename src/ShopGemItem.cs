/*
 * Renders one shop entry from json. The "get" object picks the display for a general, wuhun,
 * equipment or generic item, and the "cost" object fills the price area, adding a second currency
 * icon when "key2" is present. Clicking the icon opens item or equipment details. Clicking the buy
 * button compares the player's currency with the price and then opens ShopBuyTanKuang for ordinary
 * shops or EquipmentBuy for "eqShop" entries. json and buyType must be set before Start; inside
 * the tavern shop the item also listens to player changes until it is destroyed.
 */
using System;
using UnityEngine;
using System.Collections;
using SimpleJson;
using System.Collections.Generic;

public class ShopGemItem : View
{
    public string buyType;//ShopGem_Jiuguan属性，确认用哪类型售卖
    public JsonObject json;

    private int state;//状态 0 未购买，1已购买

    /// <summary>
    /// Points at the most recently awakened entry.
    /// </summary>
    public static ShopGemItem instance;

    private Player player;
    public string iType;//vip类型
    private string equipPic;
    private NetworkTexture nt;
    private int needNum;//需求数量
    private int needNum2;//需求数量2
    /// <summary>
    /// Set by ShowOthers when the cost has a "key2"; it decides which currency check BtnOnclick
    /// applies.
    /// </summary>
    private bool key2True;
    private string itemType = string.Empty;// 购买物品类型
    private string typeChname = string.Empty;// 购买物品类型中文名

    void Awake()
    {
        instance = this;
        player = Player.instance();
    }

    void Start()
    {
        changeType();
        ShowOthers();
        Find("getBtn").gameObject.SetActive(true);
        UIEventListener.Get(Find("getBtn").gameObject).onClick = BtnOnclick;
        
        //只有在酒馆购买界面，才监听，其他不用监听
        if (Shop_Jiuguan.instance != null)
        {
            player.onChange += OnPlayerChange;
        }

    }

    //将类型转换以便于显示  JsonObject get 得到的东西  物品信息（不包含商店信息）
    void changeType()
    {
        // "get" carries the item itself and its "key" selects the display branch; "genSp" shares
        // the general display.
        JsonObject json1 = (JsonObject)json["get"];
        string key = json1["key"].ToString();
        switch (key)
        {
            case "general":
                Find("generalPic").gameObject.SetActive(true);
                ShowGeneralItem(json1);
                break;
            case "wuhun":
                Find("objPic").gameObject.SetActive(true);
                ShowWuhunItem(json1);
                break;
            case "genSp":
                Find("generalPic").gameObject.SetActive(true);
                ShowGeneralItem(json1);
                break;
            case "equip":                
                Find("generalPic").gameObject.SetActive(true);
                ShowZbItem(json1);
                break;
            default:
                ShowObj(json1);
                Find("objPic").gameObject.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Returns 0 when the entry has no "get" object; otherwise it converts the stored "eid".
    /// </summary>
    public int eid
    {
        get
        {
            if (json.ContainsKey("get"))
            {
                JsonObject json1 = (JsonObject)json["get"];
                return Convert.ToInt32(json1["eid"]);
            }
            return 0;
        }
    }

    void ShowGeneralItem(JsonObject js)
    {
        GeneralModel model = new GeneralModel(js);
        this.Find<UILabel>("name").text = model.colorName;
        this.Find<UISprite>("border").spriteName = model.border;
        GeneralTextureManager.getTexture(model, "small", delegate(Texture2D tb)
        {
            this.Find<UITexture>("generalPic").mainTexture = tb;
        });
    }

    void ShowWuhunItem(JsonObject js)
    {
        wuhunModel wmodel = new wuhunModel(js);
        // The count is appended only when positive, so three of an item shows "nameX3" and zero
        // shows only the name.
        if (wmodel.wuhun_cnt > 0)
        {
            this.Find<UILabel>("name").text = string.Format("{0}X{1}", wmodel.wuhun_name, wmodel.wuhun_cnt);
        }
        else
        {
            this.Find<UILabel>("name").text = string.Format("{0}", wmodel.wuhun_name);
        }          
        GameItemType type = GameItemTools.getItemType(js["key"].ToString());
        this.Find<UISprite>("objPic").spriteName = GameItemTools.getItemSpriteName(type);        
    }

    private void ShowZbItem(JsonObject js)
    {
        EquipmentModel model = new EquipmentModel(js);
        this.Find<UILabel>("name").text = model.NameColor;
        this.Find<UISprite>("border").spriteName = model.borderSmallSpriteName;
        equipPic = model.smallPic;
        // equipPic is set first because LoadTexture reads it when the coroutine starts.
        StartCoroutine(LoadTexture());
        // The model is stored as the listener's parameter, so EquipOnclick can read it back from
        // the clicked object.
        UIEventListener.Get(Find("generalPic").gameObject).parameter = model;
        UIEventListener.Get(Find("generalPic").gameObject).onClick = EquipOnclick;
    }

    IEnumerator LoadTexture()
    {
        // Any earlier NetworkTexture is disposed before a new one is made, so repeated loads do
        // not keep old textures.
        DisposeTexture();
        nt = new NetworkTexture(equipPic);
        yield return StartCoroutine(nt.Execture());
        this.Find<UITexture>("generalPic").mainTexture = nt.texture;
    }

    private void DisposeTexture()
    {
        if (nt != null)
        {
            nt.Dispose();
            nt = null;
        }
    }

    void ShowObj(JsonObject js)
    {
        if(Convert.ToInt32(js["cnt"]) > 0)
        {
            // Uses the entry's own "name" rather than a name from the "get" object; [ab3e3e]…[-]
            // is NGUI colour markup.
            this.Find<UILabel>("name").text = string.Format("[ab3e3e]{0}X{1}[-]", json["name"].ToString(), js["cnt"].ToString());
        }
        else
        {
            this.Find<UILabel>("name").text = string.Format("[ab3e3e]{0}[-]", json["name"].ToString());
        }        
        GameItemType type = GameItemTools.getItemType(js["key"].ToString());
        this.Find<UISprite>("objPic").spriteName = GameItemTools.getItemSpriteName(type);
        DropItemModel durg = new DropItemModel(js);
        UIEventListener.Get(Find("objPic").gameObject).parameter = durg; ;
        UIEventListener.Get(Find("objPic").gameObject).onClick = ObjOnclick;
    }

    private void ObjOnclick(GameObject s)
    {
        DropItemModel item = UIEventListener.Get(s).parameter as DropItemModel;
        // VIP items open VipDetail built from the whole shop record; everything else shows the
        // introduction for the "get" item.
        if (item.type == GameItemType.VipDj)
        {
            VipDetail vipDetail = Util.CreateView<VipDetail>(string.Empty);
            vipDetail.model = new DropItemModel(json);
        }
        else
        {
            ItemIntroduction.Show(item);
        }
    }

    void EquipOnclick(GameObject s)
    {
        EquipmentModel model = UIEventListener.Get(s).parameter as EquipmentModel;
		if(model == null){
			return;
		}
        EquipmentDetail.Open(model.eid);
    }

    //价格 描述 购买按钮等
    void ShowOthers()
    {
        this.Find<UILabel>("note").text = json["desc"].ToString();
        JsonObject json1 = (JsonObject)json["cost"];
        this.Find<UISprite>("need/type").spriteName = GameItemTools.getItemSpriteName(GameItemTools.getItemType(json1["key"].ToString()));
        this.Find<UILabel>("need/type/needNum").text = json1["cnt"].ToString();
        // needNum holds the first currency's price and is the amount every buy check compares
        // against.
        needNum = Convert.ToInt32(json1["cnt"]);
        if (json1.ContainsKey("key2"))
        {
            key2True = true;
            // The price panel is widened to make room for the second currency icon.
            this.Find<UISprite>("need").width = 305;
            Find("need/Add").gameObject.SetActive(true);
            this.Find<UILabel>("need/Add/needNum").text = json1["cnt"].ToString();
            this.Find<UISprite>("need/Add/type").spriteName = GameItemTools.getItemSpriteName(GameItemTools.getItemType(json1["key2"].ToString()));
        }
    }

    void BtnOnclick(GameObject s)
    {
        // Both branches run the same checks. With two currencies, the BuyType total must reach
        // needNum. With one, only player.gem is compared. Example: needNum 100 with 80 gems and no
        // key2 shows the gem tip for 100 and opens no dialog.
        if (json["type"].ToString() != "eqShop") //普通商店购买
        {
            int num = BuyType();

            //双货币时检测
            if (num < needNum && key2True)
            {
                MessageBox.GemTips(needNum);
                return;
            }
            //单货币时检测
            if (!key2True && Player.instance().gem < needNum)
            {
                MessageBox.GemTips(needNum);
                return;
            }

            ShopModel shopModel = new ShopModel(json);
            ShopBuyTanKuang model = Util.CreateView<ShopBuyTanKuang>(string.Empty);
            model.buyModel = shopModel;
            // The dialog copies the shown name, item icon and currency icon from this entry's
            // widgets, so it must open after Start has filled them.
            model.Sname = this.Find<UILabel>("name").text;
            model.SnameSprite = this.Find<UISprite>("objPic").spriteName; //objPic是物品图标，spriteName是图片组件
            model.Stype = this.Find<UISprite>("need/type").spriteName;
            model.thisObj = s;
        }
        else                                       //装备商店购买
        {
            int number = BuyType();
            //双货币时检测
            if (number < needNum && key2True)
            {
                MessageBox.GemTips(needNum);
                return;
            }
            //单货币时检测
            if (!key2True && Player.instance().gem < needNum)
            {
                MessageBox.GemTips(needNum);
                return;
            }

            JsonObject getj = (JsonObject)json["get"];
            EquipmentModel model = new EquipmentModel();
            EquipmentBuy euquipBuy = Util.CreateView<EquipmentBuy>(string.Empty);
            // The equipment dialog gets the id, the shop record id and the raw cost object instead
            // of a ShopModel.
            euquipBuy.EquipId = Convert.ToInt32(getj["eid"]);
            euquipBuy.buyId = json["id"].ToString();
            euquipBuy.cost = (JsonObject)json["cost"];
        }
    }

    /// <summary>
    /// Passes false, so a player change never destroys the entry; only ChangeCount(true) does, and
    /// only while Shop_Jiuguan is open.
    /// </summary>
    private void OnPlayerChange(string type, object value)
    {
        ChangeCount(false);
	}

    public void ChangeCount(bool isvip = false)
    {
        if (Shop_Jiuguan.instance == null) return;
        if (isvip)
        {
            NGUITools.Destroy(gameObject);
        }
    }

    
    //主要在物品被购买套一次以时时，界面要更新状态，此时，如果是不可购买的，需要判断，并从新显示
    void OnEnable()
    {
        // Each time the entry becomes active, the buy button is shown again and the bought marker
        // is hidden.
        doShowBtnState();
    }

    /// <summary>
    /// Totals the currency for the shop kind and sets its display name. An unknown buyType returns
    /// 0, which fails the two-currency check whenever the price is above zero.
    /// </summary>
    int BuyType()
    {
        int num = 0;
        switch (buyType)
        {
            case "gemShop":
                num = Player.instance().gem + Player.instance().gem_blue;
                typeChname = "元宝 ";
                break;
            case "gemBlShop":
                num = Player.instance().gem_blue + Player.instance().gem_blue;
                typeChname = "元宝 ";
                break;
            case "gemZiShop":
                num = Player.instance().gem_zi;
                typeChname = "紫玉 ";
                break;
        }
        return num;
    }

    IEnumerator ShowBtnstate()
    {
        // Waits two seconds before restoring the button state.
        yield return new WaitForSeconds(2f);
        doShowBtnState();
    }

    private void doShowBtnState()
    {
        Find("getBtn").gameObject.SetActive(true);
        Find("getDown").gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        //只有在酒馆购买界面，才监听，其他不用监听
        if (player != null && Shop_Jiuguan.instance != null )
        {
            player.onChange -= OnPlayerChange;
        }
    }
   
}
