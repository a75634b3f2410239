/*
 * Maps view types to Resources prefab paths and caches each prefab after its first load, keyed by
 * type.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public static class ViewPrefabs {
	private static Dictionary<Type, string> prefabs_path = new Dictionary<Type, string>();
	private static Dictionary<Type, GameObject> prefabs_loaded = new Dictionary<Type, GameObject>();
	
	static ViewPrefabs(){
		prefabs_path.Add(typeof(MenuList), "prefab2/common/CaiDan");
		prefabs_path.Add(typeof(MailBox), "prefab2/common/MailBox");
		prefabs_path.Add(typeof(TeamPanel), "prefab2/common/teamPanel");
		prefabs_path.Add(typeof(GeneralAdvance), "prefab2/main/Advance_Panel");
		prefabs_path.Add(typeof(ChangeGeneral), "prefab2/main/changewujiang_Panel");
		prefabs_path.Add(typeof(TeamCompare), "prefab2/common/TeamCompare_Panel");

	}
	
	public static GameObject GetPrefab(Type type) {
		GameObject prefab = null;
		if (prefabs_loaded.ContainsKey(type)) {
			prefab = prefabs_loaded[type];
		}
		else if (prefabs_path.ContainsKey(type)) {
			prefab = Resources.Load<GameObject>(prefabs_path[type]);
			// The result is cached even when null, so a bad path is not retried; unregistered
			// types return null without caching.
			prefabs_loaded.Add(type, prefab);
		}
		return prefab;
	}
}
