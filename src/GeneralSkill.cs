/*
 * Builds a skill record from one JSON config object, copying its fields into public members and
 * keeping the raw object in cfg.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SimpleJson;

public class GeneralSkill
{
	public int cost;
	public int id;
	public string desc;
	public string name;
	public int type;
	public object[] range;
	public object[] param;
	public SimpleJson.JsonObject cfg;

	public string effectdescName;
	public string effectdescValue;
	public string propertydesc;
	public string spelldesc;
	public string typedesc;

	/// <summary>
	/// Keys type, cost, id, name, info, range and params are indexed directly and must all be
	/// present; each description field below is read only when its key exists, otherwise it stays
	/// null.
	/// </summary>
	public GeneralSkill (SimpleJson.JsonObject cfg)
	{
		this.cfg = cfg;
		type = Convert.ToInt32 (cfg ["type"]);
		cost = Convert.ToInt32 (cfg ["cost"]);
		id = Convert.ToInt32 (cfg ["id"]);
		name = Convert.ToString (cfg ["name"]);
		desc = Convert.ToString (cfg ["info"]);
		range = ((List<object>)cfg ["range"]).ToArray ();
		param = ((List<object>)cfg ["params"]).ToArray ();
		if (cfg.ContainsKey ("effectdesc")) {
			// The first array element becomes effectdescName and the second effectdescValue; any
			// further elements are ignored.
			JsonArray arr = (JsonArray)cfg ["effectdesc"];
			effectdescName = Convert.ToString (((List<object>)arr) [0]);
			effectdescValue = Convert.ToString (((List<object>)arr) [1]);
		}
		if (cfg.ContainsKey ("propertydesc")) {
			propertydesc = Convert.ToString (cfg ["propertydesc"]);
		}
		if (cfg.ContainsKey ("spelldesc")) {
			spelldesc = Convert.ToString (cfg ["spelldesc"]);                        
		}
		if (cfg.ContainsKey ("typedesc")) {
			typedesc = Convert.ToString (cfg ["typedesc"]);
		}
	}

}
