/*
 * Runs a battle loading screen in one of two layouts. getInstance loads the common prefab for
 * Normal or the guide prefab otherwise, attaches it under the application object and records the
 * type; Start then binds that layout's widgets through Init. A Guide screen plays a fire particle
 * camera and leaves isEnd false until EndLoading, from the skip button or a text tween, sets it a
 * second later. Normal and Pvp screens show a random tip card and set isEnd at once. Callers push
 * progress through progressValue and poll ready.
 */
using System;
using System.Collections;
using UnityEngine;
using SimpleJson;
using System.Collections.Generic;

public class BattleLoading : View
{
    public enum Type
    {
        Normal,
        Guide,
        Pvp
    };

    /// <summary>
    /// Points at the most recently awakened screen, so other code reaches the live loading screen
    /// without holding a reference.
    /// </summary>
    public static BattleLoading instance;

    /// <summary>
    /// Stays Normal until getInstance assigns it, which happens after Awake but before Start; Init
    /// and Start both branch on it.
    /// </summary>
    private BattleLoading.Type type;

    Transform btnSkipIntro;

    UIButton btnSkip;

    /// <summary>
    /// Read by ready; it turns true at once in Start for Normal and Pvp, and only through DelayEnd
    /// for Guide.
    /// </summary>
    public bool isEnd = false;

    private UILabel lbText;
    private UIProgressBar progressBar;

    public GameObject fire;

