/*
 * Shows one ad picture: Start turns on a loading indicator, downloads picUrl through
 * NetworkTexture in a coroutine, then shows the texture at its pixel size and hides the indicator.
 */
using UnityEngine;
using System.Collections;

public class AdpopItem : View
{
	public string picUrl;
	
	private UITexture mTexture;
	private GameObject loading;
	private NetworkTexture nt;
	
	// Use this for initialization
	void Start ()
	{
		loading = Find("loading").gameObject;
		mTexture = Find<UITexture>("pic");
		StartCoroutine(LoadPic());
	}
	
	IEnumerator LoadPic() 
	{
		loading.SetActive(true);
		mTexture.cachedGameObject.SetActive(false);
		nt = new NetworkTexture(picUrl);
		yield return StartCoroutine(nt.Execture());
		mTexture.mainTexture = nt.texture;
		mTexture.MakePixelPerfect();
		mTexture.cachedGameObject.SetActive(true);
		loading.SetActive(false);
	}
}
