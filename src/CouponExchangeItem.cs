/*
 * Displays one coupon exchange offer inside a list. Start looks up its labels, button and picture
 * under fixed child paths, hooks the button and then fills them from the model. UpdateContent
 * writes the cost and prize text and starts a coroutine that picks an icon by prize kind and
 * amount, then loads it asynchronously. A click is forwarded to the nearest CouponExchangeList
 * above it, which carries out the exchange.
 */
using UnityEngine;
using System.Collections;

public class CouponExchangeItem : ListItem<CouponExchange>
{
    UILabel lbCost;
    UILabel lbPrize;
    UILabel lbNum;

    UIButton btn;
    UITexture pic; 

    void Start()
    {
        Transform tran = this.transform;
        lbCost = Util.Find<UILabel>(tran, "back/cost/money");
        lbNum = Util.Find<UILabel>(tran, "back/get/num");
        lbPrize = Util.Find<UILabel>(tran, "back/get");
        btn = Util.Find<UIButton>(tran, "back/btn");
        pic = Util.Find<UITexture>(tran, "back/pic");

        EventDelegate.Add(btn.onClick, OnButtonClick);

        // The lookups above must run first, because UpdateContent writes through these fields.
        UpdateContent();
    }

    public override void UpdateContent()
    {
        lbCost.text = string.Format("{0} 礼券", model.cost);

        if (model.is_rmb)
        {
            lbPrize.text = "获得人民币:";
            lbPrize.SetDimensions(172, 86);
            lbNum.text = string.Format("{0}", model.rmb);
        }
        else
        {
            GameItemIntroduction introduction = null;
            if (model.prize != null)
                Defines.item_desc.TryGetValue(model.prize.type, out introduction);
            // The label falls back to a fixed name when there is no prize or when
            // Defines.item_desc has no entry for the prize type.
            lbPrize.text = string.Format("获得{0}:", introduction != null ? introduction.name : "元宝");
            lbPrize.SetDimensions(130, 86);
            lbNum.text = model.prize != null ? string.Format("{0}", model.prize.num) : string.Empty;
        }

        StartCoroutine(updatePic());
    }

    IEnumerator updatePic()
    {
        string icon = string.Empty;

        if (model.is_rmb)
        {
            icon = "icon_shop_yu_11";
        }
        else
        {
            DropItemModel prize = model.prize;
            if (prize == null)
            {
                icon = string.Empty;
            }
            else if (prize.type == GameItemType.Gem)
            {
                icon = "icon_shop_yu_05";
            }
            else
            {
                // Non-gem prizes pick an icon tier by amount: up to 100, up to 300, up to 1000, or
                // above. For example, num 250 fails the first test and gets the second tier.
                if (prize.num <= 100)
                    icon = "icon_shop_yu_06";
                else if (prize.num <= 300)
                    icon = "icon_shop_yu_07";
                else if (prize.num <= 1000)
                    icon = "icon_shop_yu_08";
                else
                    icon = "icon_shop_yu_09";
            }
        }

        // With an empty icon name (no prize) the texture is left unchanged. Otherwise the load is
        // awaited across frames, then the texture is assigned and resized to its native pixel
        // size.
        if(!string.IsNullOrEmpty(icon))
        {
            ResourceRequest req = Resources.LoadAsync<Texture2D>("UI/bg_fb/" + icon);
            yield return req;
            pic.mainTexture = req.asset as Texture2D;
            pic.MakePixelPerfect();
        }
    }

    void OnButtonClick()
    {
        var exchangeList = NGUITools.FindInParents<CouponExchangeList>(transform);
        if (exchangeList != null)
        {
            exchangeList.ExchangeItem(this);
        }
    }
}
