/*
 * Portrait widget for a general: a border from grow and rate, an army type icon, a star, a
 * fragment mark, a VIP badge and a portrait texture. Property setters only store the value and
 * raise updateNow. Start, once the widgets are cached, and then LateUpdate call doUpdate, so
 * several changes in one frame cause a single redraw. doUpdate applies a texture given directly,
 * or requests the small texture by pic; frameCount lets a callback from an older request be
 * discarded. A click opens a general panel or an item introduction, depending on which model was
 * assigned.
 */
using UnityEngine;

/// <summary>
/// 武将头像
/// </summary>
public class GeneralHead : View {

	private UISprite mBorder;
	private GameObject mLoading;
	private UITexture mTexture;
	private UISprite mArmyType;
	private UISprite mStar;
	private UISprite mSpriteVip;
	private GameObject goFragment;		// 是否显示碎片标记

	private UIWidget mWidget;
	private bool mStarted;

	#region properties
    /// <summary>
    /// When true, doUpdate hides the star.
    /// </summary>
    public bool bJuezhan = false;   //判断是否是在决战中
	/// <summary>
	/// In doUpdate the army icon is shown only when this is true and armyType is known.
	/// </summary>
	public bool bArmyType_enabled = true;
	private GeneralRate _rate = GeneralRate.Unknow;
	public GeneralRate rate { 
		get { return _rate; } 
		set {
			_rate = value;
			updateNow = true;
		}
	}

	private int _grow = -1;
	public int grow {
		get { return _grow; }
		set {
			_grow = value;
			updateNow = true;
		}
	}

	private ArmyTypes _armyType = ArmyTypes.Unknow;
	public ArmyTypes armyType 
	{ 
		get { 
			return _armyType;
		}
		set {
			_armyType = value;
			updateNow = true;
		}
	}

	private bool _fragment = false;
	public bool isFragment {
		get { 
			return _fragment;
		}
		set {
			// isFragment, pic and vip raise updateNow only when the value changes; rate, grow,
			// armyType and texture raise it on every assignment.
			if(_fragment != value) {
				_fragment = value;
				updateNow = true;
			}
		}
	}

	private string _pic = string.Empty;
	public Texture2D texture{
		get{
			return _texture;
		}
		set{
			// Also raises updateTextureNow, so doUpdate applies this texture directly instead of
			// loading by pic.
			_texture = value;
			updateNow = true;
			updateTextureNow = true;
		}
	}
	
	private Texture2D _texture;
	public bool updateNow = false;
	public bool updateTextureNow = false;

	public string pic {
		get{ return _pic; }
		set{ 
			if(_pic != value) {
				_pic = value;
				updateNow = true;
			}
		}
	}

	private int _vip = -1;
	public int vip {
		get { 
			return _vip;
		}
		set {
			if(_vip != value) {
				_vip = value;
				updateNow = true;
			}
		}
	}

	private GeneralModel mGeneralModel;
	public GeneralModel general {
		get{return mGeneralModel;}
		set {
            // Copies the model's fields into the individual properties and sets texture to null.
            // With a null texture, doUpdate falls back to loading by pic. vip is not touched here.
            if (mGeneralModel != value) {
				mGeneralModel = value;
				if(mGeneralModel != null) {
					grow = mGeneralModel.grow;
					rate = mGeneralModel.rate;
					armyType = mGeneralModel.armyType;
					pic = general.pic;
					texture = null;
				}
			}
		}
	}

	private BaseGeneralModel mBaseGeneralModel;
	public BaseGeneralModel baseGeneral {
		get { 
			return mBaseGeneralModel;
		}
		set {
            if (mBaseGeneralModel != value) {
				mBaseGeneralModel = value;
				if(mBaseGeneralModel != null) {
					grow = mBaseGeneralModel.grow;
					rate = mBaseGeneralModel.rate;
					armyType = mBaseGeneralModel.armyType;
					pic = mBaseGeneralModel.pic;
					texture = null;
				}
			}
		}
	}

    //武将讨伐的排行榜中使用这个；
    public BasePlayerModel playerModel
    {
        set
        {
            // A null value is ignored. It also copies vip, but sets neither model field, so
            // OnClick does nothing for heads filled this way.
            if (value != null){
                grow = value.grow;
                rate = value.rate;
                pic = value.gpic;
                texture = null;
				vip = value.vip;
            }
        }
    }

    #endregion
	#region life cycle
	void Start () {
		mWidget = GetComponent<UIWidget>();
		mBorder = Find<UISprite>("border");
		mLoading = Find("loading").gameObject;
		mTexture = Find<UITexture>("texture");
		mArmyType = Find<UISprite>("armyType");
		mStar = Find<UISprite>("star");
        mSpriteVip = Util.Find<UISprite>(cacheTran, "vip");
		
		//是否显示碎片的标志位。
		Transform child = Find("fragment");
		// The fragment child is optional; without it, doUpdate skips the fragment mark.
		if(child != null) {
			goFragment = child.gameObject;
		}

		initDepth();

		// init default state
		mTexture.SetDimensions(mWidget.width - 10 , mWidget.height - 10);

		mBorder.gameObject.SetActive(true);
		
		mStarted = true;
		//外面改变了武将的状态。
		if(updateNow) {
			doUpdate();
		}
	}

