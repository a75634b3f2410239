/*
 * Shows a popup of VIP privileges and reward packs, one VIP level at a time. Start hides the
 * content and runs NetRequest, which fetches one entry per level from the server into two parallel
 * lists indexed by level, then shows the level held in cur_vip. displayVipProperty fills the
 * player's own VIP status and sets cur_vip, so it needs to run before the response arrives for the
 * first page to open at the player's level. The arrow buttons step selectedVipLevel through
 * displayTequan, which clamps it and sets the arrows, and then displayPrize fills the reward grid
 * for the same level.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using SimpleJson;

public class VipTequanDesc : PopupView
{
    //==================
    // 窗口视窗设置
    //==================

    UIButton btnLeft;
    UIButton btnRight;
    UILabel vipLabel;
    /// <summary>
    /// Level currently shown; only displayTequan writes it, after clamping, and displayPrize reads
    /// it after each arrow click.
    /// </summary>
    int selectedVipLevel;

    UIGrid grid;
    UILabel vipDesc;
    UIScrollView scrollView;
    /// <summary>
    /// Player's VIP level from displayVipProperty; it stays 0 if that is not called before the data
    /// arrives, which the clamp in displayTequan turns into level 1.
    /// </summary>
    int cur_vip;


    /// <summary>
    /// Note text per level, in the same order as tequanList, so index n holds VIP n.
    /// </summary>
    List<object> tequanText = new List<object>();
    List<VipTequanModel> tequanList = new List<VipTequanModel>();

    void Awake()
    {
        base.Awake();
        btnLeft = Find<UIButton>("Container/back_title/tqContainer/btnLeft");
        btnRight = Find<UIButton>("Container/back_title/tqContainer/btnRight");
        EventDelegate.Add(this.btnLeft.onClick, LeftBtnClicked);
        EventDelegate.Add(this.btnRight.onClick, RightBtnClicked);
        // Arrows stay disabled until the first displayTequan call decides which of them apply.
        this.btnLeft.isEnabled = false;
        this.btnRight.isEnabled = false;
        this.vipLabel = this.Find<UILabel>("Container/back_title/tqContainer/Value");
        this.scrollView = this.Find<UIScrollView>("Container/back_title/tqContainer/Scroll View");
        this.grid = this.Find<UIGrid>("Container/back_title/tqContainer/Scroll View/Grid");
        this.vipDesc = this.Find<UILabel>("Container/back_title/tqContainer/Scroll View/Grid/vipDesc");

    }



   



    void Start()
    {
        base.Start();
        // Content stays hidden until NetRequest has data to show.
        ActiveUI(false);
        StartCoroutine(NetRequest());
        
    }

    IEnumerator NetRequest()
    {
        var request = NetworkManager.instance.Request("player.playerHandler.vipNote", new JsonObject());
        // Polls once per frame until the server call finishes.
        while (!request.IsDone)
        {
            yield return null;
        }

        var response = request.Response;
        if (response.IsOk)
        {
            List<JsonObject> json_data_list = response.getList();

            json_data_list.ForEach((d) =>
            {
                var m = new VipTequanModel(d);
                tequanList.Add(m);
                tequanText.Add(m.note);
            });

            // displayPrize takes the raw cur_vip, so level 0 leaves the reward grid unfilled,
            // while displayTequan clamps the text to level 1.
            displayPrize(this.cur_vip);
            displayTequan (this.cur_vip);
            ActiveUI(true);
        }
        else 
        {
            // On failure the error is shown and PopupView.CloseAll is called.
            MessageBox.alert("VIP 特权数据获取失败。");
            PopupView.CloseAll();
        }
    }



    // 当vip数据还没有获得时将vip的信息暂时隐藏 
    void ActiveUI(bool bl)
    {
        // Toggles the player-status and privilege containers together.
        Transform vipContainer = cacheTran.FindChild("Container/back_title/vipContainer");
        Transform tqContainer = cacheTran.FindChild("Container/back_title/tqContainer");
        vipContainer.gameObject.SetActive(bl);
        tqContainer.gameObject.SetActive(bl);
    }

// Menu Left Arrow
         void LeftBtnClicked()
    {
        // displayTequan runs first because it clamps the new level into selectedVipLevel, which
        // displayPrize then reads; for example, at level 1 a left click asks for 0, is clamped
        // back to 1, and the prize stays on level 1.
        displayTequan(selectedVipLevel-1);
        displayPrize (selectedVipLevel);

    }

    //Menu Right Arrow
    void RightBtnClicked()
    {
        // Same order as the left arrow; at the last index the request is clamped back and the
        // right arrow disabled.
        displayTequan(selectedVipLevel + 1);
        displayPrize(selectedVipLevel);
    }



         void displayPrize(int vipLevel)
         {
             // Levels outside 1 to Count-1 are ignored, leaving the grid and title as they were.
             if (vipLevel >= 1 && vipLevel < tequanList.Count) {
                 PrizeGridScript prizedata = this.transform.FindChild("Container/Container/PrizeGrid").GetComponent<PrizeGridScript> ();
                 prizedata.data = tequanList [vipLevel].prize;
                 prizedata.UpdateContent ();
                 prizedata.ColorResert ();
                 this.transform.FindChild ("Container/bg/Label").GetComponent<UILabel> ().text = string.Format ("VIP{0}尊享礼包内容", vipLevel);
                 
             }
       
                
            
             
         }


    /// <summary>
    /// Clamps the requested level to the range 1 to tequanText.Count-1, disabling the arrow at each
    /// end, then shows that level's note.
    /// </summary>
    void displayTequan(int vipLevel)
    {

        btnLeft.isEnabled = true;
        btnRight.isEnabled = true;
        if (vipLevel <= 1)
        {
            vipLevel = 1;
            btnLeft.isEnabled = false;
        }

        // Example: with 16 entries, a request for 16 becomes 15 and the right arrow is disabled.
        // The lower clamp runs first, so with two or fewer entries this upper clamp decides.
        if (vipLevel >= tequanText.Count-1)
        {
            vipLevel = tequanText.Count-1;
            btnRight.isEnabled = false;

    
        }

        this.selectedVipLevel = vipLevel;
        this.vipLabel.text = "VIP " + this.selectedVipLevel;
        String tqs = Util.GetString(tequanText[this.selectedVipLevel]);
        this.vipDesc.text =tqs ;
        // Flags the grid to relayout on its next update and resets the scroll view to its start
        // for the new text.
        this.grid.repositionNow = true;
        this.scrollView.ResetPosition();
    }

    /// <summary>
    /// Fills the player's own VIP panel from a server object with cur_gem, cur_vip, is_max and
    /// max_gem, each converted to int.
    /// </summary>
    public void displayVipProperty(JsonObject vipData)
    {
        int cur_gem = System.Convert.ToInt32(vipData["cur_gem"]);
        int cur_vip = System.Convert.ToInt32(vipData["cur_vip"]);
        int is_max = System.Convert.ToInt32(vipData["is_max"]);
        int max_gem = System.Convert.ToInt32(vipData["max_gem"]);

        this.cur_vip = cur_vip;
        GameObject vipContainer = this.Find("Container/back_title/vipContainer").gameObject;
        Find<UILabel>("vipLevel/Value",vipContainer.transform).text = "VIP " + cur_vip;
        // Below the top level it shows the gems still needed and the progress; for example,
        // cur_gem 300 and max_gem 500 show 200 remaining, "300 / 500" and a bar at 0.6, with the
        // icon of level cur_vip+1.
        if (is_max <= 0)
        {
            Find("tip", vipContainer.transform).gameObject.SetActive(true);
            Find("tipMax", vipContainer.transform).gameObject.SetActive(false);
            Find<UILabel>("tip/numValue",vipContainer.transform).text = System.Convert.ToString(max_gem - cur_gem);
            Find<UISprite>("tip/vipLevel", vipContainer.transform).spriteName = "icon_vip_" + (cur_vip + 1);
            Find<UILabel>("exp/expBg/value", vipContainer.transform).text = cur_gem + " / " + max_gem;
            // Divides as doubles so the ratio is not cut to 0 by integer division.
            Find<UIProgressBar>("exp/expBg/exp", vipContainer.transform).value = (float)((System.Convert.ToDouble(cur_gem) / System.Convert.ToDouble(max_gem)));   
        }
        else
        {
            // At the top level the next-level tip is swapped for tipMax and the bar is shown full.
            Find("tip", vipContainer.transform).gameObject.SetActive(false);
            Find("tipMax", vipContainer.transform).gameObject.SetActive(true);
            Find<UIProgressBar>("exp/expBg/exp", vipContainer.transform).value = 1;
            Find<UILabel>("exp/expBg/value", vipContainer.transform).text = max_gem + " / " + max_gem;
        }


    }

    // 充值
    public void ChanToShop()
    {
        // Closes this popup, sets the shop's default tab to 2 and switches to the shop controller.
        this.Close(View.AnimatorType.None, null, true, 0.2f, 0);
        Shop_Jiuguan.defaultTab = 2;
        GameApplication.instance.SetController(ControllerId.Shop, false, true);

    }
}
