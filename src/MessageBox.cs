/*
 * Static helpers that load prompt prefabs from Resources, parent them under the GameApplication
 * instance's object, fill their labels and show them, plus the toast-style MessageBox itself. A
 * MessageBox closes when its background is clicked, or by an Invoke timer if CloseAfterTime was
 * called before OnShow. ChangeToShop chains the most: its buy button destroys the prompt and sends
 * a shop request. On success it opens a ShopBuyTanKuang for the bought item; when that closes, it
 * can send an item-use request and hand the view to the caller.
 */
using System;
using UnityEngine;

public class MessageBox : View
{
    private bool mInited = false;
    private UILabel lbText;
    private UISprite bgSprite;
    /// <summary>
    /// Read in OnShow, so it must be set before OnShow runs; -1 means no timer.
    /// </summary>
    private float showTime = -1;
    protected override void Start()
    {
        base.Start();
        Init();
    }

    private void Init()
    {
        // Both Start and setText call Init, and the guard stops the background click handler from
        // being added twice.
        if (mInited)
        {
            return;
        }
        lbText = FindLabel("Text");
        bgSprite = this.Find<UISprite>("bg");
        UIEventListener.Get(bgSprite.gameObject).onClick += CloseBox;
        mInited = true;
    }

    private void CloseBox(GameObject go)
    {
        Close(AnimatorType.Fade, 0f, true, 1f);
    }

    private void CloseBox()
    {
        Close(AnimatorType.Fade);
    }

    public void setText(string text) {
        Init();
        lbText.text = text;
    }

    protected override void OnShow()
    {
        base.OnShow();
        if (showTime > -1) {
            Invoke("CloseBox", showTime);
        }
    }

    public void CloseAfterTime(float duration) {
        showTime = duration;
    }

    /// <summary>
    /// A show_time of -1 or lower leaves the box open until its background is clicked; the default
    /// of 1 closes it one second after OnShow.
    /// </summary>
    public static MessageBox alert(string text, float show_time = 1f, Action onclose = null)
    {
        GameObject asset = Resources.Load("prefab2/common/MessageBox") as GameObject;
        GameObject p = NGUITools.AddChild(GameApplication.instance.gameObject, asset);
        MessageBox mb = p.GetComponent<MessageBox>();
        mb.setText(text);
        if (onclose != null)
        {
            // The wrapper drops the isHide flag because onclose takes no arguments; += keeps any
            // handler already on onClosed.
            mb.onClosed += delegate(bool isHide) {
                onclose();
            };
        }
        mb.Show(AnimatorType.Fade, 0.1, 1f, 0.5f);
        if (show_time > -1f) {
            mb.CloseAfterTime(show_time);
        };

        return mb;
    }

    //自定义欢迎提示框
    public static void WelcomeTip(string text)
    {
        GameObject asset = Resources.Load("prefab2/common/PromptTip") as GameObject;
        GameObject p = NGUITools.AddChild(GameApplication.instance.gameObject, asset);
        PromptTip mb = p.GetComponent<PromptTip>();
        // Same label path that AlertBox fills from its content string.
        UILabel ls = p.transform.FindChild("Container/backdi/Label").GetComponent<UILabel>();
        ls.text = text;
    }

    public static AlertBox AlertBox()
    {
        GameObject asset = Resources.Load("prefab2/common/AlertBox") as GameObject;
        GameObject p = NGUITools.AddChild(GameApplication.instance.gameObject, asset);
        // AddMissingComponent attaches an AlertBox if the prefab lacks one; callers set title and
        // content before its Start runs, which copies them into the labels.
        return NGUITools.AddMissingComponent<AlertBox>(p);
    }

    public static MessageBox alertRequestError(PomeloRequest req)
    {
        PomeloResponse response = req.response;
        // Returns null when there is no response or the request succeeded, so any finished request
        // can be passed in.
        if(response == null || response.isOk()) {
            return null;
        }
        int code = response.getCode();
        string desc = String.Empty;
        // Known codes take their text from Defines.RequestErrors; a code missing from that table
        // falls back to the server's getErr() string.
        if(!Defines.RequestErrors.TryGetValue(code, out desc)) {
            desc = response.getErr();
        }
        return MessageBox.alert(desc);
    }

