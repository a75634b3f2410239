/*
 * Stores a building's numeric stats as a map from key to float, built from a JSON config that
 * keeps only positive values. A copy for a given level multiplies every value of the base stats by
 * that level. Add merges another set into this one, summing values key by key. Static tables give
 * each stat key a display name, FormatPropertyValue picks a display format for each key, and
 * reading a missing key returns 0.
 */
using System;
using System.Collections.Generic;
using SimpleJson;

public class BuildingProperty {
	public static Dictionary<string,string> PropertyNames;
	private static Dictionary<string, int> ang;
	public Dictionary<string, float> list = new Dictionary<string, float>();

	/// <summary>
	/// The level-1 set that scaled copies are derived from; it is null for sets built from config
	/// or from the empty constructor.
	/// </summary>
	private BuildingProperty _base;

	public BuildingProperty() {
	}

	public BuildingProperty(BuildingProperty instance, int level) {
		// Scaling always starts from the first base, so copies do not compound: asking a level-2
		// copy for level 3 gives base times 3, not times 6.
		_base = instance._base != null ? instance._base : instance;
		list = new Dictionary<string, float>(_base.list);
		// The keys are copied into a list first, because writing to the dictionary while
		// enumerating its own Keys would invalidate the enumerator.
		var keys = new List<string>(list.Keys);
		keys.ForEach(
			delegate(string key) {
				list[key] *= level;
			}
		);
	}

	public BuildingProperty(JsonObject cfg) {
		foreach(KeyValuePair<string, object> row in cfg) {
			float val = Convert.ToSingle(row.Value);
			
			// Zero and negative values are dropped, so those stats read back as 0 through the
			// indexer.
			if(val > 0) {
				list.Add(row.Key, val);
			}
		}
	}
	static BuildingProperty() {
			//宏观属性，不可以代入计算
			//生产产品：product_speed（生产速度）
			//建筑血量：building_hp（血量）
			//建筑士气：building_atk（士气）
			//阵谋略：building_heal（阵谋略）
		PropertyNames = new Dictionary<string, string>();
		PropertyNames.Add("food", "粮草");
		PropertyNames.Add("cost", "统帅");
		PropertyNames.Add("skill", "技能增长速度");
		PropertyNames.Add("hp2", "枪兵兵力");
		PropertyNames.Add("atk2", "枪兵攻击力");
		PropertyNames.Add("bra2", "枪兵谋略");
		PropertyNames.Add("hp3", "骑兵兵力");
		PropertyNames.Add("atk3", "骑兵攻击力");
		PropertyNames.Add("bra3", "骑兵谋略");
		PropertyNames.Add("hp4", "弓兵兵力");
		PropertyNames.Add("atk4", "弓兵攻击力");
		PropertyNames.Add("bra4", "弓兵谋略");
		PropertyNames.Add("hp", "阵兵力");
		PropertyNames.Add("atk", "阵攻击力");
		PropertyNames.Add("bra", "阵谋略");
		PropertyNames.Add("max_gold", "最大产量");
		PropertyNames.Add("max_wood", "最大产量");
		PropertyNames.Add("product_speed", "生产速度");
		PropertyNames.Add("building_hp", "阵血量");
		PropertyNames.Add("building_atk", "阵攻击力");
		PropertyNames.Add("building_heal", "阵谋略");
	}
	public BuildingProperty getByLevel(int level) {
		return new BuildingProperty(this, level);
	}
	
	public void Add(BuildingProperty property) {
		foreach(KeyValuePair<string, float> row in property.list) {
			if(list.ContainsKey(row.Key)) {
				list[row.Key] += row.Value;
			} else {
				list.Add(row.Key, row.Value);
			}
		}
	}
	/// <summary>
	/// A missing key yields 0 instead of throwing, so the int accessors below work for any
	/// building.
	/// </summary>
	public float this[string key] {
		get {
			if(!list.ContainsKey(key)) {
				return 0;
			}
			return list[key];
		}
	}
	
	public int goldMax {
		get {
			return (int)this["max_gold"];
		}
	}
	
	public int woodMax {
		get {
			return (int)this["max_wood"];
		}
	}
	
	public int productSpeed {
		get {
			return (int)this["product_speed"];
		}
	}
	
	public static string FormatPropertyValue(string name, float val) {
		switch(name) {
			case "max_gold":
			case "max_wood":
				return string.Format("{0:G}", val);
			case "product_speed":
				return string.Format("{0:G}/小时", val);
			case "cost":
			case "food":
				return string.Format("+{0:G}", val);
			default:
				// Any key not listed above is shown as a percentage with one decimal, e.g. 2.5
				// becomes "+2.5%".
				return string.Format("+{0:F1}%", val);
		}
	}
}
