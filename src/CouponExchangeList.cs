/*
 * Lists the coupon exchange offers fetched from the server and carries out an exchange when an
 * item asks for one. The ListView base fetches rows through Query and ParseData. ParseData also
 * keeps the player's coupon holding and the how-to-get text lines, and OnDataLoaded shows the
 * coupon count. ExchangeItem checks the balance locally; doExchange then sends the request, waits
 * for it and, on success, subtracts the cost from the local count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;


public class CouponExchangeList : ListView<CouponExchange,CouponExchangeItem>
{
    PropModel coupon;
    UILabel lbCoupon;
    UIButton btnHowGet;
    List<string> howToGet = new List<string>();

    protected override string prefab_item_path
    {
        get
        {
            return "prefab2/other/liquan_item";
        }
    }

    protected override IEnumerator Start()
    {
        lbCoupon = Util.Find<UILabel>(cacheTran, "Container/box/myMoney/moneyicon/value");
        btnHowGet= Util.Find<UIButton>(cacheTran, "Container/box/myMoney/howtogot");
        EventDelegate.Add(btnHowGet.onClick, ShowHowToGet);

        yield return StartCoroutine(base.Start());
    }

    protected override PomeloRequest Query()
    {
        return NetworkManager.instance.Request("player.playerHandler.couponPrize");
    }

    protected override List<JsonObject> ParseData(PomeloResponse resp)
    {
        var dataObj = resp.getData();
        // The response data is expected to hold an 'exch' array and a 'couponPk' object, since
        // both are read without checks. 'how' is optional.
        var exchangeList = Util.JsonArrayToList((List<object>)dataObj["exch"]);

        coupon = new PropModel(dataObj["couponPk"] as JsonObject);
        if (dataObj.ContainsKey("how"))
        {
            ((List<object>)dataObj["how"]).ForEach((h) => {
                howToGet.Add(h.ToString());
            });
        }

        return exchangeList;
    }

    void UpdateCoupon()
    {
        if (coupon != null)
        {
            lbCoupon.text = coupon.count.ToString();
        }
    }

    void ShowHowToGet()
    {
        var panel = Util.CreateView<HowGetCoupon>();
        panel.HowGet = howToGet;
        panel.Show();
    }

    protected override bool OnDataLoaded(List<CouponExchange> model_list)
    {
        UpdateCoupon();

        return base.OnDataLoaded(model_list);
    }

    public void ExchangeItem(CouponExchangeItem item)
    {
        var exchange = item.model;
        // The balance check uses the locally held count. For example, with 50 coupons an offer
        // costing 80 is refused with an alert, and no request is sent.
        if (coupon.count < exchange.cost)
        {
            MessageBox.alert("礼券不足，不能兑换");
            return;
        }

        StartCoroutine(doExchange(item));
    }

    IEnumerator doExchange(CouponExchangeItem item)
    {
        var exchange = item.model;
        var req = NetworkManager.instance.Request("player.playerHandler.fetchCouponPrize", new JsonObject() {   
            {"idx",exchange.idx}
        });

        // Polls once per frame until the network thread marks the request done.
        while (!req.IsDone)
            yield return null;

        var resp = req.Response;
        if (!resp.IsOk)
        {
           MessageBox.alert(resp.getErr());
           yield break;
        }


        // The count is reduced locally rather than refetched, so the label updates at once: 120
        // coupons minus a cost of 80 shows 40.
        coupon.count -= exchange.cost;
        UpdateCoupon();

        if (exchange.is_rmb)
        {
            // Rmb prizes open a result view; other prizes only show a success alert.
            var resultPanel = Util.CreateView<CouponExchangeResult>();
        }
        else
        {
            MessageBox.alert("恭喜你，兑换成功！");
        }
    }
}
