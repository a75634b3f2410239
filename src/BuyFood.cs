using UnityEngine;
using SimpleJson;

/// <summary>
/// Food (粮草) purchase popup, opened when a stage or a PvP fight needs more food than the player
/// has. It shows the gem price and the food one purchase gives, then buys with gems through the
/// gem-buy route; a gem shortage opens the gem tips, whose recharge button deletes this view.
/// The callback given to Open is told whether food was bought.
/// </summary>
public class BuyFood : PopupView
{
    public static BuyFood instance;

    private const string product_id = "food";

    private UILabel lbCost;
    private UILabel lbFood;
    private UILabel lbMyFood;
    private UIButton btnBuy;
    private int cost = -1;
    private bool bought = false;
    private bool mInited = false;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    protected override void Start()
    {
        base.Start();
        Init();
        LoadPrice();
    }

    void Init()
    {
        if (mInited) return;
        lbCost = Find<UILabel>("Container/cost/num");
        lbFood = Find<UILabel>("Container/food/num");
        lbMyFood = Find<UILabel>("Container/myFood/num");
        btnBuy = Find<UIButton>("Container/btnBuy");
        EventDelegate.Add(btnBuy.onClick, BuyHandler);
        mInited = true;
    }

    void ShowMyFood()
    {
        Player player = Player.instance();
        lbMyFood.text = string.Format("{0}/{1}", player.food, player.maxFood);
    }

    /// <summary>
    /// The buy button stays disabled until the price is known.
    /// </summary>
    void LoadPrice()
    {
        ShowMyFood();
        btnBuy.isEnabled = false;
        NetworkManager.request("player.shopHandler.gemBuyInfo", new JsonObject() { { "product_id", product_id } }, (PomeloResponse resp) =>
        {
            if (this == null) return;
            if (!resp.isOk())
            {
                MessageBox.alert(resp.getErr());
                return;
            }
            JsonObject data = resp.getData();
            cost = Util.GetInt(data["cost"]);
            lbCost.text = cost.ToString();
            lbFood.text = Util.GetInt(data["cnt"]).ToString();
            btnBuy.isEnabled = true;
        });
    }

    void BuyHandler()
    {
        if (cost < 0) return;
        if (Player.instance().gem < cost)
        {
            MessageBox.GemTips(cost);
            return;
        }
        btnBuy.isEnabled = false;
        NetworkManager.request("player.shopHandler.gemBuy", new JsonObject() { { "product_id", product_id } }, (PomeloResponse resp) =>
        {
            if (this == null) return;
            btnBuy.isEnabled = true;
            if (!resp.isOk())
            {
                MessageBox.alert(resp.getErr());
                return;
            }
            bought = true;
            JsonObject data = resp.getData();
            GameEventManager.Notify(GameEventManager.GameEventType.BUY_FOOD, data);
            if (data != null && data.ContainsKey("food"))
            {
                MessageBox.alert(string.Format("购买成功，获得{0}粮草", Util.GetInt(data["food"])));
            }
            else
            {
                MessageBox.alert("购买成功");
            }
            Close(AnimatorType.Scale);
        });
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (instance == this)
        {
            instance = null;
        }
    }

    public static BuyFood Open()
    {
        return Open(null);
    }

    public static BuyFood Open(System.Action<bool> onResult)
    {
        // Only one purchase view at a time; a second request reuses the open one and is told the
        // same result.
        if (instance != null && instance.isAlive)
        {
            BuyFood open = instance;
            if (onResult != null)
            {
                open.onClosed += (isHide) =>
                {
                    onResult(open.bought);
                };
            }
            return open;
        }
        GameObject prefab = Resources.Load("prefab2/common/BuyFood") as GameObject;
        GameObject go = NGUITools.AddChild(GameApplication.instance.gameObject, prefab);
        BuyFood view = NGUITools.AddMissingComponent<BuyFood>(go);
        if (onResult != null)
        {
            view.onClosed = (isHide) =>
            {
                onResult(view.bought);
            };
        }
        view.Show(AnimatorType.Scale);
        return view;
    }

    /// <summary>
    /// Removes the view at once, without animation (the gem tips do it before going to the shop).
    /// </summary>
    public void Delete()
    {
        Close(View.AnimatorType.None);
    }
}
