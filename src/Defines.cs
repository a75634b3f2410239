/*
 * Holds the game's shared configuration in one static class: version constants, server endpoints
 * and an account tag, tables that map item types to sprite names and Chinese descriptions, lock
 * hints, unread-badge keys, recruit costs, battle-failure guide entries and window prefab paths.
 * Most tables are plain dictionaries filled by static initializers and read by other code through
 * their keys. The static constructor runs after every field initializer and overwrites the gateway
 * addresses and the account flag, so the values in those field declarations are not the ones other
 * code sees. Only a few members carry logic: the isPlayerAiApply property writes its value to
 * PlayerPrefs through GetPrefKey, and getLevelRangeKey and getLevelRange turn a number into
 * buckets of the levelrange table.
 */
using UnityEngine;
using System.Collections.Generic;


public static class Defines
{
    /// <summary>
    /// The static constructor replaces this value after the initializer runs, so change the
    /// assignment there to change what other code reads.
    /// </summary>
    public static string ACCOUNT_FLAG = "lanvario";

    /// <summary>
    /// These version values are const, so they are fixed at compile time, unlike the static fields
    /// below, which can be reassigned while the game runs.
    /// </summary>
    public const string APP_VERSION = "1.0";
    public const int APP_VERSION_CODE = 1;
    public const int BUILD_VERSION = 2015051501;
    public const string HTTP_SECRET_KEY = "YOUR_HTTP_SECRET_KEY";
    public static bool InReview = false;
    public static bool ShowLogo = true; // 在进入游戏时，显示Logo
    /// <summary>
    /// Like ACCOUNT_FLAG, both gateway fields are reassigned in the static constructor, and other
    /// code sees the values set there rather than these.
    /// </summary>
    public static string HTTP_GATE_URL = "http://192.168.1.10:8006/";
    public static string HTTP_GATE_URL_BACKUP = "";
    public const string API_SECRET_KEY = "YOUR_API_SECRET_KEY";
    public const string PIC_SERVER_URL = "http://sgdata.example/";

    public static string[] UMENG_CHANNELS = { "Default_V02", "test_friend", "vc", "vc_cy", "fx_37wan", "fx_3kwan", "fx_sina", "fx_mengxiang", "fx_ly", "fx_juren", "fx_49you", "fx_dgd", "fx_qc", "tibo", "fx", "1.5sc", "jy", "wyx" };
    /// <summary>
    /// Index into the channel list above; its value at type initialization decides
    /// STATISTICS_PLATFORM, and 0 selects the first entry.
    /// </summary>
    public static int UEMNG_INDEX = 0;

    public static string TD_APPKEY = "YOUR_TALKINGDATA_APPKEY";

    public static string UMENG_APPKEY = "YOUR_UMENG_APPKEY";

    /// <summary>
    /// Static initializers run in textual order, so the channel list and index above are already
    /// set when this line runs. The string is copied once, and later changes to UEMNG_INDEX do not
    /// update it. An index outside 0..17 would make type initialization throw.
    /// </summary>
    public static string STATISTICS_PLATFORM = UMENG_CHANNELS[UEMNG_INDEX];

    public const int TEAM_UNLOCK_LEVEL_POSITION_5 = 25; // 输出5号位置的武将槽位等级


    /// <summary>
    /// Six Vector3 values, indexed 0 to 5, all with a z of 0.
    /// </summary>
    public static Vector3[] genderalsDefaultPositions = {
				new Vector3 (228, 85, 0), 
				new Vector3 (130, 112, 0 ),
				new Vector3 (325, 112, 0), 
				new Vector3 (228 , 170, 0), 
				new Vector3 (130, 0, 0), 
				new Vector3 (325, 0, 0), 
		}; 

	/// <summary>
	/// Twenty bucket labels: bucket i covers 10*i to 10*i+9, except bucket 0, which starts at 1.
	/// getLevelRangeKey returns indexes into this array and getLevelRange returns slices of it, so
	/// adding buckets also raises the upper clamp there.
	/// </summary>
	private static string[] levelrange = { "1-9", "10-19", "20-29", "30-39", "40-49", "50-59", "60-69", "70-79", "80-89", "90-99", "100-109", "110-119", "120-129", "130-139", "140-149", "150-159", "160-169", "170-179", "180-189", "190-199" };

	public const int BUILD_MAIN = 1;

	public const string BUILDING_ATLAS_1 = "Home/building_1";
	public const string BUILDING_ATLAS_2 = "Home/building_2";
	/// <summary>
	/// Both timeouts equal 10000; the request timeout is written as a product but holds the same
	/// value.
	/// </summary>
	public const int NETWORK_TIMEOUT_CONNECT = 10000; // 连接超时时间
	public const int NETWORK_TIMEOUT_REQUEST = 10 * 1000; // 请求超时时间

