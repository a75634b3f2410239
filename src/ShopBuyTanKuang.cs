/*
 * A purchase dialog for a gem shop item. The caller fills buyModel and the name fields before
 * Start runs. Start finds the labels, shows the item and cost through ShowTkInfo, and hooks up the
 * quantity buttons, the buy button and the detail popup. The quantity index starts at 1 and the
 * buttons change it by ±1 or ±10. BuyObj checks the VIP level and the gem balance, then sends
 * shopBuy. On success it records AddCnt, tells ShopGemItem to update and closes the dialog.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJson;

public class ShopBuyTanKuang : View {
    public bool clanBool = false;
    public ShopModel buyModel;
    public GameObject thisObj;
    public string Sname;
    public string SnameSprite;
    public string Stype;
    UILabel Lname;
    UISprite nameSprite;
    UILabel Lcnt;
    UILabel LneedCost;
    UISprite needType;
    UILabel Lnum;
    UIButton buy;
    int sum;
    ItemIntroduction detail;
    /// <summary>
    /// Points to the dialog that ran Awake most recently.
    /// </summary>
    public static ShopBuyTanKuang instance;
    /// <summary>
    /// Set to the bought quantity only when the server confirms the purchase.
    /// </summary>
    public int AddCnt = 0;
    string nowCount,nowCost;//当前的数量 和价格

    void Awake()
    {
        instance = this;
    }
    void Start()
    {
        Lname = Find<UILabel>("Container/name");
        nameSprite = Find<UISprite>("Container/bg_di/Sprite/hbSprite");
        LneedCost = Find<UILabel>("Container/need/type/needNum");//消耗的需要文本
        needType = Find<UISprite>("Container/need/type");//消耗的图片类型
        Lnum = Find<UILabel>("Container/quantity/num");//商品数量
        ShowTkInfo();
        UIButton[] ass = transform.FindChild("Container/quantity").GetComponentsInChildren<UIButton>();
        foreach (UIButton s in ass)
        {
            EventDelegate.Add(s.onClick, OnQuantityBtnClick);
        }
        buy = Find<UIButton>("Container/btnPut");
        UIEventListener.Get(buy.gameObject).onClick += BuyObj;
        UIEventListener.Get(nameSprite.gameObject).onClick += OpenDetail;
    }

    private void ShowTkInfo()
    {
        Lname.text = Sname;
        nameSprite.spriteName = SnameSprite;
        needType.spriteName = GameItemTools.getItemSpriteName(GameItemTools.getItemType(buyModel.costType));
        Lnum.text = index.ToString();
        LneedCost.text = (buyModel.cost * index).ToString();
        UISprite sp;
        // The second cost is shown only when costType2 is set. It widens the need sprite to 300,
        // and its amount is the same cost * index.
        if (!string.IsNullOrEmpty(buyModel.costType2))
        {
            sp = Find<UISprite>("Container/need");
            sp.width = 300;
            Find("Container/need/Add").gameObject.SetActive(true);
            Find("Container/costTip").gameObject.SetActive(true);
            Find<UISprite>("Container/need/Add/type").spriteName = GameItemTools.getItemSpriteName(GameItemTools.getItemType(buyModel.costType2));
            Find<UILabel>("Container/need/Add/needNum").text = (buyModel.cost * index).ToString();
        }
    }
    public void ClosePanel()
    {
        Close(AnimatorType.Scale);
    }
    /// <summary>
    /// The quantity being bought. Both update paths keep it at 1 or more.
    /// </summary>
    int index = 1;
    private void OnQuantityBtnClick()
    {
        UIButton btn = UIButton.current;
        int type = 0;
        // The button name sets the step. Any other name leaves the step at 0, so the click only
        // refreshes the labels.
        switch (btn.name)
        {
            case "btn1":
                type = -10;
                break;
            case "btn2":
                type = -1;
                break;
            case "btn3":
                type = 1;
                break;
            case "btn4":
                type = 10;
                break;
        }
        // VIP items are held at exactly 1: index 1 + 10 gives max(11,1) = 11, then min(11,1) = 1.
        // Other items only have a floor: index 3 - 10 gives max(-7,1) = 1.
        if (buyModel.isvip) index = Mathf.Min(Mathf.Max(index + type, 1), 1);
        else index = Mathf.Max(index + type, 1);
        UpdateCount();
    }
    private void UpdateCount()
    {
        Lnum.text = string.Format("{0}", index);
        LneedCost.text = (buyModel.cost * index).ToString();
        Find<UILabel>("Container/need/Add/needNum").text = (buyModel.cost * index).ToString();
    }
    public void OpenDetail(GameObject s)
    {
        // The popup opens only while detail is null, so repeat clicks do not open a second one.
        if (detail == null)
            detail = ItemIntroduction.Show(new DropItemModel(buyModel.jsGet));
    }
    private static Dictionary<string, int> zi;
    //购买
    private void BuyObj(GameObject s)
    {
        // Disabled at once to block double purchases. It is re-enabled when a check fails or
        // when the server replies.
        s.GetComponent<UIButton>().isEnabled = false;
        if (buyModel.isvip&&Player.instance().vip < buyModel.vipLevel)
        {
            MessageBox.alert("VIP等级不足,不能购买", 1);
            s.GetComponent<UIButton>().isEnabled = true;
            return;
        }

        // The check uses the sum of both gem kinds. For example, cost 50 with index 3 needs gem +
        // gem_blue of at least 150.
        if (Player.instance().gem + Player.instance().gem_blue < buyModel.cost * index)
        {
            s.GetComponent<UIButton>().isEnabled = true;
            MessageBox.GemTips(buyModel.cost * index);
            return;
        }
        JsonObject jo = new JsonObject();
        jo.Add("type", "gemShop");
        jo.Add("id", buyModel.gid);
        jo.Add("cnt", index);
        // The request sends the shop type "gemShop", the item id and the quantity. The buy button
        // stays disabled until the reply arrives.
        NetworkManager.request("player.shopHandler.shopBuy", jo, (PomeloResponse obj) =>
                {
                    // The dialog may be destroyed before the reply comes back, and in that case
                    // the reply is ignored.
                    if (this == null) return;
                    if (obj.isOk())
                    {
                        AddCnt = index;
                        s.GetComponent<UIButton>().isEnabled = true;
                        MessageBox.alert("购买成功",1);
                       ShowBtnstate();
                    }
                    else
                    {
                        s.GetComponent<UIButton>().isEnabled = true;
                        MessageBox.alert(obj.getErr(),1);
                    }
                });
    }

    void ShowBtnstate()
    {
        if (ShopGemItem.instance != null)
        {
            // ShopGemItem is told to update its count, and then the dialog closes with the scale
            // animation.
            ShopGemItem.instance.ChangeCount(false);
        }
        Close(AnimatorType.Scale);
    }
}
