using UnityEngine;
using SimpleJson;

/// <summary>
/// Buys more hero slots with gems (prefab2/general/ExtendGeneralLimit). It shows the current
/// limit, the slots one purchase adds and its price; after a purchase extend_num holds the slots
/// added and max_gen the new limit (0 when nothing was bought), which the hero list reads in
/// onClosed.
/// </summary>
public class ExtendGeneralLimit : PopupView
{
    public int extend_num = 0;
    public int max_gen = 0;

    private const string product_id = "max_gen";

    private UIButton btnOk;
    private int cost = -1;

    protected override void Start()
    {
        base.Start();
        btnOk = Find<UIButton>("Container/btnOk");
        EventDelegate.Add(btnOk.onClick, OnOkClick);
        FindLabel("Container/max/num").text = Player.instance().maxGen.ToString();
        btnOk.isEnabled = false;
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
            FindLabel("Container/cost/num").text = cost.ToString();
            FindLabel("Container/add/num").text = string.Format("+{0}", Util.GetInt(data["cnt"]));
            btnOk.isEnabled = true;
        });
    }

    void OnOkClick()
    {
        if (cost < 0) return;
        if (Player.instance().gem < cost)
        {
            MessageBox.GemTips(cost);
            return;
        }
        btnOk.isEnabled = false;
        NetworkManager.request("player.shopHandler.gemBuy", new JsonObject() { { "product_id", product_id } }, (PomeloResponse resp) =>
        {
            if (this == null) return;
            btnOk.isEnabled = true;
            if (!resp.isOk())
            {
                MessageBox.alert(resp.getErr());
                return;
            }
            JsonObject data = resp.getData();
            extend_num = Util.GetInt(data["extend_num"]);
            max_gen = Util.GetInt(data["max_gen"]);
            Close(AnimatorType.Scale);
        });
    }
}