	public const bool NETWORK_DISABLED = false;

	#region items图片显示
	
	/// <summary>
	/// The indexer throws KeyNotFoundException for a type with no entry, such as GeneralFragment,
	/// Equip or EquipPiece, which have descriptions in item_desc but no sprite here. Food and
	/// FoodPk share the same sprite.
	/// </summary>
	public static Dictionary<GameItemType, string> itemSpriteNames = new Dictionary<GameItemType, string>()
	{
		{GameItemType.Fp, "icon_popularity"},
		{GameItemType.Gem, "icon_yu"},
		{GameItemType.Gold, "icon_gold"},
		{GameItemType.Wood, "icon_wood"},
		{GameItemType.SoulGreen, "icon_wuhun_green"},
		{GameItemType.SoulBlue, "icon_wuhun_blue"},
		{GameItemType.SoulPurple, "icon_wuhun_purple"},
        {GameItemType.Exp, "icon_exp"},
		{GameItemType.Food, "icon_wheat"},
		{GameItemType.GenExpPk, "icon_elixir"},
        {GameItemType.Gem_Blue, "icon_yu_blue"},
        {GameItemType.Gem_Zi, "icon_yu_purple"},
		{GameItemType.FoodPk, "icon_wheat"},//粮草包
		{GameItemType.GoldPk, "icon_goldfu"},//招财符
		{GameItemType.StockPk, "icon_timber"},//伐木令
		{GameItemType.SecretShopKey, "icon_refresh"}, //刷新令
		{GameItemType.Coupon, "icon_giftquan"}, // 礼卷
		{GameItemType.EnlistKey, "icon_recruit"}, // 招募令
		{GameItemType.BlueGeneralPieceBox, "icon_bbox_blue"}, // 蓝将碎片宝箱
		{GameItemType.PurpleGeneralPieceBox,"icon_bbox_purple"},//紫将碎片宝箱
		{GameItemType.HongBao,"icon_redpack"}, // 红包
		{GameItemType.EquipStoneN,"icon_stone_green"}, // 绿色强化石
		{GameItemType.EquipStoneR,"icon_stone_blue"}, // 强化石
		{GameItemType.EquipStoneS,"icon_stone_purple"}, // 紫色强化石
		{GameItemType.ClanScore,"icon_gongxian"}, // 军团贡献值
		{GameItemType.VipDj,"icon_vipbbox"}, // Vip礼包
		{GameItemType.ClanCwar_score,"icon_jifen"}, // 军团战积分
		{GameItemType.ChgName,"icon_editcard"}, // 改名卡
		{GameItemType.LanBoxPk,"icon_bbox_blue_02"}, // 蓝盒积分
		{GameItemType.ZiBoxPk,"icon_bbox_purple_02"}, // 紫盒积分
	};

	#endregion

	#region items介绍

