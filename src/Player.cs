/*
 * Keeps the logged-in player's state and is the one place where server answers and pushes change
 * it. InitPlayer builds it from the entry data: the constructor reads the level and its UserLevel
 * row, then ApplyFields runs without events. Attach then hooks OnNotify and starts the food timer.
 * Later "onChange" pushes go through ApplyFields with raise, which compares each field and raises
 * onChange only for values that really changed. Requests go through Send, which updates the player
 * before the caller's callback runs. Team and general lists load on demand; concurrent callers
 * share one load, and version counters keep an outdated answer out of the cache.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;

/// <summary>
/// 当前登录的玩家. The logged-in player's own model: the state from the entry answer (resources,
/// level, clan, guide, buildings, mission, red dots), the player-level server calls, the team and
/// general caches, and the change events the screens listen to. Server pushes reach it through
/// NetworkManager.onNotify, dispatched by their "route" field (route names in OnNotify).
/// </summary>
public class Player
{
    #region 类型

    /// <summary>
    /// 功能解锁. UnlockChecker shows pending unlocks sorted by this value, lower first, so the
    /// order follows when they open: the level-up notices, then the fb stages 7, 15, 29, 35, 47, 61.
    /// </summary>
    public enum LockType
    {
        /// <summary>
        /// GetLockTypeByName finds members by name with Enum.Parse, so renaming one changes which
        /// server name it matches. Moving one changes its ordinal, and that ordinal is the order
        /// UnlockChecker sorts by.
        /// </summary>
        Building,
        BuildingSpace,
        TeamLimit,
        GeneralMerge,
        /// <summary>
        /// Spelled this way, so the server name "Activity_Normal" would not parse to it;
        /// GetLockTypeByName maps that name by hand.
        /// </summary>
        Acitvity_Normal,
        Fight_PvP,
        Activity_Resource,
        Activity_Exp,
        Activity_Merge_Material,
    }

    /// <summary>
    /// 红点类型. The server keys are in Defines.UnreadKeys; MainMission has none and follows the
    /// main mission's state.
    /// </summary>
    public enum UnreadMsgType
    {
        Mail,
        LevelMission,
        /// <summary>
        /// ApplyFields sets this count itself whenever mainMission changes: 1 when the mission is
        /// completed, 0 otherwise.
        /// </summary>
        MainMission,
        Enlist,
        City,
        War,
        FriendApply,
        SignMission,
        GenSp,
        OneYuan,
        Levelplan,
        Eat,
        Sceretshop,
        MonthVip,
        ClanChat,
        TimeMiss,
        HongBao,
        HongBaoStore,
        ClanInvite,
        ClanApply,
        Equipment,
        EquipmentPieceFull,
        VipGet,
        SperSion,
    }

    public delegate void ChatNotifyDelegate(List<ChatModel> chats);
    /// <summary>
    /// key is the name passed to RaiseChange and can differ from the JSON key ("soul" for all three
    /// soul counts, "clan" for clan_id, "avatar" for the main general picture); val is the new
    /// value.
    /// </summary>
    public delegate void ChangeDelegate(string key, object val);
    public delegate void UnreadChangeDelegate(UnreadMsgType type, int count);
    /// <summary>
    /// newSpaces holds only the plots added by this level-up, not every plot; mapId is the map
    /// after the change.
    /// </summary>
    public delegate void LevelUpDelegate(int level, List<Building> newSpaces, string mapId);
    public delegate void UnlockDelegate(LockType type);
    public delegate void BuildDelegate(Building building);
    /// <summary>
    /// isShow is true just before a gem request is sent and false when its answer arrives, whether
    /// it succeeded or not.
    /// </summary>
    public delegate void BuildLoadingDelegate(Building building, bool isShow);

    /// <summary>
    /// GameEventManager.NEW_GENERAL payload, sent after a successful enlist.
    /// </summary>
    public class PlayerEventNewGenerals
    {
        /// <summary>
        /// The Player that made the enlist request.
        /// </summary>
        public Player player;
    }

    /// <summary>
    /// GameEventManager.Player_Prop_Change payload, sent after a level-up.
    /// </summary>
    public class PlayerEventLevelInfo
    {
    }

    #endregion

    #region 单例

    /// <summary>
    /// GameApplication.Logout sets this to null; the old player then drops its push handler on
    /// the next push.
    /// </summary>
    public static Player current;

    /// <summary>
    /// Returns null before the first InitPlayer and after logout, so callers that can run in those
    /// windows must check the result.
    /// </summary>
    public static Player instance()
    {
        return current;
    }

    /// <summary>
    /// Builds the player from connector.entryHandler.entry's data and makes it the current one.
    /// A previous player stops listening to pushes.
    /// </summary>
    public static Player InitPlayer(JsonObject data)
    {
        // Detach removes only the old player's push handler; its FoodRefill coroutine ends by
        // itself on its next tick, because current no longer points to it.
        if (current != null)
        {
            current.Detach();
        }
        // current is set before Attach because StartCoroutine runs FoodRefill at once up to its
        // first yield; with the old value still in current, the while (current == this) loop would
        // exit at once.
        Player p = new Player(data);
        current = p;
        p.Attach();
        return p;
    }

    /// <summary>
    /// Maps a server lock name (the activity node's "type") to LockType. The names are the enum
    /// names; an unknown name counts as the common activity lock.
    /// </summary>
    public static LockType GetLockTypeByName(string name)
    {
        // A null or empty name counts as the common activity lock instead of failing.
        if (string.IsNullOrEmpty(name))
        {
            return LockType.Acitvity_Normal;
        }
        // Handled before Enum.Parse because the member is spelled Acitvity_Normal, so this name
        // would not parse.
        if (name == "Activity_Normal")
        {
            return LockType.Acitvity_Normal;
        }
        try
        {
            // ignoreCase is true, so "building" matches Building. Enum.Parse also accepts a
            // numeric string: "3" gives GeneralMerge.
            return (LockType)Enum.Parse(typeof(LockType), name, true);
        }
        catch (Exception)
        {
            // An unknown name is logged and falls back, so one bad entry does not break the unlock
            // list or the push that carries it.
            Util.LogWarning("[Player] unknown lock type {0}", name);
            return LockType.Acitvity_Normal;
        }
    }

    #endregion

    #region 事件

    /// <summary>
    /// Raised only after ReadInt, ReadString or ReadBool found a different value, or by the request
    /// callbacks below. The constructor's ApplyFields passes raise false, so the entry data raises
    /// nothing.
    /// </summary>
    public event ChangeDelegate onChange;
    /// <summary>
    /// Raised by SetUnread together with onChange("unread"), and only when the count differs from
    /// the stored one.
    /// </summary>
    public event UnreadChangeDelegate onUnreadChange;
    /// <summary>
    /// Raised only when the level goes up, right after onChange("level"). A lower level raises only
    /// the onChange.
    /// </summary>
    public event LevelUpDelegate onLevelUp;
    /// <summary>
    /// Raised at most once per type for a player, because Unlock ignores types already in mUnlocks.
    /// </summary>
    public event UnlockDelegate onUnlock;
    /// <summary>
    /// These five are raised only from OnNotify, one per route: onPurchase, onPvp, onFightEnd,
    /// onClanWarCmd and onBroadcast.
    /// </summary>
    public event Action<PurchaseNotifyModel> onPurchaseNotify;
    public event Action OnPvpChange;
    public event Action onReceiveFightEnd;
    public event Action<ClanWarCmd> clanWarCmdNofity;
    public event Action<BroadcastTopModel> OnBroadcastChange;

    /// <summary>私聊</summary>
    public event ChatNotifyDelegate chatNotify;
    /// <summary>军团聊天</summary>
    public event ChatNotifyDelegate onClanChatNotify;
    /// <summary>世界聊天</summary>
    public event ChatNotifyDelegate onWorldChatNotify;

    // 建筑回调, set and cleared by HomeController (plain fields, assigned with =).
    public BuildLoadingDelegate onBuildLoading;
    /// <summary>
    /// Being fields and not events, an assignment replaces the earlier handler instead of adding to
    /// it; Fire does nothing when a field is null.
    /// </summary>
    public BuildDelegate onBuildCreate;
    /// <summary>
    /// finish raises this only for a gem finish; a timed finish is reported through the caller's
    /// callback.
    /// </summary>
    public BuildDelegate onBuildCompleted;
    public BuildDelegate onBuildUpgrade;
    /// <summary>
    /// Raised by UpgradeBuildImmediate after the building took the answer's new level.
    /// </summary>
    public BuildDelegate onBuildUpgraded;
    public BuildDelegate onBuildCancel;
    /// <summary>
    /// Raised by KeepBuild after the building has been turned back into an empty plot.
    /// </summary>
    public BuildDelegate onBuildKeep;

    #endregion

    #region 属性

    /// <summary>
    /// Part of every PlayerPrefs key (GetPrefKey) and of the default push alias.
    /// </summary>
    uint mPid;
    string mSerId = string.Empty;
    string mName = string.Empty;
    string mNote = string.Empty;
    /// <summary>
    /// Starts at 1 so that LoadLevelCfg asks for a real row when the entry data has no level.
    /// </summary>
    int mLevel = 1;
    int mExp;
    /// <summary>
    /// With mNextLevelExp, the total exp at which the current level starts and the total that
    /// reaches the next one; upProgress places mExp between the two.
    /// </summary>
    int mCurrLevelExp;
    int mNextLevelExp;
    int mVip;
    int mPower;
    int mGold;
    int mWood;
    int mFood;
    int mMaxFood;
    /// <summary>
    /// Seconds per food point; zero or less turns the local refill off in TickFood.
    /// </summary>
    int mFoodCd;
    /// <summary>
    /// UTC time the next food point is due. TickFood moves it forward by whole periods, and
    /// ApplyFields resets it from the server or when food drops below the cap.
    /// </summary>
    DateTime mNextFoodTime = DateTime.UtcNow;
    int mGem;
    int mGemBlue;
    int mGemZi;
    int mFp;
    int mClanScore;
    int mGreenSoul;
    int mBlueSoul;
    int mPurpleSoul;
    int mClanId;
    int mClanAdmin;
    int mGuideStep;
    int mMaxGen;
    int mTeamSize;
    int mFarmer;
    /// <summary>
    /// Starts true; ReadBool changes it only when the data carries the key.
    /// </summary>
    bool mPushEnabled = true;
    string mPushAliasId = string.Empty;
    int mBindState;
    string mUrl17G = string.Empty;
    string mMainGeneralPicId = string.Empty;
    bool mIsMainGeneralMaxLevel;
    string mMapId = string.Empty;
    /// <summary>
    /// Text of the last mainMission JSON. ApplyFields compares it, so the same mission arriving
    /// again neither rebuilds MissionModel nor raises onChange.
    /// </summary>
    string mMainMissionJson = string.Empty;

    /// <summary>
    /// These are read-only. They change only through ApplyFields and the request callbacks below,
    /// so screens learn of changes from onChange, not by setting them.
    /// </summary>
    public uint pid { get { return mPid; } }
    public string serId { get { return mSerId; } }
    public string name { get { return mName; } }
    public int level { get { return mLevel; } }
    public int exp { get { return mExp; } }
    public int currLevelExp { get { return mCurrLevelExp; } }
    public int nextLevelExp { get { return mNextLevelExp; } }
    public int vip { get { return mVip; } }
    public int power { get { return mPower; } }
    public int gold { get { return mGold; } }
    public int wood { get { return mWood; } }
    public int food { get { return mFood; } }
    public int maxFood { get { return mMaxFood; } }
    public int gem { get { return mGem; } }
    /// <summary>礼金</summary>
    public int gem_blue { get { return mGemBlue; } }
    /// <summary>紫玉</summary>
    public int gem_zi { get { return mGemZi; } }
    /// <summary>声望</summary>
    public int fp { get { return mFp; } }
    /// <summary>军团贡献</summary>
    public int clan_score { get { return mClanScore; } }
    public int greenSoulCount { get { return mGreenSoul; } }
    public int blueSoulCount { get { return mBlueSoul; } }
    public int purpleSoulCount { get { return mPurpleSoul; } }
    /// <summary>0 = no clan</summary>
    public int clan_id { get { return mClanId; } }
    /// <summary>0 member, 1 leader, 2 vice leader</summary>
    public int ClanAdmin { get { return mClanAdmin; } }
    /// <summary>
    /// True for the leader (1) and the vice leader (2).
    /// </summary>
    public bool isClanAdmin { get { return mClanAdmin > 0; } }
    public int teamSize { get { return mTeamSize; } }
    public int farmer { get { return mFarmer; } }
    public bool pushEnabled { get { return mPushEnabled; } }
    public string pushAliasId { get { return mPushAliasId; } }
    public string mainGeneralPicId { get { return mMainGeneralPicId; } }
    public bool isMainGeneralMaxLevel { get { return mIsMainGeneralMaxLevel; } }
    public string mapId { get { return mMapId; } }

    /// <summary>
    /// Null when the data carried no mission or a non-object value for it.
    /// </summary>
    public MissionModel mainMission { get; private set; }
    /// <summary>
    /// Holds buildings and empty plots (SPACE) alike; the queries below tell them apart through
    /// IsBuildOfType.
    /// </summary>
    public List<Building> builds { get; private set; }
    /// <summary>收起来的建筑 {kind, level, pic?, time?}; BuildPanel's index into it is ReBuild's idx.</summary>
    public List<JsonObject> keep_build { get; private set; }
    /// <summary>
    /// Null when UserLevel has no row for the level; getListCanBuild then allows nothing, and the
    /// map falls back to the data's mapId.
    /// </summary>
    public Lanvario.LevelBuilds levelCfg { get; private set; }

    /// <summary>
    /// 个人说明. Setting it saves it to the server when it changed.
    /// </summary>
    public string note
    {
        get { return mNote; }
        set
        {
            // A null value is stored as empty, so clearing an already empty note sends nothing.
            string val = value == null ? string.Empty : value;
            if (val == mNote)
            {
                return;
            }
            mNote = val;
            // Sent without waiting: the local value and onChange change at once, before the server
            // answers.
            Send("player.playerHandler.setNote", new JsonObject { { "note", val } }, null, null);
            RaiseChange("note", val);
        }
    }

    /// <summary>
    /// 新手引导进度. Setting it saves it to the server; 1000 ends the guide.
    /// </summary>
    public int guideStep
    {
        get { return mGuideStep; }
        set
        {
            // Setting the same step again sends nothing.
            if (value == mGuideStep)
            {
                return;
            }
            mGuideStep = value;
            // Unlike a pushed guideStep in ApplyFields, a step set here raises no onChange.
            Send("player.playerHandler.guideStep", new JsonObject { { "step", value } }, null, null);
        }
    }

    /// <summary>
    /// Any step from 1000 up counts as done.
    /// </summary>
    public bool HasOverGuide { get { return mGuideStep >= 1000; } }

    /// <summary>武将上限</summary>
    public int maxGen
    {
        get { return mMaxGen; }
        // Sets the cached limit only, with no onChange and no server call, so a screen that shows
        // it has to redraw by itself.
        set { mMaxGen = value; }
    }

    /// <summary>17G 绑定状态: 0, 111, 211</summary>
    public int bindState
    {
        get { return mBindState; }
        set { mBindState = value; }
    }

    public string url17G
    {
        get { return mUrl17G; }
        // A null URL is stored as empty.
        set { mUrl17G = value == null ? string.Empty : value; }
    }

    /// <summary>
    /// Share of the current level's exp, 0..1.
    /// </summary>
    public float upProgress
    {
        get
        {
            // need is the exp width of the level. For example currLevelExp 100, nextLevelExp 300
            // and exp 250 give 150 / 200 = 0.75.
            int need = mNextLevelExp - mCurrLevelExp;
            if (need <= 0)
            {
                // A zero or negative width (no config, or bounds equal) reads as full once exp
                // reaches the next bound, else as empty.
                return mExp >= mNextLevelExp ? 1f : 0f;
            }
            // Clamp01 keeps exp outside the bounds, such as exp left over before a level-up
            // arrives, inside 0..1.
            return Mathf.Clamp01((float)(mExp - mCurrLevelExp) / need);
        }
    }

    BuildingProperty mBuildAdd;

    /// <summary>
    /// 建筑加成: the properties of every building that stands (not plots), summed. GeneralModel
    /// reads the hp2/atk2/bra2... keys from it.
    /// </summary>
    public BuildingProperty buildAdd
    {
        get
        {
            // The sum is cached; finish, UpgradeBuildImmediate and KeepBuild set mBuildAdd to null
            // so the next read adds the buildings up again.
            if (mBuildAdd == null)
            {
                BuildingProperty sum = new BuildingProperty();
                builds.ForEach(b =>
                {
                    // Plots and buildings without a property add nothing.
                    if (!b.isSpace() && b.property != null)
                    {
                        sum.Add(b.property);
                    }
                });
                mBuildAdd = sum;
            }
            return mBuildAdd;
        }
    }

    public bool isGeneralMergeUnlock
    {
        // Checks without showing a tip; checkMergeUnlock is the variant that shows one.
        get { return isUnlock(LockType.GeneralMerge, false); }
    }

    /// <summary>
    /// 魂的数量 by colour.
    /// </summary>
    public int this[GeneralSoulType type]
    {
        get
        {
            // Unknow, or any other value, reads as 0.
            switch (type)
            {
                case GeneralSoulType.Green:
                    return mGreenSoul;
                case GeneralSoulType.Blue:
                    return mBlueSoul;
                case GeneralSoulType.Purple:
                    return mPurpleSoul;
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// 本地设置, kept in PlayerPrefs under the preference name plus this player's pid. An unset
    /// value reads Defines.pref_default, else "".
    /// </summary>
    public string this[Defines.PlayerPrefType key]
    {
        get
        {
            // The pid in the key keeps two accounts on one device apart.
            string prefKey = GetPrefKey(key);
            if (PlayerPrefs.HasKey(prefKey))
            {
                return PlayerPrefs.GetString(prefKey);
            }
            string def;
            // A null default counts as no default.
            if (Defines.pref_default.TryGetValue(key, out def) && def != null)
            {
                return def;
            }
            return string.Empty;
        }
        set
        {
            // A null value is stored as an empty string, which is read back as "" and not as the
            // default.
            PlayerPrefs.SetString(GetPrefKey(key), value == null ? string.Empty : value);
            // Each set is written to disk at once.
            PlayerPrefs.Save();
        }
    }

    string GetPrefKey(Defines.PlayerPrefType key)
    {
        // For pid 42 and a preference named X the key is "X_42"; a type without a name in Defines
        // uses its enum name instead.
        string prefName = Defines.GetPrefKey(key);
        if (string.IsNullOrEmpty(prefName))
        {
            prefName = key.ToString();
        }
        return string.Format("{0}_{1}", prefName, mPid);
    }

    #endregion

    #region 初始化

    /// <summary>
    /// Holds only the types the server has sent, plus MainMission from ApplyFields; GetUnread tells
    /// a missing type apart from a zero count.
    /// </summary>
    Dictionary<UnreadMsgType, int> mUnread = new Dictionary<UnreadMsgType, int>();
    /// <summary>
    /// Only grows during a player's life; a new Player starts empty and is filled from the entry
    /// data's "unlock".
    /// </summary>
    List<LockType> mUnlocks = new List<LockType>();

    Player(JsonObject data)
    {
        // The lists exist before any data is read, so even null data gives a player whose queries
        // work.
        builds = new List<Building>();
        keep_build = new List<JsonObject>();
        if (data == null)
        {
            // With empty data every field keeps its initial value.
            data = new JsonObject();
        }

        if (data.ContainsKey("pid"))
        {
            mPid = Convert.ToUInt32(data["pid"]);
        }
        if (data.ContainsKey("serId"))
        {
            mSerId = Util.GetString(data["serId"]);
        }
        // The level is read here, before LoadLevelCfg, because the config row depends on it;
        // ApplyFields reads the level only when raise is true.
        ReadInt(data, "level", ref mLevel);
        LoadLevelCfg(data);

        // raise false: the values are stored without events, since nothing listens yet. Unread
        // counts and unlocks are stored the same way.
        ApplyFields(data, false);

        if (data.ContainsKey("builds"))
        {
            // Null entries in the builds array are skipped.
            Util.JsonArrayToList(data["builds"]).ForEach(b =>
            {
                if (b != null)
                {
                    builds.Add(new Building(b));
                }
            });
        }

        // 17G: also readable from cfg, where ServerCfg expects it.
        JsonObject cfg = data.ContainsKey("cfg") ? data["cfg"] as JsonObject : null;
        // Runs after ApplyFields, so cfg's state17G and url17G win over top-level bindState and
        // url17G.
        if (cfg != null)
        {
            if (cfg.ContainsKey("state17G"))
            {
                mBindState = Util.GetInt(cfg["state17G"]);
            }
            if (cfg.ContainsKey("url17G"))
            {
                // Through the property, so a null URL becomes empty.
                url17G = Util.GetString(cfg["url17G"]);
            }
        }

        // Without a mapId in the data, the map comes from the level's config row.
        if (string.IsNullOrEmpty(mMapId) && levelCfg != null)
        {
            mMapId = levelCfg.mapId.ToString();
        }
        // The default alias is serId and pid joined by "_", for example "s1_42".
        if (string.IsNullOrEmpty(mPushAliasId))
        {
            mPushAliasId = string.Format("{0}_{1}", mSerId, mPid);
        }
    }

    void Attach()
    {
        NetworkManager nm = NetworkManager.instance;
        // Without a NetworkManager the player gets no pushes and no timed refill; TickFood still
        // runs whenever isFoodFull or the food timers are read.
        if (nm != null)
        {
            nm.onNotify += OnNotify;
            // Player is not a MonoBehaviour, so the refill coroutine runs on NetworkManager.
            nm.StartCoroutine(FoodRefill());
        }
    }

    void Detach()
    {
        NetworkManager nm = NetworkManager.instance;
        if (nm != null)
        {
            // The refill coroutine is not stopped here; it ends on its next tick because current
            // no longer points to this player.
            nm.onNotify -= OnNotify;
        }
    }

    /// <summary>
    /// Reads the level's row of UserLevel (Lanvario.LevelBuilds): the exp bounds of the level,
    /// the map and the buildings allowed. nEXp of level L is the total exp that reaches L + 1.
    /// Without the file the bounds come from the data's currLevelExp / nextLevelExp.
    /// </summary>
    void LoadLevelCfg(JsonObject data)
    {
        try
        {
            // A missing row makes this throw; the catch then takes the bounds from the data.
            levelCfg = Lanvario.LevelBuilds.instance(mLevel);
            mNextLevelExp = levelCfg.levelUpExp;
            // The previous level's nEXp is where this level starts, and level 1 starts at 0. At
            // level 3 the bounds are nEXp of level 2 and levelUpExp of level 3.
            mCurrLevelExp = mLevel > 1 ? Util.GetInt(Lanvario.LevelBuilds.getLevelCfg(mLevel - 1)["nEXp"]) : 0;
        }
        catch (Exception e)
        {
            Util.LogWarning("[Player] no UserLevel row for level {0}: {1}", mLevel, e.Message);
            // A null levelCfg keeps the map lookup and getListCanBuild away from the config.
            levelCfg = null;
            if (data != null)
            {
                // The fallback takes only the keys the data has; a missing key keeps the earlier
                // bound.
                ReadInt(data, "currLevelExp", ref mCurrLevelExp);
                ReadInt(data, "nextLevelExp", ref mNextLevelExp);
            }
        }
    }

    #endregion

    #region 数据更新

    /// <summary>
    /// Returns true only when the key is present, not null, and holds a different value. An absent
    /// key leaves the field as it is, so a push that carries a few fields touches only those.
    /// </summary>
    static bool ReadInt(JsonObject data, string key, ref int field)
    {
        object val;
        if (!data.TryGetValue(key, out val) || val == null)
        {
            return false;
        }
        int i = Util.GetInt(val);
        if (i == field)
        {
            return false;
        }
        field = i;
        return true;
    }

    /// <summary>
    /// Unlike ReadInt, a present null value counts: it clears the field to an empty string.
    /// </summary>
    static bool ReadString(JsonObject data, string key, ref string field)
    {
        object val;
        if (!data.TryGetValue(key, out val))
        {
            return false;
        }
        string s = val == null ? string.Empty : Util.GetString(val);
        if (s == field)
        {
            return false;
        }
        field = s;
        return true;
    }

    /// <summary>
    /// Takes a bool, the strings "1" or "true" in any case, or a number that is not zero: "0" and
    /// "yes" give false, 2 gives true.
    /// </summary>
    static bool ReadBool(JsonObject data, string key, ref bool field)
    {
        object val;
        if (!data.TryGetValue(key, out val) || val == null)
        {
            return false;
        }
        bool b;
        if (val is bool)
        {
            b = (bool)val;
        }
        else if (val is string)
        {
            string s = (string)val;
            b = s == "1" || s.ToLower() == "true";
        }
        else
        {
            b = Util.GetInt(val) != 0;
        }
        if (b == field)
        {
            return false;
        }
        field = b;
        return true;
    }

    /// <summary>
    /// Applies the entry.md fields found in data (the entry answer or an onChange push). With
    /// raise, every value that really changed raises onChange; the level goes first (with its
    /// level-up), the exp after it, so the top bar wraps its exp bar across the new level.
    /// </summary>
    void ApplyFields(JsonObject data, bool raise)
    {
        // Changes are collected and raised only after every field is stored, so a handler that
        // reads another property already sees the whole push.
        List<KeyValuePair<string, object>> changes = new List<KeyValuePair<string, object>>();

        // The level goes through LoadLevelCfg before OnLevelChanged, so the new map and exp bounds
        // are in place when onLevelUp runs.
        if (raise && data.ContainsKey("level"))
        {
            int oldLevel = mLevel;
            if (ReadInt(data, "level", ref mLevel))
            {
                LoadLevelCfg(data);
                OnLevelChanged(oldLevel, data);
            }
        }

        if (ReadInt(data, "exp", ref mExp)) changes.Add(Change("exp", mExp));

        if (ReadString(data, "name", ref mName)) changes.Add(Change("name", mName));
        if (ReadString(data, "note", ref mNote)) changes.Add(Change("note", mNote));
        if (ReadInt(data, "vip", ref mVip)) changes.Add(Change("vip", mVip));
        if (ReadInt(data, "power", ref mPower)) changes.Add(Change("power", mPower));
        if (ReadInt(data, "gold", ref mGold)) changes.Add(Change("gold", mGold));
        if (ReadInt(data, "wood", ref mWood)) changes.Add(Change("wood", mWood));
        if (ReadInt(data, "gem", ref mGem)) changes.Add(Change("gem", mGem));
        if (ReadInt(data, "gem_blue", ref mGemBlue)) changes.Add(Change("gem_blue", mGemBlue));
        if (ReadInt(data, "gem_zi", ref mGemZi)) changes.Add(Change("gem_zi", mGemZi));
        if (ReadInt(data, "fp", ref mFp)) changes.Add(Change("fp", mFp));
        if (ReadInt(data, "clan_score", ref mClanScore)) changes.Add(Change("clan_score", mClanScore));
        // All three colours raise the same key "soul" with that colour's count: one event per
        // changed colour; this[GeneralSoulType] gives all three.
        if (ReadInt(data, "greenSoulCount", ref mGreenSoul)) changes.Add(Change("soul", mGreenSoul));
        if (ReadInt(data, "blueSoulCount", ref mBlueSoul)) changes.Add(Change("soul", mBlueSoul));
        if (ReadInt(data, "purpleSoulCount", ref mPurpleSoul)) changes.Add(Change("soul", mPurpleSoul));

        // 粮草: the refill timer restarts when food drops below the cap.
        bool wasFull = mFood >= mMaxFood;
        if (ReadInt(data, "foodCd", ref mFoodCd)) changes.Add(Change("foodCd", mFoodCd));
        if (ReadInt(data, "maxFood", ref mMaxFood)) changes.Add(Change("maxFood", mMaxFood));
        if (ReadInt(data, "food", ref mFood)) changes.Add(Change("food", mFood));
        // The server's rest time wins. Otherwise a drop below the cap starts a fresh period: at
        // 100/100 with foodCd 300, a push with food 90 makes the next point due in 300 s.
        if (data.ContainsKey("reFoodRestTime"))
        {
            mNextFoodTime = DateTime.UtcNow.AddSeconds(Util.GetInt(data["reFoodRestTime"]));
        }
        else if (wasFull && mFood < mMaxFood)
        {
            mNextFoodTime = DateTime.UtcNow.AddSeconds(mFoodCd);
        }

        // Raised under the key "clan", not "clan_id".
        if (ReadInt(data, "clan_id", ref mClanId)) changes.Add(Change("clan", mClanId));
        if (ReadInt(data, "ClanAdmin", ref mClanAdmin)) changes.Add(Change("ClanAdmin", mClanAdmin));
        if (ReadInt(data, "maxGen", ref mMaxGen)) changes.Add(Change("maxGen", mMaxGen));
        if (ReadInt(data, "teamSize", ref mTeamSize)) changes.Add(Change("teamSize", mTeamSize));
        if (ReadInt(data, "farmer", ref mFarmer)) changes.Add(Change("farmer", mFarmer));
        if (ReadInt(data, "guideStep", ref mGuideStep)) changes.Add(Change("guideStep", mGuideStep));
        if (ReadBool(data, "pushEnabled", ref mPushEnabled)) changes.Add(Change("pushEnabled", mPushEnabled));
        if (ReadString(data, "pushAliasId", ref mPushAliasId)) changes.Add(Change("pushAliasId", mPushAliasId));
        if (ReadInt(data, "bindState", ref mBindState)) changes.Add(Change("bindState", mBindState));
        if (ReadString(data, "url17G", ref mUrl17G)) changes.Add(Change("url17G", mUrl17G));
        if (ReadString(data, "mapId", ref mMapId)) changes.Add(Change("mapId", mMapId));

        bool avatar = ReadString(data, "mainGeneralPicId", ref mMainGeneralPicId);
        // ReadBool comes before the || so it always runs and stores its value even when the
        // picture already changed.
        avatar = ReadBool(data, "isMainGeneralMaxLevel", ref mIsMainGeneralMaxLevel) || avatar;
        if (avatar) changes.Add(Change("avatar", mMainGeneralPicId));

        // The stored list is replaced whole and raised every time the key is present, without
        // comparing.
        if (data.ContainsKey("keep_build"))
        {
            keep_build = Util.JsonArrayToList(data["keep_build"]);
            changes.Add(Change("keep_build", keep_build));
        }

        if (data.ContainsKey("mainMission"))
        {
            JsonObject mm = data["mainMission"] as JsonObject;
            string json = mm == null ? string.Empty : mm.ToString();
            // Comparing the JSON text avoids a new MissionModel and event when the same mission is
            // sent again.
            if (json != mMainMissionJson)
            {
                mMainMissionJson = json;
                mainMission = mm == null ? null : new MissionModel(mm);
                // The MainMission count is stored without onUnreadChange; the "mainMission" change
                // that follows is what reports it.
                mUnread[UnreadMsgType.MainMission] = mainMission != null && mainMission.isCompleted ? 1 : 0;
                changes.Add(Change("mainMission", mainMission));
            }
        }

        // Without raise the collected changes are dropped; only the stored values remain.
        if (raise)
        {
            changes.ForEach(c => RaiseChange(c.Key, c.Value));
        }

        // Unread counts and unlocks are applied after the onChange events, with the same raise
        // flag.
        JsonObject unread = data.ContainsKey("unread") ? data["unread"] as JsonObject : null;
        if (unread != null)
        {
            ApplyUnread(unread, raise);
        }
        if (data.ContainsKey("unlock"))
        {
            ((List<object>)data["unlock"]).ForEach(n => Unlock(GetLockTypeByName(Util.GetString(n)), raise));
        }
    }

    static KeyValuePair<string, object> Change(string key, object val)
    {
        return new KeyValuePair<string, object>(key, val);
    }

    /// <summary>
    /// 升级: the new plots ("spaces", building JSON) join builds, the map follows the level's
    /// mapId, then onChange("level") and onLevelUp(level, newPlots, mapId).
    /// </summary>
    void OnLevelChanged(int oldLevel, JsonObject data)
    {
        // New plots are taken only when the level rises; a plot whose id is already in builds is
        // skipped, so the same push twice adds nothing.
        List<Building> newSpaces = new List<Building>();
        if (mLevel > oldLevel && data.ContainsKey("spaces"))
        {
            Util.JsonArrayToList(data["spaces"]).ForEach(s =>
            {
                if (s == null)
                {
                    return;
                }
                int id = Util.GetInt(s["id"]);
                if (builds.Exists(b => b.id == id))
                {
                    return;
                }
                Building space = new Building(s);
                builds.Add(space);
                newSpaces.Add(space);
            });
        }

        // The map comes from the data's mapId first, then the level's config row; with neither it
        // stays as it was.
        string newMapId = mMapId;
        if (data.ContainsKey("mapId"))
        {
            newMapId = Util.GetString(data["mapId"]);
        }
        else if (levelCfg != null)
        {
            newMapId = levelCfg.mapId.ToString();
        }
        // The map change itself is shown by HomeController from onLevelUp's mapId.
        mMapId = newMapId;

        // onChange("level") is raised for a drop as well; only a rise raises onLevelUp and
        // Player_Prop_Change.
        RaiseChange("level", mLevel);
        if (mLevel > oldLevel)
        {
            Fire(onLevelUp, mLevel, newSpaces, mMapId);
            GameEventManager.Notify(GameEventManager.GameEventType.Player_Prop_Change, new PlayerEventLevelInfo());
        }
    }

    void RaiseChange(string key, object val)
    {
        Fire(onChange, key, val);
    }

    /// <summary>
    /// Calls every handler on its own, so one failing listener (a destroyed view) does not keep
    /// the others or the rest of a push from running.
    /// </summary>
    static void Fire(Delegate handlers, params object[] args)
    {
        if (handlers == null)
        {
            return;
        }
        // Each handler runs through DynamicInvoke, so args must match its parameters.
        foreach (Delegate d in handlers.GetInvocationList())
        {
            try
            {
                d.DynamicInvoke(args);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                // DynamicInvoke wraps what a handler throws; logging the inner exception shows the
                // handler's own error. Only handler exceptions are caught; an args mismatch still
                // throws to the caller.
                Debug.LogException(e.InnerException != null ? e.InnerException : e);
            }
        }
    }

    #endregion

    #region 红点

    /// <summary>
    /// -1 while the server has not sent that count yet.
    /// </summary>
    public int GetUnread(UnreadMsgType type)
    {
        int count;
        if (mUnread.TryGetValue(type, out count))
        {
            return count;
        }
        return -1;
    }

    void ApplyUnread(JsonObject unread, bool raise)
    {
        foreach (KeyValuePair<string, object> kv in unread)
        {
            UnreadMsgType type;
            // Keys missing from Defines.UnreadKeys are logged and skipped, and the other counts
            // still apply.
            if (!Defines.UnreadKeys.TryGetValue(kv.Key, out type))
            {
                Util.LogWarning("[Player] unknown unread key {0}", kv.Key);
                continue;
            }
            SetUnread(type, Util.GetInt(kv.Value), raise);
        }
    }

    void SetUnread(UnreadMsgType type, int count, bool raise)
    {
        int old;
        // A type's first count is always stored and, with raise, raised even when it is 0; later
        // only a different count raises.
        if (mUnread.TryGetValue(type, out old) && old == count)
        {
            return;
        }
        mUnread[type] = count;
        if (raise)
        {
            Fire(onUnreadChange, type, count);
            RaiseChange("unread", new KeyValuePair<UnreadMsgType, int>(type, count));
        }
    }

    #endregion

    #region 功能解锁

    void Unlock(LockType type, bool raise)
    {
        // A type already unlocked is ignored, so a repeated push raises no second onUnlock.
        if (mUnlocks.Contains(type))
        {
            return;
        }
        mUnlocks.Add(type);
        if (raise)
        {
            Fire(onUnlock, type);
        }
    }

    /// <summary>
    /// With showTip a locked feature shows its unlock condition (Defines.LockClickedTips).
    /// </summary>
    public bool isUnlock(LockType type, bool showTip)
    {
        if (mUnlocks.Contains(type))
        {
            return true;
        }
        if (showTip)
        {
            string tip;
            // The tip is searched in LockClickedTips, then in ActivityLockTips, with a generic
            // text last.
            if (!Defines.LockClickedTips.TryGetValue(type, out tip) && !Defines.ActivityLockTips.TryGetValue(type, out tip))
            {
                tip = "功能尚未开启";
            }
            MessageBox.alert(tip, 2f);
        }
        return false;
    }

    public bool checkMergeUnlock()
    {
        return isUnlock(LockType.GeneralMerge, true);
    }

    #endregion

    #region 资源

    /// <summary>
    /// These compare the cached counts only; the server still decides when the request is made.
    /// </summary>
    public bool hasEnoughGem(int cnt)
    {
        return mGem >= cnt;
    }

    public bool hasEnoughGold(int cnt)
    {
        return mGold >= cnt;
    }

    public bool hasEnoughWood(int cnt)
    {
        return mWood >= cnt;
    }

    /// <summary>
    /// 粮草回复: one point every foodCd seconds up to maxFood. Counts the points due since the
    /// last check and raises onChange("food") when there are any.
    /// </summary>
    void TickFood()
    {
        // With no period or full food nothing happens; mNextFoodTime stays where it was, and
        // ApplyFields resets it once food drops.
        if (mFoodCd <= 0 || mFood >= mMaxFood)
        {
            return;
        }
        DateTime now = DateTime.UtcNow;
        if (now < mNextFoodTime)
        {
            return;
        }
        // Counts every period since the due time. Due at t with foodCd 300 and now t + 750: 1 +
        // 750 / 300 = 3 points, and the next point becomes due at t + 900.
        int points = 1 + (int)((now - mNextFoodTime).TotalSeconds / mFoodCd);
        mNextFoodTime = mNextFoodTime.AddSeconds((double)points * mFoodCd);
        // Points beyond the cap are dropped.
        mFood = Mathf.Min(mMaxFood, mFood + points);
        RaiseChange("food", mFood);
    }

    IEnumerator FoodRefill()
    {
        // Ends once another player becomes current or current becomes null.
        while (current == this)
        {
            yield return new WaitForSeconds(1f);
            if (current == this)
            {
                TickFood();
            }
        }
    }

    public bool isFoodFull()
    {
        // Ticking first means a read between the one-second coroutine ticks sees points already
        // due.
        TickFood();
        return mFood >= mMaxFood;
    }

    /// <summary>
    /// 下一点粮草的剩余秒数
    /// </summary>
    public int reFoodRestTime
    {
        get
        {
            if (isFoodFull() || mFoodCd <= 0)
            {
                return 0;
            }
            // Rounded up: 12.2 s left reads 13.
            return Mathf.Max(0, Mathf.CeilToInt((float)(mNextFoodTime - DateTime.UtcNow).TotalSeconds));
        }
    }

    /// <summary>
    /// 粮草回满的剩余秒数
    /// </summary>
    public int foodFullRemainTime
    {
        get
        {
            if (isFoodFull() || mFoodCd <= 0)
            {
                return 0;
            }
            // The next point's wait plus a full period for each further point. With maxFood 100,
            // food 97, foodCd 300 and 40 s left: 40 + 2 × 300 = 640.
            return reFoodRestTime + (mMaxFood - mFood - 1) * mFoodCd;
        }
    }

    #endregion

    #region 建筑

    /// <summary>
    /// A plot under construction is still SPACE with its kind in target; it counts as that kind
    /// here, not as an empty plot.
    /// </summary>
    static bool IsBuildOfType(Building b, BuildTypes type)
    {
        // A plot with target BARRACKS that is being built counts as BARRACKS, and therefore not as
        // SPACE, so getSpaces lists only plots that are really empty.
        if (b.type == BuildTypes.SPACE && (b.isBuilding() || b.isBuildCompleted()))
        {
            return b.target == type;
        }
        return b.type == type;
    }

    public Building getBuildByType(BuildTypes type)
    {
        // The first match in builds order, or null.
        return builds.Find(b => IsBuildOfType(b, type));
    }

    public List<Building> getBuildsByType(BuildTypes type)
    {
        return builds.FindAll(b => IsBuildOfType(b, type));
    }

    /// <summary>
    /// 空地
    /// </summary>
    public List<Building> getSpaces()
    {
        return getBuildsByType(BuildTypes.SPACE);
    }

    /// <summary>
    /// Kinds that may still be built at this level: UserLevel's Buildings allow each kind as often
    /// as it is listed, less the ones standing, under construction or stored.
    /// </summary>
    public List<BuildTypes> getListCanBuild()
    {
        List<BuildTypes> ret = new List<BuildTypes>();
        if (levelCfg == null)
        {
            return ret;
        }
        // Each limit is how often UserLevel lists the kind for this level. With a limit of 2, one
        // standing and one stored, the kind is not offered.
        foreach (KeyValuePair<BuildTypes, int> limit in levelCfg.buildLimits)
        {
            if (limit.Key == BuildTypes.SPACE)
            {
                continue;
            }
            int count = getBuildsByType(limit.Key).Count;
            // Stored buildings count against the limit too, through their "kind".
            count += keep_build.FindAll(k => (BuildTypes)Util.GetInt(k["kind"]) == limit.Key).Count;
            if (count < limit.Value)
            {
                ret.Add(limit.Key);
            }
        }
        return ret;
    }

    /// <summary>
    /// 完成建造/升级 (player.buildHandler.finish or finishByGem through NetworkManager.Finish).
    /// The building takes the answer through setFinish; by gem the view plays the quick finish.
    /// </summary>
    public void finish(Building b, bool byGem, Action<PomeloResponse> cb)
    {
        // The gem loading view opens before the request and closes when the answer arrives, before
        // success is checked, so it also closes on failure.
        if (byGem)
        {
            Fire(onBuildLoading, b, true);
        }
        NetworkManager.instance.Finish(b.id, byGem, (resp) =>
        {
            if (byGem)
            {
                Fire(onBuildLoading, b, false);
            }
            if (resp.IsOk)
            {
                try
                {
                    // setFinish errors are logged so that cb still gets the answer.
                    b.setFinish(resp.getData());
                    mBuildAdd = null;
                    if (byGem)
                    {
                        Fire(onBuildCompleted, b);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            // cb runs on failure as well; the error is left to the caller.
            if (cb != null)
            {
                cb(resp);
            }
        });
    }

    /// <summary>
    /// 元宝立即升级: the answer carries the new level for setFinish.
    /// </summary>
    public void UpgradeBuildImmediate(Building b)
    {
        // Errors are shown here with an alert; there is no caller callback.
        Fire(onBuildLoading, b, true);
        NetworkManager.instance.Request("player.buildHandler.upgradeByGem", new JsonObject { { "bid", b.id } }, (resp) =>
        {
            Fire(onBuildLoading, b, false);
            if (!resp.IsOk)
            {
                MessageBox.alert(resp.getErr());
                return;
            }
            b.setFinish(resp.getData());
            mBuildAdd = null;
            Fire(onBuildUpgraded, b);
        });
    }

    /// <summary>
    /// 收获金币/木材. The building's stock restarts at once, so its balloon does not come back
    /// while the request runs.
    /// </summary>
    public void reap(Building b, Action<PomeloResponse> cb)
    {
        // cb gets the answer through Send, on success and failure alike.
        b.resetProducted();
        Send("player.buildHandler.reap", new JsonObject { { "bid", b.id } }, null, cb);
    }

    /// <summary>
    /// 收起建筑: it goes to keep_build and its plot becomes empty.
    /// </summary>
    public void KeepBuild(Building b, Action<PomeloResponse> cb)
    {
        // The stored entry is built before the request from the building's current kind, level and
        // rebuild time, because toSpace changes them later; it is used only when the answer has no
        // keep_build list.
        JsonObject keep = new JsonObject();
        keep["kind"] = (int)b.type;
        keep["level"] = b.level;
        keep["time"] = b.rebuild_time;
        Send("player.buildHandler.keep", new JsonObject { { "bid", b.id } }, (resp) =>
        {
            JsonObject data = resp.getData();
            if (data != null && data.ContainsKey("keep_build"))
            {
                keep_build = Util.JsonArrayToList(data["keep_build"]);
            }
            else
            {
                keep_build.Add(keep);
            }
            // The plot is emptied only after the request succeeded, since Send calls this only on
            // success.
            b.toSpace();
            mBuildAdd = null;
            Fire(onBuildKeep, b);
        }, cb);
    }

    /// <summary>
    /// 购买城墙: the answer's expireTime (seconds) goes to the SHIELD building.
    /// </summary>
    public void buildShield(Action<PomeloResponse> cb)
    {
        // Only the first SHIELD building in builds is updated, and only when the answer has
        // expireTime.
        Send("player.buildHandler.shield", new JsonObject(), (resp) =>
        {
            JsonObject data = resp.getData();
            Building shield = builds.Find(b => b.type == BuildTypes.SHIELD);
            if (shield != null && data != null && data.ContainsKey("expireTime"))
            {
                shield.updateExpireTime(Util.GetInt(data["expireTime"]));
            }
        }, cb);
    }

    /// <summary>
    /// 雇佣农民
    /// </summary>
    public void buyFarmer(Action<PomeloResponse> cb)
    {
        Send("player.buildHandler.buyFarmer", new JsonObject(), (resp) =>
        {
            JsonObject data = resp.getData();
            // Without a count in the answer, one more farmer is assumed.
            int count = mFarmer + 1;
            if (data != null && data.ContainsKey("farmer"))
            {
                count = Util.GetInt(data["farmer"]);
            }
            if (count != mFarmer)
            {
                mFarmer = count;
                RaiseChange("farmer", mFarmer);
            }
            // BUY_FARMER is sent even when the count did not change, with the answer's data as
            // payload, which can be null.
            GameEventManager.Notify(GameEventManager.GameEventType.BUY_FARMER, data);
        }, cb);
    }

    #endregion

    #region 武将

    /// <summary>
    /// mTeam and mGenerals are null while nothing is cached.
    /// </summary>
    List<GeneralModel> mTeam;
    Dictionary<int, GeneralModel> mGenerals;
    /// <summary>
    /// clearCache raises both versions and saveTeam raises the team version; a load started under
    /// an older version still answers its waiters but does not store its result.
    /// </summary>
    int mTeamVersion;
    int mGeneralVersion;
    bool mTeamLoading;
    bool mGeneralLoading;
    /// <summary>
    /// Callers that arrive while a load runs wait here; each gets its own copy of the result.
    /// </summary>
    List<Action<List<GeneralModel>>> mTeamWaiters = new List<Action<List<GeneralModel>>>();
    List<Action<Dictionary<int, GeneralModel>>> mGeneralWaiters = new List<Action<Dictionary<int, GeneralModel>>>();

    /// <summary>
    /// Takes data.list when the answer has data, an empty list when data lacks it, and the answer's
    /// top-level list only without data.
    /// </summary>
    static List<JsonObject> ReadList(PomeloResponse resp)
    {
        JsonObject data = resp.getData();
        if (data != null)
        {
            return data.ContainsKey("list") ? Util.JsonArrayToList(data["list"]) : new List<JsonObject>();
        }
        return resp.getList();
    }

    /// <summary>
    /// 上阵武将, in slot order. Answered from the cache when there is one; a failed load answers
    /// an empty team.
    /// </summary>
    public void getTeam(Action<List<GeneralModel>> cb, bool reload = false)
    {
        if (reload)
        {
            clearCache("team");
        }
        if (mTeam != null)
        {
            if (cb != null)
            {
                // A cached answer is a copy, so callers can reorder it without touching the cache;
                // this call goes straight to cb, not through Fire, so a throwing cb reaches the
                // caller.
                cb(new List<GeneralModel>(mTeam));
            }
            return;
        }
        if (cb != null)
        {
            mTeamWaiters.Add(cb);
        }
        // A second call during a load only queues its callback.
        if (mTeamLoading)
        {
            return;
        }
        mTeamLoading = true;
        int version = mTeamVersion;
        NetworkManager.instance.Request("player.generalHandler.team", new JsonObject(), (resp) =>
        {
            mTeamLoading = false;
            List<GeneralModel> team = new List<GeneralModel>();
            if (resp.IsOk)
            {
                ReadList(resp).ForEach(g => team.Add(new GeneralModel(g, this, true)));
                // A saveTeam or clearCache during the load raised the version, so this result is
                // not cached.
                if (version == mTeamVersion)
                {
                    mTeam = team;
                }
            }
            // Copied before clearing, so a waiter that calls getTeam again queues for a new load
            // instead of being dropped.
            List<Action<List<GeneralModel>>> waiters = new List<Action<List<GeneralModel>>>(mTeamWaiters);
            mTeamWaiters.Clear();
            waiters.ForEach(w => Fire(w, new List<GeneralModel>(team)));
        });
    }

    /// <summary>
    /// 所有武将 by general id. Answered from the cache when there is one; a failed load answers
    /// null.
    /// </summary>
    public void getGenerals(Action<Dictionary<int, GeneralModel>> cb, bool reload = false)
    {
        if (reload)
        {
            clearCache("general");
        }
        if (mGenerals != null)
        {
            if (cb != null)
            {
                cb(new Dictionary<int, GeneralModel>(mGenerals));
            }
            return;
        }
        if (cb != null)
        {
            mGeneralWaiters.Add(cb);
        }
        if (mGeneralLoading)
        {
            return;
        }
        mGeneralLoading = true;
        int version = mGeneralVersion;
        NetworkManager.instance.Request("player.generalHandler.list", new JsonObject(), (resp) =>
        {
            mGeneralLoading = false;
            Dictionary<int, GeneralModel> generals = null;
            if (resp.IsOk)
            {
                generals = new Dictionary<int, GeneralModel>();
                ReadList(resp).ForEach(g =>
                {
                    GeneralModel model = new GeneralModel(g, this, true);
                    // Keyed by model.id; a duplicate id keeps the last entry.
                    generals[model.id] = model;
                });
                if (version == mGeneralVersion)
                {
                    mGenerals = generals;
                }
            }
            List<Action<Dictionary<int, GeneralModel>>> waiters = new List<Action<Dictionary<int, GeneralModel>>>(mGeneralWaiters);
            mGeneralWaiters.Clear();
            // A failed load answers null here, unlike getTeam, which answers an empty list.
            waiters.ForEach(w => Fire(w, generals == null ? null : new Dictionary<int, GeneralModel>(generals)));
        });
    }

    /// <summary>
    /// "general", "team", or "" for both.
    /// </summary>
    public void clearCache(string key)
    {
        // Any other key clears nothing.
        if (string.IsNullOrEmpty(key) || key == "team")
        {
            mTeam = null;
            mTeamVersion++;
        }
        if (string.IsNullOrEmpty(key) || key == "general")
        {
            mGenerals = null;
            mGeneralVersion++;
        }
    }

    static string JoinIds(List<GeneralModel> gens)
    {
        List<string> ids = new List<string>();
        gens.ForEach(g => ids.Add(g.id.ToString()));
        // Ids are joined with commas, for example "12,7,30".
        return string.Join(",", ids.ToArray());
    }

    /// <summary>
    /// 保存阵容 in slot order; the answer maps general id to formation position.
    /// </summary>
    public void saveTeam(List<GeneralModel> team, Action<PomeloResponse> cb)
    {
        // A copy, so later changes to the caller's list change neither the request nor the cache.
        List<GeneralModel> saved = new List<GeneralModel>(team);
        Send("player.generalHandler.saveTeam", new JsonObject { { "gid", JoinIds(saved) } }, (resp) =>
        {
            JsonObject data = resp.getData();
            if (data != null)
            {
                foreach (KeyValuePair<string, object> kv in data)
                {
                    // Answer keys are general ids as strings; ids not in the saved team are
                    // ignored.
                    int id = Util.GetInt(kv.Key);
                    GeneralModel g = saved.Find(m => m.id == id);
                    if (g != null)
                    {
                        g.position = Util.GetInt(kv.Value);
                    }
                }
            }
            // The cache takes the saved order, and the raised version keeps a team load already
            // running from overwriting it.
            mTeam = saved;
            mTeamVersion++;
        }, cb);
    }

    /// <summary>
    /// 招募 (type: Shop_Jiuguan.EnlistType). The new generals invalidate the general cache.
    /// </summary>
    public PomeloRequest enlistGeneral(int enlistType, bool free)
    {
        JsonObject msg = new JsonObject();
        msg["type"] = enlistType;
        msg["free"] = free ? 1 : 0;
        // No callback: the caller reads the answer through the returned PomeloRequest; the cache
        // is cleared and NEW_GENERAL sent only on success.
        return Send("player.generalHandler.enlist", msg, (resp) =>
        {
            clearCache("general");
            PlayerEventNewGenerals e = new PlayerEventNewGenerals();
            e.player = this;
            GameEventManager.Notify(GameEventManager.GameEventType.NEW_GENERAL, e);
        }, null);
    }

    /// <summary>
    /// 招募信息 (free timers, costs, owned count) for the tavern.
    /// </summary>
    public PomeloRequest getGeneraTotal(Action<PomeloResponse> cb = null)
    {
        return Send("player.generalHandler.enlistIndex", new JsonObject(), null, cb);
    }

    /// <summary>
    /// 武将分解: the generals leave the caches; the answer lists the souls gained.
    /// </summary>
    public PomeloRequest GeneralDecomepose(List<GeneralModel> gens)
    {
        List<GeneralModel> list = new List<GeneralModel>(gens);
        return Send("player.generalHandler.resolve", new JsonObject { { "gid", JoinIds(list) } }, (resp) =>
        {
            // Runs only on success; each general leaves whichever caches are loaded.
            list.ForEach(g =>
            {
                if (mGenerals != null)
                {
                    mGenerals.Remove(g.id);
                }
                if (mTeam != null)
                {
                    mTeam.RemoveAll(t => t.id == g.id);
                }
            });
        }, null);
    }

    #endregion

    #region 战斗

    /// <summary>
    /// 战斗结算, one route per battle kind. The team's exp changed, so both caches are dropped.
    /// </summary>
    public PomeloRequest battleEnd(int id, BattleController.BattleResult result, Defines.BattleType type, Dictionary<string, object> data)
    {
        string route;
        switch (type)
        {
            case Defines.BattleType.Battle_Type_Pve_Wz:
                route = "player.wzHandler.end";
                break;
            case Defines.BattleType.Battle_Type_Pvp:
            case Defines.BattleType.Battle_Type_PvpMoni:
                route = "player.arena2Handler.end";
                break;
            case Defines.BattleType.Battle_Type_Clan:
                route = "player.cwarHandler.cwEnd";
                break;
            // Every other battle type ends through the war route.
            default:
                route = "player.warHandler.end";
                break;
        }
        JsonObject msg = new JsonObject();
        msg["wid"] = id;
        msg["result"] = (int)result;
        // result is sent as its number as well; win is 1 only for Battle_Result_Win.
        msg["win"] = result == BattleController.BattleResult.Battle_Result_Win ? 1 : 0;
        if (data != null)
        {
            foreach (KeyValuePair<string, object> kv in data)
            {
                // Extra entries are copied last, so one with the key wid, result or win replaces
                // the value set above.
                msg[kv.Key] = kv.Value;
            }
        }
        return Send(route, msg, (resp) =>
        {
            // An empty key clears both the team and the general cache.
            clearCache(string.Empty);
        }, null);
    }

    /// <summary>
    /// 跨服战场 攻打
    /// </summary>
    public void FightToPlayer(string extId, Action<PomeloResponse> cb)
    {
        // Attack and revenge share one route; the revenge overload adds the record id.
        Send("player.arena2Handler.start", new JsonObject { { "tpid", extId } }, null, cb);
    }

    /// <summary>
    /// 跨服战场 复仇: id is the battle record's id.
    /// </summary>
    public void FightToPlayer(string extId, int id, Action<PomeloResponse> cb)
    {
        JsonObject msg = new JsonObject();
        msg["tpid"] = extId;
        msg["id"] = id;
        Send("player.arena2Handler.start", msg, null, cb);
    }

    /// <summary>
    /// 章节星级奖励
    /// </summary>
    public void fbPrize(int fbId, Action<PomeloResponse> cb)
    {
        // The chapter id goes out as "cid".
        Send("player.warHandler.fbPrize", new JsonObject { { "cid", fbId } }, null, cb);
    }

    #endregion

    #region 军团

    public PomeloRequest QueryClanList(string key)
    {
        // A null key is sent as an empty string.
        return Send("player.clanHandler.list", new JsonObject { { "key", key == null ? string.Empty : key } }, null, null);
    }

    public PomeloRequest QueryClan()
    {
        // Asks for the player's own clan, 0 when it has none.
        return Send("player.clanHandler.info", new JsonObject { { "clan_id", mClanId } }, null, null);
    }

    /// <summary>
    /// 入团申请: the list is the pending applications, so its length is the red-dot count.
    /// </summary>
    public PomeloRequest QueryClanApplyList(Action<PomeloResponse> cb = null)
    {
        return Send("player.clanHandler.askList", new JsonObject { { "clan_id", mClanId } }, (resp) =>
        {
            // The red dot is set to the number of pending applications and raised.
            SetUnread(UnreadMsgType.ClanApply, resp.getList().Count, true);
        }, cb);
    }

    public PomeloRequest ApplyJoinClan(int clanId, Action<PomeloResponse> cb = null)
    {
        return Send("player.clanHandler.ask", new JsonObject { { "clan_id", clanId } }, null, cb);
    }

    /// <summary>
    /// 审批入团申请
    /// </summary>
    public PomeloRequest Approval(bool pass, int clanId, int msgId)
    {
        JsonObject msg = new JsonObject();
        msg["clan_id"] = clanId;
        msg["msg_id"] = msgId;
        return Send(pass ? "player.clanHandler.askAgree" : "player.clanHandler.askReject", msg, (resp) =>
        {
            // The count drops by one per handled application; an unknown count (-1) or 0 stays as
            // it is.
            int count = GetUnread(UnreadMsgType.ClanApply);
            if (count > 0)
            {
                SetUnread(UnreadMsgType.ClanApply, count - 1, true);
            }
        }, null);
    }

    /// <summary>
    /// 创建军团: the creator leads it; onChange("clan") opens the clan screens.
    /// </summary>
    public PomeloRequest CreateClan(string name)
    {
        return Send("player.clanHandler.create", new JsonObject { { "name", name } }, (resp) =>
        {
            JsonObject data = resp.getData();
            if (data == null)
            {
                return;
            }
            // The id comes from "clan_id", or from "id" when the answer has no "clan_id".
            int id = data.ContainsKey("clan_id") ? Util.GetInt(data["clan_id"]) : Util.GetInt(data["id"]);
            // The two values are compared and raised on their own, admin first.
            if (mClanAdmin != 1)
            {
                mClanAdmin = 1;
                RaiseChange("ClanAdmin", mClanAdmin);
            }
            if (id != mClanId)
            {
                mClanId = id;
                RaiseChange("clan", mClanId);
            }
        }, null);
    }

    public PomeloRequest ClanKick(int clanId, int pid)
    {
        JsonObject msg = new JsonObject();
        msg["clan_id"] = clanId;
        msg["tid"] = pid;
        return Send("player.clanHandler.kick", msg, null, null);
    }

    #endregion

    #region 其他请求

    /// <summary>
    /// 新手取名
    /// </summary>
    public void SetNickName(string nickName, Action<PomeloResponse> cb)
    {
        Send("player.playerHandler.setNickName", new JsonObject { { "name", nickName } }, (resp) =>
        {
            // The name changes locally only after the server accepted it.
            if (nickName != mName)
            {
                mName = nickName;
                RaiseChange("name", mName);
            }
        }, cb);
    }

    /// <summary>
    /// 领取主线任务奖励; the answer brings the next mission.
    /// </summary>
    public void FetchMissionPrize(Action<PomeloResponse> cb)
    {
        Send("player.playerHandler.missionPrize", new JsonObject(), (resp) =>
        {
            JsonObject data = resp.getData();
            if (data != null && data.ContainsKey("mainMission"))
            {
                JsonObject next = new JsonObject();
                next["mainMission"] = data["mainMission"];
                // Passed through ApplyFields with raise, so the mission, its red dot and
                // onChange("mainMission") update as they would for a push.
                ApplyFields(next, true);
            }
        }, cb);
    }

    public void FetchMailPrize(int mailId, Action<PomeloResponse> cb)
    {
        Send("player.msgHandler.fetchPrize", new JsonObject { { "id", mailId } }, null, cb);
    }

    public void FetchAllMailPrize(Action<PomeloResponse> cb)
    {
        Send("player.msgHandler.fetchAllPrize", new JsonObject(), null, cb);
    }

    /// <summary>
    /// 推送开关
    /// </summary>
    public void SetPushSwitch(bool on)
    {
        Send("player.playerHandler.pushSwitch", new JsonObject { { "on", on ? 1 : 0 } }, (resp) =>
        {
            // The local switch changes only after the server accepted it.
            if (mPushEnabled != on)
            {
                mPushEnabled = on;
                RaiseChange("pushEnabled", on);
            }
        }, null);
    }

    /// <summary>
    /// Sends a request; on success onOk updates the player first, then the caller's cb gets the
    /// answer either way.
    /// </summary>
    PomeloRequest Send(string route, JsonObject msg, Action<PomeloResponse> onOk, Action<PomeloResponse> cb)
    {
        return NetworkManager.instance.Request(route, msg, (resp) =>
        {
            // onOk is skipped on failure; its exceptions are logged so that cb still runs.
            if (resp.IsOk && onOk != null)
            {
                try
                {
                    onOk(resp);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            if (cb != null)
            {
                cb(resp);
            }
        });
    }

    #endregion

    #region 推送

    /// <summary>
    /// Every server push comes here (NetworkManager runs it on the main thread) and is handled by
    /// its "route"; the fields of each are in the contract's player-routes.md.
    /// </summary>
    void OnNotify(JsonObject msg)
    {
        // A replaced player unhooks itself on the first push it still receives.
        if (current != this)
        {
            Detach();
            return;
        }
        // Messages without a route are ignored.
        if (msg == null || !msg.ContainsKey("route"))
        {
            return;
        }
        string route = Util.GetString(msg["route"]);
        // A malformed push (missing key, wrong type) is logged here and does not stop later
        // pushes.
        try
        {
            switch (route)
            {
                case "onChange":
                    ApplyFields(msg, true);
                    break;
                case "onUnread":
                    if (msg.ContainsKey("unread"))
                    {
                        ApplyUnread((JsonObject)msg["unread"], true);
                    }
                    break;
                case "onUnlock":
                    Unlock(GetLockTypeByName(Util.GetString(msg["type"])), true);
                    break;
                case "onChat":
                    ReceiveChats(msg);
                    break;
                case "onBroadcast":
                    Fire(OnBroadcastChange, new BroadcastTopModel(msg));
                    break;
                case "onPurchase":
                    Fire(onPurchaseNotify, new PurchaseNotifyModel(msg));
                    break;
                case "onClanWarCmd":
                    Fire(clanWarCmdNofity, new ClanWarCmd((List<object>)msg["cmd"]));
                    break;
                case "onFightEnd":
                    Fire(onReceiveFightEnd);
                    break;
                case "onPvp":
                    Fire(OnPvpChange);
                    break;
                default:
                    Util.LogWarning("[Player] unknown push {0}", route);
                    break;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// 聊天推送: split by channel, world / clan / private each to its own event.
    /// </summary>
    void ReceiveChats(JsonObject msg)
    {
        List<ChatModel> world = new List<ChatModel>();
        List<ChatModel> clan = new List<ChatModel>();
        List<ChatModel> person = new List<ChatModel>();
        // Without a list nothing is raised.
        if (!msg.ContainsKey("list"))
        {
            return;
        }
        Util.JsonArrayToList(msg["list"]).ForEach(c =>
        {
            if (c == null)
            {
                return;
            }
            ChatModel chat = new ChatModel(c);
            // Any channel other than clan or private counts as world chat.
            switch (chat.channel)
            {
                case ChatModel.Channel.Clan:
                    clan.Add(chat);
                    break;
                case ChatModel.Channel.Private:
                    person.Add(chat);
                    break;
                default:
                    world.Add(chat);
                    break;
            }
        });
        // Each event is raised only when its channel has messages, in the order world, clan,
        // private.
        if (world.Count > 0)
        {
            Fire(onWorldChatNotify, world);
        }
        if (clan.Count > 0)
        {
            Fire(onClanChatNotify, clan);
        }
        if (person.Count > 0)
        {
            Fire(chatNotify, person);
        }
    }

    #endregion
}
