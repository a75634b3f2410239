/*
 * Rules panel that shows a picture fetched from the path in ServerCfg, with a loading indicator
 * until the image arrives. It also has a small claim-rules box that can close everything and open
 * the activity panel.
 */
using System.ComponentModel;
using SimpleJson;
using UnityEngine;

public class RankShuoming : View
{
    GameObject loading;
    UITexture texture;
	// Use this for initialization
	void Start ()
	{
	    loading = Find("loading").gameObject;
	    texture = this.Find<UITexture>("Container/back_title/View/Texture");
        EventDelegate.Add(this.Find<UIButton>("Container/back_title/CloseBtn").onClick, ClosePanel);
        SendNetShuoming();
	}
    void SendNetShuoming()
    {
        loading.SetActive(true);
        // With no picture configured, the loading indicator stays visible and nothing is
        // requested.
        if (string.IsNullOrEmpty(ServerCfg.Instance.pvprankPic))
        {
            return;
        }
        string path = ServerCfg.Instance.pvprankPic;
        NetworkResourceLoader.Instance.GetResource(path, (Texture2D tex) =>
        {
            // The check skips updating a panel that was destroyed during the download; a null
            // texture leaves the loading indicator on.
            if (this != null && tex != null)
            {
                loading.SetActive(false);
                texture.mainTexture = tex;
                // The widget size is set to the texture's size in pixels.
                texture.width = tex.width;
                texture.height = tex.height;
                loading.SetActive(false);
            }
        });



    }


// 临时的 领取规则
 public void OpenlqTip()
 {
     Find("Container/lq_Kuang").gameObject.SetActive(true);
 }
 public void CloselqTip()
 {
    Find("Container/lq_Kuang").gameObject.SetActive(false);
 }
 public void ChangeToLiquan()
 {
     Find("Container/lq_Kuang").gameObject.SetActive(false);
     this.Close(View.AnimatorType.None, null, true, 0.2f, 0f);
     PopupView.CloseAll();
     JingCaiHuoDong.tableId = 2;
     JingCaiHuoDong.CreateHuoDongPanel();
 }

 void ClosePanel()
	{
        this.Close(View.AnimatorType.None, null, true, 0.2f, 0f);
	}

}
