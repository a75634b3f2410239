/*
 * Holds the configuration the server sends at login as a static singleton created by Init. The
 * constructor reads each optional section when present: activity switches, guild creation cost,
 * sweep unlock thresholds, level list, picture names, equipment suit data and home popups. Two
 * keys are not kept on this object but written into the Player singleton, so Player.instance()
 * must be usable when Init runs. GetSuitInfo and isOpenSweep read through the static Instance, so
 * both depend on Init having run first.
 */
using System;
using System.Collections.Generic;
using SimpleJson;

// 服务器段发送的配置信息只有玩家在首次登录的时候发送
// 这是一个单例对象

public class ServerCfg : Model
{
    /// <summary>
    /// Every flag defaults to false and is set only when its key is present; the Gift flag comes
    /// from the lowercase "gift" key.
    /// </summary>
    public class ActivityCfg : Model
    {
		public bool Coupon;
		public bool Gift;
        public bool time_enlist;
        public bool sum_pur;
        public bool sum_use;
        public bool lottery;
        public ActivityCfg()
		{
			//默认值
		 }
        public ActivityCfg(JsonObject cfg) : base(cfg)
		{
			if(cfg.ContainsKey("Coupon"))
			{
				Coupon = GetBool("Coupon");
			}
			
			if(cfg.ContainsKey("gift"))
			{
				Gift = GetBool("gift");
			}
            if (cfg.ContainsKey("sum_use"))
            {
                sum_use = GetBool("sum_use");
            }
            if (cfg.ContainsKey("sum_pur"))
            {
                sum_pur = GetBool("sum_pur");
            }
            if (cfg.ContainsKey("time_enlist"))
            {
                time_enlist = GetBool("time_enlist");
            }

            if (cfg.ContainsKey("lottery"))
            {
                lottery = GetBool("lottery");
            }
        }
    }

    public class CostCfg : Model
    {
        /// <summary>
        /// -1 marks a cost not given by the server. Both fields are read from the same "cnt" value:
        /// gem when "key" exists and gem_blue when "key2" exists, so {"key": x, "cnt": 50} gives
        /// gem 50 and gem_blue -1.
        /// </summary>
        public int gem = -1;
        public int gem_blue = -1;
        public CostCfg(JsonObject obj) : base(obj)
        {
            if (obj.ContainsKey("key"))
            {
                gem = GetInt("cnt");
            }

            if (obj.ContainsKey("key2"))
            {
                gem_blue = GetInt("cnt");
            }

        }
    }

    /// <summary>
    /// Replaced on every Init call.
    /// </summary>
    public static ServerCfg Instance;

    /// <summary>
    /// 是否开启
    /// </summary>
    public bool lottery_enable;

    /// <summary>
    /// 活动配置，代表各种活动是否启动
    /// </summary>
    public ActivityCfg activity;

    public CostCfg clan_create_cost
    {
        get;
        protected set;
    }
    /// <summary>
    /// 这个key的值显示的是pvp战报的宣传图
    /// </summary>
    public string pvprankPic = string.Empty;
    public string pvprankPicTwo = string.Empty;
    /// <summary>
    /// 这个key的值显示的是军团战report宣传图
    /// </summary>
    public string cwarNotePic = string.Empty;
    public List<int> levelCfg = new List<int>();

    public string picUrl = string.Empty;

    public string adPopupPic = string.Empty;

    /// <summary>
    /// Filled from the "HomeRec" array in array order.
    /// </summary>
    public List<AdPopupElement> adPopups = new List<AdPopupElement>();
    public class AdPopupElement : Model
    {
        public string key = string.Empty;
        public string pic = string.Empty;
        public AdPopupElement(JsonObject obj): base(obj)
        {
            key = GetString("key");
            pic = GetString("pic");
        }
    }

    public int sweep_level{
        get;
        protected set;
    }

    public int sweep_vip_level{
        get;
        protected set;
    }

