/*
 * Base MonoBehaviour for a screen controller. InitController stores the application and source id,
 * then loads each prefab path from resources into a dictionary. CreateObject builds objects from
 * those prefabs through the application and tracks them in objects. A subclass calls OnInited once
 * when setup is done: it records the time since OnAwake, activates the tracked objects and fires
 * onInited. Disabling hides the tracked objects and destroying the component destroys them, along
 * with a lazily made panel that holds the loading and mask overlays.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class Controller : MonoBehaviour
{
    public delegate void OnInitedDelegate();

    public GameApplication app;
    public OnInitedDelegate onInited;    //初始化完成
    public ControllerId from;
    public ControllerId to = ControllerId.None;

    /// <summary>
    /// Every object here is activated by OnInited, hidden by OnDisable and destroyed by OnDestroy,
    /// so only objects this controller owns belong in it.
    /// </summary>
    protected List<GameObject> objects = new List<GameObject>();
    protected Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

    private UIPanel mPanel;
    private GameObject mLoading;
    private GameObject mMask;
    protected bool m_inited = false;

    private PopupViewManager mPopupViewManager;
    private float awake_time = 0;
    public float initTimeUsed = 0;

    public void AttachObject(GameObject go)
    {
        objects.Add(go);
    }

    public Coroutine Reload()
    {
        // Asks the application to switch to this controller's own cid again, returning the
        // coroutine so callers can yield on it.
        return this.app.SetController(this.cid, false, true);
    }

    /// <summary>
    /// The base returns None; subclasses override it to identify themselves, which Reload relies
    /// on.
    /// </summary>
    public virtual ControllerId cid
    {
        get { return ControllerId.None; }
    }

    public virtual string bgm
    {
        get { return null; }
    }

    private UIPanel panel
    {
        get
        {
            if (mPanel == null)
            {
                // Created on first access with the next unused depth, so it sorts after panels
                // already in use; tracking it lets OnDestroy remove it with its loading and mask
                // children.
                mPanel = NGUITools.AddChild<UIPanel>(app.gameObject);
                mPanel.depth = UIPanel.nextUnusedDepth;
                objects.Add(mPanel.gameObject);
            }
            return mPanel;
        }
    }

    public GameObject loading
    {
        get
        {
            if (mLoading == null)
            {
                GameObject go = NGUITools.AddChild(panel.gameObject, Resources.Load<GameObject>("prefab2/common/Loading"));
                go.GetComponent<UIWidget>().SetAnchor(panel.gameObject);
                mLoading = go;
            }
            return mLoading;
        }
    }

    /// <summary>
    /// Paths preloaded by InitController; each must be unique, since Dictionary.Add throws on a
    /// duplicate key.
    /// </summary>
    protected virtual string[] resources
    {
        get { return new string[] { }; }
    }

    public virtual IEnumerator InitController(GameApplication pApp, ControllerId fromId)
    {
        from = fromId;
        app = pApp;

        GameObject prefab = null;
        ResourceRequest resReq = null;
        foreach (string path in resources)
        {
            resReq = Resources.LoadAsync<GameObject>(path);
            // Loads run one after another; a path that loads nothing stores null, which
            // CreateObject then reports.
            yield return resReq;
            prefabs.Add(path, resReq.asset as GameObject);
        }
        prefab = null;
        resReq = null;
        yield return null;

    }

    public T CreateObject<T>(string name) where T : MonoBehaviour
    {
        // A name not listed in resources throws KeyNotFoundException here; the check below covers
        // a path that loaded as null.
        GameObject go = prefabs[name];
        if (go == null) throw new System.NullReferenceException(string.Format("{0} prefab {1}",
          this.gameObject.name, name));
        T rtn = app.CreateObject<T>(go);
        if (rtn != null) objects.Add(rtn.gameObject);
        return rtn;
    }

    protected virtual void OnEnable()
    {

    }

    protected virtual void OnDisable()
    {
        objects.ForEach(delegate (GameObject go)
        {
            // Entries may already have been destroyed elsewhere, so nulls are skipped.
            if (go != null) go.SetActive(false);
        });
    }

    public GameObject mask
    {
        get
        {
            if (mMask == null)
            {
                mMask = NGUITools.AddChild(panel.gameObject, Resources.Load<GameObject>("prefab2/common/mask"));
                mMask.GetComponent<UIWidget>().SetAnchor(panel.transform);
            }
            return mMask;
        }
    }

    public PopupViewManager popupViewManager
    {
        get
        {
            return this.mPopupViewManager;
        }
    }

    protected virtual void Awake()
    {
        this.mPopupViewManager = new PopupViewManager(GameApplication.instance);
    }

    public void Open<T>(Intent intent = null) where T : PopupView
    {
        if (intent == null)
        {
            intent = new Intent();
        }
        this.mPopupViewManager.StartView<T>(intent);
    }

    public bool inited
    {
        get
        {
            return m_inited;
        }
    }

    protected void OnInited(bool setAllObjectActive = true)
    {
        // Guards against a second call, so the timing and the onInited callback run only once.
        if (m_inited) throw new System.Exception("OnInited 重复调用");
        m_inited = true;
        // Measured from OnAwake, which subclasses must call themselves; for example, awake at 2.0s
        // and init at 3.5s gives 1.5.
        initTimeUsed = Time.time - awake_time;
        if (setAllObjectActive)
            objects.ForEach(delegate (GameObject go)
            {
                go.SetActive(true);
            });
        if (onInited != null) onInited();

    }

    protected virtual void OnAwake()
    {
        awake_time = Time.time;
    }

    protected virtual bool autoPlayBgm
    {
        get { return true; }
    }

    protected virtual IEnumerator Start()
    {
        // Subclasses can turn off automatic music by overriding autoPlayBgm and still call PlayBgm
        // later.
        if (autoPlayBgm) PlayBgm();
        yield break;
    }

    public void PlayBgm()
    {
        // A null or empty bgm, the base default, plays nothing.
        if (!string.IsNullOrEmpty(bgm)) SoundManager.PlayBgm(bgm);

    }

    protected virtual void OnDestroy()
    {
        objects.ForEach(delegate (GameObject obj)
        {
            if (obj != null) Destroy(obj);
        });
        objects.Clear();
    }
}
