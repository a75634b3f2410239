/*
 * Builds one plot object per building in the player's save, keeps a controller per building id,
 * and turns map clicks into selection and build actions. Clicks arrive through the base class's
 * mouse down and up handlers, which this component subscribes only while enabled. The single
 * selected controller is the state those handlers share, and the player's create and upgrade
 * events act on it. Start must run InitBuildings before clicks can reach any controller.
 */
using UnityEngine;
using System.Collections.Generic;

public class HomeManager : HomeMapEventHandler
{
	public GameObject uiRoot;
	public GameObject buildingPrefab;
	public Vector3[] spacePosition;
	/// <summary>
	/// The one plot currently selected, or null when nothing is. Each new selection first deselects
	/// the previous one.
	/// </summary>
	private BuildingController mSelectedBuildingController = null;
	/// <summary>
	/// Keyed by building id; Add throws if two saved buildings share an id.
	/// </summary>
	Dictionary<int,BuildingController> mBuildingControllers = new Dictionary<int, BuildingController>();
	void Start ()
	{
		InitBuildings ();
		InitUIDelegate();
	}

	/// <summary>
	/// Subscribing only while enabled means a disabled manager ignores clicks.
	/// </summary>
	void OnEnable()
	{
		AddListener ();
	}

	void OnDisable()
	{
		RemoveListener ();
	}

	void Update ()
	{

	}

	protected override void HandlerOnMouseDown (GameObject target)
	{
		// Pressing on bare map clears the current selection.
		if (target.tag == "map") {
			if(mSelectedBuildingController != null)
			{
				// 取消对上次选中土地的标记
				mSelectedBuildingController.UnSelectedBuilding();
				mSelectedBuildingController = null;
			}
		}
	}
	
	protected override void HandlerOnMouseUp (GameObject target)
	{
		
		// A release on the map is already handled in mouse down, so it is ignored here.
		if (target.tag == "map") {
			return;
		}
		
		
		if(mSelectedBuildingController != null)
		{
			// 取消对上次选中土地的标记
			mSelectedBuildingController.UnSelectedBuilding();
			mSelectedBuildingController = null;
		}
		mSelectedBuildingController = target.GetComponent<BuildingController> ();
		
		// Empty plots are only highlighted, whatever their state.
		if(mSelectedBuildingController.dataSource.type.Equals(BuildTypes.SPACE))
		{
			mSelectedBuildingController.SelectedBuilding();
			return;
		}
		
		// 此时的土地不能进行被收割状态
		if (!mSelectedBuildingController.canBeCrop) {
			
			// When the plot can be cropped, none of these states are handled and the plot stays
			// stored as selected without a highlight.
			switch (mSelectedBuildingController.dataSource.state) 
			{
			// 展示建设界面处理，如建设 升级等
			case Building.State.Building:
			case Building.State.Upgrading:
			case Building.State.Normal:
				mSelectedBuildingController.SelectedBuilding();
				break;
				
			case Building.State.Completed:
				mSelectedBuildingController.BuildComplete();
				break;
				
			case Building.State.UpgradeCompleted:
				mSelectedBuildingController.UpgradeComplete();
				break;
			}
		}
	}


	public void InitBuildings()
	{
		Player player = Player.instance ();
		List<Building> builds = player.builds;
		// Requires a scene object named BuildingFields to parent the plots.
		GameObject parentObj = GameObject.Find ("BuildingFields");
		// 读取玩家信息存档，将每块土地进行初始化
		for (int i=0; i<builds.Count; i++) {
			Building tempBuilding = builds [i];
			// Needs spacePosition to hold at least as many entries as saved buildings; each plot
			// is placed 4 units above its slot, so slot (10,0,5) gives (10,4,5).
			GameObject spaceObj = Object.Instantiate(buildingPrefab, spacePosition [i]+new Vector3(0,4,0), Quaternion.Euler (0, 0, 0)) as GameObject;
			spaceObj.transform.parent = parentObj.transform;
			Transform spaceBk = spaceObj.transform.FindChild ("BuildingTexture");
			GameObject spaceBkObj = spaceBk.gameObject;
			BuildingController buildController = spaceBkObj.GetComponent<BuildingController> ();
			Debug.Log("#######"+tempBuilding);
			buildController.dataSource = tempBuilding;
			mBuildingControllers.Add(tempBuilding.id, buildController);
		}
	}


	public void InitUIDelegate()
	{
		Player player = Player.instance ();
		// These handlers act on the selected plot, so a create or upgrade event expects one to be
		// selected.
		player.onBuildCreate += OnPlayerBuildCreate;
		player.onBuildUpgrade += OnPlayerBuildUpgrade;
	}

	private void OnPlayerBuildCreate(Building building)
	{
		mSelectedBuildingController.BuildingCreate();
	}

	private void OnPlayerBuildUpgrade(Building building)
	{
		mSelectedBuildingController.BuildingUpgrade();
	}

	void OnDestroy()
	{
		Player player = Player.instance ();
		// Guarded because the player instance may already be gone during teardown.
		if (player != null) {
			player.onBuildCreate -= OnPlayerBuildCreate;
			player.onBuildUpgrade -= OnPlayerBuildUpgrade;
		}
	}


	public void BuildingCreate()
	{
		if (mSelectedBuildingController == null) {
			return;
		}

		mSelectedBuildingController.BuildingCreate ();
	}

	public void BuildingUpgrade()
	{
		if (mSelectedBuildingController == null) {
			return;
		}
		mSelectedBuildingController.BuildingUpgrade ();
	}


}
