/*
 * Shows one image downloaded from a URL in a view with a loading indicator. Create instantiates
 * the prefab under the application root and sets picUrl. Unity then runs Start, which makes a
 * click on the mask close the view and starts the LoadPic coroutine. The downloaded NetworkTexture
 * is kept in a field so that OnDestroy can release it.
 */
using System;
using System.Collections;
using UnityEngine;

public class ImageViewer : View
{
    private UISprite mask;
    private UISprite loading;
    private UITexture texture;
    private bool loaded = false;
    private NetworkTexture networkTexture = null;
    /// <summary>
    /// Must be set before Start runs, because LoadPic reads it when the coroutine begins; Create
    /// sets it right after adding the component.
    /// </summary>
    public String picUrl = string.Empty;
    public ImageViewer()
    {
    }

	void Start()
    {
        mask = Find<UISprite>("mask");
        loading = Find<UISprite>("loading");
        texture = Find<UITexture>("Texture");

        UIEventListener.Get(mask.gameObject).onClick = OnClick;

        StartCoroutine(LoadPic());
	}

    private void OnClick(GameObject go)
    {
        base.Close(View.AnimatorType.None, null, true, 0.2f, 0);
    }

    protected override void OnShow()
    {
        base.OnShow();
    }

    IEnumerator LoadPic()
    {
        LoadingDisplay(true);

        networkTexture = new NetworkTexture(picUrl);
        // Waits for the download to finish before checking the result; when no texture arrives,
        // the UITexture is left untouched and only the spinner is hidden.
        yield return StartCoroutine(networkTexture.Execture());

        if (networkTexture.texture != null)
        {
            texture.mainTexture = networkTexture.texture;
            texture.MakePixelPerfect();
            texture.gameObject.SetActive(true);
        }

        LoadingDisplay(false);
    }

    private void LoadingDisplay(bool isDisplay)
    {
        loading.gameObject.SetActive(isDisplay);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (texture != null && texture.mainTexture != null)
        {
            texture.mainTexture = null;
            texture = null;
        }

        if (networkTexture != null)
        {
            networkTexture.Dispose();
            networkTexture = null;
        }
    }

    public static ImageViewer Create(String picUrl)
    {
        var childPrefab = Resources.Load<GameObject>("prefab2/common/ImageViewer");

        GameObject parent = GameApplication.instance.gameObject;
        var newChild = NGUITools.AddChild(parent, childPrefab);

        var item = NGUITools.AddMissingComponent<ImageViewer>(newChild);
        item.picUrl = picUrl;
        return item;
    }
}