	/// <summary>
	/// Covers every type in itemSpriteNames plus GeneralFragment, Equip and EquipPiece. The texts
	/// for GeneralFragment and EquipPiece contain a {0} placeholder, which shows literally unless
	/// the text is passed through string.Format with a value to insert.
	/// </summary>
	public static Dictionary<GameItemType, GameItemIntroduction> item_desc = new Dictionary<GameItemType, GameItemIntroduction>()
	{
		{GameItemType.Fp, new GameItemIntroduction(){ name = "声望", desc = "跨服战场获得的声望，可以用来兑换物品。获得途径：跨服战场攻城奖励"}},
		{GameItemType.Gem, new GameItemIntroduction(){ name = "元宝", desc = "非常罕见的一种元宝，通过充值获得"}},
		{GameItemType.Gold, new GameItemIntroduction(){ name = "金币", desc = "金灿灿的金币，是三国时期的主要货币。 获得途径：跨服战场、购买招财符、副本等"}},
		{GameItemType.Wood, new GameItemIntroduction(){ name = "木材", desc = "建筑建造，升级所需要的木材。 获得途径：跨服战场、购买伐木令、副本等"}},
		{GameItemType.SoulGreen, new GameItemIntroduction(){ name = "绿色武魂", desc = "绿色武将进阶所要消耗的材料。"}},
		{GameItemType.SoulBlue, new GameItemIntroduction(){ name = "蓝色武魂", desc = "蓝色武将进阶所要消耗的材料。"}},
		{GameItemType.SoulPurple, new GameItemIntroduction(){ name = "武魂", desc = "武将进阶所要消耗的材料。  获得途径：声望兑换、武将分解、军团商店兑换、商店直接购买等"}},
        {GameItemType.Exp, new GameItemIntroduction(){ name = "经验值", desc = "经验值" }},
        {GameItemType.Food, new GameItemIntroduction(){ name = "粮食", desc = "粮食" }},
        {GameItemType.GenExpPk, new GameItemIntroduction(){ name = "经验丹", desc = "武将使用后，可以获得80经验。获得途径：商店直接购买、神秘商店兑换"}},
        {GameItemType.Gem_Blue, new GameItemIntroduction(){ name = "礼金", desc = "一种代金券,1礼金=1元宝,在游戏内进行消费时可用于抵扣元宝,特殊道具或消费项不能使用 获得途径：抢红包、精彩活动等"}},
		{GameItemType.BlueGeneralPieceBox, new GameItemIntroduction(){ name = "蓝将碎片宝箱", desc = "使用后可以随机获得蓝色武将碎片。 获得途径：商店直接购买、等级礼包等"}},
        {GameItemType.PurpleGeneralPieceBox, new GameItemIntroduction(){ name = "紫将碎片宝箱", desc = "使用后可以随机获得紫色武将碎片。获得途径：商店直接购买、等级礼包、每日签到等"}},
        {GameItemType.FoodPk, new GameItemIntroduction(){ name = "粮草包", desc = "使用1个粮草包可以回复50点粮草。 获得途径：商店直接购买、神秘商店兑换等"}},
        {GameItemType.GoldPk, new GameItemIntroduction(){ name = "招财符", desc = "使用后可以获得5000金币。 获得途径：商店直接购买、军团商店兑换、每日签到等"}},
        {GameItemType.StockPk, new GameItemIntroduction(){ name = "伐木令", desc = "使用后可以获得5000木材。获得途径：商店直接购买、军团商店兑换、每日签到等"}},
        {GameItemType.Gem_Zi, new GameItemIntroduction(){ name = "紫玉", desc = "极度稀有的宝玉，只有乐于帮助他人的人才会拥有。"}},
        {GameItemType.GeneralFragment, new GameItemIntroduction(){ name = "武将碎片", desc = "合成{0}武将所需要的碎片材料。获得途径：碎片宝箱、副本掉落等"}},
        {GameItemType.SecretShopKey, new GameItemIntroduction(){ name = "刷新令", desc = "使用1个神秘刷新令可以刷新一次神秘商店的商品。获得途径：精彩活动、每日签到等"}},
        {GameItemType.EnlistKey, new GameItemIntroduction(){ name = "招募令", desc = "消耗1个招募令可以进行1次战将招募。 获得途径：神秘商店兑换、精彩活动、每日签到等"}},
        {GameItemType.Coupon, new GameItemIntroduction(){ name = "礼券", desc = "限时礼卷，可以用来兑换元宝。获得途径：跨服战场、冲级好礼、副本通关奖励、全民彩票"}},
        {GameItemType.HongBao, new GameItemIntroduction(){ name = "红包", desc = "红包可以在军团中派发，打开红包可以获得礼金哦。获得途径：充值获得、军团内发放、副本掉落"}},
        {GameItemType.Equip, new GameItemIntroduction(){ name = "装备", desc = "装备装备装备装备装备装备。"}},
        {GameItemType.EquipPiece, new GameItemIntroduction(){ name = "装备碎片", desc = "合成{0}所需要的碎片材料。获得途径：副本、神秘商店兑换"}},
        {GameItemType.EquipStoneN, new GameItemIntroduction(){ name = "绿色强化石", desc = "强化绿色装备所消耗的材料"}},
        {GameItemType.EquipStoneR, new GameItemIntroduction(){ name = "强化石", desc = "强化装备所消耗的材料 获得途径：跨服战场、精彩活动、副本掉落、商城"}},
        {GameItemType.EquipStoneS, new GameItemIntroduction(){ name = "紫色强化石", desc = "强化紫色装备所消耗的材料"}},
		{GameItemType.VipDj, new GameItemIntroduction(){ name = "Vip礼包", desc = "开启VIP礼包可以获得各种游戏道具,VIP等级越高,礼包价值越高"}},
        {GameItemType.ClanScore, new GameItemIntroduction(){ name = "军团贡献值", desc = "军团贡献值可在军团商店兑换物品 获得途径：参加军团战、发红包"}},
        {GameItemType.ClanCwar_score, new GameItemIntroduction(){ name = "军团战积分", desc = "军团战积分，用于决定军团战胜负。"}},
		{GameItemType.ChgName, new GameItemIntroduction(){ name = "改名卡", desc = "可以修改玩家昵称 获得途径：商城可直接购买"}},
        {GameItemType.LanBoxPk, new GameItemIntroduction(){ name = "蓝色宝箱", desc = "发红包获得的宝箱，有几率可以开出神将关羽哦"}},
        {GameItemType.ZiBoxPk, new GameItemIntroduction(){ name = "紫色宝箱", desc = "发大量红包获得的宝箱，有很大几率可以开出神将关羽哦"}},
		
    };
    #endregion

