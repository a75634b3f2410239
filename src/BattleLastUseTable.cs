/*
 * Rate-limits keyed actions: Touch reports whether a key is new or its last touch is older than
 * the timeout.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleLastUseTable {


	private Dictionary<string, float> m_table;
	/// <summary>
	/// Stays 0 until SetTimeout is called, so any strictly later touch passes.
	/// </summary>
	private float m_timeout;
	public BattleLastUseTable()
	{
		m_table = new Dictionary<string, float>();
	}

	public void SetTimeout(float timeout)
	{
		m_timeout = timeout;
	}

	public bool Touch(string key, float time)
	{
		bool ret = false;
		float tmpTime = 0.0f;
		if(m_table.TryGetValue(key, out tmpTime))
		{
			// At exactly the timeout this is still false.
			if(tmpTime + m_timeout < time)
			{
				ret = true;
			}
		}
		else
		{
			ret = true;
		}
		// The time is recorded even when false is returned, so repeated touches inside the window
		// keep pushing it forward.
		m_table[key] = time;
		return ret;
	}
}
