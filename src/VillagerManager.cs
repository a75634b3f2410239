/*
 * Spawns villagers on the home map and, every 50th frame, sends idle ones to random free tiles.
 * Start reads the sibling HomeController and the player level and passes the level to
 * InitVillagers. Update calls Run for each sleeping villager and for each working one whose work
 * time exceeds a random 10 to 39 seconds. Run asks MapFieldManager for a path and removes and
 * destroys the villager when none comes back.
 */
using UnityEngine;
using System.Collections.Generic;

public class VillagerManager : MonoBehaviour {

	private HomeController homeController;

	void Start () {
		homeController = GetComponent<HomeController>();
			
		InitVillagers(transform.parent.FindChild("BackgroundLayer"),
				Player.instance().level);

	}
	
	
	
	// Update is called once per frame
	void Update () {
		if(Time.frameCount % 50 != 0) {
			return;
		}
		
		for(int i = 0; i < mVillagers.Count; ++i) {
			VillagerController vc = mVillagers[i];
			int random = Random.Range(10, 40);
			switch(vc.state) {
			case VillagerController.States.Sleep:
				Run(vc);
				break;
			case VillagerController.States.Work:
				if(vc.workTimer > random) {
					Run(vc);
				}
				break;
			case VillagerController.States.Move:
				break;
			}
		}
		
	}
	
	
	private void Run(VillagerController villager) {
		Vector2 start = MapFieldManager.Instance().PositionToTile(villager.gameObject.transform.localPosition);
		Vector2 end = FindRandomFreeCoord();
		if(start.x == end.x && start.y == end.y) {
			return;
		}
		List<Vector3> path = MapFieldManager.Instance().FindPath(start, end);
		if(path == null || path.Count == 0) {
			mVillagers.Remove(villager);
			Destroy(villager.gameObject);
		} else {
			villager.MoveToWork(path);
		}
	}
	
	private Vector2 FindRandomFreeCoord () {
		int arrayX = MapFieldManager.Instance().Tiles.GetLength(0);
		int arrayY = MapFieldManager.Instance().Tiles.GetLength(1);
		int randomRow, randomColumn;
		while (true) {
			// Integer Random.Range excludes its maximum, so rows run 0 to arrayX - 2 and columns 0
			// to arrayY - 2. Cells with row above 21 and column below 19, or the reverse, are
			// rejected, and the loop repeats until a cell has no building.
			randomRow = Random.Range(0, arrayX - 1);
			randomColumn = Random.Range(0, arrayY - 1);	
			if(randomRow > 21 && randomColumn < 19) continue;
			if(randomColumn > 21 && randomRow < 19) continue;
			if(MapFieldManager.Instance().BuildingCoords[randomRow, randomColumn] == null) break;
		}
	
		return new Vector2(randomRow, randomColumn);
	}
	
	/// <summary>
	/// 每级10%小村民，当级别达到10级时，再按每5级10%小村民计数
	/// </summary>
	public void InitVillagers(Transform background, int lv) {
		// The level is capped at 100. Levels up to 10 give ceil(lv / 2), so 5 gives 3. Higher
		// levels give 4 plus one per five levels past 10, so 27 gives 4 + 3 = 7.
		lv = Mathf.Min(lv, 100);
		int villagers = 0;
		if(lv <= 10) {
			villagers = Mathf.CeilToInt(lv / 2f);
		} else {
			lv -= 10;
			villagers = 4 + Mathf.FloorToInt(lv / 5);
		}

		
		GameObject go1 = Resources.Load("Home/Villager") as GameObject;
		for(int i = 0; i < villagers; ++i) {
			// 实例化农民，并且设定初始位置
			GameObject go = Instantiate(go1) as GameObject;
			go.transform.parent = background;
			
			// 随机取一个坐标
			Vector2 coord = FindRandomFreeCoord();
			Vector2 pos = MapFieldManager.Instance().Tiles[(int)coord.x, (int)coord.y] + new Vector2(0, -5);
			go.transform.localPosition = pos;
			
			VillagerController vc = go.GetComponent<VillagerController>();
			vc.manager = this;
			vc.homeController = homeController;
			
			int type = Random.Range(1, 4); // [1,3]
			vc.type = (VillagerController.Types)type;

			// Odd-indexed villagers start working at their spawn point, and the rest stay asleep
			// until Update sends them off.
			if(i % 2 != 0) {
				vc.WorkAt(pos);
			}
			
			mVillagers.Add(vc);
		}
		go1 = null;
	}
	
	private List<VillagerController> mVillagers = new List<VillagerController>();
}