    #region 功能激活说明

    /// <summary>
    /// Short hint texts for the four activity locks. LockClickedTips below repeats the same four
    /// keys with longer text and adds GeneralMerge and Fight_PvP, so a changed unlock stage has to
    /// be edited in both tables.
    /// </summary>
    public static Dictionary<Player.LockType, string> ActivityLockTips = new Dictionary<Player.LockType, string>()
    {
        { Player.LockType.Acitvity_Normal, "需要通过副本第15关开启" },
        { Player.LockType.Activity_Exp, "需要通过副本第47关开启" },
        { Player.LockType.Activity_Merge_Material, "需要通过副本第61关开启" },
        { Player.LockType.Activity_Resource, "需要通过副本第35关开启" },
    };

    public static Dictionary<Player.LockType, string> LockClickedTips = new Dictionary<Player.LockType, string>()
    {
        { Player.LockType.GeneralMerge, "需要通过副本第7关开启，进阶可以大幅度提高战斗力。"},
        { Player.LockType.Fight_PvP, "需要通过副本第29关开启，可以与其他玩家进行战斗，抢夺资源哦。"},
        { Player.LockType.Acitvity_Normal, "需要通过副本第15关开启，有几率可以获得稀有武将哦。" },
        { Player.LockType.Activity_Exp, "需要通过副本第47关开启，可以获得大量的经验哦" },
        { Player.LockType.Activity_Merge_Material, "需要通过副本第61关开启，有较大几率可以获得神将之魂哦。" },
        { Player.LockType.Activity_Resource, "需要通过副本第35关开启，可以获得大量的资源哦" },
    };

    #endregion

    #region 服务器错误代码说明

    /// <summary>
    /// Only code 9999 has a message; any other code has no entry, so the indexer would throw and
    /// TryGetValue is the way to look codes up.
    /// </summary>
    public static Dictionary<int, string> RequestErrors = new Dictionary<int, string>()
    {
        { 9999, "服务繁忙，请稍候再试。"},
    };

    #endregion

    #region 红点

    /// <summary>
    /// Maps the string keys of the unread markers to UnreadMsgType values; each key appears once,
    /// and the indexer throws for a key not listed.
    /// </summary>
    public static Dictionary<string, Player.UnreadMsgType> UnreadKeys = new Dictionary<string, Player.UnreadMsgType>()
    {
        { "msg1", Player.UnreadMsgType.Mail},
        { "msg2", Player.UnreadMsgType.LevelMission},
        { "gen", Player.UnreadMsgType.Enlist},
        { "city", Player.UnreadMsgType.City},
        { "war", Player.UnreadMsgType.War},
        { "friend", Player.UnreadMsgType.FriendApply},
        { "sign", Player.UnreadMsgType.SignMission},
        { "genSp", Player.UnreadMsgType.GenSp},
        { "oneYuan", Player.UnreadMsgType.OneYuan},
        { "msg3", Player.UnreadMsgType.Levelplan},
        { "eat", Player.UnreadMsgType.Eat},
        { "mshop", Player.UnreadMsgType.Sceretshop},
        { "vip", Player.UnreadMsgType.MonthVip},
        { "clan_chat", Player.UnreadMsgType.ClanChat},
		{ "time_miss",Player.UnreadMsgType.TimeMiss},
		{ "clan_red",Player.UnreadMsgType.HongBao},
		{ "red_inClan",Player.UnreadMsgType.HongBaoStore},
		{ "clan_invite",Player.UnreadMsgType.ClanInvite},
		{ "clan_ask",Player.UnreadMsgType.ClanApply},
		{ "eq_better",Player.UnreadMsgType.Equipment},
		{ "eqSp",Player.UnreadMsgType.EquipmentPieceFull},
		{ "vip_day",Player.UnreadMsgType.VipGet},
		{ "m_sign",Player.UnreadMsgType.SperSion},

    };

    #endregion

    /// <summary>
    /// 弓兵攻击倍数
    /// </summary>
    public static float BattleArmy_Nemesis_Attack_Ratio = 2.0f;

    /// <summary>
    /// 投石攻击倍数
    /// </summary>
    public static float BattleArmy_Back_Attack_Ratio = 3.0f;

    public const int BattleFightContinuePrize = 50;
    public const float BattleArmyAiResumeDelay = 2f;

	public static bool isParticleApply = true; // 技能的特效
	public static bool isPopNumberApply = true; // 伤害数值

	public static bool isUpdatePerson = true; // 自动smooth移动

	public static bool isLimitSkillGuage = true; // 限制技能读条条数
	public static bool isShowFps = false;

