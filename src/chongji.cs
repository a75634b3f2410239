/*
 * Panel for a six-stage timed mission. missionCheck fetches the stage list from the server, labels
 * each of the six qiu nodes by state, picks one stage to show and binds each node's click to
 * setPrize. setPrize stores the shown stage's state and idx in m_state and m_idx and rebuilds its
 * reward grid. Every third frame, LateUpdate rewrites the tips, the title and the claim button
 * from those two fields and counts down to the next unopened stage. lingqu and xjLingqu claim
 * rewards and then redraw or refetch.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using SimpleJson;

public class chongji : PopupView {

    Transform jieduan;
    Transform prizeBox;

    /// <summary>
    /// Absolute UTC deadlines, one per list entry, appended by missionCheck in list order and read
    /// by LateUpdate at index m_idx - 1: time_end_wait is when a stage opens, and time_end_left is
    /// the in-progress deadline.
    /// </summary>
    List<DateTime> time_end_wait = new List<DateTime>();
    List<DateTime> time_end_left = new List<DateTime>();
    float m_starInterval = 0f;

    /// <summary>
    /// State code and 1-based idx of the stage currently shown, written only by setPrize. An m_idx
    /// of 0 means nothing is shown yet, and LateUpdate acts only for 1 to 6.
    /// </summary>
    int m_state = 0;
    int m_idx = 0;
    List<object> m_list;

    /// <summary>
    /// Deadline and idx of the first stage in state 0; idx_wkq stays 0 when there is none, which
    /// turns that countdown off.
    /// </summary>
    DateTime time_end_wait_wkq;
    int idx_wkq = 0;

    UIButton btn;

    private GameObject getDown1;

    void Start()
    {
        base.Start();
        Init();
        missionCheck();
    }

    /// <summary>
    /// Looks up the stage row (jieduan) and the reward box and wires the claim button before Start,
    /// whose missionCheck response relies on these lookups. instance keeps the first panel created.
    /// </summary>
    void Awake()
    {
        base.Awake();
        if (instance == null)
        {
            instance = this;
        }
        jieduan = Find("Container/box/Container/jieduan");
        prizeBox = Find("Container/box/Container/box/boxContainer");
        btn = Find<UIButton>("btn", prizeBox);

        getDown1 = Find("getDown1", prizeBox).gameObject;
        EventDelegate.Add(btn.onClick, lingqu);
    }

    
    bool mInited = false;
    /// <summary>
    /// mInited keeps the close listener from being added twice.
    /// </summary>
    void Init()
    {
        if (mInited) 
            return;

        EventDelegate.Add(Find<UIButton>("Container/titleBg/closeBtn").onClick, ClosePanel);
        mInited = true;
    }


    /// <summary>
    /// Sends the prize request with idx 0. missionCheck enables its button only when the server
    /// reports perfect as 1. On success, the returned reward array is shown in a SuccessPanel, the
    /// claim button is hidden and the shown stage is redrawn from m_list. On failure, the whole
    /// list is fetched again.
    /// </summary>
    void xjLingqu()
    {
        string route = "player.playerHandler.timeMissionPrize";

        JsonObject msg = new JsonObject();
        msg.Add("idx", 0);

        NetworkManager.request(route, msg, (cb) =>
        {
            if (cb.isOk())
            {
                //获取成功 刷新列表
                if (this == null)
                {
                    return;
                }
                var prizes = cb.getData<List<object>>();
                List<DropItemModel> models = new List<DropItemModel>();
                foreach (object j in prizes)
                {
                    JsonObject data = (JsonObject)j;
                    DropItemModel model = new DropItemModel(data);
                    models.Add(model);
                }

                btn.gameObject.SetActive(false);
                getDown1.SetActive(true);
                SuccessPanel sp = Util.CreateView<SuccessPanel>("");
                sp.models = models;
                sp.Show();
                // m_idx is 1-based, so the entry at m_idx - 1 of the cached list is the stage
                // currently shown.
                if (m_idx <= m_list.Count)
                {
                    setPrize((JsonObject)m_list[m_idx - 1]);
                }
                else
                {
                    missionCheck();
                }
            }
            else
            {
                //获取失败 刷新列表
                missionCheck();
            }
        });
        
    }

    /// <summary>
    /// Claims the reward for the stage currently shown (m_idx). The response carries a prize array
    /// and may carry a weibo object with a type and its own prize array. Both reward sets go to a
    /// ChongZhiPanel when the shown stage is in state 4 and a weibo type came back; otherwise a
    /// SuccessPanel shows the main rewards. In both cases the list is fetched again afterwards.
    /// </summary>
    void lingqu()
    {

        Debug.Log("lingqu:" + m_idx + " / " + m_state);

        string route = "player.playerHandler.timeMissionPrize";

        
        JsonObject msg = new JsonObject();
        msg.Add("idx", m_idx);

        NetworkManager.request(route, msg, (cb) =>
        {
            if (cb.isOk())
            {
                // Unity's overloaded == reports a destroyed panel as null, so the response is
                // ignored if the panel closed while waiting.
                if (this == null)
                {
                    return;
                }

                //获取成功 刷新列表

                JsonObject jObj = cb.getData();
                List<object> prize = (List<object>)jObj["prize"];

                List<DropItemModel> models = new List<DropItemModel>();
                foreach (object j in prize)
                {
                    JsonObject data = (JsonObject)j;
                    DropItemModel model = new DropItemModel(data);
                    models.Add(model);
                }
                List<DropItemModel> weibo = new List<DropItemModel>();
                // wbType stays empty when the response has no weibo type, which routes the result
                // to the plain SuccessPanel below.
                string wbType = string.Empty;
                if (jObj.ContainsKey("weibo"))
                {
                    JsonObject wbObj = (JsonObject)jObj["weibo"];
                    if (wbObj.ContainsKey("type"))
                    {
                        wbType = wbObj["type"].ToString();
                    }
                    if (wbObj.ContainsKey("prize"))
                    {
                        List<object> wbLists = (List<object>)wbObj["prize"];
                        if (wbLists.Count != 0)
                        {
                            wbLists.ForEach(arr =>
                            {
                                JsonObject wbjObj = (JsonObject)arr;
                                weibo.Add(new DropItemModel(wbjObj));
                            });
                        }
                    }
                }

                // Hidden at once, but LateUpdate sets both again from m_state every third frame,
                // and m_state changes only when missionCheck's response calls setPrize.
                btn.gameObject.SetActive(false);
                getDown1.SetActive(true);
                if (m_state == 4&& !string.IsNullOrEmpty(wbType))
                {
                    ChongZhiPanel panel = Util.CreateView<ChongZhiPanel>("");
                    panel.models = models;
                    panel.weibo = weibo;
                    panel.wbType = wbType;
                    panel.title = "领取成功";
                    panel.Show();
                }
                else
                {
                    SuccessPanel sp = Util.CreateView<SuccessPanel>("");
                    sp.models = models;
                    sp.Show();
                }
                missionCheck();
            }
            else
            {
                //获取失败 刷新列表
                missionCheck();
            }
        });

    }


    /// <summary>
    /// Runs every third frame, and only while a stage 1 to 6 is shown, to rewrite the texts and
    /// button for m_state. States 0 and 1 show a countdown to the stored deadline and switch to a
    /// fixed message once it has passed. The second block counts down the first unopened stage on
    /// that stage's own node label and swaps its sprite once it opens.
    /// </summary>
    void LateUpdate()
    {
        if (Time.frameCount % 3 == 0)
        {

            if (m_idx > 0&& m_idx<=6)
            {

                if (m_state == 0)
                {//未开启

                    // Example: a deadline 90 seconds ahead gives a positive TimeSpan, so the
                    // countdown text is shown; at or past the deadline TotalSeconds is no longer
                    // positive and the waiting message replaces it.
                    TimeSpan ts_left = time_end_wait[m_idx-1] - DateTime.UtcNow;
                    if (ts_left.TotalSeconds > 0)
                    {
                        string msg = Util.ClearTimeSpanToStr(ts_left);
                        this.Find<UILabel>("tips2",prizeBox).text = "[000000][0070cf]" + msg + "[-]后开启，完美完成任务奖励翻倍！[-]";
                    }
                    else
                    {
                        this.Find<UILabel>("tips2", prizeBox).text = "[000000]任务暂未开启，请耐心等候！[-]";
                    }
                    this.Find<UILabel>("titleContainer/Label",prizeBox).text = "[ffffff]完美完成任务,[ffd338]领双倍奖励[-][-]";
                    btn.isEnabled = false;
                    btn.gameObject.SetActive(true);
                    getDown1.gameObject.SetActive(false);
                }
                else if (m_state == 1)
                {//进行中

                    TimeSpan ts_left = time_end_left[m_idx-1] - DateTime.UtcNow;
                    if (ts_left.TotalSeconds > 0)
                    {
                        string msg = Util.ClearTimeSpanToStr(ts_left);
                        this.Find<UILabel>("tips2", prizeBox).text = "[000000][0070cf]" + msg + "[-]内完成[ab3e3e]奖励翻倍[-]，算作完美完成![-]";
                        this.Find<UILabel>("titleContainer/Label",prizeBox).text = "[ffffff]完美完成任务,[ffd338]领双倍奖励[-][-]";
                    }
                    else
                    {
                        this.Find<UILabel>("tips2", prizeBox).text = "[000000]快快行动吧！[-]";
                       this.Find<UILabel>("titleContainer/Label", prizeBox).text = "[ffffff]奖励预览[-]";
                    }
                    btn.isEnabled = false;
                    btn.gameObject.SetActive(true);
                    getDown1.gameObject.SetActive(false);
                }
                else if (m_state == 2)
                {//已完成

                    this.Find<UILabel>("tips2", prizeBox).text = "[000000]您已完成任务，请领取奖励！[-]";
                    this.Find<UILabel>("titleContainer/Label", prizeBox).text = "[ffffff]奖励预览[-]";
                    btn.isEnabled = true;
                    btn.gameObject.SetActive(true);
                    getDown1.gameObject.SetActive(false);
                }
                else if (m_state == 3)
                {//已领取

                    this.Find<UILabel>("tips2", prizeBox).text = "[000000]您已领取奖励，感谢参与！[-]";
                    this.Find<UILabel>("titleContainer/Label", prizeBox).text = "[ffffff]奖励预览[-]";
                    btn.isEnabled = false;
                    btn.gameObject.SetActive(false);
                    getDown1.gameObject.SetActive(true);
                }
                // States 4 and 5 mirror 2 and 3 for a perfect completion: 4 enables claiming, 5
                // hides the button and shows getDown1. m_state holds one value, so only one branch
                // in total applies.
                if (m_state == 4)
                {//完美完成

                    this.Find<UILabel>("tips2", prizeBox).text = "[000000]您已[ab3e3e]完美完成[-]任务，请[ab3e3e]领取双倍奖励[-]！[-]";
                    this.Find<UILabel>("titleContainer/Label", prizeBox).text = "[ffffff]完美完成任务-[ffd338]奖励翻倍[-][-]";
                    btn.isEnabled = true;
                    btn.gameObject.SetActive(true);
                    getDown1.gameObject.SetActive(false);
                }
                else if (m_state == 5)
                {
                    this.Find<UILabel>("tips2", prizeBox).text = "[000000]您已[ab3e3e]完美完成[-]任务，感谢参与！[-]";
                    this.Find<UILabel>("titleContainer/Label", prizeBox).text = "[ffffff]完美完成任务-[ffd338]奖励翻倍[-][-]";
                    btn.isEnabled = false;
                    btn.gameObject.SetActive(false);
                    getDown1.gameObject.SetActive(true);
                }
            }

            // Driven by idx_wkq rather than m_idx, so this countdown runs whichever stage is
            // selected; the node path is built from that idx, qiu1 to qiu6.
            if (idx_wkq > 0 && m_idx <= 6)
            {
                TimeSpan ts_left = time_end_wait_wkq - DateTime.UtcNow;
                UILabel label = this.Find<UILabel>("qiu" + idx_wkq + "/cjLabel", jieduan);
                if (ts_left.TotalSeconds > 0)
                {
                    string msg = Util.ClearTimeSpanToStr(ts_left);
                    label.text = "[ffffff][6af3ff]" + msg + "[-]\n后开启[-]";
                }
                else
                {
                    label.text = "[ffffff]已开启[-]";
                    this.Find<UISprite>("qiu" + idx_wkq + "/qiu", jieduan).spriteName = "btn_haoli_02";
                }
            }

        }
    }

    /// <summary>
    /// Fetches the stage list. The response handler needs at least six entries, in the order of
    /// nodes qiu1 to qiu6, because the node click handlers index list[0] to list[5].
    /// </summary>
    void missionCheck()
    {
        NetworkManager.request("player.playerHandler.timeMission", (cb) =>
        {
            if (cb.isOk())
            {
                //获取成功 刷新列表
                if (this == null)
                {
                    return;
                }

                m_starInterval = Time.time;

                JsonObject jObj = cb.getData<JsonObject>();

                List<object> list = (List<object>)jObj["list"];

                m_list = list;

                int perfect = Convert.ToInt32(jObj["perfect"]);
                UIButton xjbtn = this.Find<UIButton>("Container/box/Container/box/xjbtn");
                // The side claim button is usable only when the server reports perfect as 1.
                if (perfect == 1)
                {
                    EventDelegate.Add(xjbtn.onClick, xjLingqu);
                    xjbtn.isEnabled = true;
                }
                else
                {
                    xjbtn.isEnabled = false;
                }


                JsonObject curPrize = null;
                JsonObject wkqPrize = null;

                // Picks the stage to show: curPrize becomes the first entry in list order whose
                // state is 1, 2 or 4. Until one is found, a counts entries with any other state
                // above 1, and it is capped at list.Count - 1. Example: states 3, 3, 0, 0, 0, 0
                // give a = 2, so list[2] is shown. If all six are 3 or 5, a reaches 6, is capped
                // to 5, and the last stage is shown.
                int a = 0;//for获取进行中 未开启
                foreach (object i in list)
                {
                    JsonObject item = (JsonObject)i;

                    resetCostItem(item);

                    // The wait and left values are seconds from now, turned into absolute UTC
                    // deadlines for LateUpdate.
                    time_end_wait.Add(DateTime.UtcNow.AddSeconds(Convert.ToInt32(item["wait"])));
                    time_end_left.Add(DateTime.UtcNow.AddSeconds(Convert.ToInt32(item["left"])));

                    int state = Convert.ToInt32(item["state"]);

                    if (state == 2 || state == 4)
                    {//已完成   已完美完成 （优先级最高）
                        if (curPrize == null)
                        {
                            curPrize = item;
                        }
                    }
                    if (state == 1 && curPrize == null)
                    {//进行中  (第二级)
                        curPrize = item;
                    }
                    if (curPrize == null && state > 1 && state != 2 && state != 4)
                    {//已领取 记录数由此自增
                        a++;
                    }
                    // Only the first state-0 entry sets the unopened countdown; later ones are
                    // ignored.
                    if (wkqPrize == null && state == 0)
                    {//未开启
                        wkqPrize = item;
                        time_end_wait_wkq = DateTime.UtcNow.AddSeconds(Convert.ToInt32(wkqPrize["wait"]));
                        idx_wkq = Convert.ToInt32(wkqPrize["idx"]);
                    }
                    if (a >= list.Count)
                    {//当 一个进行中或未开启都没找到，则会获取到一个领取状态的记录
                        a = list.Count - 1;
                    }
                }

                if (curPrize == null)
                {//当 一个进行中或未开启或领取都没找到，则显示已完成 （影响下方icon框显示）
                    curPrize = (JsonObject)list[a];
                }
                setPrize(curPrize);

                // Each handler captures this response's list, so clicking a node shows that stage
                // as fetched here. Assigning onClick instead of adding keeps one handler per node
                // across refetches.
                UIEventListener.Get(Find("qiu1", jieduan).gameObject).onClick = (GameObject g) =>
                {
                    setPrize((JsonObject)list[0]);
                };
                UIEventListener.Get(Find("qiu2", jieduan).gameObject).onClick = (GameObject g) =>
                {
                    setPrize((JsonObject)list[1]);
                };
                UIEventListener.Get(Find("qiu3", jieduan).gameObject).onClick = (GameObject g) =>
                {
                    setPrize((JsonObject)list[2]);
                };
                UIEventListener.Get(Find("qiu4", jieduan).gameObject).onClick = (GameObject g) =>
                {
                    setPrize((JsonObject)list[3]);
                };
                UIEventListener.Get(Find("qiu5", jieduan).gameObject).onClick = (GameObject g) =>
                {
                    setPrize((JsonObject)list[4]);
                };
                UIEventListener.Get(Find("qiu6", jieduan).gameObject).onClick = (GameObject g) =>
                {
                    setPrize((JsonObject)list[5]);
                };
            }

        }); 
    }

    /// <summary>
    /// Makes the given stage the current one: stores its state and idx, shows only that node's
    /// selected child, sets the tips text from desc, and replaces the reward grid's children with
    /// one DropItem per prize entry.
    /// </summary>
    void setPrize(JsonObject prize)
    {

        m_state = Convert.ToInt32(prize["state"]);
        int idx = Convert.ToInt32(prize["idx"]);
        m_idx = idx;

        for (int i = 1; i <= 6; i++)
        {
            Find("qiu" + i + "/selected", jieduan).gameObject.SetActive(i== idx);
        }

        this.Find<UILabel>("tips", prizeBox).text = Convert.ToString(prize["desc"]);

        GameObject obj = Find("jpContainer/PrizeList", prizeBox).gameObject;

        // Children are collected first and destroyed afterwards, so the transform being enumerated
        // does not change during the loop.
        List<GameObject> destroys = new List<GameObject>();
        foreach (Transform child in obj.transform) {
            destroys.Add(child.gameObject);
        }
        destroys.ForEach(c =>
        {
            NGUITools.Destroy(c);
        });

        List<object> awards = (List<object>)prize["prize"];
        foreach (object i in awards)
        {
            JsonObject award = (JsonObject)i;
            DropItemModel model = new DropItemModel(award);
            DropItem item = DropItem.Create(obj, model);
        }

        // repositionNow asks the grid to lay out the new DropItems on its next update.
        obj.GetComponent<UIGrid>().repositionNow = true;

    }

    /// <summary>
    /// Sets one node's name label, state label and sprite from a list entry. States 1 to 3 share
    /// one sprite and 4 and 5 another; any other value, including 0, gets the unopened look.
    /// </summary>
    void resetCostItem(JsonObject item) {

        int idx = Convert.ToInt32(item["idx"]);

        Transform tran = Find("qiu" + idx, jieduan);
        Transform tran_qiu = Find("qiu", tran);

        this.Find<UILabel>("Label", tran).text = Convert.ToString(item["name"]);

        UILabel lb = this.Find<UILabel>("cjLabel",tran);

        int state = Convert.ToInt32(item["state"]);
        switch (state)
        {
            case 1:
                lb.text = "[ffffff]进行中[-]";
                tran_qiu.GetComponent<UISprite>().spriteName = "btn_haoli_02";
                break;
            case 2:
                lb.text = "[ffd338]已完成[-]";
                tran_qiu.GetComponent<UISprite>().spriteName = "btn_haoli_02";
                break;
            case 3:
                lb.text = "[ffd338]已领取[-]";
                tran_qiu.GetComponent<UISprite>().spriteName = "btn_haoli_02";
                break;
            case 4:
                lb.text = "[ffd338]完美完成[-]";
                tran_qiu.GetComponent<UISprite>().spriteName = "btn_haoli_03";
                break;
            case 5:
                lb.text = "[ffd338]已领取[-]";
                tran_qiu.GetComponent<UISprite>().spriteName = "btn_haoli_03";
                break;
            default:
                lb.text = "[a6a5a6]未开启[-]";
                tran_qiu.GetComponent<UISprite>().spriteName = "btn_haoli_01";
                break;
        }
    }  

    void ClosePanel()
    {
        Close();
    }

    protected override void OnShow()
    {
        base.OnShow();
    }

    /// <summary>
    /// Instantiates a new panel on every call. The optional callback is wrapped so it always
    /// receives true, whatever isHide value the close passes.
    /// </summary>
    public static chongji Open(System.Action<bool> onclosed = null)
    {
        GameObject gob = Resources.Load("prefab2/other/chongji") as GameObject;
        GameObject pv = NGUITools.AddChild(GameApplication.instance.gameObject, gob);
        chongji pm = pv.GetComponent<chongji>();
        if (onclosed != null)
        {
            pm.onClosed = (isHide) =>
            {
                onclosed(true);
            };
        }
        pm.Show();
        return pm;
    }

    /// <summary>
    /// Set in Awake only when empty, so it keeps the first panel created.
    /// </summary>
    public static chongji instance;
    public void Delete()
    {
        Close(View.AnimatorType.None);
    }
}
