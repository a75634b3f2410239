/*
 * Runs the open phase of the clan battle screen. Start caches widgets and, when a
 * ClanFightInfoModel has been assigned, fills in the scores, boss HP, damage multiplier and
 * picture, then starts a one-second countdown and a twenty-second score poll. Clicks go through
 * BtnClick by object name to relive, battle start, the multiplier card draw or a clan detail view,
 * and CardClick asks the server for a new multiplier and flips the two cards, which CardRef later
 * resets. Server pushes arrive in ReceiveClanWarCmd: damage reports are merged per attacker in
 * playerHurtList and shown as floating labels, and boss change reports swap the boss picture. When
 * the countdown runs out or a fight-end event arrives, OnTimeUp stops both timers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SimpleJson;

public class ClanFightOpen : PopupView
{
    /// <summary>
    /// Bounds for the random local position of floating damage labels; GetHurtPostion shows the
    /// ranges actually produced.
    /// </summary>
    private const int MAX_TOP = 100;
    private const int MAX_BOTTOM = -200;
    private const int MAX_LEFT = -220;
    private const int MAX_RIGHT = 220;
    /// <summary>
    /// Age, in Util.now() units, that a merged damage entry must exceed before GetTimeOver releases
    /// it for display.
    /// </summary>
    private const int SPACETIME = 3;

    /// <summary>
    /// Must be set before Start runs; if it is still null, Start only caches widgets and sets up no
    /// info, events or timers.
    /// </summary>
    public ClanFightInfoModel model = null;
    public UILabel name1;
    public UILabel name2;
    public UILabel name3;
    public UILabel fen1;
    public UILabel fen2;
    public UILabel fen3;
    public UIButton search1;
    public UIButton search2;
    public UIButton search3;

    public UILabel leftTime;
    /// <summary>
    /// Absolute UTC moment the fight ends, derived from model.leftTime seconds; RefreshTime counts
    /// down to it.
    /// </summary>
    DateTime currentTime;
    /// <summary>
    /// Absolute UTC moment the player may fight again; while it lies in the future, RefreshTime
    /// shows the relive button instead of the fight button.
    /// </summary>
    DateTime fuhuoTime;
    UILabel BossHp;
    UIProgressBar HpBar;
    UISprite BossName;
    UILabel currentMulti;
    UITexture pic;
    UIButton posBtn;
    UIButton fightBtn;
    UIButton fuhuoBtn;
    UILabel needCost;
    UILabel fuhuoCost;
    //提示和复活
    //位置信息
    GameObject postKuang;
    /// <summary>
    /// The two face-down cards of the multiplier draw. Start overwrites both with children of
    /// postKuang, and CardClick compares the clicked object with card1 to tell which one was
    /// picked.
    /// </summary>
    public GameObject card1;
    public GameObject card2;

    //时间到了 显示战斗结束  关闭
    FightEnd end;

    // Use this for initialization

    void Start()
    {
        // Caches the boss panel widgets by path under this view; later code uses these fields
        // without null checks, so the paths must match the scene hierarchy.
        BossHp = Find<UILabel>("bottom/hp/value");
        BossName = Find<UISprite>("bottom/name");
        HpBar = Find<UIProgressBar>("bottom/hp");
        currentMulti = Find<UILabel>("bottom/beishu");
        posBtn = Find<UIButton>("bottom/posBtn");
        fightBtn = Find<UIButton>("bottom/fightBtn");
        fuhuoBtn = Find<UIButton>("bottom/huoBtn");
        needCost = Find<UILabel>("bottom/needCost");
        fuhuoCost = Find<UILabel>("bottom/huoCost");

        // postKuang must be found before card1 and card2, because both are looked up under its
        // transform.
        postKuang = Find("PostKuang").gameObject;
        card1 = Find("card1", postKuang.transform).gameObject;
        card2 = Find("card2", postKuang.transform).gameObject;
        pic = Find<UITexture>("fightInfo/pic");
        // Data, events and timers are set up only when model was assigned before Start.
        // RefreshTime runs at once and then every second; RefreshFen waits 20 seconds before its
        // first call and then repeats every 20.
        if (model != null)
        {
            ShowInfo();
            Player.instance().onChange += GemOnchange;
            Player.instance().onReceiveFightEnd += ReceiveEnd;
            InvokeRepeating("RefreshTime", 0f, 1);
            InvokeRepeating("RefreshFen", 20f, 20);
        }
    }
    /// <summary>
    /// Handler for Player.onChange. Only the keys gem and gem_blue refresh the two currency labels
    /// inside postKuang; any other key is ignored.
    /// </summary>
    void GemOnchange(String key, System.Object val)
    {
        if (key == "gem")
        {
            Find<UILabel>("my/long/value", postKuang.transform).text = Player.instance().gem.ToString();
        }
        if (key == "gem_blue")
        {
            Find<UILabel>("my/lan/value", postKuang.transform).text = Player.instance().gem_blue.ToString();
        }
    }

    /// <summary>
    /// Fight-end push from Player: stops the timers through OnTimeUp and opens a FightEnd view,
    /// creating a new one only while end holds none.
    /// </summary>
    void ReceiveEnd()
    {
        OnTimeUp();
        if (end == null)
        {
            end = Util.CreateView<FightEnd>(string.Empty);
        }
    }

    /// <summary>
    /// Unsubscribes the two handlers Start added; removing a delegate that was never added, as when
    /// model was null, leaves the event unchanged.
    /// </summary>
    protected override void OnDestroy()
    {
        Player.instance().onChange -= GemOnchange;
        Player.instance().onReceiveFightEnd -= ReceiveEnd;
        base.OnDestroy();
    }

    /// <summary>
    /// Fills every widget from model and wires the click handlers. The buttons all share BtnClick
    /// and the cards share CardClick, which tell the senders apart by object. Times arrive as
    /// seconds from now and are turned into UTC moments here, so a leftTime of 90 gives a deadline
    /// 90 s after this call.
    /// </summary>
    void ShowInfo()
    {
        name1.text = model.clanInfo.name1;
        name2.text = model.clanInfo.name2;
        name3.text = model.clanInfo.name3;
        fen1.text = string.Format("{0}分", model.clanInfo.score1);
        fen2.text = string.Format("{0}分", model.clanInfo.score2);
        fen3.text = string.Format("{0}分", model.clanInfo.score3);
        Find<UILabel>("my/long/value", postKuang.transform).text = Player.instance().gem.ToString();
        Find<UILabel>("my/lan/value", postKuang.transform).text = Player.instance().gem_blue.ToString();
        currentTime = System.DateTime.UtcNow.AddSeconds(model.leftTime);
        fuhuoTime = System.DateTime.UtcNow.AddSeconds(model.reliveTime);
        BossHp.text = string.Format("{0}/{1}", model.boss.currHp, model.boss.hp);
        ShowBossName();
        // The float casts avoid integer division, which would give 0 for any partial HP; for
        // example, currHp 500 of hp 2000 gives 0.25.
        HpBar.value = (float)model.boss.currHp / (float)model.boss.hp;
        currentMulti.text = model.injuryMulti.ToString();
        // The texture arrives through a callback, so the picture may appear after ShowInfo has
        // already returned.
        GeneralTextureManager.getTexture(model.boss.pic, "png", false, delegate(Texture2D texture)
        {
            pic.mainTexture = texture;
        });

        UIEventListener.Get(fightBtn.gameObject).onClick = BtnClick;
        UIEventListener.Get(fuhuoBtn.gameObject).onClick = BtnClick;
        UIEventListener.Get(posBtn.gameObject).onClick = BtnClick;
        UIEventListener.Get(card1).onClick = CardClick;
        UIEventListener.Get(card2).onClick = CardClick;
        UIEventListener.Get(search1.gameObject).onClick = BtnClick;
        UIEventListener.Get(search2.gameObject).onClick = BtnClick;
        UIEventListener.Get(search3.gameObject).onClick = BtnClick;
    }

    /// <summary>
    /// Maps the boss name to its title sprite. A name outside the five cases keeps whatever sprite
    /// the widget already had, and the widget is shown either way.
    /// </summary>
    void ShowBossName()
    {
        switch (model.boss.name)
        {
            case "郭汜":
                BossName.spriteName = "pic_club_bossname_04";
                break;
            case "李傕":
                BossName.spriteName = "pic_club_bossname_05";
                break;
            case "华雄":
                BossName.spriteName = "pic_club_bossname_01";
                break;
            case "吕布":
                BossName.spriteName = "pic_club_bossname_03";
                break;
            case "董卓":
                BossName.spriteName = "pic_club_bossname_02";
                break;
            default:
                break;
        }
        BossName.gameObject.SetActive(true);
    }

    //刷新本方总分
    void RefreshFen()
    {
        // Unity overloads == so that a destroyed component compares equal to null; this returns
        // early once the view has been destroyed.
        if (this == null) { return; }
        // Polls the same index route the panel loads from. model is replaced with the fresh data,
        // so later draws and relives use the new values, but only the three clan names and scores
        // are redrawn here.
        NetworkManager.instance.Request("player.cwarHandler.index", (PomeloResponse obj) => {
            if (obj.isOk())
            {
                JsonObject js = obj.getData();
                int i = Convert.ToInt32(js["state"]);
                // Any state other than 2 stops this poll for good; the countdown keeps running.
                if (i != 2) { CancelInvoke("RefreshFen"); return; }
                model = new ClanFightInfoModel(js);
                name1.text = model.clanInfo.name1;
                name2.text = model.clanInfo.name2;
                name3.text = model.clanInfo.name3;
                fen1.text = string.Format("{0}分", model.clanInfo.score1);
                fen2.text = string.Format("{0}分", model.clanInfo.score2);
                fen3.text = string.Format("{0}分", model.clanInfo.score3);
            }
        });

    }

    /// <summary>
    /// Called every second. It updates the remaining-time label until the deadline passes and then
    /// calls OnTimeUp, which cancels this repeating call, although the relive part below still runs
    /// for that tick.
    /// </summary>
    void RefreshTime()
    {
        TimeSpan StopwatchTimerSpawn = currentTime - System.DateTime.UtcNow;
        // A remaining span of exactly zero still counts as running; only a negative span ends the
        // fight.
        if (StopwatchTimerSpawn.TotalSeconds >= 0.0)
        {

            leftTime.text = string.Format("{0}", Util.ClearTimeSpanToStr(StopwatchTimerSpawn));
        }
        else
        {
            OnTimeUp();
        }
        TimeSpan StopwatchTimerRelive = fuhuoTime - System.DateTime.UtcNow;
        // The relive test is strict, so at exactly zero the fight button is already shown. For
        // example, a reliveTime of 30 shows a countdown on the relive button for 30 s, then swaps
        // back.
        if (StopwatchTimerRelive.TotalSeconds > 0.0)
        {
            fuhuoCost.text = string.Format("[58EDFF]{0}[-]后复活", Util.ClearTimeSpanToStr(StopwatchTimerRelive));
            fuhuoCost.gameObject.SetActive(true);
            fuhuoBtn.gameObject.SetActive(true);
            fightBtn.gameObject.SetActive(false);
        }
        else
        {
            fuhuoCost.gameObject.SetActive(false);
            fuhuoBtn.gameObject.SetActive(false);
            fightBtn.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// Callback of the relive confirmation; a false answer does nothing. With too few gems it shows
    /// the gem tip instead of asking the server.
    /// </summary>
    void HuoSure(bool istrue)
    {
        if (istrue)
        {
            if (Player.instance().gem < model.reliveCost_gem)
            {
                MessageBox.GemTips(model.reliveCost_gem);
                return;
            }

            NetworkManager.request("player.cwarHandler.relive", delegate (PomeloResponse cb)
            {
                if (cb.isOk())
                {
                    // Zeroing reliveTime puts fuhuoTime at now, so the next RefreshTime tick hides
                    // the relive button and shows the fight button.
                    model.reliveTime = 0;
                    fuhuoTime = DateTime.UtcNow.AddSeconds(model.reliveTime);
                    MessageBox.alert("复活成功");
                }
            });
        }
    }
    void BtnClick(GameObject s)
    {
        // Dispatches on the clicked object's name, so the scene object names must equal these case
        // labels; any other name does nothing.
        switch (s.name)
        {
            case "huoBtn":
                MessageBox.confirm(string.Format("[78523a]无需等待,花费[ff2727]{0}元宝[-]立即复活,是否复活", model.reliveCost_gem), HuoSure);
                break;
            case "fightBtn":
                // Starts a clan battle for the player's clan. The callback returns if this view
                // was destroyed meanwhile, shows the server error on failure, and otherwise passes
                // the response data to app.StartBattle.
                NetworkManager.instance.Request("player.cwarHandler.cwStart", new JsonObject
            {
                { "clan_id", Player.instance().clan_id },
                }, (PomeloResponse resp) =>
                {
                    if (this == null)
                    {
                        return;
                    }

                    if (!resp.IsOk)
                    {
                        MessageBox.alert(resp.getErr());
                        return;
                    }

                    app.StartBattle(Defines.BattleType.Battle_Type_Clan, resp.getData(), BattleLoading.Type.Normal);
                });
                break;
            case "posBtn":
                // Opens the draw panel. The tip shows injuryMulti + 1, so a multiplier of 2 is
                // shown as 3. The cost line reads free, gems only when blueCost is 0, or either
                // currency otherwise.
                postKuang.SetActive(true);
                Find<UILabel>("beishu", postKuang.transform).text = model.injuryMulti.ToString();
                Find<UILabel>("tips1", postKuang.transform).text = string.Format("[78523a]抽中  [116787]\"后发制人\"[-]  攻击加成[ab3e3e]{0}倍[-]哦", model.injuryMulti + 1);
                if (model.multiFree)
                {
                    Find<UILabel>("tips2/Label", postKuang.transform).text = "本次免费";
                }
                else if (model.blueCost == 0)
                {
                    Find<UILabel>("tips2/Label", postKuang.transform).text = string.Format("消费 [fff600]{0}元宝[-] 再抽一次!", model.gemCost);
                }
                else
                {
                    Find<UILabel>("tips2/Label", postKuang.transform).text = string.Format("消费 [fff600]{0}礼金[-] 或 [fff600]{1}元宝[-] 再抽一次!", model.blueCost, model.gemCost);
                }

                break;
            case "search1":
                // Each search button opens a fightInfo view and sets its tpid to the matching clan
                // id from clanInfo.
                fightInfo f1 = Util.CreateView<fightInfo>(string.Empty);
                f1.tpid = model.clanInfo.id1;

                break;
            case "search2":
                fightInfo f2 = Util.CreateView<fightInfo>(string.Empty);
                f2.tpid = model.clanInfo.id2;
                break;
            case "search3":
                fightInfo f3 = Util.CreateView<fightInfo>(string.Empty);
                f3.tpid = model.clanInfo.id3;

                break;
        }
    }

    void CardClick(GameObject p)
    {
        // A free draw skips the cost check. Otherwise gem and gem_blue are summed, so 30 + 50 = 80
        // covers a gemCost of 80 but not 81.
        int total = Player.instance().gem + Player.instance().gem_blue;
        if (model.multiFree)
        {

        }
        else if (total < model.gemCost)
        {
            MessageBox.GemTips(model.gemCost);
            return;
        }
        // Both cards stay disabled until the request finishes, so a second click cannot send a
        // second draw. On failure they are re-enabled at once; on success, CardRef re-enables them
        // later.
        card1.GetComponent<UIButton>().isEnabled = false;
        card2.GetComponent<UIButton>().isEnabled = false;
        NetworkManager.request("player.cwarHandler.multi", delegate (PomeloResponse cb)
        {
            if (cb.isOk())
            {
                // The free draw is used up by the first successful draw.
                if (model.multiFree) { model.multiFree = false; }
                JsonObject js = cb.getData();
                int state = Convert.ToInt32(js["state"]);
                // The server's multi value becomes the model multiplier and is shown in both the
                // draw panel and the boss panel, each with a drop animation.
                model.injuryMulti = Convert.ToInt32(js["multi"]);
                Find<UILabel>("beishu", postKuang.transform).text = model.injuryMulti.ToString();
                MoveSpritePanel.GetDown(Find("beishu", postKuang.transform).gameObject, 0.2f, 5);
                currentMulti.text = model.injuryMulti.ToString();
                MoveSpritePanel.GetDown(currentMulti.gameObject, 0.33f, 2.5f);
                // The clicked card is passed first, so it gets the selected mark and the other
                // card gets the mask.
                if (p == card1)
                    OpenCard(card1, card2, state);
                else
                    OpenCard(card2, card1, state);

            }
            else
            {
                MessageBox.alert("false");
                card1.GetComponent<UIButton>().isEnabled = true;
                card2.GetComponent<UIButton>().isEnabled = true;
            }
        });
    }


    void StartTween(GameObject go)
    {
        // Restarts the TweenScale on the child named back from its beginning; go must have such a
        // child.
        TweenScale ts = Util.Find<TweenScale>(go.transform, "back");
        ts.ResetToBeginning();
        ts.PlayForward();
    }

    void PlayBackTween(GameObject go)
    {
        // Collects every TweenScale and TweenAlpha on go and its active children and restarts each
        // from its beginning.
        TweenScale[] ss = go.GetComponentsInChildren<TweenScale>();
        TweenAlpha[] tt = go.GetComponentsInChildren<TweenAlpha>();
        foreach (TweenScale s in ss)
        {
            s.ResetToBeginning();
            s.PlayForward();
        }
        foreach (TweenAlpha a in tt)
        {
            a.ResetToBeginning();
            a.PlayForward();
        }

    }

    public void TweenScaleFinish(GameObject go)
    {
        // Shows the direct child named back_copy of go and replays its tweens.
        GameObject back_copy = go.transform.FindChild("back_copy").gameObject;
        back_copy.SetActive(true);
        PlayBackTween(back_copy);

    }

    void OpenCard(GameObject p1, GameObject p2, int state)
    {
        // State 0 gives p1, the clicked card, the front-face sprite and p2 the back sprite. Any
        // other state swaps the two sprites and also plays p1's scale tween.
        if (state == 0)
        {
            Find<UISprite>("back", p1.transform).spriteName = "fight_win_card_font";
            Find<UISprite>("back", p2.transform).spriteName = "fight_win_card_back";
        }
        else
        {
            Find<UISprite>("back", p1.transform).spriteName = "fight_win_card_back";
            Find<UISprite>("back", p2.transform).spriteName = "fight_win_card_font";
            StartTween(p1.gameObject);
        }
        Find("wenhao", p1.transform).gameObject.SetActive(false);
        Find("wenhao", p2.transform).gameObject.SetActive(false);
        Find("selected", p1.transform).gameObject.SetActive(true);//选中
        Find("mask", p2.transform).gameObject.SetActive(true);
        // After both question marks are hidden and the selected and mask marks are set, CardRef
        // resets both cards on a timer.
        StartCoroutine(CardRef());
    }
    //牌翻开之后
    IEnumerator CardRef()
    {
        // After 0.5 s the draw panel texts are refreshed, now without the free line, because
        // multiFree was cleared on success. After another 0.8 s, 1.3 s after the flip, both cards
        // return to the face-down state and become clickable again.
        yield return new WaitForSeconds(0.5f);
        //一排文字 value
        if (model.blueCost == 0)
        {
            Find<UILabel>("tips2/Label", postKuang.transform).text = string.Format("消费 [fff600]{0}元宝[-] 再抽一次!", model.gemCost);
        }
        else
        {
            Find<UILabel>("tips2/Label", postKuang.transform).text = string.Format("消费 [fff600]{0}礼金[-] 或 [fff600]{1}元宝[-] 再抽一次!", model.blueCost, model.gemCost);
        }
        Find<UILabel>("tips1", postKuang.transform).text = string.Format("[78523a]抽中  [116787]\"后发制人\"[-]  攻击加成[ab3e3e]{0}倍[-]哦", model.injuryMulti + 1);

        yield return new WaitForSeconds(0.8f);
        card1.GetComponent<UIButton>().isEnabled = true;
        card2.GetComponent<UIButton>().isEnabled = true;
        Find<UISprite>("back", card1.transform).spriteName = "fight_win_card_02";
        Find<UISprite>("back", card2.transform).spriteName = "fight_win_card_02";
        Find<UISprite>("wenhao", card1.transform).gameObject.SetActive(true);
        Find<UISprite>("wenhao", card2.transform).gameObject.SetActive(true);
        Find("selected", card1.transform).gameObject.SetActive(false);
        Find("selected", card2.transform).gameObject.SetActive(false);
        Find("mask", card1.transform).gameObject.SetActive(false);
        Find("mask", card2.transform).gameObject.SetActive(false);
    }

    void OnEnable()
    {
        // The push handler follows the enable state rather than Start, so damage and boss change
        // pushes are handled only while this view is active.
        if (Player.instance() != null)
        {
            Player.instance().clanWarCmdNofity += ReceiveClanWarCmd;
        }
    }

    void OnDisable()
    {
        if (Player.instance() != null)
        {
            Player.instance().clanWarCmdNofity -= ReceiveClanWarCmd;
        }
    }

    //时间上升不可逆
    private List<ClanFightOpenModel> playerHurtList = new List<ClanFightOpenModel>();
    //获取可以播放的信息
    private ClanFightOpenModel GetTimeOver()
    {
        // Returns the first entry in insertion order that is older than SPACETIME, or null; newer
        // entries keep collecting damage.
        for (int i = 0; i < playerHurtList.Count; i++)
        {
            // For example, an entry stamped at 100 is released once Util.now() passes 103.
            if (Util.now() - playerHurtList[i].time > SPACETIME)
            {
                return playerHurtList[i];
            }
        }
        return null;
    }
    //获取已经有的信息
    private ClanFightOpenModel GetOpenModel(string name)
    {
        // Finds the pending entry for an attacker by name. There is at most one entry per name,
        // since SetClanFightOpenModelData adds one only when none exists.
        for (int i = 0; i < playerHurtList.Count; i++)
        {
            if (playerHurtList[i].name == name)
            {
                return playerHurtList[i];
            }
        }
        return null;
    }
    private void SetClanFightOpenModelData(ClanWarCmd cmd)
    {
        // Damage push layout: index 2 is the boss HP, index 3 the damage dealt, and index 4 the
        // attacker's name.
        int hp = Util.GetInt(cmd[2]);
        int injury_hp = Util.GetInt(cmd[3]);
        string hit_name = Util.GetString(cmd[4]);
        ClanFightOpenModel md = GetOpenModel(hit_name);
        // The first hit from a name creates an entry stamped now, together with the boss HP at
        // that moment.
        if (md == null)
        {
            ClanFightOpenModel li = new ClanFightOpenModel();
            li.name = hit_name;
            li.num = injury_hp;
            li.time = Util.now();
            li.bossCurHp = hp;
            playerHurtList.Add(li);
        }
        else
        {
            // Later hits only add damage; the time stamp and boss HP stay from the first hit. Hits
            // of 100 and 250 therefore show as one 350, with the first hit's HP.
            md.num = md.num + injury_hp;
        }
    }

    private void ReceiveClanWarCmd(ClanWarCmd cmd)
    {
        switch (cmd.type)
        {
            case 1://CLAN_WAR_CMD_INJURY 无序
                SetClanFightOpenModelData(cmd);
                // At most one entry is shown per push, and only when a push arrives, so an expired
                // entry waits for the next damage push. Removing it before display lets the next
                // hit by the same name start a new entry.
                ClanFightOpenModel md = GetTimeOver();
                if (md != null)
                {
                    playerHurtList.Remove(md);
                    StartCoroutine(PerformBossInjuryCmd(md));
                }
                break;
            case 2://CLAN_WAR_CMD_CHANGE 换图，换bossName 有序
                PerformBossChangeCmd(cmd);
                break;
        }
    }

    private Vector3 GetHurtPostion()
    {
        // Unity's integer Random.Range excludes its maximum, so x falls in -220..219 and y in
        // -200..99.
        int x = UnityEngine.Random.Range(MAX_LEFT, MAX_RIGHT);
        int y = UnityEngine.Random.Range(MAX_BOTTOM, MAX_TOP);
        Vector3 v = new Vector3(x, y, 0);
        return v;
    }

    private void UpdateSlider(int curr)
    {
        BossHp.text = string.Format("{0}/{1}", curr, model.boss.hp);
        // Same float ratio as in ShowInfo, against the boss maximum from the model.
        HpBar.value = (float)curr / (float)model.boss.hp;
    }

    private IEnumerator PerformBossInjuryCmd(ClanFightOpenModel md)
    {
        // Shows one merged damage entry. The HP bar jumps to the HP stored with the entry, and a
        // copy of the hidden hurt template is placed at a random spot for one second. The
        // template's labels are set before cloning so that the copy carries the name and the
        // amount.
        int injury_hp = md.num;
        string hit_name = md.name;
        UpdateSlider(md.bossCurHp);

        Vector3 v = GetHurtPostion();
        Transform item = this.transform.FindChild("hurt");
        UILabel label_name = Util.Find<UILabel>(item, "name");
        UILabel label_num = Util.Find<UILabel>(item, "num");
        label_name.text = hit_name;
        label_num.text = injury_hp.ToString();
        GameObject go = NGUITools.AddChild(gameObject, item.gameObject);
        go.transform.localPosition = v;
        go.SetActive(true);
        yield return new WaitForSeconds(1.0f);
        NGUITools.Destroy(go);
    }

    private void PerformBossChangeCmd(ClanWarCmd cmd)
    {
        // Boss change push: builds an enemy from the JSON at index 1 only to load its picture. The
        // local model hides the field, so the field model, the HP maximum used by UpdateSlider and
        // the name sprite are not changed here.
        BattleFightEnemy model = new BattleFightEnemy(cmd[1] as JsonObject, BattleObject.ObjectSide.Object_Side_Enemy);
        GeneralTextureManager.getTexture(model.pic, "png", false, delegate(Texture2D texture)
        {
            pic.mainTexture = texture;
        });
    }

    void OnTimeUp()
    {
        // Stops both repeating calls and shows zero time. It can run more than once, from
        // RefreshTime and from ReceiveEnd.
        CancelInvoke("RefreshTime");
        CancelInvoke("RefreshFen");
        leftTime.text = "00:00:00";

        StartCoroutine(ReloadClanFight());
    }

    private IEnumerator ReloadClanFight()
    {
        // Loops in 5-second waits for as long as this object is active, and finishes once it is
        // deactivated.
        while (this.gameObject.activeSelf)
        {
            yield return new WaitForSeconds(5.0F);
        }
    }
}