    /// <summary>
    /// Reads thresholds from the static Instance, not this object. Either condition is enough: with
    /// sweep_level 20 and sweep_vip_level 3, a level 15 player at VIP 3 passes. Without
    /// "sweep_open" both thresholds stay 0, so any player with nonnegative level passes.
    /// </summary>
    public bool isOpenSweep() {
        if (Instance.sweep_level <= Player.instance().level || Instance.sweep_vip_level <= Player.instance().vip )
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 装备套装ID配置信息
    /// </summary>
    public Dictionary<int, EquipmentSuitInfo> equipmentSuitInfo = new Dictionary<int, EquipmentSuitInfo>();
    public class EquipmentSuitInfo : Model
    {
        public int suit_id;
        public List<int> SuitIds = new List<int>();
        /// <summary>
        /// Stored in the order of keys "2", "3", "4", which is what GetSuitEffect's offset relies
        /// on.
        /// </summary>
        List<EquipmentModel.Effect> effects = new List<EquipmentModel.Effect>();

        public EquipmentSuitInfo(int p_tid, JsonObject obj) : base(obj)
        {
            suit_id = p_tid;
            // Indexes "equip", "2", "3" and "4" directly, so each suit object needs all four keys.
            Util.JsonArrayToList(obj["equip"]).ForEach(eid => SuitIds.Add(Util.GetInt(eid)));
            effects.Add(new EquipmentModel.Effect(obj["2"] as JsonObject));
            effects.Add(new EquipmentModel.Effect(obj["3"] as JsonObject));
            effects.Add(new EquipmentModel.Effect(obj["4"] as JsonObject));
        }

        public EquipmentModel.Effect GetSuitEffect(int count)
        {
            // Index is count - 2: count 2 gives the first effect and 4 the third; any count
            // outside 2 to 4 throws ArgumentOutOfRangeException.
            return effects[count - 2];
        }
    }


    public ServerCfg(JsonObject data) : base(data)
    {
        if (data.ContainsKey("activity"))
        {
            activity = new ActivityCfg(data["activity"] as JsonObject);
        }
        else
        {
            // Falls back to an all-false configuration so activity is never null after
            // construction.
            activity = new ActivityCfg();
        }

        if (data.ContainsKey("clan_create"))
        {
            clan_create_cost = new CostCfg(data["clan_create"] as JsonObject);
        }
        if(data.ContainsKey("state17G"))
        {
            Player.instance().bindState = Convert.ToInt32(data["state17G"]);
        }
        if(data.ContainsKey("url17G"))
        {
            Player.instance().url17G = data["url17G"].ToString();
        }
        if (data.ContainsKey("sweep_open"))
        {
            JsonObject sweepObj = (JsonObject)data["sweep_open"];
            // Both thresholds are read directly, so "sweep_open" must hold "plevel" and
            // "vip_level".
            sweep_level = Convert.ToInt32(sweepObj["plevel"]);
            sweep_vip_level = Convert.ToInt32(sweepObj["vip_level"]);
        }

        if (data.ContainsKey("levelCfg")) {
            List<object> arrlist = (List<object>)data["levelCfg"];
            arrlist.ForEach(delegate (object val) {
                levelCfg.Add(Util.GetInt(val));
            });
        }

        if (data.ContainsKey("picUrl")) {
            picUrl = GetString("picUrl");
        }

        if (data.ContainsKey("lottery")) {
            lottery_enable = GetBool("lottery");
        }

        if (data.ContainsKey("cwarNotePic"))
        {
            cwarNotePic = GetString("cwarNotePic");
        }
        if (data.ContainsKey("pvpRankPic"))
        {

            List<object> arrlist = (List<object>)data["pvpRankPic"];
            // Needs at least two entries; with fewer both pictures stay empty, and entries after
            // the second are ignored.
            if (arrlist.Count >= 2)
            {
                pvprankPic = arrlist[0].ToString();
                pvprankPicTwo = arrlist[1].ToString();          //第二张战报
            }
        }

        // Unlike the other sections, read without a presence check.
        adPopupPic = GetString("adPic");

        if (data.ContainsKey("eq_suite"))
        {
            var eqSuites = data["eq_suite"] as JsonObject;
            foreach (KeyValuePair<string, object> item in eqSuites) {
                int key_id = Util.GetInt(item.Key);
                // Keys are parsed to ints; two keys parsing to the same int make Dictionary.Add
                // throw ArgumentException.
                equipmentSuitInfo.Add(key_id, new EquipmentSuitInfo(key_id, item.Value as JsonObject));
            }
        }
        if (data.ContainsKey("HomeRec"))
        {
            Util.JsonArrayToList(data["HomeRec"]).ForEach((JsonObject dt) => { adPopups.Add(new AdPopupElement(dt)); });
        }
    }

    public static void Init(JsonObject obj)
    {
        Instance = new ServerCfg(obj);
    }

    /// <summary>
    /// Returns null before Init has run; after that the dictionary indexer throws
    /// KeyNotFoundException for an unknown suit id.
    /// </summary>
    public static ServerCfg.EquipmentSuitInfo GetSuitInfo(int suit_id)
    {
        if (Instance == null)
        {
            return null;
        }
        return Instance.equipmentSuitInfo[suit_id];
    }
}
