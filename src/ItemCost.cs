/*
 * Shows a task requirement item: it loads the item's picture from Resources by the name in ipic
 * and shows a loading object until the texture arrives.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
//任务需求物
public class ItemCost : View
{
    public string ipic;
	public UITexture texture;
    public GameObject iload;
	void Start ()
    {
        texture = Find<UITexture>("back/pic");
        iload = Find("back/loading").gameObject;
        StartCoroutine("loadPic");
	}
   IEnumerator loadPic()
   {
       iload.SetActive(true);
       if (!string.IsNullOrEmpty(ipic))
       {
           // This drops a four-character extension, e.g. "icon/a.png" becomes "icon/a", because
           // Resources paths have none. An ipic shorter than four characters throws here.
           string picDz = ipic.Substring(0, ipic.Length - 4);
           ResourceRequest req = Resources.LoadAsync<Texture2D>(picDz);
           yield return req;
           // this != null checks that the view was not destroyed during the load.
           if (this != null && req!=null)
           {
               texture.mainTexture = (Texture2D)req.asset;

               iload.SetActive(false);
               texture.gameObject.SetActive(true);
           }
       }
   } 


}
