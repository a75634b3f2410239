/*
 * Drives the popup that advances a general to its next grade. Open stores the caller's model,
 * fills the current-stat panel through CreatePanel and shows the view. Unless the general is
 * already at GeneralRate.SR2, CreatePanel asks the server for the general's info. That reply fills
 * the next-grade stats, the soul progress bar and the material icons, and records each required
 * material in cailiao for Conditions to check against the player's stock. The advance button runs
 * PlayAnimator, which checks nation level, grade and materials before sending the advance request;
 * the returned model is kept so CloseHandler can copy it into the caller's model. Player resource
 * changes rerun Conditions and may re-request the info, and CloseAll reloads the generals and
 * rebuilds the panel.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 武将进阶
/// </summary>
public class GeneralAdvance : PopupView
{
    /// <summary>
    /// Portrait of the shown general, filled by the png_uri overload of LoadPicTexture.
    /// </summary>
    private UITexture pic;
    private GameObject btn;
    private GameObject close;
    private GameObject continueBtn;
    /// <summary>
    /// 下一阶武将名字名的星级标识
    /// </summary>
    private GameObject nameTo;
    /// <summary>
    /// 下一阶武将名字战力
    /// </summary>
    private GameObject powerTo;
    /// <summary>
    /// 下一阶武将名字等阶
    /// </summary>
    private GameObject levelTo;
    /// <summary>
    /// 下一阶武将名字武力
    /// </summary>
    private GameObject wuliTo;
    /// <summary>
    /// 下一阶武将名字智力
    /// </summary>
    private GameObject zhiliTo;
    /// <summary>
    /// 下一阶武将名字体魄
    /// </summary>
    private GameObject tipoTo;
    /// <summary>
    /// "已到最高品阶" 界面的星级标志
    /// </summary>
    private GameObject maxSprite;

    /// <summary>
    /// Child of pic; Awake shows it and LoadPicTexture hides it once the portrait texture arrives.
    /// </summary>
    private GameObject loading;

    private GameObject bottom;
    //需要材料的对列
    private UIGrid needGrid;
    //进阶弹框
    private GameObject tankuang;

    public TeamPanel teampanel;

    //当前等级
    private int plevel;

    /// <summary>
    /// The general the panel currently shows; CreatePanel replaces it on each call, and CloseAll
    /// passes in a freshly loaded copy with the same id.
    /// </summary>
    private GeneralModel model;
    /// <summary>
    /// The model handed to Open; CloseHandler writes latestModel into this same object so the
    /// opener's reference reflects the advance.
    /// </summary>
    private GeneralModel orgModel;
    //进阶后将信息存储
    private GeneralModel latestModel;
    //已上阵武将
    public List<GeneralModel> upList = new List<GeneralModel>();

    private bool cgHeight = true;

    private Player player;
    private Animator animator;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is non-null only while a view exists.
    /// </summary>
    public static GeneralAdvance instance = null;

    private View opener;
    /// <summary>
    /// Small-portrait download; the previous one is disposed before each new load and again in
    /// OnDestroy.
    /// </summary>
    private NetworkTexture nt;
    /// <summary>
    /// Souls still missing for the next grade, e.g. evoSoulCount 30 and currentSoulCount 12 give
    /// 18.
    /// </summary>
    private int needExp = -1;
    //对武将进行进阶后将武将数据存储
    private GeneralModel nextModel;

    /// <summary>
    /// Set only after a successful advance; CloseHandler then closes and reopens TeamPanel if it
    /// exists.
    /// </summary>
    private bool bAdvance = false;
    /// <summary>
    /// Cleared after a successful advance so the very next OnPlayerChange, caused by the spent
    /// resources, skips re-requesting the info; every OnPlayerChange sets it back to true at its
    /// end.
    /// </summary>
    private bool bSoulAdvance = true;

    /// <summary>
    /// All of the player's generals keyed by id; Conditions removes the shown general and team
    /// members from it, so it holds only generals that may serve as material until it is reloaded.
    /// </summary>
    Dictionary<int, GeneralModel> newListModel = new Dictionary<int, GeneralModel>();

    //进阶所需材料
    private Dictionary<string, int> cailiao = new Dictionary<string, int>();

    /// <summary>
    /// Awake has already run here, so player is set; the onChange subscription is removed in
    /// OnDestroy.
    /// </summary>
    void Start()
    {
        animator = GetComponent<Animator>();
        base.Start();
        player.onChange += OnPlayerChange;
    }

    void OnProgressChange()
    {

    }

    /// <summary>
    /// Caches the singleton, the player and every widget the popup uses. The team and general lists
    /// arrive through callbacks that may fire later; the team callback checks this == null, which
    /// is true once Unity has destroyed the view.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        instance = this;
        player = Player.instance();

        player.getTeam((list) =>
        {
            if (this == null)
            {
                return;
            }
            upList = new List<GeneralModel>(list);
        }, false);

        player.getGenerals((list) =>
        {
            newListModel = new Dictionary<int, GeneralModel>(list);
        }, false);

        // Looked up first because most later lookups are relative to bottom.transform.
        bottom = Find("Container/bottom", null).gameObject;
        
        pic = this.Find<UITexture>("Container/pic");
        btn = Find("back/Container/Button", bottom.transform).gameObject;              
        UIEventListener.Get(btn).onClick += ChooseBtn;

        continueBtn = Find("Container/tankuang_Panel/btn", null).gameObject;
        Find("Container/back_btn", null).gameObject.SetActive(false);
        UIEventListener.Get(continueBtn).onClick += CloseAll;

        // The shortcut button is hidden while Defines.InReview is true, but its click handler is
        // attached either way.
        Find("Container/bottom/BreeBtn", null).gameObject.SetActive(!Defines.InReview);
        UIEventListener.Get(Find("Container/bottom/BreeBtn", null).gameObject).onClick += BtnClickHandler;

        nameTo = Find("back/Container/nameTo", bottom.transform).gameObject;
        powerTo = Find("back/Container/powerTo", bottom.transform).gameObject;
        levelTo = Find("back/Container/levelTo", bottom.transform).gameObject;
        wuliTo = Find("back/Container/wuliTo", bottom.transform).gameObject;
        zhiliTo = Find("back/Container/zhiliTo", bottom.transform).gameObject;
        tipoTo = Find("back/Container/tipoTo", bottom.transform).gameObject;

        maxSprite = Find("back/Container/maxSprite", bottom.transform).gameObject;

        tankuang = Find("Container/tankuang_Panel", null).gameObject;

        // The result popup stays hidden until an advance request is sent.
        tankuang.SetActive(false);

        loading = Find("loading", pic.transform).gameObject;
        needGrid = this.Find<UIGrid>("needObj/Panel/Grid", bottom.transform);

        loading.SetActive(true);
    }

    /// <summary>
    /// Copies the advanced data into the opener's model before the base close runs. If an advance
    /// happened and a TeamPanel is open, it is closed and reopened so it is rebuilt from data
    /// loaded after the advance.
    /// </summary>
    protected override void CloseHandler()
    {
        if (orgModel != null && latestModel != null)
        {
            orgModel.UpdateData(latestModel);
        }
        base.CloseHandler();
        if (bAdvance && (bool)TeamPanel.instance)
        {
            TeamPanel.CloseIfExist();
            TeamPanel.Open();
        }
    }

    //按钮点击事件
    void BtnClickHandler(GameObject go)
    {
        // Only BreeBtn acts: it opens BreeUp at index 0, sets the fields BreeUp reads, then closes
        // this popup; the other names fall through with no effect.
        switch (go.name)
        {
            case "pic":
                break;
            case "BreeBtn":
                BreeUp.Open(0, string.Empty);
                BreeUp.instance.currentPsBool = true;
                BreeUp.instance.currentIndex = 0;
                BreeUp.instance.currentName = "获得武魂";

                Close();
                break;
            case "btnClose":
                break;
            case "back_btn":
                break;
        }
    }

    //创建面板
    public void CreatePanel(GeneralModel thismodel, Dictionary<int, GeneralModel> list = null)
    {
        // Fills the current-stat side from thismodel and the resource counters, then either shows
        // the max-grade state or asks for the next-grade data. The nameTo star sprite and the
        // other next-grade numbers are written later by RequestNextInfo.
        Find<UILabel>("Container/bottom/purple/num").text = player.purpleSoulCount.ToString();
        Find<UILabel>("Container/bottom/gold/num").text = player.gold.ToString();

        //原本武将数据
        this.model = thismodel;

        GameObject back = Find("back", bottom.transform).gameObject;

        #region 原本武将
        //进阶中原本武将       
        Find<UILabel>("back/Container/name", bottom.transform).text = this.model.colorNameTwo;
        //下一阶武将名字
        Find<UILabel>("back/Container/nameTo", bottom.transform).text = this.model.colorNameTwo;
        //武将的类别不同星号的位置不同
        if (model.name.Length == 3)
        {
            // The star sprite sits after the name text, so its x offset follows the name length: 3
            // characters use 110, 4 use 125, and any other length uses 80.
            Find("back/Container/name/num", bottom.transform).localPosition = new Vector3(110, 2, 0);
            Find("back/Container/nameTo/num", bottom.transform).localPosition = new Vector3(110, 2, 0);
        }
        else if (model.name.Length == 4)
        {
            Find("back/Container/name/num", bottom.transform).localPosition = new Vector3(125, 2, 0);
            Find("back/Container/nameTo/num", bottom.transform).localPosition = new Vector3(125, 2, 0);
        }
        else
        {
            Find("back/Container/name/num", bottom.transform).localPosition = new Vector3(80, 2, 0);
            Find("back/Container/nameTo/num", bottom.transform).localPosition = new Vector3(80, 2, 0);
        }
        //将星级是几星
        Find<UISprite>("back/Container/name/num", bottom.transform).spriteName = model.starSpriteName;
        //当前武将进阶前战斗力
        Find<UILabel>("back/Container/power/num", bottom.transform).text = this.model.power.ToString();
        //当前武将进阶前等级数值
        Find<UILabel>("back/Container/level/num", bottom.transform).text = model.maxLevel.ToString();
        //当前武将进阶前武力值
        Find<UILabel>("back/Container/wuli/num", bottom.transform).text = model.hp.ToString();
        //当前武将进阶前智力值
        Find<UILabel>("back/Container/zhili/num", bottom.transform).text = model.bra.ToString();
        //当前武将进阶前体魄值
        Find<UILabel>("back/Container/tipo/num", bottom.transform).text = model.atk.ToString();
        #endregion

        #region 进阶框中武将信息
        //进阶中武将名字的星级标识
        if ((int)this.model.rate == 0)
        {
            // A rate of 0 gets a fixed "+0" head sprite in the popup instead of the model's star
            // sprite.
            Find<UISprite>("GameObject1/Label2", tankuang.transform).spriteName = "outbox_head_+0";
        }
                
        else
        {
            Find<UISprite>("GameObject1/Label2", tankuang.transform).spriteName = model.starSpriteName;
        }
        //进阶中武将的战斗力
        Find<UILabel>("GameObject2/Label2", tankuang.transform).text = this.model.power.ToString();
        //进阶中武将的等阶
        Find<UILabel>("GameObject3/Label2", tankuang.transform).text = this.model.maxLevel.ToString();
        //进阶中武将的武力
        Find<UILabel>("GameObject4/Label2", tankuang.transform).text = this.model.hp.ToString();
        //进阶中武将的智力
        Find<UILabel>("GameObject5/Label2", tankuang.transform).text = this.model.bra.ToString();
        //进阶中武将的体魄
        Find<UILabel>("GameObject6/Label2", tankuang.transform).text = this.model.atk.ToString();
        #endregion

        // Starts a new portrait load on every call; LoadPicTexture disposes the previous download
        // first.
        StartCoroutine(LoadPicTexture(thismodel));


        //原本武将已经达到最大的星级
        if (model.rate == GeneralRate.SR2)
        {
            // At SR2 no request is sent. The button shows its disabled sprite, the next-grade
            // fields are hidden, the soul bar reads full, and the soul sprite follows evoSoulType,
            // with any other soul type leaving the sprite unchanged.
            btn.GetComponent<UIButton>().normalSprite = "btn_05_disable";
            //星级到底时候会出现的显示界面
            maxSprite.SetActive(true);
            //不是“已到最高品阶时”需要显示的         
            levelTo.SetActive(false);
            nameTo.SetActive(false);
            powerTo.SetActive(false);
            wuliTo.SetActive(false);
            zhiliTo.SetActive(false);
            tipoTo.SetActive(false);

            Find<UILabel>("back/wuhun/back/Label", bottom.transform).text = "100%";
            this.Find<UIProgressBar>("Container/bottom/back/wuhun/back").value = 1;

            #region 根据对应的不同的武将魂结晶显示不同的图片
            switch (model.evoSoulType)
            {
                case GeneralSoulType.Green:
                    Find<UISprite>("back/wuhun/back/Sprite", bottom.transform).spriteName = "bg_wuyun_l1_green";
                    break;
                case GeneralSoulType.Blue:
                    Find<UISprite>("back/wuhun/back/Sprite", bottom.transform).spriteName = "bg_wuyun_l1_blue";
                    break;
                case GeneralSoulType.Purple:
                    Find<UISprite>("back/wuhun/back/Sprite", bottom.transform).spriteName = "bg_wuyun_l1_purple";
                    break;
                default:
                    break;
            }
            #endregion
        }
        else
        {
            btn.GetComponent<UIButton>().normalSprite = "btn_05";
            maxSprite.SetActive(false);

            // The reply arrives asynchronously, so the next-grade fields shown below keep their
            // previous text until it lands.
            RequestNextInfo();

            levelTo.SetActive(true);
            nameTo.SetActive(true);
            powerTo.SetActive(true);
            wuliTo.SetActive(true);
            zhiliTo.SetActive(true);
            tipoTo.SetActive(true);
        }
    }

    /// <summary>
    /// Disposes the previous small portrait, waits for the download coroutine, then shows the
    /// texture and hides the loading marker.
    /// </summary>
    IEnumerator LoadPicTexture(GeneralModel gen)
    {
        DisposeTexture(nt);
        nt = new NetworkTexture(gen.png_uri);
        yield return StartCoroutine(nt.Execture());
        pic.mainTexture = nt.texture;
        loading.SetActive(false);
    }

    /// <summary>
    /// Null input is ignored; the callers assign a new texture to their own field right after this
    /// call.
    /// </summary>
    void DisposeTexture(NetworkTexture nt)
    {
        if (nt != null)
        {
            nt.Dispose();
            nt = null;
        }
    }

    /// <summary>
    /// Result of the latest Conditions run; it starts true, so the button looks usable until
    /// material data arrives.
    /// </summary>
    private bool bState = true;

    /// <summary>
    /// Asks the server for the general's info. The reply handler runs only when the call succeeded
    /// and the view still exists, and it updates the progress, the material list, plevel, nextModel
    /// and the next-grade widgets.
    /// </summary>
    void RequestNextInfo()
    {
        NetworkManager.request("player.generalHandler.info", new SimpleJson.JsonObject
        {
            {"gid", model.id}
        }, (obj) =>
        {
            if (obj.isOk() && this != null)
            {
                // Old material icons are destroyed when the answer comes, so a second call in flight,
                // such as from OnPlayerChange, doesn't add duplicate rows. Destroy runs at the end of
                // the frame, so removing them while iterating is allowed.
                if (needGrid.transform.childCount > 0)
                {
                    foreach (Transform item in needGrid.transform)
                    {
                        Destroy(item.gameObject);
                    }
                }

                // cailiao is rebuilt from this reply alone, so materials from an earlier reply are
                // not checked again.
                cailiao.Clear();

                var obj2 = obj.getData();
                var obj3 = new GeneralModel(obj2);

                needExp = obj3.evoSoulCount - obj3.currentSoulCount;
                // The fraction is formatted without rounding, e.g. 0.5 shows "50%"; the
                // post-advance label instead floors the value.
                Find<UILabel>("back/wuhun/back/Label", bottom.transform).text = string.Format("{0}%", obj3.evoProgress * 100);

                if(obj2.ContainsKey("plevel"))
                {
                    // Minimum player level for advancing; PlayAnimator blocks the request while
                    // Player.instance().level is below it.
                    plevel = Convert.ToInt32(obj2["plevel"]);
                }
                if (obj2.ContainsKey("next_info"))
                {
                    var next_info = (SimpleJson.JsonObject)obj2["next_info"];
                    if(obj2.ContainsKey("equipAdd"))
                    {
                        // equipAdd is copied into next_info before the model is built, so the
                        // next-grade stats are built with it.
                        next_info["equipAdd"] = obj2["equipAdd"];
                    }
                    // nextModel is read by the widget updates below and by PlayAnimator's success
                    // handler.
                    nextModel = new GeneralModel(next_info, Player.instance(), true);
                }

                if (obj2.ContainsKey("nextCfg"))
                {
                    // Each entry becomes one icon. Its amount is stored under its key, using gid
                    // when present (Conditions matches it against a general's typeId) and cnt
                    // otherwise. Two entries with the same key would make Dictionary.Add throw an
                    // ArgumentException.
                    var arr = (List<object>)obj2["nextCfg"];
                    foreach (var item in arr)
                    {
                        var js = (SimpleJson.JsonObject)item;                     
                        AddNeedItem(js);
                        if(js.ContainsKey("gid"))
                        {
                            cailiao.Add(js["key"].ToString(), Convert.ToInt32(js["gid"]));
                        }
                        else
                        {
                            cailiao.Add(js["key"].ToString(), Convert.ToInt32(js["cnt"]));
                        }                        
                    }
                    // Tells the grid to lay out the newly added icons.
                    needGrid.repositionNow = true;
                    // bState is refreshed only when the reply carries nextCfg; otherwise it keeps
                    // its earlier value.
                    bState = Conditions();
                }
                if (cailiao.Count > 0)
                {
                    // The side decorations appear only when at least one material is required.
                    Find("needObj/back_left", bottom.transform).gameObject.SetActive(true);
                    Find("needObj/back_right", bottom.transform).gameObject.SetActive(true);
                }
                else
                {
                    Find("needObj/back_left", bottom.transform).gameObject.SetActive(false);
                    Find("needObj/back_right", bottom.transform).gameObject.SetActive(false);
                }

                if (bState)
                {
                    btn.GetComponent<UIButton>().normalSprite = "btn_05";
                }
                else
                {
                    btn.GetComponent<UIButton>().normalSprite = "btn_05_disable";
                }

                //进阶后武将名字的星级标识
                Find<UISprite>("back/Container/nameTo/num", bottom.transform).spriteName = nextModel.starSpriteName;
                //进阶后武将的战斗力
                Find<UILabel>("back/Container/powerTo/num", bottom.transform).text = nextModel.power.ToString();
                //进阶后武将的等阶
                Find<UILabel>("back/Container/levelTo/num", bottom.transform).text = nextModel.maxLevel.ToString();
                //进阶后武将的武力
                Find<UILabel>("back/Container/wuliTo/num", bottom.transform).text = nextModel.hp.ToString();
                //进阶后武将的智力
                Find<UILabel>("back/Container/zhiliTo/num", bottom.transform).text = nextModel.bra.ToString();
                //进阶后武将的体魄
                Find<UILabel>("back/Container/tipoTo/num", bottom.transform).text = nextModel.atk.ToString();

                // Bar value is the raw evoProgress fraction from the reply.
                this.Find<UIProgressBar>("Container/bottom/back/wuhun/back").value = obj3.evoProgress;


                // Loads the next grade's large image into the result popup ahead of an advance.
                StartCoroutine(LoadPicTexture(nextModel, Find<UITexture>("worder/Texture", tankuang.transform)));
            }
        });
    }

    /// <summary>
    /// Large-image variant that uses big_uri and nt_big. After the wait the target widget may have
    /// been destroyed, so the null check stops the assignment in that case.
    /// </summary>
    IEnumerator LoadPicTexture(GeneralModel gen, UITexture pic)
    {
        DisposeTexture(nt_big);
        nt_big = new NetworkTexture(gen.big_uri);
        yield return StartCoroutine(nt_big.Execture());

        if (pic == null)
            yield break;

        pic.mainTexture = nt_big.texture;
    }

    private NetworkTexture nt_big;

    /// <summary>
    /// Builds the "still needed" text with NGUI colour tags for the soul colour, e.g. Blue with 5
    /// gives a blue-tagged count of 5. It also switches the soul-bar sprite as a side effect, and
    /// an unknown type returns an empty string.
    /// </summary>
    private string ShowNeedLabel(GeneralSoulType type, int number)
    {
        string rtValue=string.Empty;
        switch (type)
        {
            case GeneralSoulType.Green:
                rtValue = string.Format("还需[5be100]绿色武魂{0}[-]", number);
                Find<UISprite>("back/wuhun/back/Sprite", bottom.transform).spriteName = "bg_wuyun_l1_green";
                break;
            case GeneralSoulType.Blue:
                rtValue = string.Format("还需[00ccff]蓝色武魂{0}[-]", number);
                Find<UISprite>("back/wuhun/back/Sprite", bottom.transform).spriteName = "bg_wuyun_l1_blue";
                break;
            case GeneralSoulType.Purple:
                rtValue = string.Format("还需[e672ff]紫色武魂{0}[-]", number);
                Find<UISprite>("back/wuhun/back/Sprite", bottom.transform).spriteName = "bg_wuyun_l1_purple";
                break;
            default:
                rtValue = string.Empty;
                break;
        }
        return rtValue;
    }

    void ChooseBtn(GameObject s)
    {
        // Only the advance button, named "Button", starts the advance flow; the other names do
        // nothing.
        switch (s.name)
        {
            case "Button":
                {
                    StartCoroutine(PlayAnimator());
                }
                break;
            case "Button2":
                break;
            case "close":
                break;
        }
    }

    /// <summary>
    /// 打开进阶弹框
    /// </summary>
  void OpenTankuang()
    {
        // Shows the same panel that Awake caches in tankuang.
        Find("Container/tankuang_Panel", null).gameObject.SetActive(true);
    }

    /// <summary>
    /// Handler of the popup's continue button. It re-enables the advance button, shows the material
    /// grid again and reloads all generals, then rebuilds the panel from the entry whose id matches
    /// model.id. If none matches, newModel keeps its previous value. The popup is hidden and the
    /// animator reset at once, before the reload callback runs.
    /// </summary>
    void CloseAll(GameObject ss)
    {
        btn.GetComponent<UIButton>().isEnabled = true;
        needGrid.gameObject.SetActive(true);
        if (newListModel.Count > 0)
        {
            newListModel.Clear();
        }
        player.getGenerals((list) =>
        {
            if (this == null) {
                return;
            }
            newListModel = new Dictionary<int, GeneralModel>(list);
            foreach (var item in newListModel)
            {
                if (model.id == item.Value.id)
                {
                    newModel = item.Value;
                }
            }
            CreatePanel(newModel, newListModel);
        }, false);

        Find("Container/tankuang_Panel/Sprite", null).gameObject.SetActive(false);
        animator.SetBool("idle", true);
        animator.SetBool("play", false);
        Find("Container/tankuang_Panel", null).gameObject.SetActive(false);
    }

    private GeneralModel newModel;

    /// <summary>
    /// Checks run in order: player level against plevel, the max grade, a purple-soul shortage
    /// (offer the soul shop), a gold shortage (offer the gold shop), then any other shortage. For
    /// example, needing 50 purple souls while holding 20 makes Conditions false and set lessKey to
    /// "wuhunS", so the shop prompt opens and no request is sent.
    /// </summary>
    IEnumerator PlayAnimator()
    {
        if (Player.instance().level < plevel)
        {
            MessageBox.alert(string.Format("国力等级不足{0}级,不能进阶", plevel), 1.5f);
            yield break;
        }

        if (model.rate == GeneralRate.SR2)
        {
            MessageBox.alert("武将已达到最高品质");
            yield break;
        }

        if(!bState && lessKey=="wuhunS")
        {
            MessageBox.ChangeToShop("武魂", "武魂", "wuhunS");
            yield break;
        }

        if (!bState && lessKey =="gold")
        {
            MessageBox.ChangeToShop("金币", "招财符", "goldPk", (obj) => { }, true);
            yield break;
        }

        if (!bState)
        {
            MessageBox.alert("材料不足");
            yield break;
        }

        // The button stays disabled while the request is in flight so it cannot be sent twice.
        btn.GetComponent<UIButton>().isEnabled = false;
        Find("Container/tankuang_Panel/Sprite", null).gameObject.SetActive(true);
        
        NetworkManager.request("player.generalHandler.advance", new SimpleJson.JsonObject
        {
            { "gid",  model.id }
        }, (res) =>
        {            
            // The reply can arrive after the view is destroyed; Unity's null check then skips all
            // widget access.
            if (this == null)
            {
                return;
            }
            if (res.isOk())
            {
                bAdvance = true;
                bSoulAdvance = false;
                needGrid.gameObject.SetActive(false);

                // Label3 widgets get the next-grade stats beside the pre-advance Label2 values
                // that CreatePanel wrote.
                Find<UISprite>("GameObject1/Label3", tankuang.transform).spriteName = nextModel.starSpriteName;
                //进阶中武将的战斗力
                Find<UILabel>("GameObject2/Label3", tankuang.transform).text = nextModel.power.ToString();
                //进阶中武将的等阶
                Find<UILabel>("GameObject3/Label3", tankuang.transform).text = nextModel.maxLevel.ToString();
                //进阶中武将的武力
                Find<UILabel>("GameObject4/Label3", tankuang.transform).text = nextModel.hp.ToString();
                //进阶中武将的智力
                Find<UILabel>("GameObject5/Label3", tankuang.transform).text = nextModel.bra.ToString();
                //进阶中武将的体魄
                Find<UILabel>("GameObject6/Label3", tankuang.transform).text = nextModel.atk.ToString();

                Find<UISprite>("worder", tankuang.transform).spriteName = nextModel.border;

                // Drops the player's cached general and team lists after the advance.
                player.clearCache("general");
                player.clearCache("team");
                cailiao.Clear();
                var obj = res.getData();
                var ginfo = (SimpleJson.JsonObject)obj["ginfo"];
                var gen = new GeneralModel(ginfo);
                // Kept for CloseHandler, which copies it into orgModel.
                latestModel = gen;
                var upgrade = Convert.ToInt32(obj["upgrade"]);
                // upgrade 1 plays the advance animation and floors the progress label, e.g. 0.999
                // shows "99%". The button then stays disabled until CloseAll re-enables it.
                if (upgrade == 1)
                {
                    Find<UILabel>("back/wuhun/back/Label", bottom.transform).text = string.Format("{0}%", Mathf.FloorToInt(gen.evoProgress * 100));
                    animator.SetBool("idle", false);
                    animator.SetBool("play", true);
                }
                else
                {
                    // Without an upgrade the button is re-enabled at once, with the disabled
                    // sprite if the player holds none of the general's soul type.
                    if (player[model.evoSoulType] == 0)
                    {
                        btn.GetComponent<UIButton>().normalSprite = "btn_05_disable";
                    }
                    else
                    {
                        btn.GetComponent<UIButton>().normalSprite = "btn_05";
                    }                   
                    btn.GetComponent<UIButton>().isEnabled = true;
                }
            }
            else
            {
                // This server error text gets the same short alert as the local material check;
                // any other error text is shown as it is.
                if (res.getErr() == "进阶素材不够")
                {
                    MessageBox.alert("材料不足");
                }
                else
                {
                    MessageBox.alert(res.getErr(),1.0f);
                }
                btn.GetComponent<UIButton>().isEnabled = true;
            }

        });
    }

    /// <summary>
    /// Last shortage key written by Conditions, either "gold" or "wuhunS"; Conditions only ever
    /// sets it and never clears it.
    /// </summary>
    private string lessKey = string.Empty;

    /// <summary>
    /// Updates the purple-soul and gold counters for their keys, then reruns Conditions on every
    /// change. It re-requests the info only when materials now suffice, the general is below SR2
    /// and this is not the change right after an advance.
    /// </summary>
    void OnPlayerChange(string key, object val)
    {
        if (key == "soul")
        {
            Find<UILabel>("Container/bottom/purple/num", null).text = player.purpleSoulCount.ToString();
        }
        if(key == "gold")
        {
            Find<UILabel>("Container/bottom/gold/num", null).text = player.gold.ToString();
        }
        bState = Conditions();


        if (bState && bSoulAdvance && model.rate != GeneralRate.SR2)
        {
            RequestNextInfo();
            btn.GetComponent<UIButton>().normalSprite = "btn_05";
        }

        bSoulAdvance = true;
    }

    /// <summary>
    /// Empties the team list and the general dictionary.
    /// </summary>
    void Clear()
    {
        if (upList != null)
        {
            upList.Clear();
        }

        if (newListModel.Count > 0)
        {
            newListModel.Clear();
        }
    }

    /// <summary>
    /// 立即进阶按钮点击判断事件
    /// </summary>
    void UpOnclick()
    {
        // Disables the advance button when materials are short; Conditions also prunes
        // newListModel.
        bool isConfitions = Conditions();
        if (!isConfitions)
        {
            btn.GetComponent<UIButton>().isEnabled = false;
        }
    }

    //需要物品加到needGrid下
    void AddNeedItem(SimpleJson.JsonObject js)
    {
        // Creates one material icon in needGrid at depth 30. For purple souls and gold the amount
        // is tinted green when the player holds enough and red otherwise, e.g. needing 100 gold
        // with 80 gives a red "x100".
        var model = new DropItemModel(js);
        var item = DropItem.Create(needGrid.gameObject, model, new Vector2(), new Vector2());
        item.GetComponent<UIWidget>().depth = 30;

        //判断需要的武魂和实际的武魂数量从而添加不同的颜色
        if (js["key"].ToString() == "wuhunS")
        {
            int cishuPurple = player.purpleSoulCount;
            int cishuPurple1 = Convert.ToInt32(js["cnt"]);
            string purple = string.Empty;
            if (cishuPurple >= cishuPurple1)
            {
                purple = string.Format("[5be100]x{0}", cishuPurple1);
            }

            else
            {
                purple = string.Format("[ff2727]x{0}", cishuPurple1);
            }
            item.numValue = purple;
        }

        //需要的金币的话给添加金币，满足要求的显示绿色，不满足要求显示红色
        if (js["key"].ToString() == "gold")
        {
            int goldPlay = player.gold;
            int goldNeed = Convert.ToInt32(js["cnt"]);
            string gold = string.Empty;
            if (goldPlay >= goldNeed)
            {
                gold = string.Format("[5be100]x{0}", goldNeed);
            }
            else
            {
                gold = string.Format("[ff2727]x{0}", goldNeed);
            }
            item.numValue = gold;
        }
    }

    /// <summary>
    /// 是否满足进阶需求
    /// </summary>
    /// <returns></returns>
    bool Conditions()
    {
        // Prunes newListModel, then walks cailiao and returns false at the first unmet entry. A
        // "general" entry needs at least one remaining general whose typeId equals the stored
        // value. Unknown keys leave the result unchanged, and an empty cailiao returns true.
        Dictionary<string, int> dic = cailiao;

        bool whether = true;
        #region 排除原武将和已经上阵武将
        // Keys are copied first because removing from a Dictionary while enumerating it throws.
        List<int> arrDic = new List<int>();
        foreach (var itemNew in newListModel)
        {
            arrDic.Add(itemNew.Key);
        }

        foreach (var item in arrDic)
        {
            var tempint = newListModel[item];
            if(tempint==model)
            {
                // The pruning is permanent until newListModel is reloaded by getGenerals.
                newListModel.Remove(item);
            }
            if (upList.Contains(tempint))
            {
                newListModel.Remove(item);
            }
        }
        #endregion

        whether = true;
        foreach (var item in dic)
        {
            switch (item.Key)
            {
                case "gem":
                    whether = player.gem >= item.Value ? true : false;
                    break;
                case "general":
                    var tpnum = 0;
                    foreach (var thisNew in newListModel)
                    {
                        if (thisNew.Value.typeId == item.Value)
                        {
                            tpnum++;
                        }
                    }
                    if (tpnum == 0)
                    {
                        whether = false;
                        return whether;
                    }
                    break;
                case "gold":
                    whether = player.gold >= item.Value ? true : false;
                    if(player.gold < item.Value)
                    {
                        lessKey = "gold";
                    }
                    break;
                case "stock":
                    whether = player.wood >= item.Value ? true : false;
                    break;
                case "fp":
                    whether = player.fp >= item.Value ? true : false;
                    break;
                case "wuhunN":
                    whether = player.greenSoulCount >= item.Value ? true : false;
                    break;
                case "wuhunR":
                    whether = player.blueSoulCount >= item.Value ? true : false;
                    break;
                case "wuhunS":
                    whether = player.purpleSoulCount >= item.Value ? true : false;
                    if (player.purpleSoulCount < item.Value)
                    {
                        lessKey = "wuhunS";
                    }
                    break;
                case "food":
                    whether = player.food >= item.Value ? true : false;
                    break;
            }

            if (!whether)
            {
                return whether;
            }
        }
        return whether;
    }

    /// <summary>
    /// Unsubscribes from player changes and disposes both texture downloads before the base
    /// teardown.
    /// </summary>
    protected override void OnDestroy()
    {
        instance = null;
        player.onChange -= OnPlayerChange;
        DisposeTexture(nt);
        DisposeTexture(nt_big);
        base.OnDestroy();
    }

    public static GeneralAdvance Open(GeneralModel m)
    {
        // orgModel must be set before CreatePanel and Show, so CloseHandler always has the
        // opener's model to update.
        var v = Util.CreateView<GeneralAdvance>();
        v.orgModel = m;
        v.CreatePanel(m);
        v.Show();
        return v;
    }
}
