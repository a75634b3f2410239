/*
 * Shows a recruit popup for one recruit type, chosen by general_type ("N", "R" or "S"), with a
 * strip of general portraits scrolling past and buttons to recruit. Start looks up the controls,
 * waits for LoadCfgData to fill generals from the server, then starts LoadTextures in the
 * background and calls ShowInfo, which sets the buttons, costs and currency for the type from
 * info. LoadTextures downloads one large picture per general and builds a face frame for each.
 * Only then does LateUpdate scroll the strip, recycling frames that leave on the left to its right
 * end. Button clicks check the currency or free flag and hand the recruit to Shop_Jiuguan.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using SimpleJson;

public class Zhaomu_tk : PopupView
{
	//===================
	//窗体位置
	//===================
	private const float speed = -100f;

  
    //==================
    // 显示内容控件
    //==================
    private UILabel title;
    private UITexture pic;
    private UISprite tips;
    private UILabel tipsLabel;
 
	
    private UIButton oneBtn, TenBtn, NormalBtn, SearchBtn;                 // 按钮
	private UILabel oneCost,tenCost,normalCost;       // 按钮上显示的文本
	private UILabel hasGetLabel;
	private UISprite hasGetSprite;				//现拥 礼金 红豆


	/// <summary>
	/// Set by LoadTextures once every frame exists; LateUpdate does nothing until then.
	/// </summary>
	bool move_enable = false;
	/// <summary>
	/// Distance between frames; Start replaces this default with the grid's cellWidth.
	/// </summary>
	float pic_width = 600;
	Transform tran_grid;
	UIPanel slider_panel;
	UIGrid slider_grid;
  
    //==================
    // 一些变量
    //==================

    public EnlistInfo info = null;

    /// <summary>
    /// Recruit type; it is also sent to the server with a Png suffix and passed on to the search
    /// panel.
    /// </summary>
    public string general_type = "N";

	Vector3 slider_center;		//滚动条中心
	/// <summary>
	/// Starts at the last frame after layout, and each MovePic advances it one cell.
	/// </summary>
	Vector3 last_pic_pos;		//最右侧的图
	Vector3 grid_pos;			//Grid坐标

	/// <summary>
	/// Loaded asynchronously in LoadTextures before any frame is added.
	/// </summary>
	GameObject prefab_face_frame;

    /// <summary>
    /// Gives the base PopupView the close button's path in this layout.
    /// </summary>
    protected override string btn_close_path
    {
		get{ return "Container/titleBg/closeBtn";}
    }

	/// <summary>
	/// A coroutine, so the config request can finish before ShowInfo runs; info must already be
	/// assigned, since ShowInfo reads it without a null check.
	/// </summary>
	IEnumerator Start () {
		base.Start ();

		//=====斜向切图====
		Transform tran_slide = cacheTran.FindChild ("Container/SliderPanel");

		slider_panel = tran_slide.GetComponent<UIPanel> ();
		tran_grid = tran_slide.FindChild ("Grid");
		slider_grid = tran_grid.GetComponent<UIGrid> ();
		// Frames are spaced by the grid's cell width, which MovePic also uses.
		pic_width = slider_grid.cellWidth;
		// World position of the panel, used in LateUpdate to tell which side of it a frame is on.
		slider_center = tran_slide.position;
		grid_pos = tran_grid.localPosition;

		title = Find<UILabel> ("Container/title");
		Transform tran = Find ("Container/Container");
		pic = Find<UITexture> ("faceFrame/Texture", tran);
		tips = Find<UISprite> ("pinjie/pinjie", tran);
		tipsLabel = Find<UILabel> ("zise_count", tran);
		oneBtn = Find<UIButton> ("zm1", tran);
		TenBtn = Find<UIButton> ("zm10", tran);
		NormalBtn = Find<UIButton> ("normalBtn", tran);
		SearchBtn = Find<UIButton> ("SearchBtn", tran);
		oneCost = Find<UILabel> ("zm1/price/value", tran);
		tenCost = Find<UILabel> ("zm10/price/value", tran);
		normalCost = Find<UILabel> ("normalBtn/price/value", tran);
		// The three recruit buttons share one handler that tells them apart by object name.
		UIEventListener.Get (NormalBtn.gameObject).onClick = BtnOnClick;
		UIEventListener.Get (oneBtn.gameObject).onClick = BtnOnClick;
		UIEventListener.Get (TenBtn.gameObject).onClick = BtnOnClick;
		UIEventListener.Get (SearchBtn.gameObject).onClick = (go) => OpenSearchPanel ();
        hasGetLabel = Find<UILabel>("Container/box/myMoney/moneyicon/value");
		hasGetSprite = Find<UISprite> ("Container/box/myMoney/moneyicon");

		// Waits for the preview list; LoadTextures then runs on without blocking ShowInfo.
		yield return StartCoroutine (LoadCfgData ());
		StartCoroutine (LoadTextures ());
		ShowInfo ();
	}

	IEnumerator LoadCfgData(){
		// Asks for the preview list with a type built from general_type; for example, "S" becomes
		// "SPng".
		var request = NetworkManager.instance.Request ("player.generalHandler.enlistPreview", new SimpleJson.JsonObject {
			{"type",general_type + "Png"}
		});
		while (!request.IsDone) {
			yield return null;
		}
		var response = request.Response;
		// On failure generals stays empty and nothing is reported.
		if (!response.IsOk) {
			yield break;
		}
		// Each entry becomes one BaseGeneralModel, in server order.
		response.getList ().ForEach ((d) => {
			generals.Add (new BaseGeneralModel (d));
		});
	}

	/// <summary>
	/// Downloads are keyed by general gid, so a gid repeated in the list is fetched once; OnDestroy
	/// disposes them.
	/// </summary>
	Dictionary<int,NetworkTexture> big_textures = new Dictionary<int,NetworkTexture>();
	IEnumerator LoadTextures(){
		// Holds only the downloads started in this call, so the wait below covers just them.
		List<NetworkTexture> loader = new List<NetworkTexture> ();
		generals.ForEach ((g) => {
			if (!big_textures.ContainsKey (g.gid)) {
				var t_loader = new NetworkTexture (g.getPicUri (PicType.Big));
				big_textures.Add (g.gid, t_loader);
				loader.Add (t_loader);
				// Each download runs in its own coroutine; the loop below waits for all of them.
				StartCoroutine (t_loader.Execture ());
			}
		});
		// Polls each frame until no download is still running.
		while (loader.Exists((nt)=>{return !nt.isDone;})) {
			yield return null;
		}
		loader.Clear ();
		ResourceRequest req = Resources.LoadAsync<GameObject> ("prefab2/shop/faceFrame");
		// Waits for the async load of the frame prefab before any frame is built.
		yield return req;
		prefab_face_frame = req.asset as GameObject;
		// One frame per general entry in list order, so repeated gids get repeated frames that
		// share a texture.
		generals.ForEach((g)=>{
			if(big_textures.ContainsKey(g.gid)){
				AddFaceFrame(g,big_textures[g.gid].texture);
			}
		});
		// Collects every child of the grid, including any already in the layout, as recyclable
		// widgets.
		foreach (Transform child in tran_grid) {
			pic_widgets.Add (child.GetComponent<UIWidget> ());
		}
		slider_grid.Reposition ();
		// The last child's position after Reposition becomes the anchor that MovePic moves frames
		// beyond.
		last_pic_pos = pic_widgets.Last ().transform.localPosition;
		// Only from now on may LateUpdate move the strip.
		move_enable = true;
	}

	List<UIWidget> pic_widgets = new List<UIWidget>();
	List<BaseGeneralModel> generals = new List<BaseGeneralModel>();

	/// <summary>
	/// Fills one frame from the prefab with the texture, name, three stats, growth and army icon.
	/// </summary>
	void AddFaceFrame(BaseGeneralModel model,Texture2D tex){
		GameObject obj = NGUITools.AddChild (tran_grid.gameObject, prefab_face_frame);
		Transform tran = obj.transform;
		Util.Find<UITexture> (tran, "Texture").mainTexture = tex;
		Util.Find<UILabel> (tran, "nameBg/Label").text = model.name;
		Util.Find<UILabel> (tran, "tips/wuli").text = model.wuli.ToString ();
		Util.Find<UILabel> (tran, "tips/zhili").text = model.zhili.ToString ();
		Util.Find<UILabel> (tran, "tips/tipo").text = model.tipo.ToString ();
		Util.Find<UILabel> (tran, "grow/num").text = model.grow.ToString ();
		Util.Find<UISprite> (tran, "army").spriteName = GeneralModel.getArmySpriteName (model.armyType);
	}

	/// <summary>
	/// Places a frame one cell beyond the current anchor and makes it the new anchor; for example,
	/// cell width 600 and anchor x 1800 send the frame to 2400, and the next one to 3000.
	/// </summary>
	void MovePic(Transform tran){
		last_pic_pos.x += pic_width;
		tran.localPosition = last_pic_pos;
	}

	void LateUpdate(){
		if (move_enable) {
			// The grid moves left 100 units per second; grid_pos keeps the fractional position and
			// Ceil rounds the applied position toward zero, keeping positions whole.
			grid_pos.x += Time.deltaTime * speed;
			tran_grid.localPosition = new Vector3 (Mathf.Ceil (grid_pos.x), grid_pos.y, grid_pos.z);
			// Recycling is checked only every 60th frame.
			if (Time.frameCount % 60 == 0) {
				pic_widgets.FindAll ((w) => {
					// A frame is recycled once the panel no longer shows it and its center is left
					// of the panel position, meaning it has scrolled off the left side.
					return !slider_panel.IsVisible (w) && w.worldCenter.x < slider_center.x;
				}).ForEach ((w) => {
					MovePic (w.transform);
				});
			}
		}
	}

    /// <summary>
    /// Sets up the popup for general_type; values other than N, R and S leave the controls as laid
    /// out.
    /// </summary>
    void ShowInfo()
    {
		switch(general_type){
		// Type N uses the recruit token count and only the normal button, showing free in place of
		// the price when N_free is set.
		case "N":
			oneBtn.gameObject.SetActive(false);
			TenBtn.gameObject.SetActive(false);
			tipsLabel.gameObject.SetActive(false);
			NormalBtn.gameObject.SetActive(true);
			
			tips.spriteName = "shop_wz_03";
            hasGetSprite.spriteName = "icon_recruit";
			hasGetLabel.text = info.enlist_prop.count.ToString();
			if(info.N_free){
				Find("price",NormalBtn.transform).gameObject.SetActive(false);
				Find("free",NormalBtn.transform).gameObject.SetActive(true);
			}else{
				Find("price",NormalBtn.transform).gameObject.SetActive(true);
				Find("free",NormalBtn.transform).gameObject.SetActive(false);
			}
			title.text = "战将招募";
			break;
		// Type R uses gem_blue for the balance, icons and the one and ten costs; tipsLabel is
		// shown but left empty.
		case "R":
			tips.spriteName = "shop_wz_02";
			oneBtn.gameObject.SetActive(true);
			TenBtn.gameObject.SetActive(true);
			tipsLabel.gameObject.SetActive(true);
			NormalBtn.gameObject.SetActive(false);
            hasGetSprite.spriteName = "icon_yu_blue";
			hasGetLabel.text = Player.instance().gem_blue.ToString();

			Find<UISprite>("price/icon",oneBtn.transform).spriteName = "icon_yu_blue";
			Find<UISprite>("price/icon",TenBtn.transform).spriteName = "icon_yu_blue";

			oneCost.text = info.R_gem_cost.ToString();
			tenCost.text = info.R_gem_cost10.ToString();
			tipsLabel.text = string.Empty;
			title.text = "名将招募";

			if(info.R_free){
				Find("price",oneBtn.transform).gameObject.SetActive(false);
				Find("free",oneBtn.transform).gameObject.SetActive(true);
			}else{
				Find("price",oneBtn.transform).gameObject.SetActive(true);
				Find("free",oneBtn.transform).gameObject.SetActive(false);
			}
			break;
		// Type S uses gem, and tipsLabel shows S_left as the number of further recruits in its
		// message.
		case "S":
			tips.spriteName = "shop_wz_02";
			oneBtn.gameObject.SetActive(true);
			TenBtn.gameObject.SetActive(true);
			tipsLabel.gameObject.SetActive(true);
			NormalBtn.gameObject.SetActive(false);
			
			hasGetSprite.spriteName = "icon_yu";
			hasGetLabel.text = Player.instance().gem.ToString();

			Find<UISprite>("price/icon",oneBtn.transform).spriteName = "icon_yu";
			Find<UISprite>("price/icon",TenBtn.transform).spriteName = "icon_yu";

			oneCost.text = info.S_gem_cost.ToString();
			tenCost.text = info.S_gem_cost10.ToString();
			tipsLabel.text = string.Format("[ffffff]再招[fffd38]{0}[-]次，必出[fffd38]紫将[-]！[-]",Convert.ToInt32(info.S_left));
			title.text = "神将招募";
			if(info.S_free){
				Find("price",oneBtn.transform).gameObject.SetActive(false);
				Find("free",oneBtn.transform).gameObject.SetActive(true);
			}else{
				Find("price",oneBtn.transform).gameObject.SetActive(true);
				Find("free",oneBtn.transform).gameObject.SetActive(false);
			}
			break;

		}
        
    }

	/// <summary>
	/// Disposes every downloaded texture before the base cleanup.
	/// </summary>
	void OnDestroy(){
		big_textures.Values.ToList ().ForEach ((nt) => {
			nt.Dispose ();
		});
		big_textures.Clear ();
		base.OnDestroy ();
	}

    /// <summary>
    /// Dispatches on the clicked object's name and calls Shop_Jiuguan.instance.Enlist only when the
    /// player can pay or the recruit is free.
    /// </summary>
    void BtnOnClick(GameObject s)
    {
        switch (s.name)
        {
            case "normalBtn":
			// N goes ahead when it is free or at least one recruit token is held.
			if(info.N_free || info.enlist_prop.count > 0){
          
                this.Close(View.AnimatorType.Scale, null, true, 0.2f, 0);
                Shop_Jiuguan.instance.Enlist(Shop_Jiuguan.EnlistType.N);
                
            }
			else
			{
				MessageBox.alert("招募令不足");
			}
                break;

            case "zm1":
                // For S and R the popup is closed before the balance check, so it closes even when
                // the player cannot pay.
                if (general_type == "S")
                {
                    this.Close(View.AnimatorType.Scale, null, true, 0.2f, 0);
                    // A single S recruit goes ahead on enough gem or a free recruit; otherwise
                    // GemTips gets the cost.
                    if (Player.instance().gem >= info.S_gem_cost || info.S_free)
                    {
                        Shop_Jiuguan.instance.Enlist(Shop_Jiuguan.EnlistType.S);
                    }
                    else
                    {
                        MessageBox.GemTips(info.S_gem_cost);
                    }
               
                }
                if (general_type == "R")
                {
                    this.Close(View.AnimatorType.Scale, null, true, 0.2f, 0);
                    if (Player.instance().gem_blue >= info.R_gem_cost || info.R_free)
                    {
                        Shop_Jiuguan.instance.Enlist(Shop_Jiuguan.EnlistType.R);
						
                    }
					else
					{
						MessageBox.alert("主公，您的礼金不足！");
					}
                }
                break;
            // Ten recruits have no free case: only the balance against the ten-recruit cost
            // counts.
            case "zm10":

                if (general_type == "S")
                {
                    this.Close(View.AnimatorType.Scale, null, true, 0.2f, 0);
                    if (Player.instance().gem >= info.S_gem_cost10)
                    {
                        Shop_Jiuguan.instance.Enlist(Shop_Jiuguan.EnlistType.S10);
						
                    }else
                    {
                        MessageBox.GemTips(info.S_gem_cost10);

                    }

                }
                if (general_type == "R")
                {
                    this.Close(View.AnimatorType.Scale, null, true, 0.2f, 0);
                    // R_gem_cost10 is converted to int before it is compared with gem_blue.
                    if (Player.instance().gem_blue >= Convert.ToInt32(info.R_gem_cost10))
                        Shop_Jiuguan.instance.Enlist(Shop_Jiuguan.EnlistType.R10);
                    else
                    {
                        MessageBox.alert("主公，您的礼金不足！");
                    }
                }
                break;
               
          
        }
       
	}
	
	/// <summary>
	/// Opens the search view for the same recruit type.
	/// </summary>
	public void OpenSearchPanel()
	{
		ZhaoMuSearch search = Util.CreateView<ZhaoMuSearch>(string.Empty);
		search.enlist_type = general_type;
		search.Show(View.AnimatorType.Scale, null, null, 0.2f, 0);
	}
	
    /// <summary>
    /// Closes with the scale animation.
    /// </summary>
    public void  Onclose()
    {
        this.Close(View.AnimatorType.Scale, null, true, 0.2f, 0);
    }

}
