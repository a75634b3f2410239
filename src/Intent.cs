/*
 * Carries a set of bit flags and a table of string-keyed extras to a popup; keys that are absent
 * read back as null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class Intent {
    public bool return_result;
	public static int FLAG_CLEAN_ALL = 0x00000020;

	public int flag;
	public void setFlag(int fg) { flag = fg; }
	public void addFlag(int fg) { flag |= fg; }
	/// <summary>
	/// True only when every bit of fg is set: with flag 0x21, hasFlag(0x20) is true and
	/// hasFlag(0x22) is false.
	/// </summary>
	public bool hasFlag(int fg) { return (flag & fg) == fg; }

	
	private Hashtable data = new Hashtable();

	public Intent() {

	}

	public Intent(string key, object val) {
		data.Add(key, val);
	}
	
	public Intent(Dictionary<string, object> dict) {
		foreach (var kv in dict) {
			data.Add(kv.Key, kv.Value);
		}
	}

	public object this[string key] {
		get {
			if (data.ContainsKey(key))
				return data[key];
			else
				return null;
		}
	}

	/// <summary>
	/// Returns null when the key is absent, holds null, or holds a value that is not a T.
	/// </summary>
	public T getExtra<T>(string key) where T : class {
		if (data.ContainsKey(key) && data[key] != null)
			return data[key] as T;
		else
			return null;
	}
}
