/*
 * A popup shop that lists server-supplied offers, refreshes them on demand or when a countdown
 * ends, and opens a SecretBuy dialog to confirm a purchase. openCreat keeps one instance in a
 * static field. Awake finds the widgets. Start shows the player's two currencies and tracks later
 * changes through Player.onChange, which OnDestroy unsubscribes. Start also builds the list and
 * starts a one-second timer. CreatList clears the grid and requests "player.shopHandler.mshop".
 * The reply sets the background picture, the countdown (`rfTime`), the refresh count (`rfShop`) or
 * refresh cost (`rfGem`), and one row per entry in `list`. BtnClick handles every button by its
 * GameObject name.
 */
using System;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

public class SceretShop : PopupView
{
    /// <summary>
    /// Holds the panel created by openCreat, so later calls show that panel again instead of
    /// loading another.
    /// </summary>
    public static SceretShop instance;
    private UIGrid grid;
    private UIScrollView scroll;
    private GameObject item;
    private UILabel myGem;
    private UILabel myBlue;
    private UILabel leftCnt;
    /// <summary>
    /// Refreshes left, from the last mshop reply; when it is zero, a refresh is paid for with gems.
    /// </summary>
    private int refresh_num = 0;
    /// <summary>
    /// Seconds left in the countdown, measured from starTime.
    /// </summary>
    private int lefttime = 0;
    private System.DateTime starTime;
    /// <summary>
    /// Set while the automatic reload request is pending, so the timer does not send a second one.
    /// </summary>
    private bool bShuaXin = false;
    private NetworkTexture nt;
    /// <summary>
    /// Stays true until the background texture has been fetched once; later list rebuilds skip the
    /// download.
    /// </summary>
    private bool bBgUpdata = true;
    private static Dictionary<string,int> afm;
    // Use this for initialization
    void Start ()
    {
        base.Start ();

        myGem.text = Player.instance().gem.ToString();
        myBlue.text = Player.instance().gem_blue.ToString();
        CreatList ();
        // Keeps the currency labels current when Player values change; OnDestroy removes this
        // handler.
        Player.instance ().onChange += reFreshMoney;
        // InvokeRepeating looks up the method by name, so renaming refreshLeftTime silently stops
        // the countdown.
        InvokeRepeating ("refreshLeftTime",1f,1f);
        Init ();
    }

    public void reFreshMoney(string key ,object val)
    {
        if (key == "gem")
        {
            myGem.text = Player.instance().gem.ToString();
        }
        if(key=="gem_blue")
        {
            myBlue.text = Player.instance().gem_blue.ToString();
        }
    }

    /// <summary>
    /// Awake runs before Start, so the widget fields are set before Start writes to them.
    /// </summary>
    protected override void Awake ()
    {
        base.Awake ();

        grid = Find<UIGrid> ("Container/mainPanel/list_Panel/grid");
        scroll = Find<UIScrollView> ("Container/mainPanel/list_Panel");

        item = Resources.Load ("prefab2/mainActivity/item_secret")as GameObject;

        leftCnt =Find<UILabel> ("Container/mainPanel/bg/spts/leftCnt");

        myGem =Find<UILabel> ("Container/mainPanel/myMoney/longyu/value");
        myBlue = Find<UILabel> ("Container/mainPanel/myMoney/lanyu/value");
    }

    void Init()
    {
        if (gameObject == null)
        {
            return;
        }

        // Both buttons share BtnClick, which chooses the action by GameObject name, so these
        // objects must stay named "refreshBtn" and "close".
        UIEventListener.Get (Find ("Container/mainPanel/bg/refreshBtn").gameObject).onClick+=BtnClick;
        UIEventListener.Get (Find ("Container/mainPanel/close").gameObject).onClick+=BtnClick;
    }

