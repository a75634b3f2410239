/*
 * Builds a building's static definition from the InitBuilding JSON, which is loaded on first
 * access and then cached. getTemplate looks up the entry under the type's integer value as a
 * string and returns a fresh template on every call. One overload also stamps a level and a slot
 * index on the result. Time, cost and max-level fields stay 0 when absent, and a missing property
 * block gives an empty property set.
 */
using System;
using SimpleJson;
using UnityEngine;

public class BuildingTemplate {
	private static SimpleJson.JsonObject _templateConfig;

	public BuildTypes type;
	public string name = string.Empty;
	public string desc = string.Empty;
	public int time;
	public int gold;
	public int wood;
	public int gem;
	public int pic;
	public bool isKeep;
	public int keepBuildingIdx;
	public int level = 1;
	private Texture _texture;
	public int maxLevel;

	public BuildingProperty property;

	public BuildingTemplate(BuildTypes pType, JsonObject cfg) {
		type = pType;
		name = Convert.ToString(cfg["name"]);
		desc = Convert.ToString(cfg["desc"]);

		if(cfg.ContainsKey("time")) {
			time = Convert.ToInt32(cfg["time"]);
		}
		if(cfg.ContainsKey("gold")) {
			gold = Convert.ToInt32(cfg["gold"]);
		}
		if(cfg.ContainsKey("wood")) {
			wood = Convert.ToInt32(cfg["wood"]);
		}
		if(cfg.ContainsKey("gem")) {
			gem = Convert.ToInt32(cfg["gem"]);
		}
		if(cfg.ContainsKey("max_level")) {
			maxLevel = Convert.ToInt32(cfg["max_level"]);
		}
		
		if(cfg.ContainsKey("property")) {
			property = new BuildingProperty(cfg["property"] as JsonObject);
		} else {
			property = new BuildingProperty();
		}
	}
	public static JsonObject templateConfig {
		get {
			if(_templateConfig == null) {
				_templateConfig = Util.loadJson<JsonObject>("InitBuilding");
			}
			return _templateConfig;
		}
	}
	public static BuildingTemplate getTemplate(BuildTypes type) {
		// The key is the numeric enum value, e.g. a type whose value is 3 is looked up under "3".
		string t_key = ((int)type).ToString();
		JsonObject cfg = (JsonObject)templateConfig[t_key];
		
		BuildingTemplate template = new BuildingTemplate(type, cfg);
		return template;
	}
	
	public static BuildingTemplate getTemplate(BuildTypes type, int level, int idx) {
		BuildingTemplate template = getTemplate(type);
		// Each call creates a new object, so setting the level and index here leaves other
		// templates of the same type unchanged.
		template.level = level;
		template.keepBuildingIdx = idx;
		return template;
	}
	
	public Texture texture {
		get {
			return _texture;
		}
	}
}
