/*
 * Builds and runs the home map scene. Awake paints the map background, and Start builds the tile
 * grid manager, hooks the player's building callbacks and places one building object per player
 * building, one per physics step. The id-to-controller dictionary, the transform list and the hall
 * controller are shared state. The player callbacks and the tap handlers look buildings up by id
 * in that dictionary, so a building must be placed before its events arrive. Farmers walk grid
 * paths between the hall and a building, effects and map changes are spawned under the scene's
 * effect layer, and OnDestroy unhooks the callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class HomeController : MonoBehaviour
{
    public const int MAX_MAP_HEIGHT = 1000;

    #region exposed to editor
    public GameObject uiRoot;
    #endregion

    #region private members
    /// <summary>
    /// Keyed by Building.id. Dictionary.Add throws on a duplicate id, so a building must be removed
    /// before it is placed again, as the onBuildKeep handler does.
    /// </summary>
    private Dictionary<int, BuildingController> mBuildingControllers = new Dictionary<int, BuildingController>();

    private GameObject mBuildingSpritePrefab;
    /// <summary>
    /// The building currently selected by a tap, or null; it is cleared after a crop or after a
    /// completed building is submitted.
    /// </summary>
    private BuildingController mSelectedBuildingController;
    /// <summary>
    /// Set when the HOME building is placed. The farmer methods read its coordinates, so the hall
    /// must be on the map before any farmer walks to or from it.
    /// </summary>
    private BuildingController mHallController;
    private GameObject backgroundLayer;               //地形层
    private BackgroundController groundController;
    private GameObject effectLayerObj;
    /// <summary>
    /// Shared by reference with the MapFieldManager built in Start, so the mapID that SetMap writes
    /// is also the id the manager reads when it reloads obstacles.
    /// </summary>
    public MapInfo mapInfo;
    /// <summary>
    /// Created only in Start, after one skipped frame; path finding, tile lookups and occupancy
    /// updates all need it to exist.
    /// </summary>
    private MapFieldManager mMapMgr;
    private GameObject mWoodEffectPrefab;
    private GameObject mGoldEffectPrefab;

    private Transform mapRoot;
    #endregion

    #region public members
    public delegate void BuildingSelectDelegate(BuildingController bdController);
    /// <summary>
    /// Called with the controller whose selection changed, both after it is selected and after it
    /// is unselected, so a listener must read the controller's state to tell which happened.
    /// </summary>
    public BuildingSelectDelegate onBuildingSelectChange;
    /// <summary>
    /// Holds the transform of every placed building. AddBuildingsToMap and RemoveBuildingFromMap
    /// keep it in step with the dictionary, and SortBuildingByPosY reorders it.
    /// </summary>
    public List<Transform> BuildingTranformList = new List<Transform>();

    /// <summary>
    /// Returns null for an unknown id, whereas the player callbacks use the indexer and throw
    /// instead.
    /// </summary>
    public BuildingController getBuldingController(int id)
    {
        if (mBuildingControllers.ContainsKey(id))
        {
            return mBuildingControllers[id];
        }
        return null;
    }
    #endregion

    void Awake()
    {

        // Without a player instance nothing is set up, here or in Start.
        if (Player.instance() == null)
        {
            return;
        }
        mapRoot = transform.parent;


        // The map root is this object's parent, and it must have a child named BackgroundLayer
        // that carries a BackgroundController.
        backgroundLayer = mapRoot.FindChild("BackgroundLayer").gameObject;
        groundController = backgroundLayer.GetComponent<BackgroundController>();
        if (Player.instance() != null)
        {
            effectLayerObj = GameObject.Find("EffectLayer");
            // Only the background sprites are set here; the tile grid is built later, in Start.
            InitMap(Player.instance().mapId);
        }

    }

    IEnumerator Start()
    {
        if (Player.instance() == null)
        {
            yield break;
        }

        // The prefabs are loaded before any building or effect is created, because
        // AddBuildingsToMap and the wood and gold effects instantiate them.
        mBuildingSpritePrefab = Resources.Load("Home/BuildingPrefab") as GameObject;
        mWoodEffectPrefab = Resources.Load("Effect/mucai_001") as GameObject;
        mGoldEffectPrefab = Resources.Load("Home/GoldEffect") as GameObject;

        yield return null;

        // mapID is copied from the player before the manager is built, because the manager's
        // constructor loads the obstacles listed under that id.
        mapInfo.mapID = Player.instance().mapId;
        mMapMgr = new MapFieldManager(mapInfo);
        // Callbacks are hooked before any building is placed, and AddBuildingsToMap places only
        // one building per physics step. Any callback for a building not yet in the dictionary
        // throws KeyNotFoundException.
        InitUIDelegate();
        InitBuildings();

        //开启小人动画
        GetComponent<VillagerManager>().enabled = true;
        yield return null;
        yield break;
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    void OnDestroy()
    {
        Debug.Log("HomeController:OnDestory");
        mBuildingSpritePrefab = null;
        mWoodEffectPrefab = null;
        mGoldEffectPrefab = null;
        mBuildingControllers.Clear();

        // Releases the textures that InitBuildings put into the sprite cache.
        BuildingSpriteCache.ReleaseTextureCache();

        // Clears the player's callbacks so they no longer reach this destroyed controller.
        RemoveUIDelegate();
    }

    #region Add UI Delegate
    private void InitUIDelegate()
    {
        Player player = Player.instance();
        // Each callback is assigned with =, so it replaces any handler already set on the player.
        // Only onLevelUp is combined with +=.
        player.onBuildLoading = delegate(Building building, bool isShow)
        {
            // Throws KeyNotFoundException if this building's id has not been placed on the map.
            BuildingController bController = mBuildingControllers[building.id];
            if (isShow)
            {
                bController.ShowLoadingAnim();
            }
            else
            {
                bController.HideLoadingAnim();
            }
            return;
        };
        player.onBuildCreate = delegate(Building building)
        {
            BuildingController bController = mBuildingControllers[building.id];
            bController.BuildingCreate();
            // A new construction sends a farmer walking from the hall to the site.
            FarmerMoveToWork(bController);
            return;
        };
        player.onBuildCompleted = delegate(Building building)
        {
            BuildingController bController = mBuildingControllers[building.id];
            bController.HideLoadingAnim();
            bController.QuickFinish();
            FarmerBackHome(building);
            return;
        };
        player.onBuildUpgrade = delegate(Building building)
        {
            BuildingController bController = mBuildingControllers[building.id];
            bController.BuildingUpgrade();
            FarmerMoveToWork(bController);
            return;
        };
        player.onBuildUpgraded = delegate(Building building)
        {
            BuildingController bController = mBuildingControllers[building.id];
            bController.UpgradeComplete();
            return;
        };
        player.onLevelUp += OnPlayerLevelUp;
        player.onBuildCancel = delegate(Building building)
        {
            BuildingController bController = mBuildingControllers[building.id];
            bController.CancelBuild();
            FarmerBackHome(building);
            return;
        };
        player.onBuildKeep = delegate(Building building)
        {
            // Keeping a building rebuilds its object. The old object is destroyed and its
            // dictionary entry removed first, so the re-add does not hit a duplicate key.
            RemoveBuildingFromMap(building);
            List<Building> builddings = new List<Building>();
            builddings.Add(building);
            StartCoroutine(AddBuildingsToMap(builddings));
            return;
        };
    }

    /// <summary>
    /// The new spaces are placed on the map and the level-up effect plays 0.4 s later. If the level
    /// brings a different map id, the map-change animation also starts.
    /// </summary>
    private void OnPlayerLevelUp(int level, List<Building> newSpaces, string mapID)
    {
        StartCoroutine(AddBuildingsToMap(newSpaces));
        StartCoroutine(DelayInvoke());
        if (!mapInfo.mapID.Equals(mapID))
        {
            OnChangeMap(mapID);
        }
    }

    private IEnumerator DelayInvoke()
    {
        yield return new WaitForSeconds(0.4f);
        ShowLvUpEffect();
    }

    private void RemoveUIDelegate()
    {
        Player player = Player.instance();
        if (player != null)
        {
            player.onBuildLoading = null;
            player.onBuildCreate = null;
            player.onBuildCompleted = null;
            player.onBuildUpgrade = null;
            player.onBuildUpgraded = null;
            // Removed with -= to match the += in InitUIDelegate, which leaves other listeners in
            // place.
            player.onLevelUp -= OnPlayerLevelUp;
            player.onBuildCancel = null;
            player.onBuildKeep = null;
        }
    }
    #endregion

    #region Init
    private void InitMap(string mapID)
    {
        SetMap(mapID);
    }

    /// <summary>
    /// The three building textures are cached before any building object exists; OnDestroy releases
    /// them.
    /// </summary>
    private void InitBuildings()
    {
        BuildingSpriteCache.AddTextureCache("Home/building_new_1");
        BuildingSpriteCache.AddTextureCache("Home/building_new_2");
        BuildingSpriteCache.AddTextureCache("Home/building_new_3");
        Player player = Player.instance();
        List<Building> datas = player.builds;
        Debug.Log("buildingDatas count:" + datas.Count);
        StartCoroutine(AddBuildingsToMap(datas));
    }

    private void InitVillager()
    {
        GetComponent<VillagerManager>().InitVillagers(backgroundLayer.transform, Player.instance().level);
    }
    #endregion


    #region FarmerMoveToWork
    /// <summary>
    /// start uses the hall's x plus width and its y plus half its height; end is the target's x
    /// plus width and y plus height. With the hall at x=11, y=11, width 8, height 8 and a target at
    /// x=5, y=10, width 4, height 4, start is (19, 15) and end is (9, 14). FindPath truncates to
    /// whole tiles, so a hall height of 5 gives y+2.5, which is taken as y+2.
    /// </summary>
    private void FarmerMoveToWork(BuildingController targetBuilding)
    {
        CoordInfo startCoords = mHallController.coordInfo;
        CoordInfo targetCoords = targetBuilding.coordInfo;
        Vector2 start = new Vector2(startCoords.x + startCoords.width, startCoords.y + startCoords.height * 0.5f);
        Vector2 end = new Vector2(targetCoords.x + targetCoords.width, targetCoords.y + targetCoords.height);

        Debug.Log(@"start:" + start + ",end:" + end);
        // The villager is spawned only when neither point equals (-1, -1).
        if (start != Vector2.one * -1 && end != Vector2.one * -1)
        {
            GameObject villagerPrefer = Resources.Load("Home/Villager") as GameObject;
            GameObject villager = Instantiate(villagerPrefer) as GameObject;
            villager.transform.parent = backgroundLayer.transform;
            // The villager appears at the hall's center, while its path begins at start.
            villager.transform.localPosition = startCoords.center;
            VillagerController vController = villager.GetComponent<VillagerController>();
            vController.homeController = this;
            vController.type = VillagerController.Types.Farmer;
            vController.speed = 2f;
            vController.MoveToWork(mMapMgr.FindPath(start, end));
            // The building keeps a reference to its farmer, so FarmerBackHome can send it back
            // later.
            targetBuilding.farmer = villager.GetComponent<VillagerController>();
        }
    }

    /// <summary>
    /// Puts a farmer straight to work at the target's x+width, y+height tile, with no walk; this is
    /// used for buildings loaded in a working state. That corner must lie inside the tile grid.
    /// </summary>
    private void FarmerWorkAt(Building target)
    {
        BuildingController bController = mBuildingControllers[target.id];
        CoordInfo targetCoords = bController.coordInfo;

        GameObject villagerPrefer = Resources.Load("Home/Villager") as GameObject;
        GameObject villager = Instantiate(villagerPrefer) as GameObject;
        villager.transform.parent = backgroundLayer.transform;
        VillagerController vController = villager.GetComponent<VillagerController>();
        vController.homeController = this;
        vController.type = VillagerController.Types.Farmer;
        vController.speed = 2f;
        vController.WorkAt(mMapMgr.TileToPosition(targetCoords.x + targetCoords.width, targetCoords.y + targetCoords.height));
        bController.farmer = villager.GetComponent<VillagerController>();
    }

    /// <summary>
    /// Reverses the route of FarmerMoveToWork, walking from the target's corner to the hall's
    /// point. Does nothing when the building has no farmer.
    /// </summary>
    private void FarmerBackHome(Building target)
    {
        BuildingController bController = mBuildingControllers[target.id];
        if (bController.farmer != null)
        {
            CoordInfo startCoords = mHallController.coordInfo;
            CoordInfo targetCoords = bController.coordInfo;
            Vector2 start = new Vector2(targetCoords.x + targetCoords.width, targetCoords.y + targetCoords.height);
            Vector2 end = new Vector2(startCoords.x + startCoords.width, startCoords.y + startCoords.height * 0.5f);
            Debug.Log(@"start:" + start + ",end:" + end);
            if (start != Vector2.one * -1 && end != Vector2.one * -1)
            {
                // The hall's center is appended as the last point, so the farmer finishes at the
                // center rather than at the hall's edge point.
                List<Vector3> path = mMapMgr.FindPath(start, end);
                path.Add(startCoords.center);
                bController.farmer.BackToHome(path);
            }
        }
    }
    #endregion

    /// <summary>
    /// Places the buildings in list order, waiting one physics step between them. The transform
    /// list is sorted only after the last building of this batch is placed.
    /// </summary>
    private IEnumerator AddBuildingsToMap(List<Building> buildingDatas)
    {
        for (int i = 0; i < buildingDatas.Count; ++i)
        {
            Building buildingDatasource = buildingDatas[i];
            // SHIELD buildings always use slot 0. Every other type uses its location as an index
            // into the 24 preset slots, so a location outside 0 to 23 throws.
            CoordInfo coordInfo = buildingDatasource.type == BuildTypes.SHIELD ? mMapMgr.SpaceCoords[0] : mMapMgr.SpaceCoords[buildingDatasource.location];
            GameObject buildingObj = Instantiate(mBuildingSpritePrefab) as GameObject;
            buildingObj.transform.parent = backgroundLayer.transform;
            BuildingController bController = buildingObj.GetComponent<BuildingController>();
            bController.dataSource = buildingDatasource;
            bController.homeCotroller = this;
            bController.coordInfo = coordInfo;
            // Draw depth comes from the slot's depth value.
            NGUITools.AdjustDepth(buildingObj, coordInfo.depth);
            // Marks the slot's tiles as occupied by this building in the grid.
            mMapMgr.AddBuilding(buildingDatasource, coordInfo);
            BuildingTranformList.Add(buildingObj.transform);

            // Throws ArgumentException if this id is already present.
            mBuildingControllers.Add(buildingDatasource.id, bController);
            if (buildingDatasource.type == BuildTypes.HOME)
            {
                mHallController = bController;
            }
            // Buildings loaded in the Normal, Upgrading, Completed or UpgradeCompleted state get a
            // farmer working at their site at once.
            if (buildingDatasource.state == Building.State.Normal ||
                buildingDatasource.state == Building.State.Upgrading ||
                buildingDatasource.state == Building.State.Completed ||
                buildingDatasource.state == Building.State.UpgradeCompleted)
            {
                FarmerWorkAt(buildingDatasource);
            }
            yield return new WaitForFixedUpdate();
        }
        SortBuildingByPosY();
        yield break;
    }

    /// <summary>
    /// 建筑物排序，以达到近大远小的效果
    /// </summary>
    void SortBuildingByPosY()
    {
        // Sorts ascending by each widget's world-center y, so the building lowest on the screen
        // comes first. Only the list order changes here, and every transform in the list needs a
        // UIWidget.
        BuildingTranformList.Sort((Transform x, Transform y) =>
        {
            Vector3 thisBuildingCenter = x.GetComponent<UIWidget>().worldCenter;
            return thisBuildingCenter.y.CompareTo(y.GetComponent<UIWidget>().worldCenter.y);
        });
    }

    /// <summary>
    /// Frees the slot's tiles, drops the transform and the dictionary entry, and destroys the
    /// object; an unknown id is ignored. Freeing the tiles nulls every cell of the slot, whatever
    /// occupies it.
    /// </summary>
    private void RemoveBuildingFromMap(Building building)
    {
        if (mBuildingControllers.ContainsKey(building.id))
        {
            BuildingController bController = mBuildingControllers[building.id];
            mMapMgr.RemoveBuilding(bController.coordInfo);
            BuildingTranformList.Remove(bController.transform);
            Destroy(bController.gameObject);
            mBuildingControllers.Remove(building.id);
        }
    }

    /// <summary>
    /// Writes mapID into the shared mapInfo and loads the bottom and top background sprites named
    /// from it. For example, map id M loads Home/Map/M_HomeField_Bg_Down and
    /// Home/Map/M_HomeField_Bg_Up.
    /// </summary>
    private void SetMap(string mapID)
    {
        mapInfo.mapID = mapID;
        GameObject bottomMap = backgroundLayer.transform.FindChild("BottomMap").gameObject;
        GameObject topMap = backgroundLayer.transform.FindChild("TopMap").gameObject;
        UI2DSprite bottomSprite = bottomMap.GetComponent<UI2DSprite>();
        UI2DSprite topSprite = topMap.GetComponent<UI2DSprite>();
        Sprite bottomSprite2D = Resources.Load<Sprite>("Home/Map/" + mapID + "_HomeField_Bg_Down");
        bottomSprite.sprite2D = bottomSprite2D;
        Sprite topSprite2D = Resources.Load<Sprite>("Home/Map/" + mapID + "_HomeField_Bg_Up");
        topSprite.sprite2D = topSprite2D;
    }

    private void OnChangeMap(string mapID)
    {
        //播放切换动画
        Debug.Log("OnChangeMap:" + mapID);
        StartCoroutine(_OnChangeMap(mapID));
    }

    /// <summary>
    /// Plays the change effect for 3 s before swapping the background. One physics step later it
    /// stops the duplicator on the effect's Quad child, and it destroys the effect 1.6 s after
    /// that, about 4.6 s in all. Obstacles are reloaded only at the end, so during the animation
    /// the grid still holds the old map's obstacles.
    /// </summary>
    private IEnumerator _OnChangeMap(string mapID)
    {
        //加载地图
        GameObject effectPrefab = Resources.Load<GameObject>("Effects/prefab/change_map");
        GameObject effectObj = Instantiate(effectPrefab) as GameObject;
        Util.SetLayerRecursively(effectObj, LayerMask.NameToLayer("HomeEffectLayer"));
        effectObj.transform.parent = effectLayerObj.transform;
        // Assigning transform.parent keeps the world pose, so the prefab's local position,
        // rotation and scale are copied again to apply them relative to the effect layer.
        effectObj.transform.localPosition = effectPrefab.transform.localPosition;
        effectObj.transform.localRotation = effectPrefab.transform.localRotation;
        effectObj.transform.localScale = effectPrefab.transform.localScale;

        yield return new WaitForSeconds(3);
        SetMap(mapID);
        yield return new WaitForFixedUpdate();
        effectObj.transform.FindChild("Quad").GetComponent<NcDuplicator>().enabled = false;
        yield return new WaitForSeconds(1.6f);
        effectPrefab = null;
        Destroy(effectObj);
        //重绘地图上障碍物位置
        mMapMgr.LoadBlockBuilding();
    }

    private void RemoveCloudeEffect()
    {
    }

    #region Event handler
    /// <summary>
    /// Unselects the building, notifies the listener, then clears the selection.
    /// CancelSelectBuilding does the same without notifying.
    /// </summary>
    private void CancelSelectedBuilding()
    {
        if (mSelectedBuildingController != null)
        {
            mSelectedBuildingController.UnSelectedBuilding();
            if (onBuildingSelectChange != null)
            {
                onBuildingSelectChange(mSelectedBuildingController);
            }
            mSelectedBuildingController = null;
        }
    }

    public void OnMapTap(Vector2 touchPos)
    {
        CancelSelectedBuilding();
    }

    /// <summary>
    /// Map taps are ignored, and balloons receive OnMouseUp. Tapping the already selected building
    /// unselects it. Otherwise the old selection is unselected and reported, and then one of four
    /// things happens. A Completed or UpgradeCompleted building is submitted, a SPACE slot is
    /// selected, a croppable building is cropped, or a Building, Upgrading or Normal building is
    /// selected.
    /// </summary>
    public void OnBulidingTap(GameObject target)
    {
        Debug.Log("target.tag:" + target.name);
        if (target.tag == "Map")
        {
            return;
        }
        if (target.tag == "Balloon")
        {
            target.SendMessage("OnMouseUp");
            return;
        }
        BuildingController bController = target.GetComponent<BuildingController>();
        if (mSelectedBuildingController != null && bController == mSelectedBuildingController)
        {
            CancelSelectedBuilding();
            return;
        }
        if (mSelectedBuildingController != null && mSelectedBuildingController.isSelected)
        {
            mSelectedBuildingController.UnSelectedBuilding();
            if (onBuildingSelectChange != null)
            {
                onBuildingSelectChange(mSelectedBuildingController);
            }
        }
        if (bController.dataSource.state == Building.State.Completed ||
            bController.dataSource.state == Building.State.UpgradeCompleted)
        {
            ComitCompleted(bController.dataSource);
            // A submitted building is left unselected.
            mSelectedBuildingController = null;
        }
        else
        {
            mSelectedBuildingController = bController;
            SoundManager.PlaySound("home/building_tap");
            // SPACE slots are only selected and reported; the crop and state handling below does
            // not apply to them.
            if (mSelectedBuildingController.dataSource.type.Equals(BuildTypes.SPACE))
            {
                mSelectedBuildingController.SelectedBuilding();
                if (onBuildingSelectChange != null)
                {
                    onBuildingSelectChange(bController);
                }
                return;
            }
            Debug.Log("building state:" + mSelectedBuildingController.dataSource.state);
            // Cropping takes priority over selecting and leaves nothing selected.
            if (mSelectedBuildingController.canBeCrop)
            {
                mSelectedBuildingController.Crop();
                mSelectedBuildingController = null;
                return;
            }
            switch (mSelectedBuildingController.dataSource.state)
            {
                case Building.State.Building:
                case Building.State.Upgrading:
                case Building.State.Normal:
                    mSelectedBuildingController.SelectedBuilding();
                    if (onBuildingSelectChange != null)
                    {
                        onBuildingSelectChange(bController);
                    }
                    break;
                case Building.State.Completed:
                case Building.State.UpgradeCompleted:
                    break;
            }
        }
    }
    #endregion Event handler


    /// <summary>
    /// Unlike CancelSelectedBuilding, this does not call onBuildingSelectChange.
    /// </summary>
    public void CancelSelectBuilding()
    {
        if (mSelectedBuildingController != null)
        {
            mSelectedBuildingController.UnSelectedBuilding();
            mSelectedBuildingController = null;
        }
    }

    public void ShowBuildingCompleteEffect(Vector3 pos)
    {
        SoundManager.PlaySoundAlone("home/building_finish_tap");
        Debug.Log("HomeEffectLayer:" + LayerMask.NameToLayer("HomeEffectLayer"));
        // This prefab is loaded on every call, unlike the wood and gold prefabs that Start loads
        // once.
        GameObject effectPrefab = Resources.Load<GameObject>("Effects/prefab/building_finish");
        GameObject effectObj = Instantiate(effectPrefab) as GameObject;
        Util.SetLayerRecursively(effectObj, LayerMask.NameToLayer("HomeEffectLayer"));
        effectObj.transform.parent = effectLayerObj.transform;
        // The effect is rotated -90 degrees about x and placed at the given world position.
        effectObj.transform.eulerAngles = new Vector3(-90, 0, 0);
        effectObj.transform.position = pos;
    }

    public void ShowWoodEffect(Transform building)
    {
        SoundManager.PlaySound("home/wood_effect");
        GameObject effectObj = Instantiate(mWoodEffectPrefab) as GameObject;
        Util.SetLayerRecursively(effectObj, LayerMask.NameToLayer("HomeEffectLayer"));
        effectObj.transform.parent = effectLayerObj.transform;
        // The building's local position, raised by 50 units, is applied as a local position under
        // the effect layer.
        effectObj.transform.localPosition = building.localPosition + Vector3.up * 50;
    }

    public void ShowGoldEffect(Transform building)
    {
        SoundManager.PlaySound("home/gold_effect");
        GameObject effectObj = Instantiate(mGoldEffectPrefab) as GameObject;
        Util.SetLayerRecursively(effectObj, LayerMask.NameToLayer("HomeEffectLayer"));
        effectObj.transform.parent = effectLayerObj.transform;
        effectObj.transform.localPosition = building.localPosition + Vector3.up * 50;
    }

    public void ShowLvUpEffect()
    {
        SoundManager.PlaySoundAlone("home/level_up");
        GameObject effectPrefab = Resources.Load<GameObject>("Effects/prefab/level_up");
        GameObject effectObj = Instantiate(effectPrefab) as GameObject;
        Util.SetLayerRecursively(effectObj, LayerMask.NameToLayer("HomeEffectLayer"));
        effectObj.transform.parent = effectLayerObj.transform;
        effectObj.transform.eulerAngles = new Vector3(-90, 0, 0);
        GameObject effectCamera = GameObject.Find("EffectCamera");
        // The effect is offset by the effect camera's position and scaled with its orthographic
        // size; a size of 6 gives a scale of 5 on every axis.
        effectObj.transform.position += effectCamera.transform.position;
        effectObj.transform.localScale = effectCamera.camera.orthographicSize / 1.2f * Vector3.one;
    }

    public void ShowCloudEffect()
    { }

    /// <summary>
    /// Shows the loading animation and asks the player to finish the building. On the response it
    /// hides the animation, sends the farmer home and marks the upgrade complete.
    /// </summary>
    public void ComitCompleted(Building target)
    {
        BuildingController bController = mBuildingControllers[target.id];
        bController.ShowLoadingAnim();
        Player.instance().finish(target, false, (PomeloResponse obj) =>
        {
            // Unity's overloaded == makes a destroyed controller compare equal to null, so a
            // response that arrives after the scene is torn down is dropped.
            if (this == null)
            {
                return;
            }
            bController.HideLoadingAnim();
            FarmerBackHome(target);
            bController.UpgradeComplete();
        });
    }

    public void ComitCrop(Building target)
    {
        // The reply is ignored here.
        Player.instance().reap(target, (PomeloResponse obj) =>
        {
        });
    }
}
