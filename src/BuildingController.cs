/*
 * Drives one building's on-map visuals from its Building data. Start loads the sprite through
 * UpdateTexture, then OnStateChanged shows the cover, progress bar, balloon or loading animation
 * that matches the current state. When a progress bar completes, its callback marks the data
 * completed and re-enters OnStateChanged. The public event methods (BuildingCreate, CancelBuild,
 * UpgradeComplete and the rest) just re-run it after outside code has changed dataSource.state.
 * For producing buildings, a scheduler bit lets Update raise a harvest balloon once output passes
 * one percent of its maximum, and Crop commits the harvest through the HomeController and re-arms
 * the bit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SimpleJson;

public class BuildingController : MonoBehaviour
{
    private HomeController m_homeController ;
    public HomeController homeCotroller{
        get{
            return m_homeController;
        }
        set{
            m_homeController = value;
        }
    }

    /// <summary>
    /// Supplies the center used to place the building in UpdateTexture, so it must be set before
    /// Start runs.
    /// </summary>
    private CoordInfo _coordInfo;
    public CoordInfo coordInfo
    {
        get{
            return _coordInfo;
        }
        set{
            _coordInfo = value;
        }
    }
    private VillagerController _farmer;
    public VillagerController farmer
    {
        get{
            return _farmer;
        }
        set{
            _farmer = value;
        }
    }
    private bool _init;
    public bool hasInit
    {
        get{
            return _init;
        }
        set{
            _init = value;
        }
    }
    /// <summary>
    /// Must be set before Start; Start, UpdateTexture and OnStateChanged dereference it without a
    /// null check.
    /// </summary>
    public Building dataSource { get; set; }
    private const int SCHEDULER_PROGRESS = 1;
    private const int SCHEDULER_PRODUCT = 2;
    /// <summary>
    /// Bit set of the SCHEDULER_ flags; only SCHEDULER_PRODUCT is added or removed in this class,
    /// and while it is set Update watches production for the harvest balloon.
    /// </summary>
    private int mScheduler;
    public bool isSelected { get; set; }

    // 是否可以收割
    public bool canBeCrop { get; set; }
    // 建筑物的高度
    private float buildingHeight;

    private Transform coverTrans;
    private Transform progressTrans;
    private Transform loadingAnimTrans;
    private GameObject mBallon;
    private ProgressController pController;
    private BalloonController balloonController;
    private UI2DSprite ui2DSprite;
    /// <summary>
    /// Accumulates only while selected and drives the sine-based brightness pulse in Update; it is
    /// not reset on deselect.
    /// </summary>
    private float fickerTime;
    /// <summary>
    /// State recorded at the end of the previous OnStateChanged, compared there so Completed or
    /// UpgradeCompleted reloads the texture only when the state actually changed.
    /// </summary>
    private Building.State mCurrState;
    void Awake()
    {
        // Children are looked up by name; Balloon and BuildingProgress must exist because their
        // results are dereferenced immediately.
        coverTrans = transform.FindChild("BuildingCoverSprite");
        progressTrans = transform.FindChild("BuildingProgress");
        loadingAnimTrans = transform.FindChild("LoadingAnim");
        mBallon = transform.FindChild("Balloon").gameObject;
        pController = progressTrans.GetComponent<ProgressController>();
        ui2DSprite = GetComponent<UI2DSprite>();
    }

    void Start()
    {
        UpdateTexture();

        // For shields, registers a callback on the data so that a later expiry change that is
        // still in the future re-adds the shield and plays the completion effect; OnDestroy clears
        // it.
        if(dataSource.type == BuildTypes.SHIELD){
            dataSource.onExpireChange = ()=> {
                if(Util.timeDiff(DateTime.UtcNow, dataSource.expireTime)>0){
                    AddShield();
                    homeCotroller.ShowBuildingCompleteEffect(transform.position);
                }
            };
            if(Util.timeDiff(DateTime.UtcNow, dataSource.expireTime)>0){
                print("ShowShield");
                AddShield();
            }
        }
        
        // Seeding mCurrState with the current state before the first OnStateChanged means a
        // building that starts in Completed does not trigger the extra UpdateTexture inside that
        // case.
        mCurrState = dataSource.state;
        OnStateChanged();
        hasInit = true;
    }

    /// <summary>
    /// Detaches callbacks registered on the data, progress bar and balloon so that none of them
    /// fires into this destroyed controller.
    /// </summary>
    void OnDestroy()
    {
        if (dataSource != null)
        {
            dataSource.onExpireChange = null;
        }

        if (pController != null)
        {
            pController.completeListener = null;
        }
        if (balloonController != null)
        {
            balloonController.clickListener = null;
        }
    }

    /// <summary>
    /// Picks the vertical offset as a percentage of sprite height: 50 for HOME, 25 for a live
    /// shield and 50 for an expired one, while other types keep their existing value. It then loads
    /// the sprite, positions the building relative to the tile center and rebuilds the
    /// diamond-shaped click collider. Example: a 200x120 sprite with offset 25 gives offsetY 30, a
    /// position of center minus (0,30), and collider points (-100,30), (0,60), (100,30), (0,0).
    /// </summary>
    private void UpdateTexture(){
		// 设置高度偏移比例
		if(dataSource.type == BuildTypes.HOME){
			dataSource.offset = 50f;
		}
		if(dataSource.type == BuildTypes.SHIELD){
			//如果保护罩还在有效时间内
			if(Util.timeDiff(DateTime.UtcNow,dataSource.expireTime)>0){
				dataSource.offset = 25f;
			}else{
				dataSource.offset = 50f;
			}
		}
		Sprite img;
        // Shield buildings always reload their sprite, so the offset follows the shield's state.
        if(dataSource.type == BuildTypes.SHIELD){
            img = BuildingSpriteCache.LoadSprite((int)dataSource.type,dataSource.pic);
        }else{
            //判断图片是否被加载过了
            string name = BuildingSpriteCache.GetAllPath((int)dataSource.type,dataSource.pic);
            // For non-shield types, the method returns early when the same sprite is already
            // assigned, which skips repositioning and the collider rebuild.
            if(ui2DSprite.sprite2D != null && ui2DSprite.sprite2D.name.Equals(name)){
                return;
            }
            img = BuildingSpriteCache.LoadSprite((int)dataSource.type,dataSource.pic);
        }
        if (img == null)
        {
            Debug.Log("找不到对应的建筑，dataSource.type:" + dataSource.type);
            // A missing sprite hides the whole building object.
            gameObject.SetActive(false);
            return;
        }
        ui2DSprite.sprite2D = img;
        ui2DSprite.MakePixelPerfect();
        ui2DSprite.transform.localScale = Vector3.one;
        // Recorded for placing the progress bar, balloon and loading animation above the building.
        buildingHeight = img.textureRect.height;

        //高度的偏移
        float offsetY = img.textureRect.height * dataSource.offset / 100f;


        transform.localPosition = coordInfo.center-Vector2.up*offsetY;
        

        //计算要缩放的宽高
        Vector2[] points = new Vector2[4];
        points[0] = new Vector2(-(img.textureRect.width / 2), offsetY);
        points[1] = new Vector2(0, offsetY * 2);
        points[2] = new Vector2(img.textureRect.width / 2, offsetY);
        points[3] = new Vector2(0, 0);

        PolygonCollider2D poly = GetComponent<PolygonCollider2D>();
        poly.points = points;
    }

    //建筑放大效果
    void ScaleBy()
    {
        Debug.Log("ScaleBy()");
        // MoveFrom starts 4 units above the current local position and eases back over 1.2
        // seconds, giving a small drop on selection.
        iTween.MoveFrom(gameObject, iTween.Hash("position", transform.localPosition + new Vector3(0, 4, 0), "islocal", true, "time", 1.2f));
    }

    void StopScale()
    {
        transform.localScale = new Vector3(1, 1, 1);
        Debug.Log("StopScale");
    }

    void ShowCover()
    {
        //设置需要显示的Cover图片
        string sceneName = "";
        // HOME uses cover 02 for both building and upgrading; other types use 03 while building
        // and 01 while upgrading. OnStateChanged calls this only from those four states.
        switch (dataSource.state)
        {
            case Building.State.Building:
            case Building.State.Completed:
                if (dataSource.type == BuildTypes.HOME)
                {
                    sceneName = "building_build_02.png";
                }
                else
                {
                    sceneName = "building_build_03.png";
                }
                break;
            case Building.State.Upgrading:
            case Building.State.UpgradeCompleted:
                if (dataSource.type == BuildTypes.HOME)
                {
                    sceneName = "building_build_02.png";
                }
                else
                {
                    sceneName = "building_build_01.png";
                }
                break;
		}
        coverTrans.gameObject.SetActive(true);
        UI2DSprite ui2d = coverTrans.GetComponent<UI2DSprite>();
        Sprite img = BuildingSpriteCache.LoadSprite(sceneName);
        ui2d.sprite2D = img;
        ui2d.MakePixelPerfect();
    }

    void HideCover()
    {
        coverTrans.gameObject.SetActive(false);
    }

    private void ShowProgress( int totalTime, int remainTime, ProgressController.OnCompleteListener listener, bool isPlus = true)
    {
        progressTrans.gameObject.SetActive(true);
        print("show progress,totalTime:" + totalTime + ",remainTime:" + remainTime);
        //设置偏移位置
        progressTrans.localPosition = new Vector3(0, buildingHeight+100, 0);
        // AddShield passes isPlus false for its countdown, while building and upgrading use the
        // default true.
        pController.StartScheduler(totalTime,remainTime,listener,isPlus);
    }

    //隐藏进度条
    void HideProgress()
    {
        progressTrans.gameObject.SetActive(false);
    }

    /// <summary>
    /// 显示气泡
    /// </summary>
    void ShowBalloon()
    {
        mBallon.transform.localPosition = new Vector3(0, buildingHeight + 100, 0);
        mBallon.SetActive(true);
        // Cached here so that OnDestroy can detach the balloon's listener.
        balloonController = mBallon.GetComponent<BalloonController>();
        UI2DSprite icon = mBallon.transform.FindChild("Icon").GetComponent<UI2DSprite>();
        // In Normal state the icon follows resourceType: 2 shows wood and 1 shows gold, and a
        // click on either harvests through Crop. Any other value leaves the icon and listener
        // unchanged.
        if (dataSource.state == Building.State.Normal)
        {
            if (dataSource.resourceType() == 2)
            {
                Sprite sp = BuildingSpriteCache.LoadSprite("icon_wood.png");
                icon.sprite2D = sp;
                icon.MakePixelPerfect();
                balloonController.clickListener = () =>
                {
                    Crop();
                };
            }
            if (dataSource.resourceType() == 1)
            {
                Sprite sp = BuildingSpriteCache.LoadSprite("icon_gold.png");
                icon.sprite2D = sp;
                icon.MakePixelPerfect();
                balloonController.clickListener = () =>
                {
                    Crop();
                };
            }
        }
        else if (dataSource.state == Building.State.Completed || dataSource.state == Building.State.UpgradeCompleted)
        {
            // For a finished build or upgrade, a click hides the balloon and hands the data to the
            // HomeController to commit.
            Sprite sp = BuildingSpriteCache.LoadSprite("done_01.png");
            icon.sprite2D = sp;
            icon.MakePixelPerfect();
            balloonController.clickListener = () =>
            {
                HideBalloon();
                homeCotroller.ComitCompleted(dataSource);
            };
        }
    }
	
	void HideBalloon(){
        //隐藏气泡
        mBallon.SetActive(false);
        // Hiding the balloon also clears the harvest flag, so no caller that hides it leaves
        // canBeCrop set.
        canBeCrop = false;
        BalloonController bc = mBallon.GetComponent<BalloonController>();
        bc.resetListener();
	}
	
	public void ShowLoadingAnim(){
        // The animation is centred at half the building height.
        loadingAnimTrans.localPosition = Vector3.up * buildingHeight * 0.5f;
		loadingAnimTrans.gameObject.SetActive(true);
	}
	
	public void HideLoadingAnim(){
		loadingAnimTrans.gameObject.SetActive(false);
	}

	void ShowCropNumber(){
		//播放收割后数字变化的动画
		GameObject resource = Resources.Load("Home/CropNumber") as GameObject;
		// The spawned label is parented to the building and shows the produced amount as it stands
		// at that moment.
		GameObject crop = Instantiate(resource) as GameObject;
		crop.transform.parent = transform;
		crop.transform.localPosition = Vector3.zero;
		UILabel label = crop.GetComponent<UILabel>();
		label.text = dataSource.producted.ToString();
	}

    void ShowWoodEffect()
    {
        homeCotroller.ShowWoodEffect(transform);
    }

    void ShowGoldEffect()
    {
        homeCotroller.ShowGoldEffect(transform);
    }

    void AddScheduler(int schedulerType)
    {
        // OR sets the flag, so repeating the call has no further effect.
        mScheduler |= schedulerType;
    }

    void RemoveScheduler(int schedulerType)
    {
        // XOR toggles the flag, so it clears the flag only when it is set; Update checks the bit
        // before calling this.
        mScheduler ^= schedulerType;
    }

    void Update()
    {
        //让建筑在选中的时候闪烁
        if (isSelected)
        {
            fickerTime += Time.deltaTime;
            // The absolute sine swings brightness between 0.7 and 1 with a period of about 1.57
            // seconds. Alpha is forced back to 1 because scaling Color.white also scales alpha.
            Color color = Color.white * Mathf.Lerp(0.7f, 1, Mathf.Abs(Mathf.Sin(fickerTime * 2)));
            color.a = 1;
            UI2DSprite ui2d = GetComponent<UI2DSprite>();
            ui2d.color = color;
        }
        // This triggers once per arming. It needs Normal state, a producing type, the product bit
        // set and production above 1% of productMax; with productMax 500, for example, it triggers
        // once producted exceeds 5. The bit then stays cleared until Crop or a return to Normal
        // sets it again.
        if (dataSource != null && dataSource.state == Building.State.Normal
            && dataSource != null && dataSource.resourceType() > 0 && (mScheduler & SCHEDULER_PRODUCT) == SCHEDULER_PRODUCT
            && dataSource.producted > dataSource.productMax * 0.01f)
        {
            canBeCrop = true;
            RemoveScheduler(SCHEDULER_PRODUCT);
            ShowBalloon();
        }
    }

    /// <summary>
    /// Applies the visuals for dataSource.state, then hides the loading animation and records the
    /// state. Building and Upgrading show a progress bar whose remaining seconds are completeTime
    /// minus now; on completion, setCompleted is called and this method recurses to show the
    /// completion balloon. Normal clears the cover and balloon, refreshes the sprite and arms the
    /// production scheduler for producing types.
    /// </summary>
    private void OnStateChanged()
    {
        Building.State currState = dataSource.state;
        switch (currState)
        {
            case Building.State.Building:
                ShowCover();
                SoundManager.PlaySound("home/building_work");
                TimeSpan timediff = dataSource.completeTime - DateTime.UtcNow;
                // Remaining time is truncated to whole seconds, and dataSource.time is the total
                // for construction.
                ShowProgress(dataSource.time, (int)timediff.TotalSeconds, () =>
                {
                    SoundManager.PlaySound("home/building_finish");
                    dataSource.setCompleted();
                    OnStateChanged();
                });
                break;
            case Building.State.Upgrading:
                ShowCover();
                HideBalloon();
                SoundManager.PlaySound("home/building_work");
				TimeSpan timediff2 = dataSource.completeTime - DateTime.UtcNow;
                // Upgrades use upgrade_time as the total instead.
                ShowProgress(dataSource.upgrade_time, (int)timediff2.TotalSeconds, () =>
                {
                    SoundManager.PlaySound("home/building_finish");
                    dataSource.setCompleted();
                    OnStateChanged();
                });
                break;
            case Building.State.Completed:
            case Building.State.UpgradeCompleted:
                ShowCover();
                ShowBalloon();
                HideProgress();
                if (mCurrState != currState)
                {
                    UpdateTexture();
                }
                break;
            case Building.State.Normal:
                // A shield whose expiry is still in the future keeps its countdown bar; every
                // other building hides the bar.
                if (dataSource.type != BuildTypes.SHIELD ||
                    (dataSource.type == BuildTypes.SHIELD && Util.timeDiff(DateTime.UtcNow, dataSource.expireTime) <= 0))
                {
                    HideProgress();
                }
                HideCover();
                HideBalloon();
                UpdateTexture();
                if (dataSource.resourceType() > 0)
                {
                    AddScheduler(SCHEDULER_PRODUCT);
                }
                break;
        }
        HideLoadingAnim();
        mCurrState = currState;
    }

    //BuildingCreateEvent(response body)
    public void BuildingCreate()
    {
        // Each of these entry points relies on the caller having already updated dataSource.state
        // and only re-renders from it.
        OnStateChanged();
    }

    //Cancel building
    public void CancelBuild()
    {
        OnStateChanged();
    }
	public void BuildComplete(){
        OnStateChanged();
	}


    public void BuildingUpgrade()
    {
        OnStateChanged();
    }
    
	//CancelUpgradeEvent
	public void CancelUpgrade(){
        OnStateChanged();
	}

	public void UpgradeComplete()
	{
        OnStateChanged();
	}
	
	public void QuickFinish(){
        print("QuickFinish");
        // The completion effect is delayed 0.4 seconds by the DelayInvoke coroutine.
        OnStateChanged();
		//播放建筑完成特效
        StartCoroutine(DelayInvoke());
	}

    IEnumerator DelayInvoke() {
        yield return new WaitForSeconds(0.4f);
		homeCotroller.ShowBuildingCompleteEffect(gameObject.transform.position);
    }

	// a tap on the building (its collider) goes to the map's handler
	void OnClick(){
		homeCotroller.OnBulidingTap(gameObject);
	}

	public void SelectedBuilding(){
		// Selection plays the drop movement and starts the flashing handled in Update.
		ScaleBy ();
        isSelected = true;
	}
	//UnselectedBuildEvent
	public void UnSelectedBuilding(){
        isSelected = false;
        // Restores full white, because Update leaves the last flashing color in place.
        UI2DSprite ui2d = GetComponent<UI2DSprite>();
        ui2d.color = Color.white;
    }

    /// <summary>
    /// 收割
    /// </summary>
    public void Crop()
    {
        //可以收割
        if (dataSource.resourceType() <= 0)
            return;
        // The number label is created before the crop is committed, so it shows the amount
        // produced at tap time.
        ShowCropNumber();
        HideBalloon();
        if (dataSource.resourceType() == 2)
        {
            ShowWoodEffect();
        }
        else
        {
            ShowGoldEffect();
        }
        // After the harvest is committed through the HomeController, the product bit is set so
        // that Update can raise the balloon again once output builds up.
        homeCotroller.ComitCrop(dataSource);
        canBeCrop = false;
        AddScheduler(SCHEDULER_PRODUCT);
    }

    public void AddShield()
    {
        UpdateTexture();
        // Starts a countdown bar with a fixed total of 10800 seconds and the remaining time until
        // expireTime, passing isPlus false; on completion the shield is removed.
        ShowProgress(10800, Util.timeDiff(DateTime.UtcNow, dataSource.expireTime), () => {
            //保护罩到期
            CancelShield();
        }, false);
    }

    public void CancelShield()
    {
        // UpdateTexture reselects the offset from expireTime, so once expiry has passed the shield
        // sprite uses the 50 offset.
        UpdateTexture();
        HideProgress();
    }
}
