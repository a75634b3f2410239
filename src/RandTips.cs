/*
 * Returns a random string from the "tips" list in config/rand_tips, reading the file only on the
 * first call.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJson;
/*
 * 随机提示
 * */
public class RandTips
{
 
	static List<string> tips = new List<string>();
	public static string getRandTips()
	{
		LoadTips();
		// The int overload of Random.Range excludes its upper bound, so every index is valid for a
		// non-empty list.
		return tips[UnityEngine.Random.Range(0, tips.Count)];
	}
	static bool mLoaded = false;
	static void LoadTips()
	{
		if(mLoaded)
			return;
		JsonObject jobj = Util.loadJson<JsonObject>("config/rand_tips");
		if (jobj.ContainsKey("tips")) {
			foreach(string tip in (List<object>)jobj["tips"]){
				tips.Add(tip);  
			}
		
		}
		mLoaded = true;
	}
}
