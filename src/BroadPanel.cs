/*
 * Popup that shows the home notice. Start caches the widgets, shows a loading indicator and calls
 * ShowInfo, which starts two independent async loads. The first fetches the notice text and a
 * picture URL; LoadPic then downloads that image into notepic and sets bload. The second fetches a
 * fixed artwork texture and calls OnMoveFinished when it arrives. OnMoveFinished replays the
 * sprite tweens only once bload is set and stops after three replays.
 */
using System.Collections;

public class BroadPanel : PopupView {

    private UIScrollView view;

    private UILabel title;
    private UILabel note;
    private UITexture notepic;
    private UnityEngine.GameObject loading;

    /// <summary>
    /// Number of tween replays so far; OnMoveFinished stops replaying once this reaches three.
    /// </summary>
    private int moveLength;

    private NetworkTexture nt;

    /// <summary>
    /// Set once the notice picture has loaded; before that, OnMoveFinished does nothing.
    /// </summary>
    private bool bload = false;
    
    void Start()
    {
        base.Start();
        title = this.Find<UILabel>("Container/back/view/item/titleleft/name");
        note = this.Find<UILabel>("Container/back/view/item/titleleft/note");
        notepic = this.Find<UITexture>("Container/back/view/notePic");
        loading = Find("Container/back/load").gameObject;
        loading.SetActive(true);
        ShowInfo();



        view = this.Find<UIScrollView>("Container/back/view");
        view.ResetPosition();
    }


    void ShowInfo()
    {
        NetworkManager.request("player.msgHandler.getHomeNotify", (PomeloResponse cb) =>
        {
            // The reply can arrive after the panel is destroyed or disabled, in which case it is
            // ignored.
            if (this == null || !enabled)
            {
                return;
            }

            if (cb.isOk())
            {
                var info = cb.getData();

                title.text = info["title"].ToString();
                note.text = info["content"].ToString();
                string url = info["pic"].ToString();
                StartCoroutine(LoadPic(url));
            }
        });


        NetworkResourceLoader.Instance.GetResource("png/9999_0.png", (t) =>
        {
            if (this == null || !enabled)
            {
                return;
            }
            if (t != null)
            {

                Find("Container/back/pic").gameObject.SetActive(true);
            }
            // The texture is assigned even when null; the picture object is only activated for a
            // non-null one.
            this.Find<UITexture>("Container/back/pic").mainTexture = t;
            // If this arrives before the notice picture, bload is still false and no animation
            // plays.
            OnMoveFinished();
        }, true);
    }

    private IEnumerator LoadPic(string url)
    {
        nt = new NetworkTexture(url);
        yield return StartCoroutine(nt.Execture());
        loading.SetActive(false);
        notepic.mainTexture = nt.texture;
        // The widget is sized to the downloaded texture's pixel dimensions.
        notepic.width = nt.texture.width;
        notepic.height = nt.texture.height;
        bload = true;

    }


    void OnDestroy()
    {
        base.OnDestroy();
        if (nt != null)
        {
            nt.Dispose();
            nt = null;
        }
    }



    public void OnMoveFinished()
    {//美术图移动完毕后执行
        if (!bload)
        {
            return;
        }
        // The sprite is deactivated first and reactivated only when the tweens replay, so after
        // the third replay any further call leaves it hidden.
        UnityEngine.Transform pic = transform.FindChild("Container/back/Sprite/Sprite");
        pic.gameObject.SetActive(false);
        TweenScale t = pic.GetComponent<TweenScale>();
        TweenPosition te = pic.GetComponent<TweenPosition>();
        TweenAlpha ta = pic.GetComponent<TweenAlpha>();
        if (moveLength < 3)
        {
            t.ResetToBeginning();
            t.PlayForward();
            te.ResetToBeginning();
            te.PlayForward();
            ta.ResetToBeginning();
            ta.PlayForward();
            pic.gameObject.SetActive(true);
            moveLength++;
        }

    }
}