    public static void GemTips(int cost)
    {
        GameObject asset = Resources.Load("prefab2/common/GemTips") as GameObject;
        GameObject p = NGUITools.AddChild(GameApplication.instance.gameObject, asset);
        UILabel my = p.transform.FindChild("Container/back_title/numBack/my/num").GetComponent<UILabel>();
        UILabel costnum = p.transform.FindChild("Container/back_title/numBack/cost/num").GetComponent<UILabel>();
        my.text = Player.instance().gem.ToString();
        costnum.text = cost.ToString();
        p.GetComponent<GemTip>().Show(AnimatorType.Scale, null);
    }

    public static ConfirmBox confirm(string text, System.Action<bool> onclose = null, string btnText = null, string btnCloseText = null)
    {
        GameObject asset = Resources.Load("prefab2/common/ConfirmBox") as GameObject;
        GameObject p = NGUITools.AddChild(GameApplication.instance.gameObject, asset);
        ConfirmBox cb = NGUITools.AddMissingComponent<ConfirmBox>(p);
        cb.onCloseCallback = onclose;
        // setText runs Init at once, so the labels exist although the component's Start has not
        // run yet.
        cb.setText(text, btnText, btnCloseText);
        cb.Show(AnimatorType.None);
        return cb;
    }

    //type:需购买的道具
    public static void ChangeToShop(string needType, string buyType, string key = "", System.Action<ShopBuyTanKuang> callback = null, bool bUse = false)
    {
        GameObject asset = Resources.Load("prefab2/common/ChangeToShop") as GameObject;
        GameObject p = NGUITools.AddChild(GameApplication.instance.gameObject, asset);
        
        if (!string.IsNullOrEmpty(key))      //key 不为空为必须使用此购买Key 否则为备用购买Key
        {
            p.GetComponent<ChangeToShop>().iType = key;
        }
        // NGUI color tags: [rrggbb] starts a color and [-] returns to the previous one, so
        // needType and buyType show in the second color inside the first.
        p.transform.FindChild("Label").GetComponent<UILabel>().text = string.Format("[78523a][ab3e3e]{0}[-]不足,是否购买[ab3e3e]{1}[-]", needType, buyType);
        p.GetComponent<ChangeToShop>().Show(AnimatorType.Scale, null);
        UIButton buyBtn = p.transform.FindChild("Button_true").GetComponent<UIButton>();
        EventDelegate.Add(buyBtn.onClick, new EventDelegate.Callback(() =>
        {
            // Disabling the button and destroying the prompt before the request stops a second
            // click from sending another request; after this the lambda uses only the captured
            // key, callback and bUse.
            buyBtn.isEnabled = false;
            UnityEngine.GameObject.Destroy(p);
            string route = "player.shopHandler.shop";
            var data = new SimpleJson.JsonObject();
            data.Add("type", "gemShop");
            // The request always targets gemShop and sends key as gkey, even when key is empty.
            data.Add("gkey", key);
            NetworkManager.request(route, data, cb =>
            {
                if (cb.isOk())
                {
                    SimpleJson.JsonObject Json = cb.getData();
                    ShopModel shopModel = new ShopModel(Json);
                    string str = string.Empty;
                    string pic = string.Empty;
                    Debug.Log("type: " + shopModel.name + " / " + shopModel.@get);
                    // A positive get count follows the name, e.g. name Wood with get 5 gives
                    // [ab3e3e]WoodX5[-]; zero or less shows the name alone.
                    if (shopModel.@get > 0)
                    {
                        str = string.Format("[ab3e3e]{0}X{1}[-]", shopModel.name, shopModel.@get.ToString());
                    }
                    else
                    {
                        str = string.Format("[ab3e3e]{0}[-]", shopModel.name);
                    }

                    ShopBuyTanKuang buyTk = Util.CreateView<ShopBuyTanKuang>();
                    buyTk.buyModel = shopModel;
                    buyTk.Sname = str;
                    buyTk.SnameSprite = shopModel.getPic;
                    buyTk.onClosed += (bool isHide) =>     //这里选择再处理使用道具
                    {
                        if (callback != null)
                        {
                            // The use request is sent only when a callback was given and bUse is
                            // true, with AddCnt from the closed view as the count; callback runs
                            // straight after the request is issued, without waiting for its reply.
                            if (bUse)
                            {
                                string route1 = "player.itemHandler.use";
                                var data1 = new SimpleJson.JsonObject();
                                data1.Add("item_id", key);
                                data1.Add("cnt", buyTk.AddCnt);     //道具购买数量
                                NetworkManager.request(route1, data1, cbb =>
                                {
                                    if (cbb.isOk())
                                    {

                                    }
                                });
                            }
                            callback(buyTk);//购买
                        }
                    };

                }
                else
                {
                    Debug.Log("false");
                }
            });
        }));


    }

}