	void initDepth () {
		// Layers the children above the head's own depth d: texture at d, border at d+1, loading,
		// army and star at d+2, and VIP at d+4. For example, d = 10 gives 10, 11, 12 and 14.
		int si = mWidget.depth;

		mTexture.depth = si;
		mBorder.depth = si + 1;
		mLoading.GetComponent<UIWidget>().depth = si + 2;
		mArmyType.depth = si + 2;
		mStar.depth = si + 2;
        if (mSpriteVip != null)
        {
            mSpriteVip.depth = si + 4;
        }
	}

	void setStyle(bool show) {
		if(show == false) {
			mBorder.spriteName = "outbox_items";
			mArmyType.gameObject.SetActive(false);
		} else {
			mArmyType.gameObject.SetActive(true);
		}
	}

	void setLoadingDisplay(bool show) {
		 mLoading.SetActive(show);
	}

	//刷新武将状态
	void doUpdate() {
		updateNow = false;

		// A new stamp makes LoadTexture callbacks captured in an earlier frame's doUpdate return
		// without effect.
		frameCount = Time.frameCount;
		mBorder.spriteName = GeneralModel.getBorderSpriteName(grow, rate);
		if(armyType != ArmyTypes.Unknow) {
			mArmyType.spriteName = GeneralModel.getArmySpriteName(armyType);
			mArmyType.gameObject.SetActive(bArmyType_enabled);
		} else  {
			mArmyType.gameObject.SetActive(false);
		}

		string starSpriteName = GeneralModel.getStarSpriteName(rate);
		if(!string.IsNullOrEmpty(starSpriteName) && !bJuezhan) {

			mStar.spriteName = starSpriteName;
			mStar.gameObject.SetActive(true);
		} else {
			mStar.gameObject.SetActive(false);
		}

		//碎片标志
		if(goFragment != null) {
			goFragment.SetActive(_fragment);
		}

		// A directly set texture wins. Otherwise a non-empty pic starts a load; with neither, the
		// current texture stays.
		if(updateTextureNow && texture != null) {
			doUpdateTexture();
		}else if(!string.IsNullOrEmpty(_pic)){
			LoadTexture();
		}

		UpdateVip ();
	}

    void InitVip()
    {
        // Created lazily the first time vip is positive and no "vip" child exists. It uses the
        // star's atlas, is anchored to a 68 by 22 box at the head's lower-left corner, and sits at
        // depth +5.
        mSpriteVip = NGUITools.AddChild<UISprite>(this.gameObject);
        mSpriteVip.name = "vip";
        //整个武将头像上的角标。
        mSpriteVip.atlas = mStar.atlas;
        mSpriteVip.SetAnchor(this.gameObject, 0, 0, (int)68, (int)22);
        mSpriteVip.leftAnchor.Set(0, 0);
        mSpriteVip.rightAnchor.Set(0, 68);
        mSpriteVip.bottomAnchor.Set(0, 0);
        mSpriteVip.topAnchor.Set(0, 22);
        mSpriteVip.updateAnchors = UIRect.AnchorUpdate.OnEnable;
        mSpriteVip.depth = mWidget.depth + 5;
    }

    void UpdateVip()
    {
        if (mSpriteVip == null && _vip > 0)
        { 
            InitVip(); 
        }
        if (mSpriteVip == null)
        {
            return;
        }
        if (_vip > 0) {
            // vip 3, for example, gives sprite "icon_vip_3". A zero or negative vip hides the
            // badge.
            mSpriteVip.spriteName = string.Format("icon_vip_{0}",_vip);
        }
        mSpriteVip.cachedGameObject.SetActive(_vip > 0);
    }

	// 更新纹理
	void doUpdateTexture() {
		updateTextureNow = false;
		mTexture.mainTexture = texture;
		mTexture.gameObject.SetActive(true);
		setLoadingDisplay(false);
	}

	public void LateUpdate()
	{
		if(updateNow) {
			doUpdate();
		}
	}

	#endregion
	int frameCount;
	protected void OnClick() {
		if(mGeneralModel != null) {
			// Fragments open the item introduction. Generals with a positive id open the panel
			// with their model; the rest open it by gid, which makes the panel fetch the data.
			if(isFragment) {
				//武将碎片的细节
				ItemIntroduction.Show((BaseGeneralModel)mGeneralModel);
			} else if(mGeneralModel.id > 0){
				GeneralDetailPanel.Open(mGeneralModel);
			}else{
				GeneralDetailPanel.Open(mGeneralModel.gid);
			}
		}else if (mBaseGeneralModel != null){
		
			//点击不同的类型。
			ItemIntroduction.Show(mBaseGeneralModel);
		}
	}

	void LoadTexture () {
		setLoadingDisplay(true);
		int theUpdateFrameCount = frameCount;
        // On success the callback assigns texture, which queues another doUpdate that applies it
        // through doUpdateTexture and hides the loading mark. A null result leaves the loading
        // mark shown.
        GeneralTextureManager.getTexture(_pic, "small", false, (Texture2D tex) => {
            if (this == null || theUpdateFrameCount != frameCount)
            {
                return;
            }
            if (tex != null)
            {
                this.texture = tex;
                mTexture.SetDimensions(mWidget.width - 10, mWidget.height - 10);
            }
        });
	}
}
