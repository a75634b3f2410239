/// <summary>
/// CAVALRY and ARCHER share names with ArmyTypes but not numbers: CAVALRY is 3 there and 8 here.
/// </summary>
public enum BuildTypes
{
	SPACE					= 0,
	HOME					= 1,
	FARM					= 2,
	BARRACK					= 3,	// 兵营
	DRILL					= 4,	// 演兵场
	SCHOOL					= 5,	// 训练营
	SKILL					= 6,	// 军事学院
	GUNNER					= 7,	// 投石兵营
	CAVALRY					= 8,	// 机动骑兵营
	ARCHER					= 9,	// 兵工厂
	DRILL_PIKEMAN			= 10,	// 剑盾土兵猛训营
	DRILL_CAVALRY			= 11,	// 骑兵统帅猛训营
	DRILL_ARCHER			= 12,	// 长弓手副将猛训营
	SCHOOL_PIKEMAN			= 13,	// 剑盾土兵强训营
	SCHOOL_CAVALRY			= 14,	// 骑兵统帅强训营
	SCHOOL_ARCHER			= 15,	// 长弓手副将强训营
	FARMHOUSE				= 16,	// 农业
	SHOP					= 17,	// 商贸
	SAWMILL					= 18,	// 林业
	DEFEND					= 19,	// 守城
	ATK						= 20,	// 攻城
	HOSPITAL				= 21,	// 医院
	VETERAN_BARRACK			= 22,	// 老兵兵营
	DRILL2					= 23,	// 演兵场二
	SCHOOL2					= 24,	// 训练营二
	PALACE					= 25,	// 王宫

	SKILL2					= 26,	// 军事学院

	DRILL_PIKEMAN_CAVALRY   = 27,	// 剑盾土兵骑兵统帅猛训营
	DRILL_ARCHER_PIKEMAN	= 28,	// 弓箭手剑盾土兵猛训营
	DRILL_ARCHER_CAVALRY	= 29,	// 弓箭手统帅骑兵猛训营
	SCHOOL_PIKEMAN_CAVALRY  = 30,	// 剑盾土兵骑兵统帅强训营
	SCHOOL_ARCHER_PIKEMAN	= 31,	// 弓箭手剑盾土兵强训营
	SCHOOL_ARCHER_CAVALRY	= 32,	// 弓箭手统帅骑兵训营

	SUPPORT					= 33,   // 指定协防
	OBSTACLE				= 34,	// 障碍物

	/// <summary>
	/// Jumps to 99, so 35 to 98 are unnamed values.
	/// </summary>
	SHIELD					= 99,   // 守护之盾，用于显示守卫官邸
}