	/// <summary>
	/// Backing field for isPlayerAiApply; it starts false on every launch, and the getter below
	/// returns it without reading PlayerPrefs.
	/// </summary>
	private static bool mIsPlayerAiApply = false;

	public static bool isSkillTestMode = false;

	public static bool isNeedNewGuide = false;
	public static bool isNeedSpecialAcount = true;

	/// <summary>
	/// Only HasAutoAttackGuideShowed and AiAutoAttack have a storage key in PlayerPrefKeys, so
	/// GetPrefKey returns null for the other three members.
	/// </summary>
	public enum PlayerPrefType {
		HasAutoAttackGuideShowed, // 是否已经显示过了 展开自动战斗面板的强引导
		General_Sort_Key,
		AiAutoAttack,
		OpenQiangHbPanel, //5.0 记录是否已经打开了抢红包界面过,如果没打开过,第二次进游戏自动打开
        GuideGrilTips, //战斗内引导小妹妹的显示
	}

	/// <summary>
	/// Each member has an explicit number, so reordering the list leaves conversions to and from
	/// int unchanged.
	/// </summary>
	public enum BattleType
	{
		Battle_Type_None = 0,
        Battle_Type_Pvp = 1,
        Battle_Type_PvpMoni = 2,
        Battle_Type_Pve = 3,
        Battle_Type_Pve_Wz = 4, 
        Battle_Type_Clan = 5,
	}
	

	/// <summary>
	/// The getter returns only the in-memory field; the setter also writes the new value to
	/// PlayerPrefs when it changes.
	/// </summary>
	public static bool isPlayerAiApply
	{
		get{ return mIsPlayerAiApply; }
		set{ 
			// Skipping equal assignments avoids a PlayerPrefs write on every set.
			if ( mIsPlayerAiApply != value )
			{
				mIsPlayerAiApply = value;

				// 这边需要把状态存储住
				string key = GetPrefKey( Defines.PlayerPrefType.AiAutoAttack );
				// Stored as 1 for true and 0 for false under the key "AiAutoAttack", the entry
				// PlayerPrefKeys holds for this type.
				PlayerPrefs.SetInt( key, value ? 1 : 0 );
			}

		}
	}

	/// <summary>
	/// Finds the levelrange bucket for guoli by stepping a counter through the bucket tops -1, 9,
	/// 19, 29 and so on until it is no longer below guoli, then dividing by 10 with integer
	/// truncation. For 25 the counter goes -1, 9, 19, 29 and 29 / 10 gives 2, the "20-29" bucket;
	/// for 9 it stops at 9 and gives 0; for 10 it stops at 19 and gives 1.
	/// </summary>
	public static int getLevelRangeKey(int guoli)
	{
		int index = -1;
		while( index < guoli )
		{
			index += 10;
		}

		// For zero or negative input the counter ends at 9 or stays at -1, and both truncate to 0
		// here.
		index = index / 10;

		// Clamping keeps the result within 0..19: a guoli of 250 ends at counter 259, giving 25,
		// which is clamped to 19, the "190-199" bucket.
		index = Mathf.Max( 0, index );
		index = Mathf.Min( levelrange.Length - 1 , index );
		return index;
	}
	
	/// <summary>
	/// Returns the labels of up to six neighbouring buckets, three below the key, the key itself
	/// and two above, dropping any outside the array. For guoli 25 the key is 2, i runs from -1 to
	/// 4, and the result is the five labels "1-9" through "40-49"; for key 19 only indexes 16 to 19
	/// remain, giving four labels.
	/// </summary>
	public static List<string> getLevelRange(int guoli) {

		int key = getLevelRangeKey( guoli );
		List<string> levelranges = new List<string>();
		// The upper bound is exclusive, which is why the window reaches only two buckets above the
		// key.
		for(int i=key-3;i<key+3;i++){
			if( i<0 || i >= levelrange.Length ){
				continue;
			}
			
			levelranges.Add(levelrange[i]);
		}

		return levelranges;
	}
	

    /// <summary>
    /// Each key string equals the name of its enum member; a type added here becomes storable
    /// through GetPrefKey.
    /// </summary>
    public static Dictionary<Defines.PlayerPrefType, string> PlayerPrefKeys = new Dictionary<PlayerPrefType, string>()
    {
        { Defines.PlayerPrefType.HasAutoAttackGuideShowed, "HasAutoAttackGuideShowed"},
		{ Defines.PlayerPrefType.AiAutoAttack, "AiAutoAttack"},
    };


