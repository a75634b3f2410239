/*
 * Holds a static key/value store of objects shared across the process. setData adds or overwrites
 * an entry, and getData returns null or default when the key is missing and can remove the entry
 * on read. lastEnlistGeneral reads and writes one fixed key through the typed getter.
 */
using UnityEngine;
using System.Collections.Generic;

public class DataCache {
	private static Dictionary<string, object> cache = new Dictionary<string, object>();
	
	public static GeneralModel lastEnlistGeneral {
		get { return getData<GeneralModel>(Key_Last_EnList_General); }
		set { setData(Key_Last_EnList_General, value); }
	}
	
	private static string Key_Last_EnList_General = "LastEnlistGeneral";
	
	public static void setData(string key, object data)
	{
		if(cache.ContainsKey(key)) {
			cache[key] = data;
		}
		else {
			cache.Add(key, data);
		}
	}
	
	/// <summary>
	/// Gets the data.
	/// </summary>
	/// <returns>The data.</returns>
	/// <param name="key">Key.</param>
	/// <param name="doRemove">Whethre do remove after get.</param>
	public static object getData(string key, bool doRemove=false) {
		if(cache.ContainsKey(key)) {
			object val = cache[key];
			if(doRemove) {
				remove(key);
			}
			return val;
		}
		return null;
	}
	
	
	public static T getData<T>(string key, bool doRemove=false) {

		T val;
		if(cache.ContainsKey(key)) {
			// The stored object is cast directly, so a value of another type under this key throws
			// InvalidCastException; a missing key gives default(T), for example 0 for int.
			val = (T)cache[key];
			if(doRemove) {
			    cache.Remove(key);
			}
		}
		else {
		    val = default(T);
		}
		return val;
	}
	
	public static bool remove(string key) {
		return cache.Remove(key);
	}
}
