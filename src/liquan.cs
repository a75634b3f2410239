/*
 * Builds the panel from a prefab, attaches it under the application object, wires its close
 * button, then shows it. Open wraps the caller's callback as onClosed.
 */
using UnityEngine;

public class liquan : View
{
    /// <summary>
    /// Keeps Init from adding the close handler twice.
    /// </summary>
    private bool mInited = false;
    public static liquan instance;

    void Start()
    {
        Init();
        missionCheck();

    }

    void Awake()
    {
        if (instance == null)
        {
            // Later panels leave an already stored instance unchanged.
            instance = this;
        }
    }

    //初始化UI界面
    private void Init()
    {
        if (mInited)
            return;

        EventDelegate.Add(this.Find<UIButton>("Container/titleBg/closeBtn").onClick, ClosePanel);
        mInited = true;
    }

    private void missionCheck()
    {

    }

    private void ClosePanel()
    {
        Close();
    }

    protected override void OnShow()
    {
        base.OnShow();
    }

    public static liquan Open(System.Action<bool> onclosed = null)
    {
        Object obj = Resources.Load("prefab2/other/liquan");
        var asGo = obj as GameObject;
        var go = NGUITools.AddChild(GameApplication.instance.gameObject, asGo);
        var view = go.GetComponent<liquan>();
        if (onclosed != null)
        {
            // Ignores isHide and always passes true to the caller.
            view.onClosed = (isHide) =>
            {
                onclosed(true);
            };
        }
        view.Show();
        return view;
    }

    public void Delete()
    {
        // Closes with no animation, unlike ClosePanel's default Close.
        Close(View.AnimatorType.None);
    }
}