    /// <summary>
    /// Default values keyed by type; its two types are exactly those that have no entry in
    /// PlayerPrefKeys.
    /// </summary>
    public static Dictionary<Defines.PlayerPrefType, string> pref_default = new Dictionary<PlayerPrefType, string>()
    {
        { Defines.PlayerPrefType.General_Sort_Key, "战斗力"},
        { Defines.PlayerPrefType.OpenQiangHbPanel, "0"}
    };

    /// <summary>
    /// Returns null instead of throwing for a type without a storage key, so a caller handing the
    /// result to PlayerPrefs has to check for null first.
    /// </summary>
    public static string GetPrefKey(Defines.PlayerPrefType type)
    {
        if(PlayerPrefKeys.ContainsKey( type ))
        {
            return PlayerPrefKeys[ type ];
        }
        return null;
    }

	public static int Clan_Create_Gem_Need = 500; // 创建军团 需要消耗的元宝数量
	
	/// <summary>
	/// 军团成员 小弟数量限制
	/// </summary>
	public static int Clan_Small_Brother_Count_Limit = 10;


	/// <summary>
	/// Cost and icon for each recruit type. UNKNOW keeps the default cost of 0 and an empty sprite
	/// name. The ten-pull entries cost 2500, against 2880 for ten single pulls at 288. The sprite
	/// names match itemSpriteNames: icon_recruit is EnlistKey, icon_yu_blue is Gem_Blue and icon_yu
	/// is Gem.
	/// </summary>
	public static Dictionary<Shop_Jiuguan.EnlistType , EnlistData> EnlistCost = new Dictionary<Shop_Jiuguan.EnlistType, EnlistData>()
					{
						{ Shop_Jiuguan.EnlistType.UNKNOW, new EnlistData() { spriteName = ""} },
						{ Shop_Jiuguan.EnlistType.N, new EnlistData() { cost = 1, spriteName = "icon_recruit"} },
						{ Shop_Jiuguan.EnlistType.R, new EnlistData() { cost = 288, spriteName = "icon_yu_blue"} },
						{ Shop_Jiuguan.EnlistType.R10, new EnlistData() { cost = 2500, spriteName = "icon_yu_blue"} },
						{ Shop_Jiuguan.EnlistType.S, new EnlistData() { cost = 288, spriteName = "icon_yu"} },
						{ Shop_Jiuguan.EnlistType.S10, new EnlistData() { cost = 2500, spriteName = "icon_yu"} }

					};
    /// <summary>
    /// Holder with public fields; a field left out of an initializer keeps its default, 0 for cost
    /// and null for spriteName.
    /// </summary>
    public class EnlistData
	{
		public string spriteName;
		public int cost;
	}




    /// <summary>
    /// Holds the sprite name, title and content of one FailGuides entry.
    /// </summary>
    public class BattleFailGuideConfig
    {

        public string title;
        public string content;
        public string spriteName;

        /// <summary>
        /// The parameters come in the order sprite, title, content, which differs from the field
        /// order above, so arguments must follow the constructor's order.
        /// </summary>
        public BattleFailGuideConfig(string _spriteName, string _title, string _content)
        {
            this.spriteName = _spriteName;
            this.title = _title;
            this.content = _content;
        }
    }

    /// <summary>
    /// Keyed 1 to 10 with no gaps; entries 3 and 4 use the same sprite.
    /// </summary>
    public static Dictionary<int, BattleFailGuideConfig> FailGuides = new Dictionary<int, BattleFailGuideConfig> { 
        { 1, new BattleFailGuideConfig("icon_zdsbyd_01", "武将上阵", "您有新的武将栏可以上阵武将了，上阵更多的武将可以提升战斗力哦。") },
        { 2, new BattleFailGuideConfig("icon_zdsbyd_02", "更换武将", "您有资质更高的武将可以上阵哦，培养资质高的武将更有前景哦。") },
        { 3, new BattleFailGuideConfig("icon_zdsbyd_03", "进阶武将", "进阶武将可以大幅度的提升战斗力，并且可以提升武将等级上限。") },
        { 4, new BattleFailGuideConfig("icon_zdsbyd_03", "武将强化", "通过武将强化，提升武将的等级，可以有效的提升战斗力。") },
        { 5, new BattleFailGuideConfig("icon_zdsbyd_04", "神将招募", "通过神将招募有几率招到更强的武将，千军易得，一将难求。") }, 
        { 6, new BattleFailGuideConfig("icon_zdsbyd_05", "穿戴装备", "您上阵的武将装备未穿戴齐全，穿上装备可以有效的提高战斗力。") },
        { 7, new BattleFailGuideConfig("icon_zdsbyd_06", "更换装备", "您的包裹中有更强力的装备，穿上可以提升战斗力哦。") }, 
        { 8, new BattleFailGuideConfig("icon_zdsbyd_07", "装备强化", "通过强化装备提升装备等级，可以有效的提升战斗力。") },
        { 9, new BattleFailGuideConfig("icon_zdsbyd_08", "装备强化", "商城中有着各种各样的装备，购买并穿戴强力的装备可以大幅度的提高战斗力。") }, 
        { 10, new BattleFailGuideConfig("icon_zdsbyd_09", "升级国力", "提升国力可以上阵更多的武将，也可以进阶更高的等级哦。") }, 

    
    };
    