    /// <summary>
    /// The first call loads the prefab under the application root object and attaches it to the
    /// current controller. Every call then shows the panel and returns it.
    /// </summary>
    public static SceretShop openCreat()
    {
        if (instance == null)
        {
            GameObject g = Resources.Load ("prefab2/mainActivity/SecretShop_Panel")as GameObject;
            GameObject ob = NGUITools.AddChild(GameApplication.instance.gameObject,g);
            GameApplication.instance.CurrentController.AttachObject(ob);
            instance = ob.GetComponent<SceretShop>();
        }
        instance.Show (AnimatorType.None);

        return instance;
    }

    void CreatList()
    {
        // Old rows are destroyed before the request, so each rebuild starts from an empty grid.
        if (grid.transform.childCount > 0)
        {
            foreach (Transform t in grid.transform )
            {
                Destroy (t.gameObject);
            }
        }
        NetworkManager.request ("player.shopHandler.mshop", (cb) =>
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so a
            // reply that arrives after the panel is gone is ignored.
            if(this==null)
            {
                return;
            }

            if(cb.isOk())
            {
                JsonObject json = cb.getData();
                // Re-enables the refresh button, which BtnClick disables while a refresh is
                // pending.
                Find<UIButton>("Container/mainPanel/bg/refreshBtn").isEnabled = true;
                if (bBgUpdata)
                {
                    NetworkResourceLoader.Instance.GetResource(json["pic"].ToString(), (text) =>
                                                                                       {
                        if (this == null)
                        {
                            return;
                        }

                        // The picture object is turned on only when a texture arrived and
                        // Defines.InReview is false; the texture is assigned either way.
                        if(text!=null && !Defines.InReview)
                        {
                            Find("Container/mainPanel/bg/pic").gameObject.SetActive(true);
                        }
                        Find<UITexture>("Container/mainPanel/bg/pic").mainTexture =  text;
                        bBgUpdata = false;
                    }, true);
                }
                // The reply's `rfTime` counts from this moment; refreshLeftTime subtracts the time
                // elapsed since then.
                starTime = DateTime.UtcNow;
                lefttime = Convert.ToInt32(json["rfTime"]);
                refresh_num =Convert.ToInt32( json["rfShop"]);
                // With refresh tokens left, the label shows how many remain with the
                // "icon_refresh" sprite; otherwise it shows the gem cost from `rfGem` with
                // "icon_yu".
                if(refresh_num>0)
                {
                    Find<UILabel>("Container/mainPanel/bg/spts/Label").text ="剩余刷新令:";
                    Find<UILabel>("Container/mainPanel/bg/spts/num").text =json["rfShop"].ToString();
                    Find<UISprite>("Container/mainPanel/bg/spts/sp0").spriteName ="icon_refresh";
                }
                else
                {
                    Find<UILabel>("Container/mainPanel/bg/spts/Label").text ="需要元宝:";
                    Find<UILabel>("Container/mainPanel/bg/spts/num").text =json["rfGem"].ToString();
                    Find<UISprite>("Container/mainPanel/bg/spts/sp0").spriteName ="icon_yu";
                }

                List<object> ds =(List<object>)json["list"];
                // The row index starts at 1 and rises by one per entry in the reply's order.
                int index = 1;
                foreach (object m in ds)
                {
                    JsonObject js = (JsonObject)m;
                    AddItem(js,index);
                    index++;
                }
                // The grid and scroll view are reset only after every row has been added.
                grid.Reposition ();
                scroll.ResetPosition ();
            }
        });
    }

    /// <summary>
    /// Builds one row from the item prefab. The `cost` field sets the price sprite and count; a
    /// `key2` entry widens the price area to 305 and shows a second currency. The first entry of
    /// `get` is shown as a 110×110 DropItem. A nonzero `state` swaps the buy button for the
    /// "getDown" marker. The entry's JSON is stored as the button's click parameter.
    /// </summary>
    void AddItem(JsonObject json,int index)
    {
        GameObject go = NGUITools.AddChild(grid.gameObject, item);
        if(json.ContainsKey("cost"))
        {
            JsonObject des = (JsonObject)json["cost"];
            Find<UISprite>("need/type",go.transform).spriteName = GameItemTools.getItemSpriteName(GameItemTools.getItemType((des["key"].ToString())));
            Find<UILabel>("need/type/needNum",go.transform).text = des["cnt"].ToString();
            if(des.ContainsKey("key2"))
            {
                Find<UISprite>("need",go.transform).width = 305;
                Find("need/Add",go.transform).gameObject.SetActive(true);
                Find<UILabel>("need/Add/needNum",go.transform).text = des["cnt"].ToString();
                Find<UISprite>("need/Add/type",go.transform).spriteName = GameItemTools.getItemSpriteName(GameItemTools.getItemType((des["key2"].ToString())));
            }
        }
        if(json.ContainsKey("get"))
        {
            var desb = (json["get"] as List<object>)[0] as JsonObject;
            DropItemModel model = new DropItemModel(desb);
            DropItem drop = DropItem.Create(go.gameObject, model, new Vector2(110,110), new Vector2(-210,-15));
            drop.name_enabled = false;
            drop.num_enabled = false;
            drop.GetComponent<UIWidget>().depth = 20;
            int num = drop.GetComponent<DropItem>().item.num;
            // When num is greater than 1 the count is appended: a label text followed by num 3
            // becomes that text plus "X3". When num is 1, only the plain label is shown.
            if (num>1)
            {
                Find<UILabel>("name", go.transform).text = string.Format("{0}X{1}", drop.getLabelText(), num);
            }
            else
            {
                Find<UILabel>("name", go.transform).text = drop.getLabelText();
            }
        }
        int state = Convert.ToInt32(json["state"]);
        // A nonzero state hides the buy button and shows "getDown" instead.
        if (state != 0)
        {
            Find("btn", go.transform).gameObject.SetActive(false);
            Find("getDown", go.transform).gameObject.SetActive(true);
        }

        // BtnClick's "btn" case reads this JSON back to get `cost` and `idx`.
        UIEventListener.Get (Find("btn",go.transform).gameObject).parameter = json;
        UIEventListener.Get (Find("btn",go.transform).gameObject).onClick +=BtnClick;

    }

    /// <summary>
    /// Reads a DropItemModel from the clicked object's listener parameter and opens the general
    /// detail panel with it.
    /// </summary>
    void OpenGeneralTips(GameObject s)
    {
        var model = UIEventListener.Get (s).parameter as DropItemModel;
        GeneralDetailPanel.Open (model);
    }

    /// <summary>
    /// Reads a DropItemModel from the clicked object's listener parameter and opens the item
    /// introduction with it.
    /// </summary>
    void OpenObjTips(GameObject s)
    {
        var model = UIEventListener.Get (s).parameter as DropItemModel;
        ItemIntroduction.Show(model);
    }

    void BtnClick(GameObject s)
    {
        switch (s.name)
        {
            case "refreshBtn":
                // A refresh goes ahead if tokens remain or the player has at least 20 gems;
                // otherwise a gem prompt for 20 is shown.
                if (refresh_num>0 || Player.instance().gem >= 20)
                {
                    // The button stays disabled until the mshop reply inside CreatList re-enables
                    // it; if the refresh request fails, it stays disabled.
                    s.GetComponent<UIButton>().isEnabled = false;
                    NetworkManager.request ("player.shopHandler.mshopRefresh",(cb)=>
                    {
                        if(this==null)
                        {
                            return;
                        }

                        if(cb.isOk())
                        {
                            // After a successful refresh the list is reloaded through another
                            // mshop request.
                            CreatList();
                        }
                        
                    });
                }
                else
                {
                    MessageBox.GemTips(20);
                }
                break;
            case "btn":
                string content = string.Empty;
                bool open = false;
                JsonObject itemSend = (JsonObject)UIEventListener.Get(s).parameter;
                JsonObject json = (JsonObject)itemSend["cost"];

                // With `key2`, either currency can pay, so the check uses the sum of both. For
                // example, 30 gems plus 50 gem_blue covers a cost of 60. `open` then tells the
                // dialog to show its cost tip.
                if (json.ContainsKey("key2")) //选择兑换
                {
                    if (Player.instance().gem + Player.instance().gem_blue < Convert.ToInt32(json["cnt"]))
                    {
                        MessageBox.GemTips(Convert.ToInt32(json["cnt"]));
                        return;
                    }
                    open = true;
                    // The item name comes from the sibling "name" label that AddItem filled in for
                    // this row.
                    content = string.Format("[78523a]是否花费[ab3e3e]{0}[-]礼金或[ab3e3e]{0}[-]元宝\n兑换[ab3e3e]{1}[-]？", Convert.ToInt32(json["cnt"]), s.transform.parent.FindChild("name").GetComponent<UILabel>().text);
                }
                else
                {
                    // Without `key2`, only gems count toward the cost.
                    if (Player.instance().gem < Convert.ToInt32(json["cnt"]))
                    {
                        MessageBox.GemTips(Convert.ToInt32(json["cnt"]));
                        return;
                    }
                    content = string.Format("[78523a]是否花费[ab3e3e]{0}[-]元宝兑换\n[ab3e3e]{1}[-]？", Convert.ToInt32(json["cnt"]), s.transform.parent.FindChild("name").GetComponent<UILabel>().text);
                }                
                // The dialog receives the clicked button and the entry's idx, so after a
                // successful exchange it can hide that button and show the row's "getDown" marker.
                var sb = Util.CreateView<SecretBuy>();
                sb.bShow = open;
                sb.note = content;
                sb.idx = Convert.ToInt32(itemSend["idx"]);
                sb.gmObj = s;                
                break;
            case "close":
                Close(AnimatorType.None);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Runs once a second. value = lefttime minus the seconds since starTime; with lefttime 120 and
    /// 125 s elapsed, value is -5 and the label shows 0.
    /// </summary>
    void refreshLeftTime()
    {
        if(this==null)
        {
            return;
        }

        TimeSpan span = DateTime.UtcNow - starTime;
        int value = lefttime - (int)span.TotalSeconds;

        Find<UILabel> ("Container/mainPanel/bg/time/num").text = Util.ClearTimeSpanToStr (Math.Max (value, 0));

        // The reload fires once value reaches 0 or below, even if that second is skipped; only
        // one reload request is in flight at a time.
        if (value <= 0 && !bShuaXin)
        {
            bShuaXin = true;
            NetworkManager.request ("player.shopHandler.mshop", (cb) =>
            {
                if(this==null)
                {
                    return;
                }

                // The flag is cleared before the result is checked, so a failed reload is tried
                // again on the next tick.
                bShuaXin = false;
                if(cb.isOk())
                {
                    // CreatList sends a new mshop request, which resets starTime and lefttime from
                    // the fresh reply.
                    CreatList();
                }
            });
        }
    }

    /// <summary>
    /// Maps an item type to a coloured display string with the count. For GeneralFragment, a count
    /// above 0 is appended to dropName as "X" plus the count before GeneralModel.NameColor colours
    /// it by grow. Unlisted types give an empty string.
    /// </summary>
    public string getName(DropItemModel model)
    {
        string _name = string.Empty;
        switch (model.type)
        {
            case GameItemType.SoulBlue:
                _name = string.Format("[0070cf]蓝色武魂X{0}[-]", model.num);
                break;
            case GameItemType.SoulGreen:
                _name = string.Format("[186f09]绿色武魂X{0}[-]", model.num);
                break;
            case GameItemType.SoulPurple:
                _name = string.Format("[ab1dca]紫色武魂X{0}[-]", model.num);
                break;
            case GameItemType.General:
                _name = GeneralModel.NameColor(model.grow, model.dropName);
                break;
            case GameItemType.GeneralFragment:
                string nameNumString = string.Empty;
                if (model.num > 0)
                {
                    nameNumString = string.Format("{0}X{1}", model.dropName, model.num);
                }
                else
                {
                    nameNumString = model.dropName;
                }
                _name = GeneralModel.NameColor(model.grow, nameNumString);
                break;
            case GameItemType.Gold:
                _name = string.Format("[543b18]金币X{0}[-]", model.num);
                break;
            case GameItemType.Wood:
                _name = string.Format("[543b18]木材X{0}[-]", model.num);
                break;
            case GameItemType.Gem:
                _name = string.Format("[543b18]元宝X{0}[-]", model.num);
                break;

            case GameItemType.Fp:
                _name = string.Format("[543b18]声望X{0}[-]", model.num);
                break;
            case GameItemType.Food:
                _name = string.Format("[543b18]粮草X{0}[-]", model.num);
                break;
            case GameItemType.Exp:
                _name = string.Format("[543b18]经验X{0}[-]", model.num);
                break;
            case GameItemType.GenExpPk:
                _name = string.Format("[543b18]经验丹X{0}[-]", model.num);
                break;
            case GameItemType.GoldPk:
                _name = string.Format("[543b18]招财符X{0}[-]", model.num);
                break;
            case GameItemType.StockPk:
                _name = string.Format("[543b18]伐木令X{0}[-]", model.num);
                break;
            case GameItemType.BlueGeneralPieceBox:
                _name = string.Format("[543b18]蓝色碎片宝箱X{0}[-]", model.num);
                break;
            case GameItemType.FoodPk:
                _name = string.Format("[543b18]粮草包X{0}[-]", model.num);
                break;
            case GameItemType.Gem_Blue:
                _name = string.Format("[543b18]礼金X{0}[-]", model.num);
                break;
            default:
                _name = string.Empty;
                break;
        }
        return _name;
    }

    /// <summary>
    /// Maps an item type to its sprite name. Food and FoodPk share "icon_wheat", while both
    /// piece-box types and any unlisted type give an empty string.
    /// </summary>
    public string getSpname(DropItemModel model)
    {
        string spname=string.Empty;
        switch (model.type)
        {
            case GameItemType.SoulBlue:
                spname = "icon_wuhun_blue";
                break;
            case GameItemType.SoulGreen:
                spname = "icon_wuhun_green";
                break;
            case GameItemType.SoulPurple:
                spname = "icon_wuhun_purple"; 
                break;
            case GameItemType.Gold:
                spname = "icon_gold";
                break;
            case GameItemType.Wood:
                spname = "icon_wood";
                break;
            case GameItemType.Gem:
                spname = "icon_yu";
                break;

            case GameItemType.Fp:
                spname = "icon_popularity";
                break;
            case GameItemType.Food:
                spname = "icon_wheat";
                break;
            case GameItemType.Exp:
                spname = "icon_exp";
                break;
            case GameItemType.GoldPk:
                spname = "icon_goldfu";
                break;
            case GameItemType.FoodPk:
                spname = "icon_wheat";
                break;
            case GameItemType.GenExpPk:
                spname = "icon_elixir";
                break;
            case GameItemType.Gem_Blue:
                spname = "icon_yu_blue";
                break;
            case GameItemType.StockPk:
                spname = "icon_timber";
                break;
            case GameItemType.BlueGeneralPieceBox:
                spname = string.Empty;
                break;
            case GameItemType.PurpleGeneralPieceBox:
                spname = string.Empty;
                break;
            default:
                spname = string.Empty;
                break;
        }
        return spname;
    }

    protected override void OnDestroy()
    {
        // Unsubscribing stops Player from calling reFreshMoney on a destroyed panel.
        Player.instance().onChange -= reFreshMoney;
        base.OnDestroy();
    }
}
