/*
 * Runs a story dialogue box: it finds its picture, text, optional name and mask widgets by child
 * path in Awake, then offers setters that fill them and move them between fixed layouts. Clicks on
 * the mask or on the root object, when they carry a collider, go to the onclick callback. A skip
 * button found in Start sets skiped, and BeforeShow clears it again. IsShowMask and skipUseable
 * store their value at any time but only touch scene objects after Start, which applies the stored
 * values itself. createDialog makes an inactive instance under a parent.
 */
using UnityEngine;

public class StoryDialog : View
{
    public UITexture pic;
    public UILabel text;
    public UILabel name;
    public UISprite mask;
    public System.Action onclick;

    public string pic_path = "dialogBg/pic";
    public string text_path =  "dialogBg/text";
    public string name_path = "";
    public string mask_path = "mask";
    public string skip_path = "BtnPanel/SkipBg";

    bool mStarted = false;
    GameObject mGoSkip;

    public bool skiped
    {
        get;
        set;
    }

    bool mShowMask = false;
    public bool IsShowMask
    {
        get
        {
            return mShowMask;
        }
        set {
            mShowMask = value;
            if(mStarted) mask.gameObject.SetActive(value);
        }
    }

    bool mSkipUseable = true;
    public bool skipUseable {
        get {
            return mSkipUseable;
        }
        set {
            if (mSkipUseable != value) {
                mSkipUseable = value;
                if (mStarted) SetSkipUseable();
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        pic = Find<UITexture>(pic_path);
        text = FindLabel(text_path);
        mask = Find<UISprite>(mask_path);
        if(!string.IsNullOrEmpty(name_path)) name = FindLabel(name_path);

        if (mask.collider != null)
        {
            // The mask's onClick is assigned, which replaces any handler already on it, while the
            // root's handler below is appended.
            UIEventListener.Get(mask.gameObject).onClick = clickHandler;
        }
        if (gameObject.collider != null) {
            UIEventListener.Get(gameObject).onClick += clickHandler;
        }
    }


    void Start() {
        // From this point the IsShowMask and skipUseable setters act on the scene at once instead
        // of waiting for the lines below.
        mStarted = true;
        base.Start();

        if (!string.IsNullOrEmpty(skip_path)) {
            // FindChild gives null for a path that does not exist, so a prefab without the skip
            // button simply has none.
            var skipObj = cacheTran.FindChild(skip_path);
            if (skipObj != null) {
                mGoSkip = skipObj.gameObject;
                UIEventListener.Get(mGoSkip).onClick += SkipClickHandler;
                SetSkipUseable();
            }
        }

        mask.gameObject.SetActive(mShowMask);
    }
    
    void SetSkipUseable() {
        if (mGoSkip != null) {
            mGoSkip.SetActive(mSkipUseable);
        }
    }

    void SkipClickHandler(GameObject go) {
        skiped = true;
    }

    protected override void BeforeShow()
    {
        base.BeforeShow();
        // Cleared on every showing, so a skip pressed during an earlier showing does not carry
        // over.
        skiped = false;
    }

    void clickHandler(GameObject go)
    {
        if (onclick != null)
        {
            onclick();
        }
    }

    public void setPic(Texture2D tex)
    {
        pic.mainTexture = tex;
        pic.MakePixelPerfect();
        // The fixed size overrides the one MakePixelPerfect took from the texture, so every
        // picture is drawn 400 by 400.
        pic.width = 400;
        pic.height = 400;

        pic.enabled = true;
        pic.gameObject.SetActive(true);
        if (null == tex)
        {
            //名字和文本向左移
            text.width = 606;
            // In both layouts x plus width comes to 304 (-302 + 606 and -63 + 367), so only the
            // text's left side moves.
            text.transform.localPosition = new Vector3(-302f, 79f, 0f);
        }
        else
        {
            //名字文本向右移
            text.width = 367;
            text.transform.localPosition = new Vector3(-63f, 79f, 0f);
        }
    }

    public void setText(string str)
    {
        text.text = str;
    }

    public void setTextPositionAndSize(Vector3 vec3, int w, int h)
    {
        text.transform.localPosition = vec3;
        text.width = w;
        text.height = h;
    }

    public void setName(string str = "")
    {
        // name stays null while name_path is empty, which is its default, and then this call does
        // nothing.
        if (name == null )
            return;

        name.text = str;
    }

    public void setRight()
    {
        // setRight puts the text at x = -300 and the picture at x = -40; setLeft swaps them to -63
        // and -380 and mirrors this sprite between -295 and 295. Neither one changes the text
        // width set by setPic or setTextPositionAndSize.
        GameObject dialogLBT = ((GameObject)Find("dialogBg/Sprite").gameObject);

        text.transform.localPosition = new Vector3(-300f, 80f, 0f);
        pic.transform.localPosition = new Vector3(-40f, -150f, 0f);
        dialogLBT.transform.localPosition = new Vector3(-295f, -84f, 0f);
    }

    public void setLeft()
    {
        GameObject dialogLBT = ((GameObject)Find("dialogBg/Sprite").gameObject);

        text.transform.localPosition = new Vector3(-63f, 80f, 0f);
        pic.transform.localPosition = new Vector3(-380f, -150f, 0f);
        dialogLBT.transform.localPosition = new Vector3(295f, -84f, 0f);
    }

    public static StoryDialog createDialog(GameObject prefab = null , GameObject parent = null)
    {
        // A null or destroyed GameObject counts as false here, so either argument falls back to
        // its default.
        parent = parent ? parent : GameApplication.instance.gameObject;
        prefab = prefab ? prefab : Resources.Load("prefab2/ui/dialog/StoryDialog") as GameObject;
        GameObject go = NGUITools.AddChild(parent, prefab);
        // The instance is deactivated before the component is added, so a StoryDialog that is
        // added here does not run Awake until the object is activated.
        go.SetActive(false);
        return NGUITools.AddMissingComponent<StoryDialog>(go);
    }
}