	//### 添加窗口配置信息
	// 请将新窗体配置在这个table最末尾，谢谢
	// 以resource加载出来的东西，是没有MonoBehaviour的
	public static Dictionary<System.Type, string> PrefabPaths = new Dictionary<System.Type, string>()
	{
		{typeof(HongBaoOpener),"prefab2/HongBao/HongBaoOpener"},
		{typeof(ClanHongBaoPublicPanel),"prefab2/Clan/ClanHongBaoGivePanel"},
		{typeof(ClanInvitationOpen),"prefab2/Clan/ClanInvitationOpen"},
		{typeof(ClanHongBaoPanel),"prefab2/Clan/GrabHongBaoPanel"},
		{typeof(ClanHongbaoTimingPanel),"prefab2/Clan/ClanHongBaoTimingPanel"},
		{typeof(BagPanel),"prefab2/Bag/BagPanel"},
		{typeof(ClanInvite),"prefab2/Clan/ClanInvite"},
		{typeof(ClanGiveRanking),"prefab2/Clan/ClanGiveRankingPanel"},
		{typeof(ClanGrabRankingPanel),"prefab2/Clan/ClanGrabRankingPanel"},
		{typeof(ClanMembers),"prefab2/Clan/ClanMembers"},
		{typeof(ClanGroupIndexPanel),"prefab2/Clan/Group/ClanGroupIndexPanel"},
		{typeof(ClanXDShouhuo),"prefab2/Clan/ClanXDShouhuo"},
		{typeof(ClanXDShouhuo1),"prefab2/Clan/ClanXDShouhuo1"},
		{typeof(ClanXDShare),"prefab2/Clan/ClanXDShare"},
		{typeof(ClanXDTihuan),"prefab2/Clan/ClanXDTihuan"},
		{typeof(ClanXDInvition),"prefab2/Clan/ClanXDInvition"},
		{typeof(ClanXDShuoming),"prefab2/Clan/ClanXDShuoming"},
		{typeof(ItemIntroduction),"prefab2/common/ItemIntroduction"},
		{typeof(ClanRanking),"prefab2/clan/ClanRankingPanel"},
		{typeof(GeneralDetailPanel),"prefab2/General/GeneralDetailPanel"},

#region 红包相关
		{typeof(HongBaoPublisher),"prefab2/HongBao/HongBaoPublisher"},
		{typeof(HongBaoQuantityChoose),"prefab2/HongBao/HongBaoQuantityChoose"},
		{typeof(HongBaoGiveFriendPanel),"prefab2/HongBao/HongBaoFriendList"},
		{typeof(ShenJiang),"prefab2/main/ShenJiang_Panel"}, // 获得紫色宝箱显示界面
		{typeof(HongBaoStoreClan),"prefab2/HongBao/HongBaoStoreClan"},
#endregion


		{typeof(QuantityChoose),"prefab2/Bag/QuantityChoose"},
		{typeof(Zhaomu_tk),"prefab2/shop/zhaomu_tk"},
		{typeof(ZhaoMuSearch),"prefab2/shop/ZhaomuSearch"},
		{typeof(CouponExchangePanel),"prefab2/other/liquan"},
		{typeof(CouponExchangeResult),"prefab2/other/CouponExcangeResult"},
		{typeof(HowGetCoupon),"prefab2/other/HowToGetCoupon"},
		{typeof(DuiJiang),"prefab2/mainActivity/duijiangPanel"},
		{typeof(GeneralAdvance),"prefab2/main/Advance_Panel"},
		{typeof(SuccessPanel),"prefab2/common/SuccessPanel"},
		{typeof(UserDetailChat),"prefab2/friends/UserDetailChat"},
		{typeof(UserDetail),"prefab2/friends/UserDetail"},
		{typeof(ChangeGeneral),"prefab2/main/changewujiang_Panel"},
		{typeof(VipTequanDesc),"prefab2/shop/VipTequanDesc"},
		{typeof(AdPopup),"prefab2/common/AdPopupPanel"},
		{typeof(ShopBuyTanKuang),"prefab2/shop/ShopBuyTankuang"},
		{typeof(ClanFightPanel),"prefab2/Clan/ClanFightPanel"},
		{typeof(EquipmentPanel),"prefab2/equipment/EquipmentPanel"},
		{typeof(EquipmentSetupPanel),"prefab2/equipment/EquipmentSetupPanel"},
		{typeof(ClanShop),"prefab2/Clan/ClanShop_Panel"},
		{typeof(EquipAdvance),"prefab2/equipment/EquipAdvance"},
		{typeof(EquipmentDetail),"prefab2/equipment/EquipmentDetail"},
		{typeof(ClanMemberAdminMenu),"prefab2/Clan/ClanMemberAdminMenu"},
        {typeof(ClanAdmin),"prefab2/Clan/ClanAdmin"},
		{typeof(fightRecord),"prefab2/Clan/FightRecord"},
		{typeof(fightInfo),"prefab2/Clan/FightInfo"},
		{typeof(EquipmentRecycleResult),"prefab2/equipment/RecycleResult"},
		{typeof(EquipMerry),"prefab2/equipment/equipMerry"},
        {typeof(ChooseServers),"prefab2/welcome/ChooseServerPanel"},
        {typeof(ClanBree),"prefab2/Clan/ClanBree"},
        {typeof(GeneralQianghua),"prefab2/main/Qianghua_Panel"},
        {typeof(TeamPanel),"prefab2/common/teamPanel"},
        {typeof(GeneralPopupPanel),"prefab2/General/GeneralPanel"},
        {typeof(GeneralFenjie),"prefab2/General/General_fenjie"},
		{typeof(RankBang),"prefab2/fight/RankBang"},
        {typeof(GeneralAssembleResult),"prefab2/main/SuiPianMerry"},
        {typeof(ExtendGeneralLimit),"prefab2/general/ExtendGeneralLimit"},
        {typeof(BuySuipian),"prefab2/shop/BuySuipian"},
        {typeof(BattleStartPanel),"prefab2/fight/BattleStart"},
        {typeof(EquipmentBuy),"prefab2/common/EquipmentBuy"},
        {typeof(VipDetail),"prefab2/shop/VipDetail"},
        {typeof(TeamPositionSetting),"prefab2/main/TeamPositionSetting"},
        {typeof(FastUpgrade),"prefab2/main/tankuang_FastUpgrade"},
        {typeof(ChatSearch),"prefab2/common/ChatSearch"},
        {typeof(ChatShortcutOpener),"prefab2/common/ChatOpener"},
        {typeof(RankStart),"prefab2/fight/RankStart"},
        {typeof(RankMap),"prefab2/fight/RankMap"},
        {typeof(RankIndex),"prefab2/fight/RankIndex"},
        {typeof(ClanFight),"prefab2/Clan/ClanFight"},
        {typeof(ClanJiang),"prefab2/Clan/Clanjiang"},
        {typeof(SecretBuy),"prefab2/mainActivity/SecretBuy"},
        {typeof(WuJiangOne),"prefab2/other/GetWuJiangOne"},
        {typeof(BroadPanel),"prefab2/main/BroadPanel"},
        {typeof(WujiangTen),"prefab2/other/GetWujiangTen"},
        {typeof(FightEnd),"prefab2/Clan/FightEnd"},
        {typeof(WelcomeLogo),"prefab2/welcome/WelcomeSina"},
        {typeof(ChongZhiPanel),"prefab2/shop/ChongzPanel"},
        {typeof(HongbMPrize),"prefab2/HongBao/HongbMPrize"},
        {typeof(QiangHbPanel),"prefab2/HongBao/QiangHbPanel"},
        {typeof(RankShuoming),"prefab2/fight/RankShuoming"},
        {typeof(RankShop),"prefab2/fight/RankShopPanel"},
        {typeof(MyClan),"prefab2/Clan/MyClan"},
        {typeof(ClanPanel),"prefab2/Clan/Clan_Panel"},
        {typeof(RankZhanji),"prefab2/fight/RankZhanji"},
        {typeof(Panel17G),"prefab2/17G/17LibaoPanel"},
        {typeof(Panel17Bangd),"prefab2/17G/17Zhuce"},
        {typeof(Panel17BangOk),"prefab2/17G/17Bangding"},
	};

	/// <summary>
	/// C# runs every static field initializer above before this body, so these assignments take the
	/// place of the declared values of HTTP_GATE_URL, HTTP_GATE_URL_BACKUP and ACCOUNT_FLAG.
	/// </summary>
	static Defines()
	{
		HTTP_GATE_URL = "http://sg-gate.example:8106/";
		HTTP_GATE_URL_BACKUP = "http://203.0.113.10:8106/";
		ACCOUNT_FLAG = "wyx_pt";
		// With an explicit static constructor, this runs on first access to any static member of
		// Defines, so this flag on SdkApadter is set only once some code has touched this class.
		SdkApadter.HasExitUI = true;
	}
}
