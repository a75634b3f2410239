using UnityEngine;
using SimpleJson;

/// <summary>
/// Buys missing equipment fragments (prefab2/shop/BuySuipian). The count starts at what is still
/// missing for one merge and is changed with btn1..btn4 (-10, -1, +1, +10, at least 1); the price
/// is the fragment's per-piece cost (per_sp) times the count. After a purchase the caller's row
/// (obj) gets the new count and its merge button when enough.
/// </summary>
public class BuySuipian : PopupView
{
    public EquipmentPieceModel model;
    public int current;
    public GameObject obj;

    private int count = 1;
    private UILabel lbNum;
    private UILabel lbCost;
    private UIButton btnBuy;

    protected override void Start()
    {
        base.Start();
        lbNum = FindLabel("Container/quantity/num");
        lbCost = FindLabel("Container/need/needNum");
        btnBuy = Find<UIButton>("Container/btnBuy");
        EventDelegate.Add(btnBuy.onClick, OnBuyClick);
        foreach (string n in new string[] { "btn1", "btn2", "btn3", "btn4" })
        {
            UIButton b = Find<UIButton>("Container/quantity/" + n);
            if (b != null) EventDelegate.Add(b.onClick, OnQuantityBtnClick);
        }
        FindLabel("Container/name").text = model.NameColor;
        FindLabel("Container/have").text = string.Format("{0} / {1}", current, model.MixCount);
        Find<UISprite>("Container/need/type").spriteName = GameItemTools.getItemSpriteName(model.costGem > 0 ? GameItemType.Gem : GameItemType.Gem_Blue);
        count = Mathf.Max(model.MixCount - current, 1);
        UpdateCount();
    }

    int unitCost
    {
        get { return model.costGem > 0 ? model.costGem : model.costBlue; }
    }

    void OnQuantityBtnClick()
    {
        int step = 0;
        switch (UIButton.current.name)
        {
            case "btn1": step = -10; break;
            case "btn2": step = -1; break;
            case "btn3": step = 1; break;
            case "btn4": step = 10; break;
        }
        count = Mathf.Max(count + step, 1);
        UpdateCount();
    }

    void UpdateCount()
    {
        lbNum.text = count.ToString();
        lbCost.text = (unitCost * count).ToString();
    }

    /// <summary>
    /// With both currencies allowed (gem and gift money) their sum pays, as in the gem shop.
    /// </summary>
    bool canPay(int total)
    {
        Player player = Player.instance();
        if (model.costGem > 0 && model.costBlue > 0) return player.gem + player.gem_blue >= total;
        if (model.costGem > 0) return player.gem >= total;
        return player.gem_blue >= total;
    }

    void OnBuyClick()
    {
        int total = unitCost * count;
        if (!canPay(total))
        {
            if (model.costGem > 0) MessageBox.GemTips(total);
            else MessageBox.alert("礼金不足");
            return;
        }
        btnBuy.isEnabled = false;
        JsonObject msg = new JsonObject() { { "item_id", model.itemId }, { "cnt", count } };
        NetworkManager.request("player.equipHandler.buySp", msg, (PomeloResponse resp) =>
        {
            if (this == null) return;
            btnBuy.isEnabled = true;
            if (!resp.isOk())
            {
                MessageBox.alert(resp.getErr());
                return;
            }
            int now = Util.GetInt(resp.getData()["cnt"]);
            UpdateRow(now);
            MessageBox.alert("购买成功", 1);
            Close(AnimatorType.Scale);
        });
    }

    void UpdateRow(int now)
    {
        if (obj == null) return;
        EquipmentPieceListItem item = obj.GetComponent<EquipmentPieceListItem>();
        if (item == null) return;
        item.NowCount = now;
        item.lbCount.text = string.Format("[ab3e3e]{0} / {1}[-]", now, model.MixCount);
        bool canMix = now >= model.MixCount;
        item.btnMix.gameObject.SetActive(canMix);
        item.btnBuy.gameObject.SetActive(!canMix);
    }
}
