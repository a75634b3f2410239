/*
 * One row of the exchange shop. Start finds the labels, fixes an end time from the model's
 * remaining seconds, fills the row and starts a once-per-second countdown. A click checks level,
 * remaining count and fp locally, then sends an exchange request with the model's idx. On success
 * the local count drops, the button hides at zero and the cost is taken off the shop's fp label.
 * RankShopModel reads one server row into typed fields.
 */
using System;
using SimpleJson;
using UnityEngine;

public class RankShopItem:ListItem<RankShopModel>
{
    UILabel name;
    UILabel desc;
    UILabel power;
    UILabel needCost;
    UILabel currentNum;
    UILabel lefttime;
    UILabel needLevel;
    UIButton btn;
    /// <summary>
    /// Local copy of the remaining exchanges; at -1 no count is shown and no local limit applies.
    /// </summary>
    int nowCnt = 0;

    /// <summary>
    /// Set in Awake, so it points at whichever row awoke most recently.
    /// </summary>
    public static RankShopItem instance;
    System.DateTime endTime;
    // Use this for initialization
    void Start()
    {
        Transform root = this.transform;
        name = Util.Find<UILabel>(root, "name");
        desc = Util.Find<UILabel>(root, "note");
        power = Util.Find<UILabel>(root, "power/Label");
        needCost = Util.Find<UILabel>(root, "fp");
        lefttime = Util.Find<UILabel>(root, "lefttime");
        needLevel = Util.Find<UILabel>(root, "plevel");
        currentNum = Util.Find<UILabel>(root, "cishu/num");
        btn = Util.Find<UIButton>(root, "btn");
        // Example: a lefttime of 90 gives an end time 90 seconds from now, and each countdown tick
        // shows the time left until then.
        endTime = System.DateTime.UtcNow.AddSeconds(Util.GetInt(model.lefttime));
        UpdateContent();
        InvokeRepeating("ShowInvoInfo", 0.5f, 1f);
    }
    void Awake()
    {
        instance = this;
    }
    void UpdateContent()
    {
        DropItemModel dropModel = new DropItemModel(model.prize);
        // The prize icon is a child DropItem with its name and count hidden, so the count appears
        // in the name label instead.
        DropItem drop = DropItem.Create(gameObject, dropModel, new Vector2(110, 110), new Vector2(-210, -15));
        drop.name_enabled = false;
        drop.num_enabled = false;
        drop.labelColor = "78523a";
        drop.GetComponent<UIWidget>().depth = 20;
        nowCnt = model.Nowcnt;
        int cnt = Convert.ToInt32(model.prize["cnt"]);
        // Example: a cnt of 3 gives the item label followed by X3, colored by the NGUI [78523a]
        // tag.
        if (cnt > 1)
        {
            name.text = string.Format("{0}[78523a]X{1}", drop.GetComponent<DropItem>().getLabelText(), cnt);
        }
        else
        {
            name.text = drop.GetComponent<DropItem>().getLabelText();
        }
        // A count of -1 hides the count row; otherwise it reads like 2/5, built from left_cnt and
        // max_cnt.
        if (model.Nowcnt == -1)
        {
            currentNum.parent.gameObject.SetActive(false);
        }
        else
        {
            currentNum.parent.gameObject.SetActive(true);
            currentNum.text = string.Format("{0}/{1}", model.Nowcnt,
                                            model.maxCnt);
        }

        if (model.type == "general" || model.type == "genSp")     //武将自建需要显示战斗力    
        {
            power.parent.gameObject.SetActive(true);
            power.text = model.power.ToString();
        }
        else
        {
            desc.gameObject.SetActive(true);
            desc.text = model.desc;
        }
        needCost.text = model.needCost.ToString();

        // The level requirement label is shown only when plevel is positive.
        if (model.needLevel > 0)
        {
            needLevel.text = string.Format("需要国力等级:{0}", model.needLevel);
            needLevel.gameObject.SetActive(true);
        }
        EventDelegate.Add(btn.onClick, OnBtnClick);
    }

    void ShowInvoInfo()
    {
        if (model.lefttime > 0)
        {
            lefttime.gameObject.SetActive(true);
            string strTime = Util.ClearTimeSpanToStr(endTime - System.DateTime.UtcNow);
            lefttime.text = string.Format("倒计时:{0}", strTime);
        }
        else
        {
            lefttime.gameObject.SetActive(false);
        }
    }
    void OnBtnClick()
    {
        if (Player.instance().level < model.needLevel)
        {
            MessageBox.alert("国力等级不足，不能兑换");
            return;
        }
        if (nowCnt == 0)
        {
            MessageBox.alert("今日兑换次数已用完");
            return;
        }
        if (Player.instance().fp < model.needCost)
        {
            MessageBox.alert("声望不足");
            return;
        }

        string reqPath = "player.playerHandler.exchange";
        var arg = new JsonObject();
        arg.Add("idx", model.idx);
        NetworkManager.request(reqPath, arg,
           (PomeloResponse cb) =>
           {
               // Unity reports a destroyed component as null, so the callback stops if the row was
               // removed while the request was pending.
               if (this == null)
               {
                   return;
               }
               if (cb.isOk())
               {
                   //兑换成功后
                   if (nowCnt > 0)
                   {
                       // Example: 3 left of 5 becomes 2/5, while -1 is left unchanged.
                       nowCnt--;
                       currentNum.text = string.Format("{0}/{1}", nowCnt,
                                           model.maxCnt);

                   }
                   // At zero the button is hidden and the getDown child is passed to
                   // MoveSpritePanel.GetDown.
                   if (nowCnt == 0)
                   {
                       btn.gameObject.SetActive(false);
                       GameObject getDow = transform.FindChild("getDown").gameObject;
                       MoveSpritePanel.GetDown(getDow, 0.2f);
                   }
                   MessageBox.alert("兑换成功");
                   FpChange(model.needCost);
               }
               else
               {
                   MessageBox.alert(cb.getErr());
               }
           }
        );
    }

    //修改声望
    public void FpChange(int num)
    {
        //路径 item:item_duihuan/scroll view/table rank主界面
        int fp = Convert.ToInt32(gameObject.transform.parent.parent.parent.FindChild("bg/bgdi/num").GetComponent< UILabel>().text);
        // Walks three parents up and subtracts the cost from the number in that object's
        // bg/bgdi/num label; for example, 120 minus 30 gives 90. Convert.ToInt32 throws if the
        // label text is not numeric.
        gameObject.transform.parent.parent.parent.FindChild("bg/bgdi/num").GetComponent<UILabel>().text = (fp-num).ToString();
    }
}

public class RankShopModel : Model
{
    public int power;
    public string type;
    public int idx;
    public string desc = string.Empty;
    public int needCost;
    public int lefttime;
    public int Nowcnt;
    public int maxCnt;
    public int needLevel;
    public JsonObject prize;



    public RankShopModel()
    {
    }

    //constructor
    public RankShopModel(JsonObject info)
        : base(info)
    {
        Nowcnt = GetInt("left_cnt");
        maxCnt = GetInt("max_cnt");
        needLevel = GetInt("plevel");
        lefttime = GetInt("left_time");
        needCost = GetInt("fp");
        idx = GetInt("idx");
        // prize must be present and must hold key; desc and maxpower are optional and otherwise
        // keep their defaults of empty and 0.
        prize = (JsonObject)info["prize"];
        type = prize["key"].ToString();
        if (prize.ContainsKey("desc"))
        {
            desc = prize["desc"].ToString();
        }
        if (prize.ContainsKey("maxpower"))
        {
            power = Convert.ToInt32(prize["maxpower"]);
        }

    }

}