    private bool mInited = false;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
        // Init waits for Start (or setText): getInstance sets type only after AddChild has woken
        // the object, so an Init here would look up the Normal widgets on a guide loading screen.
    }

    void Start()
    {
        Init();
        // The first tip swap comes after 3 seconds and then one every 5 seconds. Each goes through
        // setText, which changes text only on the Normal layout, where lbText is found.
        InvokeRepeating("SetRandomTips", 3, 5f);
        if (type == Type.Guide)
        {
            fire = Instantiate(Resources.Load<GameObject>("prefab2/guide/FireCamera")) as GameObject;
            fire.SetActive(true);
            isEnd = false;
        }else
        {
            LoadTips();
            isEnd = true;
        }
        
    }

    public void SetSkipEnable(bool is_enable)
    {
        btnSkipIntro.gameObject.SetActive(is_enable);
    }

    /// <summary>
    /// Maps 0..1 onto 0.08..0.92 so the bar never looks empty or full: 0.5 gives 0.08 + 0.84 × 0.5
    /// = 0.5, and 1 gives 0.92. The this != null test uses Unity's destroyed-object comparison, so
    /// late progress reports after teardown do nothing.
    /// </summary>
    public float progressValue
    {
        set
        {
            if (this != null && progressBar != null)
            {
                // Only an exact 1 on a Guide screen hides the bar; ready needs the bar hidden, so
                // a guide load must report exactly 1 before it can finish.
                if (value == 1 && type == Type.Guide)
                {
                    progressBar.gameObject.SetActive(false);
                }
                progressBar.value = Mathf.Lerp(0.08f, 0.92f, value);
            }
        }
    }

    public bool ready
    {
        get
        {
            // For example, a Guide screen becomes ready once progressValue = 1 has hidden the bar
            // and DelayEnd has set isEnd.
            return isEnd && !progressBar.gameObject.activeSelf;
        }
    }

    public void OnTextTweenFinished()
    {
        EndLoading();
    }
    
    private void LoadTips()
    {
        // With no config the tip card stays hidden, since only the picture callback activates
        // "tips".
        JsonObject tips_list = Util.loadJson<JsonObject>("config/fbload_tips");
        if (tips_list == null) return;
        List<object> Json1 = (List<object>)tips_list["FBtips"];
        // Random.Range with int arguments excludes the upper bound, so num is a valid index.
        int num = UnityEngine.Random.Range(0, Json1.Count);  //从js里随机取出一个提示
        object Json2 = Json1[num];
        ShowLoadTips(Json2);
    }

    private  void ShowLoadTips(object obj)
    {
        JsonObject json = (JsonObject)obj;
        this.Find<UILabel>("tips/country/name").text = json["name"].ToString();
        if (json.ContainsKey("country"))
        {
            this.Find<UISprite>("tips/country").spriteName = CountryName(Convert.ToInt32(json["country"]));
        }
        this.Find<UILabel>("tips/wuli").text = json["wuli"].ToString();
        this.Find<UILabel>("tips/zhili").text = json["zhili"].ToString();
        this.Find<UILabel>("tips/tipo").text = json["tipo"].ToString();
        this.Find<UILabel>("Container/bg/text").text = json["tips"].ToString();
        // The download finishes later; the callback checks this == null because the screen may
        // have been destroyed meanwhile.
        NetworkResourceLoader.Instance.GetResource(json["pic"].ToString(), delegate(Texture2D texture)
        {
            //值加载需要时间
            if (this == null) return;

            this.Find<UITexture>("Container/pic").mainTexture = texture;

            // The picture fades from 0 to 1 over 0.3 s, and the tips block is shown only once the
            // picture has arrived.
            TweenAlpha ta = Find("Container/pic").gameObject.AddComponent<TweenAlpha>();
            ta.from = 0;
            ta.to = 1;
            ta.duration = 0.3f;
            ta.Play();        
            Find("tips").gameObject.SetActive(true);
        }, true);
    }

    /// <summary>
    /// The mInited flag makes this idempotent; Start and setText may both call it, but only after
    /// type is set.
    /// </summary>
    void Init()
    {
        if (mInited) return;

        if (type == Type.Normal)
        {
            lbText = FindLabel("Container/text", null);
            progressBar = this.Find<UIProgressBar>("Container/progress");
            
        }
        else
        {
            progressBar = this.Find<UIProgressBar>("progress");
            btnSkipIntro = Find("btnSkipIntro");
            btnSkip = btnSkipIntro.GetComponent<UIButton>();
            // The skip button ends the loading through the same path as OnTextTweenFinished.
            EventDelegate.Add(btnSkip.onClick, EndLoading);
        }
        

        mInited = true;
    }

    /// <summary>
    /// Looping is switched off on every child particle system so the effects die out instead of
    /// ending abruptly; DelayEnd(1) then sets isEnd.
    /// </summary>
    void EndLoading()
    {
        btnSkip.gameObject.SetActive(false);
        this.Find<TweenPosition>("TextPanel/Label").enabled = false;

        if (fire != null)
        {
            ParticleSystem[] systems = fire.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem item in systems)
            {
                item.loop = false;
            }
        }

        StartCoroutine(DelayEnd(1));
    }

    IEnumerator DelayEnd(float wait_time)
    {
        yield return new WaitForSeconds(wait_time);
        if (fire != null)
        {
            // The one-second destroy delay lets the remaining particles play out; isEnd is set
            // whether or not fire exists.
            Destroy(fire, 1f);
        }
        isEnd = true;
    }

    public void setText(string text)
    {
        Init();

        if (lbText != null)
        {
            lbText.text = text;
        }      
    }

    /// <summary>
    /// Maps a country index from the tip json to a flag sprite; indices outside 0–3 yield
    /// string.Empty.
    /// </summary>
    public string CountryName(int index)
    {
        string name = string.Empty;
        switch (index)
        {
            case 0:
                name = "guo_wz_01";
                break;
            case 1:
                name = "guo_wz_04";
                break;
            case 2:
                name = "guo_wz_03";
                break;
            case 3:
                name = "guo_wz_02";
                break;
        }
        return name;
    }

    protected override void OnShow()
    {
        base.OnShow();
        if (type == Type.Guide && fire != null)
        {
            fire.SetActive(true);
        }
    }

    /// <summary>
    /// Hides the fire camera when the view closes; OnShow turns it back on only for Guide screens.
    /// </summary>
    protected override void OnClose(bool isHide)
    {
        base.OnClose(isHide);

        if (fire != null)
        {
            fire.SetActive(false);
        }
    }

    public static BattleLoading getInstance(Type type)
    {
        GameObject prefab = null;
        if (type == Type.Normal)
        {
            prefab = Resources.Load<GameObject>("prefab2/common/BattleLoadingPanel");
        } else
        {
            // Pvp also uses the guide prefab and its widget paths, but Start treats it like
            // Normal.
            prefab = Resources.Load<GameObject>("prefab2/guide/BattleIntroLading");
        }
        GameObject go = NGUITools.AddChild(GameApplication.instance.gameObject, prefab);
        BattleLoading load = go.GetComponent<BattleLoading>();
        // Assigned after AddChild, so Awake has already run and Start has not; this ordering is
        // why Init waits for Start.
        load.type = type;
        return load;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    // Tips每次切换（暂定5秒）
    private void SetRandomTips()
    {
        setText(RandTips.getRandTips());
    }
}
