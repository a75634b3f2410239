/*
 * Maps an army's surviving percentage to a unit count and gives per-type offset layouts for
 * walking, attacking or idle, with a boss always shown as one unit at the origin. GetRemainings
 * picks a threshold table by army type and hands it to Resolve. GetFormat picks one of nine static
 * offset arrays. Both tables top out at the length of the matching arrays: 8 for horse, 12 for
 * spear and bow. LoadPerfab keeps a process-wide cache of Resources.Load results keyed by file
 * name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class BattleGlobal
{

	/// <summary>
	/// Pairs a percentage threshold with the unit count shown when the percentage is above it.
	/// </summary>
	public class PercentNumbers{
		[SerializeField] public int m_num;
		[SerializeField] public float m_percentage;

		public PercentNumbers(float percentage, int num)
		{
			m_percentage = percentage;
			m_num = num;
		}
	}

	/// <summary>
	/// Shared by every LoadPerfab call; nothing here removes entries, so each loaded asset stays
	/// referenced for the life of the process.
	/// </summary>
	static Dictionary<string, System.Object> loadCache = new Dictionary<string, System.Object> ();

	private static BattleGlobal instance;

	/// <summary>
	/// Must stay in descending threshold order because Resolve returns the first match. The top
	/// count of 8 equals the length of the horse offset arrays.
	/// </summary>
	private static List<BattleGlobal.PercentNumbers> horseTable = new List<BattleGlobal.PercentNumbers>{
		new BattleGlobal.PercentNumbers(90f, 8),
		new BattleGlobal.PercentNumbers(80f, 7),
		new BattleGlobal.PercentNumbers(70f, 6),
		new BattleGlobal.PercentNumbers(60f, 5),
		new BattleGlobal.PercentNumbers(50f, 4),
		new BattleGlobal.PercentNumbers(35f, 3),
		new BattleGlobal.PercentNumbers(20f, 2),
		new BattleGlobal.PercentNumbers(0.00001f, 1),
		new BattleGlobal.PercentNumbers(0.0f, 0),
	};

	/// <summary>
	/// Descending like horseTable; its top count of 12 equals the length of the spear and archer
	/// offset arrays.
	/// </summary>
	private static List<BattleGlobal.PercentNumbers> normalTable = new List<BattleGlobal.PercentNumbers>{
		new BattleGlobal.PercentNumbers(90f, 12),
		new BattleGlobal.PercentNumbers(80f, 11),
		new BattleGlobal.PercentNumbers(70f, 10),
		new BattleGlobal.PercentNumbers(60f, 9),
		new BattleGlobal.PercentNumbers(50f, 8),
		new BattleGlobal.PercentNumbers(40f, 7),
		new BattleGlobal.PercentNumbers(30f, 6),
		new BattleGlobal.PercentNumbers(20f, 5),
		new BattleGlobal.PercentNumbers(10f, 4),
		new BattleGlobal.PercentNumbers(5f, 3),
		new BattleGlobal.PercentNumbers(3f, 2),
		new BattleGlobal.PercentNumbers(0.00001f, 1),
		new BattleGlobal.PercentNumbers(0.0f, 0),
	};

	/// <summary>
	/// Offsets lie in the XZ plane with y always zero.
	/// </summary>
	private static Vector3[] SpearIdealFormat = new Vector3[] 
	{
		new Vector3(0, 0, 0.15f), 
		new Vector3(0, 0, -0.15f), 
		new Vector3(-0.4f, 0, -0.15f), 
		new Vector3(0.4f, 0, -0.15f), 
		new Vector3(-0.4f, 0, 0.15f), 
		new Vector3(0.4f, 0, 0.15f), 
		new Vector3(0, 0, 0.45f), 
		new Vector3(0, 0, -0.45f), 
		new Vector3(-0.4f, 0, 0.45f), 
		new Vector3(0.4f, 0, 0.45f), 
		new Vector3(-0.4f, 0, -0.45f), 
		new Vector3(0.4f, 0, -0.45f)
	};

	private static Vector3[] SpearWalkFormat = new Vector3[] 
	{
		new Vector3(0, 0, 0), 
		new Vector3(-0.2f, 0, 0.2f), 
		new Vector3(0.2f, 0, 0.2f), 
		new Vector3(-0.25f, 0, -0.2f), 
		new Vector3(0.25f, 0, -0.2f), 
		new Vector3(0, 0, 0.4f),
		new Vector3(0, 0, -0.4f), 
		new Vector3(-0.15f, 0, 0.6f),
		new Vector3(0.15f, 0, 0.6f),
		new Vector3(-0.3f, 0, -0.6f),
		new Vector3(0.3f, 0, -0.6f),
		new Vector3(0, 0, 0.8f)
	};

	private static Vector3[] SpearAttackFormat = new Vector3[] 
	{
		new Vector3(0, 0, 0),
		new Vector3(0, 0, 0.2f),
		new Vector3(-0.25f, 0, 0.1f), 
		new Vector3(0.25f, 0, 0.1f), 
		new Vector3(-0.25f, 0, -0.1f), 
		new Vector3(0.25f, 0, -0.1f),
		new Vector3(-0.5f, 0, 0), 
		new Vector3(0.5f, 0, 0),
		new Vector3(-0.5f, 0, -0.2f), 
		new Vector3(0.5f, 0, -0.2f),
		new Vector3(-0.75f, 0, -0.1f), 
		new Vector3(0.75f, 0, -0.1f)
	};

	private static Vector3[] ArcherIdealFormat = new Vector3[] 
	{
		new Vector3(-0.15f, 0, -0.08f), 
		new Vector3(0.15f, 0, -0.08f), 
		new Vector3(-0.15f, 0, 0.24f), 
		new Vector3(0.15f, 0, 0.24f), 
		new Vector3(-0.15f, 0, -0.4f), 
		new Vector3(0.15f, 0, -0.4f), 
		new Vector3(-0.45f, 0, 0.08f), 
		new Vector3(0.45f, 0, 0.08f), 
		new Vector3(-0.45f, 0, -0.24f), 
		new Vector3(0.45f, 0, -0.24f), 
		new Vector3(-0.45f, 0, 0.4f), 
		new Vector3(0.45f, 0, 0.4f)
	};

	private static Vector3[] ArcherWalFormat = new Vector3[] 
	{
		new Vector3(0, 0, 0), 
		new Vector3(-0.2f, 0, 0.2f), 
		new Vector3(0.2f, 0, 0.2f), 
		new Vector3(-0.25f, 0, -0.2f), 
		new Vector3(0.25f, 0, -0.2f), 
		new Vector3(0, 0, 0.4f), 
		new Vector3(0, 0, -0.4f),
		new Vector3(-0.15f, 0, 0.6f), 
		new Vector3(0.15f, 0, 0.6f),
		new Vector3(-0.3f, 0, -0.6f), 
		new Vector3(0.3f, 0, -0.6f),
		new Vector3(0, 0, 0.8f)
	};

	private static Vector3[] ArcherAttackFormat = new Vector3[] 
	{ 
		new Vector3(-0.24f, 0, -0.05f), 
		new Vector3(0.24f, 0, -0.05f), 
		new Vector3(-0.08f, 0, 0.25f), 
		new Vector3(0.08f, 0, 0.25f), 
		new Vector3(-0.4f, 0, 0.15f), 
		new Vector3(0.4f, 0, 0.15f), 
		new Vector3(-0.56f, 0, -0.15f), 
		new Vector3(0.56f, 0, -0.15f), 
		new Vector3(-0.72f, 0, 0.05f), 
		new Vector3(0.72f, 0, 0.05f), 
		new Vector3(-0.88f, 0, -0.25f), 
		new Vector3(0.88f, 0, -0.25f)
	}; 
	
	private static Vector3[] HorseIdealFormat = new Vector3[] 
	{ 
		new Vector3(-0.19f, 0, 0.0f), 
		new Vector3(0.19f, 0, 0.0f), 
		new Vector3(0f, 0, 0.38f), 
		new Vector3(0f, 0, -0.38f), 
		new Vector3(-0.38f, 0, 0.38f), 
		new Vector3(0.38f, 0, 0.38f), 
		new Vector3(-0.38f, 0, -0.38f), 
		new Vector3(0.38f, 0, -0.38f)
	};

	private static Vector3[] HorseWalkFormat = new Vector3[] 
	{ 
		new Vector3(0.1f, 0, 0.13f), 
		new Vector3(-0.12f, 0, -0.13f), 
		new Vector3(-0.1f, 0, 0.39f), 
		new Vector3(0.12f, 0, -0.39f), 
		new Vector3(0.08f, 0, 0.65f), 
		new Vector3(-0.14f, 0, -0.65f), 
		new Vector3(-0.08f, 0, 0.91f), 
		new Vector3(0.14f, 0, -0.91f)
	};

	private static Vector3[] HorseAttackFormat = new Vector3[] 
	{ 
		new Vector3(-0.1f, 0, 0), 
		new Vector3(0.1f, 0, 0), 
		new Vector3(-0.3f, 0, 0.18f), 
		new Vector3(0.3f, 0, 0.18f), 
		new Vector3(-0.5f, 0, -0.18f), 
		new Vector3(0.5f, 0, -0.18f), 
		new Vector3(-0.7f, 0, 0), 
		new Vector3(0.7f, 0, 0)
	};
	
	/// <summary>
	/// Creates the instance lazily on first call, with no locking.
	/// </summary>
	public static BattleGlobal GetInstance()
	{
		if (instance == null)
		{
			instance = new BattleGlobal();
		}
		
		return instance;
	}

	//death = 100% - percent
	public static int GetRemainings(float percent, BattleArmy.ArmyType type, bool isBossPrefab = false)
	{
		//for boss, always remainings one monster
		if (isBossPrefab) 
		{
			return 1;
		}

		// Any army type other than these three gets 0 units.
		switch (type)
		{
		case BattleArmy.ArmyType.Army_Type_Spear:
			return Resolve(percent, normalTable);
		case BattleArmy.ArmyType.Army_Type_Horse:
			return Resolve(percent, horseTable);
		case BattleArmy.ArmyType.Army_Type_Bow:
			return Resolve(percent, normalTable);
		}

		return 0;
	}


	/// <summary>
	/// Scans in table order and returns the count of the first entry whose threshold is strictly
	/// below the percentage. Example on horseTable: 55 fails 90 to 60, passes 50, and gives 4.
	/// 0.00002 gives 1. Exactly 0 or a negative value matches nothing, so the Last() fallback gives
	/// 0. An empty table makes Last() throw.
	/// </summary>
	public static int Resolve(float percentage, List<BattleGlobal.PercentNumbers> table)
	{
		foreach (BattleGlobal.PercentNumbers item in table) 
		{
			if(percentage > item.m_percentage) return item.m_num;
		}
		
		return table.Last().m_num;
	}

	public static T LoadPerfab<T>(string filename)
	{
		System.Object retObj;
		// A null result from Resources.Load is cached too, so a missing asset is not looked up
		// again. If the object cannot be cast to T, the cast throws.
		if(!loadCache.TryGetValue(filename, out retObj))
		{
			retObj = Resources.Load(filename);
			loadCache.Add(filename, retObj);
		}
		return (T)retObj;
	}

    public static Vector3[] GetFormat(BattleArmy.ArmyType type, BattleArmy.ArmyFormat format, bool isBossPrefab = false)
	{
		//for boss, always remainings one monster
		if (isBossPrefab) 
		{
			// Builds a fresh one-element array, unlike the shared arrays returned below.
			return new Vector3[] {new Vector3(0,0,0)};
		}

		Vector3[] ret = null;
		// The static arrays are returned by reference, so a caller that changes their elements
		// changes them for every later call. Any format other than Walk or Attack gets the Ideal
		// layout. An unlisted army type returns null.
		switch (type)
		{
		case BattleArmy.ArmyType.Army_Type_Bow:
			if(format == BattleArmy.ArmyFormat.Format_Walk)
			{
				ret = ArcherWalFormat;
			}
			else if(format == BattleArmy.ArmyFormat.Format_Attack)
			{
				ret = ArcherAttackFormat;
			}
			else
			{
				ret = ArcherIdealFormat;
			}
			break;
		case BattleArmy.ArmyType.Army_Type_Horse:
			if (format == BattleArmy.ArmyFormat.Format_Walk)
			{
				ret = HorseWalkFormat;
			}
			else if (format == BattleArmy.ArmyFormat.Format_Attack)
			{
				ret = HorseAttackFormat;
			}
			else
			{
				ret = HorseIdealFormat;
			}
			break;
		case BattleArmy.ArmyType.Army_Type_Spear:
			if (format == BattleArmy.ArmyFormat.Format_Walk)
			{
				ret = SpearWalkFormat;
			}
			else if (format == BattleArmy.ArmyFormat.Format_Attack)
			{
				ret = SpearAttackFormat;
			}
			else
			{
				ret = SpearIdealFormat;
			}
			break;
		}
		return ret;
	}
}
