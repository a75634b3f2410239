/*
 * Holds one general's state and the lookups that turn it into display strings. Config is loaded
 * from the JSON resource and cached. updateData merges each server or config object into cfg and
 * sets the fields it finds. Equipment sits in six slots keyed by kind. Fight stats come in two
 * layers: BaseAtk, BaseHp and BaseBra come from server data or the level formula in
 * computeLevelProperty, and atk, hp and bra add the atkAdd, hpAdd and braAdd bonuses to them.
 * Those bonuses read equipEffect, so RecalcFightProperty has to refresh it before the totals are
 * summed. The static helpers map grow, rate, army type and country to sprite names and
 * color-tagged names.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SimpleJson;



public class GeneralModel :  BaseGeneralModel{
	
	
	/// <summary>
	/// The resource is loaded once and kept in a static field shared by every instance. If the load
	/// returns null, each later access tries again.
	/// </summary>
	public static SimpleJson.JsonObject Config {
		get {
            if(_configFromResources == null) {
                _configFromResources = Util.loadJson<SimpleJson.JsonObject>("general");
            }
            return _configFromResources;
		}
	}
    // 碎片总数
    private int mCurrentSoulCount;
    /// <summary>
    /// 进化所需的碎片数目
    /// </summary>
    public int evoSoulCount { get { return mEvoSoulCount; } }
    /// <summary>
    /// 进化所需的碎片数目
    /// </summary>
    private int mEvoSoulCount;
    /// <summary>
    /// 当前的进化碎片数
    /// </summary>
    public int currentSoulCount { get { return mCurrentSoulCount; } }
    /// <summary>
    /// 是否可以进化
    /// </summary>
    /// <returns></returns>
    public bool canEvo { get { return evoSoulCount > 0 && evoSoulType != GeneralSoulType.Unknow; } }
    /// <summary>
    /// 进化碎片进度
    /// </summary>
    public float evoProgress {
        // This guard prevents a division by zero when no soul count is required. For example, 3 of
        // 10 gives 0.3. The result is not clamped, so it can go above 1.
        get {
            if(evoSoulCount > 0)
                return (float)currentSoulCount / evoSoulCount;
            return 0;
        }
    }
	/// <summary>
	/// 武将位置
	/// </summary>
	public int position;

	public string eTxt = string.Empty;
	/// <summary>
	/// 碎片类型
	/// 如果    <=0则不能进化
	/// </summary>
	public GeneralSoulType evoSoulType { get; private set; }

    public int typeId;
    /// <summary>
    /// 图片路径
    /// </summary>
    public string pic;
    public string name;

    public string title;
	
	/// <summary>
	/// 消耗
	/// </summary>
    public int cost;
	/// <summary>
	/// 购买费用
	/// </summary>
	public int fp;

    /// <summary>
    /// 剩余商品时间
    /// </summary>
    public int left_time;

    public int lefttime { get { return left_time; } }

    /// <summary>
    /// In the shown code this fires only when isProtected changes, with the key "protected".
    /// </summary>
    public delegate void OnChangeDelegate(string key,object val);
	public OnChangeDelegate OnChange;
    /// <summary>
    /// 装备的装备效果
    /// </summary>
    private EquipmentModel.Effect equipEffect = new EquipmentModel.Effect();
    /// <summary>
    /// 已装备的装备
    /// </summary>
    private Dictionary<EquipmentModel.Kind, EquipmentModel> equipments = new Dictionary<EquipmentModel.Kind, EquipmentModel>() {
        { EquipmentModel.Kind.Armor, null },
        { EquipmentModel.Kind.Helmet, null },
        { EquipmentModel.Kind.Mount, null },
        { EquipmentModel.Kind.Treasure, null },
        { EquipmentModel.Kind.Weapon, null },
        { EquipmentModel.Kind.Wrist, null },
    };
    public delegate void OnUpdateDelegate();
    /// <summary>
    /// Runs at the end of every updateData. Exceptions from handlers are logged, not rethrown.
    /// </summary>
    public OnUpdateDelegate OnUpdate;
    /// <summary>
    /// 装备武器
    /// </summary>
    public EquipmentModel Weapon { get { return equipments[EquipmentModel.Kind.Weapon]; } }
    /// <summary>
    /// 装备头盔
    /// </summary>
    public EquipmentModel Helmet { get { return equipments[EquipmentModel.Kind.Helmet]; } }
    /// <summary>
    /// 装备护腕
    /// </summary>
    public EquipmentModel Wrist { get { return equipments[EquipmentModel.Kind.Wrist]; } }
    /// <summary>
    /// 装备宝物
    /// </summary>
    public EquipmentModel Treasure { get { return equipments[EquipmentModel.Kind.Treasure]; } }
    /// <summary>
    /// 装备坐骑
    /// </summary>
    public EquipmentModel Mount { get { return equipments[EquipmentModel.Kind.Mount]; } }
    /// <summary>
    /// 装备衣服、盔甲
    /// </summary>
    public EquipmentModel Armor { get { return equipments[EquipmentModel.Kind.Armor]; } }
    /// <summary>
    /// 重新计算武将战斗属性
    /// 只在初始化时，或者有影响战斗属性变化的时候，才需要重新计算，其他时候不需要
    /// </summary>
    public void RecalcFightProperty() {
        // Sums hp, atk and bra over the filled slots and collects the info for each distinct
        // suit_id above 0. A suit's effect is added only when two or more of its pieces are
        // equipped. For example, two pieces with suit 7 and one with suit 9 add GetSuitEffect(2)
        // for suit 7 and nothing for suit 9. The totals are rebuilt from scratch each call, so
        // removed items drop out.
        EquipmentModel.Effect tmp_ef = new EquipmentModel.Effect();                               //  叠加后的装备效果
        List<ServerCfg.EquipmentSuitInfo> tmp_egs = new List<ServerCfg.EquipmentSuitInfo>();                  //  武将装备的套装效果，暂存，计算武将加成使用
        List<EquipmentModel> eqs = new List<EquipmentModel>();              //  武将装备效果，暂存，计算武将加成使用
        foreach (var p in equipments) {
            var tmp_eq = p.Value;
            if (tmp_eq == null) {
                continue;
            }
            eqs.Add(tmp_eq);
            tmp_ef.hp += tmp_eq.hp;
            tmp_ef.atk += tmp_eq.atk;
            tmp_ef.bra += tmp_eq.bra;
            // The Exists check means GetSuitInfo is called once per suit, however many of its
            // pieces are equipped.
            if (tmp_eq.suit_id > 0 && !tmp_egs.Exists(s => s.suit_id == tmp_eq.suit_id)) {
                tmp_egs.Add(ServerCfg.GetSuitInfo(tmp_eq.suit_id));
            }
        }
        tmp_egs.ForEach(s => {
            var tmp_count = eqs.FindAll(eq => eq.suit_id == s.suit_id).Count;
            if (tmp_count > 1)
                tmp_ef.Add(s.GetSuitEffect(tmp_count));
        });
        // This must come before the three sums below, because atkAdd, hpAdd and braAdd read
        // equipEffect.
        equipEffect = tmp_ef;
        atk = BaseAtk + atkAdd;
        hp = BaseHp + hpAdd;
        bra = BaseBra + braAdd;
    }
    /// <summary>
    /// 给武将装备装备
    /// </summary>
    /// <param name="eq"></param>
    public bool SetupEquipment(EquipmentModel eq) {
        // Overwrites whatever item held this kind's slot; the previous item is not touched. The
        // item's gname becomes a label carrying this general's name. Always returns true.
        equipments[eq.kind] = eq;
        eq.gname = string.Format("装备于{0}", name);
        RecalcFightProperty();
        return true;
    }
    public bool HasSetupEquipment(EquipmentModel eq) {
        // Looks only at the slot for eq.kind and matches on id, not on reference.
        return equipments[eq.kind] != null && equipments[eq.kind].id == eq.id;
    }
    public bool HasSetupEquipment(int equip_id) {
        // Scans all six slots, so an id matches whichever kind it is equipped in.
        foreach(var e in equipments.Values) {
            if (e != null && e.id == equip_id)
                return true;
        }
        return false;
    }
    public EquipmentModel GetEquipment(int equip_id) {
        foreach (var e in equipments.Values) {
            if (e != null && e.id == equip_id)
                return e;
        }
        return null;
    }
    /// <summary>
    /// 取下武将装备
    /// </summary>
    /// <param name="eq"></param>
    public bool TakeOffEquipment(EquipmentModel eq) {
        // The slot is cleared by eq.kind alone; the id of the item in it is not compared. Stats
        // are then recomputed without it.
        equipments[eq.kind] = null;
        RecalcFightProperty();
        return true;
    }




	
	
	
	
	public GeneralRate nextrate{
		get {
            // Advances the rate inherited from the base model by one step.
            return ChooseNextSprite(rate);
		}
	}
	
	public string nextborder{
		get {
			return getBorderSpriteName(nextrate);
		}
	}
	
	/// <summary>
	/// Walks the enum values in the order Enum.GetValues returns them and picks the value right
	/// after the one equal to rate. SS, or a value not found in the enum, comes back unchanged.
	/// </summary>
	public GeneralRate ChooseNextSprite(GeneralRate rate) {
		GeneralRate result = rate;
		Type type = typeof(GeneralRate);
		Array vals = Enum.GetValues(type);
		for (int i = 0; i < vals.LongLength; i++) {
			if ((int)rate == (int)vals.GetValue(i)) {
				if (rate != GeneralRate.SS) result = (GeneralRate)(int)vals.GetValue(i + 1);
			}
		}
		return result;
	}
	
	public string starSpriteName{
		get {
			return getStarSpriteName(rate);
		}
	}
	
	/// <summary>
	/// Returns an empty string for rates whose integer value is 0 or less. Otherwise that value is
	/// appended after "outbox_head_+".
	/// </summary>
	public static string getStarSpriteName(GeneralRate rate){
		string str=string.Empty;
		int item=(int)rate;
		if(item>0){
			str=String.Format("outbox_head_+{0}",item);
		}
		return str;
	}

    /// <summary>
    /// Wraps the name in a bracketed hex color tag closed by [-]. The band depends on grow: 9 or
    /// less gives the first tag, 10 to 12 the second, 13 or more the third. Negative grow falls in
    /// the first band.
    /// </summary>
    public static string NameColor(int grow, string name ) {
        string str = string.Empty;
        if (grow < 10) {
             str = "186f09";
        } else if (grow < 13) {
            str = "0070cf";
        } else {
            str = "ab1dca";
        }
        return string.Format("[{0}]{1}[-]",str,name);
    }

    /// <summary>
    /// Uses the same grow bands as NameColor, with a different set of color tags. colorNameTwo uses
    /// it.
    /// </summary>
    public static string NameColorTwo(int grow, string name ) {
        string str = string.Empty;
        if (grow < 10) {
             str = "5be100";
        } else if (grow < 13) {
            str = "00ccff";
        } else {
            str = "e672ff";
        }
        return string.Format("[{0}]{1}[-]",str,name);
    }

    public string colorNameTwo { get { return NameColorTwo(grow, name); } }
	
	/// <summary>
	/// Unknow rate returns the generic box name. Otherwise grow picks green, blue or purple, and
	/// the rate's integer value picks the suffix. Any band takes "_02" above 2, and only purple
	/// takes "_03" above 5. For example, grow 14 with a rate of value 6 gives
	/// outbox_head_purple_03.
	/// </summary>
	public static string getBorderSpriteName(int grow,GeneralRate rate ){
		if(rate==GeneralRate.Unknow){
			return "outbox_items";
		}
		string str=string.Empty;
		string str1=string.Empty;
		int item=(int)rate;
		if (grow<10){
			str="green";
			if(item>2){
				str1="_02";
			}
		} else if (grow<13){
			str="blue";
			if(item>2){
				str1="_02";
			}
		} else {
			str="purple";
			if(item>5){
				str1="_03";
			}
			else if(item>2){
				str1="_02";
			}
		}
		return string.Format("outbox_head_{0}{1}",str,str1);
	}
	
	/// <summary>
	/// Maps each listed rate to a fixed name. Rates not in the switch, such as Unknow or SS, return
	/// an empty string.
	/// </summary>
	public static string getBorderSpriteName(GeneralRate rate){
		string str = string.Empty;
		switch(rate){
			case GeneralRate.N:
				str="outbox_head_green";
				break;
			case GeneralRate.N1:
				str="outbox_head_green_02";
				break;
			case GeneralRate.R:
				str="outbox_head_blue";
				break;
			case GeneralRate.R1:
				str="outbox_head_blue_02";
				break;
			case GeneralRate.SR:
				str="outbox_head_purple";
				break;
			case GeneralRate.SR1:
				str="outbox_head_purple_02";
				break;
			case GeneralRate.SR2:
				str="outbox_head_purple_03";
				break;
		}
		return str;
	}
	
	public string chineseName{
		get {
			return getChineseName(name,grow,rate);
		}
	}

    /// <summary>
    /// 武将品质
    /// </summary>
    /// <param name="grow"></param>
    /// <returns></returns>
    public static string getQuality(int grow ) {
        // Grow of 0 or less is not caught by the first two bands, so it returns "purple".
        // NameColor and getBorderSpriteName put it in the first band instead.
        string str = string.Empty;
        if(grow > 0 && grow < 10) {
            str = "green";
        }else if(grow >= 10 && grow < 13) {
            str = "blue";
        }else {
            str = "purple";
        }

        return str;
    }
    public string quality { get { return getQuality(grow); } }

	/// <summary>
	/// Appends " +1" for N1, R1 and SR1 and " +2" for SR2, then color-tags the result with
	/// NameColor by grow.
	/// </summary>
	public static string getChineseName(string pName,int grow,GeneralRate rate){
		string str= pName;
		switch(rate){
			case GeneralRate.N1:
			case GeneralRate.R1:
			case GeneralRate.SR1:
				str+=" +1";
				break;
			case GeneralRate.SR2:
				str+=" +2";
				break;
		}
		return NameColor(grow, str);
	}
	
	/// <summary>
	/// needUBB wraps the label in a color tag. Rates not listed return an empty string either way.
	/// </summary>
	public static string getChineseSpriteName(GeneralRate rate,bool needUBB=false){
		string str = string.Empty;
		switch(rate){
			case GeneralRate.N:
				if(needUBB) str="[5be100]绿[-]"; else str="绿";
				break;
			case GeneralRate.N1:
				if(needUBB) str="[5be100]绿+1[-]"; else str="绿+1";
				break;
			case GeneralRate.R:
				if(needUBB) str="[28bbff]蓝[-]"; else str="蓝";
				break;
			case GeneralRate.R1:
				if(needUBB) str="[28bbff]蓝+1[-]"; else str="蓝+1";
				break;
			case GeneralRate.SR:
				if(needUBB) str="[e155ff]紫[-]"; else str="紫";
				break;
			case GeneralRate.SR1:
				if(needUBB) str="[e155ff]紫+1[-]"; else str="紫+1";
				break;
			case GeneralRate.SR2:
				if(needUBB) str="[e155ff]紫+2[-]"; else str="紫+2";
				break;
		}
		return str;
	}

	/// <summary>
	/// Converts a kind letter plus an evo count into a rate through getRate. For example, "R" with
	/// evo 1 gives GeneralRate.R + 1, which is then looked up.
	/// </summary>
	public static string getBorderSpriteName(string kind, int evo=0){
		return getBorderSpriteName(getRate(kind,evo));
	}

	public string armySpriteName{
		get{
			return getArmySpriteName(armyType);
		}
	}
	
	/// <summary>
	/// Army types not listed return an empty string.
	/// </summary>
	public static string getArmySpriteName(ArmyTypes armyType){
		string str = string.Empty;
		switch(armyType){
			case ArmyTypes.ARCHER:
				str="icon_type_03";
				break;
			case ArmyTypes.PIKE:
				str="icon_type_01";
				break;
			case ArmyTypes.CAVALRY:
				str="icon_type_02";
				break;
		}
		return str;
	}

	public string armyChineseName{
		get{
			string str=string.Empty;
			switch(armyType){
				case ArmyTypes.ARCHER:
					str="弓兵";
					break;
				case ArmyTypes.PIKE:
					str="枪兵";
					break;
				case ArmyTypes.CAVALRY:
					str="骑兵";
					break;
			}
			return str;
		}
	}
	
	public string countrySpriteName{
		get{
			string str=string.Empty;
			// Only country values 0 to 3 have a sprite; any other value returns an empty string.
			switch(country){
				case 0:
					str="guo_wz_01";
					break;
				case 1:
					str="guo_wz_04";
					break;
				case 2:
					str="guo_wz_03";
					break;
				case 3:
					str="guo_wz_02";
					break;
			}
			return str;	
		}
	}
	
	
	
	//OnChange.Invoke
	private void InvokeOnChange(string key,object val){
		// The null check keeps a change with no subscribers from throwing.
		if(OnChange!=null){
			OnChange.Invoke(key,val); 
		}
	}

    // 建筑增加属性
    private BuildingProperty buildAdd {
        // The player's bonus, set by the Player constructor, takes precedence over the one passed
        // to the BuildingProperty constructor. Null means no building bonus applies.
        get {
            if (player != null) return player.buildAdd;
            if (mBuildAdd != null) return mBuildAdd;
            return null;
        }
    }
    /// <summary>
    /// 攻击成长
    /// </summary>
    public int atkAdd {
        // The building value for this army type is a percentage. kk = value / 100 scales BaseAtk,
        // and equipment atk gets (1 + kk). For example, a bonus of 20, BaseAtk 100 and equipment
        // atk 30 give floor(20 + 36) = 56.
        get {
            float __atkAdd = 0;
            if (buildAdd != null) {
                string key = string.Empty;
                switch (armyType) {
                    case ArmyTypes.PIKE:
                        key = "atk2";
                        break;
                    case ArmyTypes.CAVALRY:
                        key = "atk3";
                        break;
                    case ArmyTypes.ARCHER:
                        key = "atk4";
                        break;
                }
                __atkAdd = buildAdd[key];
            } 
            var kk = __atkAdd / 100;
            return Mathf.FloorToInt(BaseAtk * kk + equipEffect.atk * (1 + kk));
        }
    }
    /// <summary>
    /// 生命成长
    /// </summary>
    public int hpAdd {
        // Same scheme as atkAdd, using the hp keys and equipEffect.hp.
        get {
            float __hpAdd = 0;
            if (buildAdd != null) {
                string key = string.Empty;
                switch (armyType) {
                    case ArmyTypes.PIKE:
                        key = "hp2";
                        break;
                    case ArmyTypes.CAVALRY:
                        key = "hp3";
                        break;
                    case ArmyTypes.ARCHER:
                        key = "hp4";
                        break;
                }
                __hpAdd = buildAdd[key];
            }
            var kk = __hpAdd / 100;
            return Mathf.FloorToInt(BaseHp * kk + equipEffect.hp * (1 + kk));
        }
    }
    /// <summary>
    /// 智力成长
    /// </summary>
    public int braAdd {
        // Same scheme as atkAdd, using the bra keys and equipEffect.bra.
        get {
            float __braAdd = 0;
            if (buildAdd != null) {
                string key = string.Empty;
                switch (armyType) {
                    case ArmyTypes.PIKE:
                        key = "bra2";
                        break;
                    case ArmyTypes.CAVALRY:
                        key = "bra3";
                        break;
                    case ArmyTypes.ARCHER:
                        key = "bra4";
                        break;
                }
                __braAdd = buildAdd[key];
            }
            var kk = __braAdd / 100;
            return Mathf.FloorToInt(BaseBra * kk + equipEffect.bra * (1 + kk));
        }
    }




	/// <summary>
	/// These totals are either BaseX plus the XAdd bonus, or taken as given from server data when
	/// updateData runs with isPropertyBase false.
	/// </summary>
	public int atk { get; private set; }
	public int bra { get; private set; }
	public int hp { get; private set; }
    public int BaseAtk { get; private set; }
    public int BaseBra { get; private set; }
    public int BaseHp { get; private set; }

    /// <summary>
    /// Recomputes base and total stats only when the level actually changes and all three min
    /// values are positive. Otherwise the stats keep their previous values. The formula also reads
    /// the current evo and _maxLevel.
    /// </summary>
    public int level {
        get => _level;
        set {
            if (_level != value) {
                _level = value;
                if (minAtk > 0 && minHp > 0 && minBra > 0)
                {
                    BaseAtk = computeLevelProperty(value, minAtk, maxAtk, evoAtk);
                    BaseHp = computeLevelProperty(value, minHp, maxHp, evoHp);
                    BaseBra = computeLevelProperty(value, minBra, maxBra, evoBra);
                    atk = BaseAtk + atkAdd;
                    hp = BaseHp + hpAdd;
                    bra = BaseBra + braAdd;
                }
            }
        }
    }
    /// <summary>
    /// 下一级所需的武将经验
    /// </summary>
    /// <value>The exp.</value>
    public int nextLevelExp { get { return getLevelExp(level + 1); } }

    /// <summary>
    /// 本级武将经验
    /// </summary>
    /// <value>The exp.</value>
    public int baseExp { get { return getLevelExp(level); } }

    /// <summary>
    /// 距离下一级进度
    /// </summary>
    /// <value>The exp progress.</value>
    public float levelUpProgress {
        // Returns 1 at max level before calling nextLevelExp, which would throw past the end of
        // the level table. Otherwise the result is (exp − base) / (next − base). For example, base
        // 100, next 250 and exp 175 give 0.5.
        get {
            if (isMaxLevel())
                return 1;

            int nexExp = nextLevelExp;
            int bExp = baseExp;
            int curExp = exp - bExp;
            return (float)curExp / (float)(nexExp - bExp);
        }
    }

    /// <summary>
    /// Changing the cap here does not recompute stats or clamp the current level.
    /// </summary>
    public int maxLevel {
        get => _maxLevel;
        set {
            if (_maxLevel != value) {
                _maxLevel = value;
            }
        }
    }

	//用于战斗成长公式计算
	public int maxAtk;
	public int maxBra;
	public int maxHp;
	public int minAtk;
	public int minHp;
	public int minBra;
	
	public int  maxEvo;
	
	public int evoHp;
	public int evoAtk;
	public int evoBra;
	
	public int max_power;

    public int expPk;

    public bool hasGet;

    public int leftCnt;
    public int maxCnt;

    public string exType;

	/// <summary>
	/// Sums hp, atk and bra for each army type, plus the matching Add bonuses, and sums the totals
	/// over every non-null general, whatever its army type. A null or empty array returns all
	/// zeros. The result's keys are total, pike, pikeAdd, cavalry, cavalryAdd, archer and
	/// archerAdd.
	/// </summary>
	public static Dictionary<string,Dictionary<string,int>> CalcFightStrength(GeneralModel[] generals){
        Dictionary<string, int> values = new Dictionary<string, int>() {
            { "hp", 0 },
            { "atk", 0 },
            { "bra", 0 },
        };
        // Each bucket is its own copy of the zeroed template, so adding to one does not change the
        // others.
        Dictionary<string, int> sum_all = new Dictionary<string, int>(values);
        Dictionary<string, int> sum_pike = new Dictionary<string, int>(values);
        Dictionary<string, int> sum_cavalry = new Dictionary<string, int>(values);
        Dictionary<string, int> sum_archer = new Dictionary<string, int>(values);
        //
        Dictionary<string, int> sum_pike_add = new Dictionary<string, int>(values);
        Dictionary<string, int> sum_cavalry_add = new Dictionary<string, int>(values);
        Dictionary<string, int> sum_archer_add = new Dictionary<string, int>(values);

        if (generals != null && generals.Length > 0) {
			foreach (GeneralModel p in generals) {
				if(p == null)
					continue;
				switch (p.armyType) {
                	case ArmyTypes.ARCHER:
                    	sum_archer["hp"] += p.hp;
                    	sum_archer["atk"] += p.atk;
                    	sum_archer["bra"] += p.bra;
                        sum_archer_add["hp"] += p.hpAdd;
                        sum_archer_add["atk"] += p.atkAdd;
                        sum_archer_add["bra"] += p.braAdd;
		                break;
		            case ArmyTypes.CAVALRY:
                    	sum_cavalry["hp"] += p.hp;
                    	sum_cavalry["atk"] += p.atk;
                    	sum_cavalry["bra"] += p.bra;
                        sum_cavalry_add["hp"] += p.hpAdd;
                        sum_cavalry_add["atk"] += p.atkAdd;
                        sum_cavalry_add["bra"] += p.braAdd;
		                break;
		            case ArmyTypes.PIKE:
                    	sum_pike["hp"] += p.hp;
                    	sum_pike["atk"] += p.atk;
                    	sum_pike["bra"] += p.bra;
                        sum_pike_add["hp"] += p.hpAdd;
                        sum_pike_add["atk"] += p.atkAdd;
                        sum_pike_add["bra"] += p.braAdd;
		                break;
				}
				
		        sum_all["hp"] += p.hp;
		        sum_all["atk"] += p.atk;
		        sum_all["bra"] += p.bra;
	    	}
		}

        var p_ret = new Dictionary<string, Dictionary<string, int>>() {
            { "total", sum_all },
            { "pike", sum_pike },
            { "pikeAdd", sum_pike_add },
            { "cavalry", sum_cavalry },
            { "cavalryAdd",sum_cavalry_add},
            { "archer",sum_archer},
            { "archerAdd",sum_archer_add},
        };
		return p_ret;
	}

    /// <summary>
    /// 资源保护
    /// </summary>
    public bool isProtected {
        // OnChange fires only on an actual change, so setting the same value twice raises one
        // event.
        get => _isProtected;
        protected set {
            if (_isProtected != value) {
                _isProtected = value;
                InvokeOnChange("protected", value);
            }
        }
    }

    /// <summary>
    /// 更新武将数据
    /// </summary>
    /// <param name="gen"></param>
    public void UpdateData(GeneralModel gen) {
        // First merges the other model's json with attack, hp and known treated as base values.
        // The same object is then passed to the UpdateData overload that takes a JsonObject.
        updateData(gen.json, true);
        UpdateData(gen.json);
    }
    /// <summary>
    /// Each field is assigned only if its key is present, so a partial update leaves the other
    /// fields as they were. With isPropertyBase true, attack, hp and known are base values and the
    /// totals are rebuilt with the current bonuses. With false, base_attack, base_hp and base_known
    /// give the bases and attack, hp and known are stored as final totals.
    /// </summary>
    private void updateData(JsonObject data, bool isPropertyBase) {
        if (cfg == null) {
            // The first call keeps a reference to data itself, so later merges write into that
            // same object.
            cfg = data;
        }else {
            foreach (var kv in data) {
                if (cfg.ContainsKey(kv.Key)) {
                    cfg[kv.Key] = kv.Value;
                }else {
                    cfg.Add(kv.Key, kv.Value);
                }
            }
        }
        if (data.ContainsKey("genExpPk") ) {
            expPk = Convert.ToInt32(data["genExpPk"]);
        }
        if (data.ContainsKey("wq")) {
            // Each key present builds a new EquipmentModel for that slot. Slots whose keys are
            // absent keep their current item.
            equipments[EquipmentModel.Kind.Weapon] = new EquipmentModel(data["wq"] as JsonObject);
        }
        if(data.ContainsKey("hj")) {
            equipments[EquipmentModel.Kind.Armor] = new EquipmentModel(data["hj"] as JsonObject);
        }
        if (data.ContainsKey("tk")) {
            equipments[EquipmentModel.Kind.Helmet] = new EquipmentModel(data["tk"] as JsonObject);
        }
        if(data.ContainsKey("hw")) {
            equipments[EquipmentModel.Kind.Wrist] = new EquipmentModel(data["hw"] as JsonObject);
        }
        if(data.ContainsKey("equipAdd")) {
            // This replaces the effect summed by RecalcFightProperty until that method runs again.
            // It comes before the stat blocks below, which read it through atkAdd, hpAdd and
            // braAdd.
            equipEffect = new EquipmentModel.Effect(data["equipAdd"] as JsonObject);
        }
		if(data.ContainsKey("attack")){
            if (isPropertyBase) {
                BaseAtk = Convert.ToInt32(data["attack"]);
                atk = BaseAtk + atkAdd;
            } else {
                BaseAtk = Convert.ToInt32(data["base_attack"]);
                atk = Convert.ToInt32(data["attack"]);
            }
		}
		if(data.ContainsKey("hp")){
            if (isPropertyBase) {
                BaseHp = Convert.ToInt32(data["hp"]);
                hp = BaseHp + hpAdd;
            } else {
                BaseHp = Convert.ToInt32(data["base_hp"]);
                hp = Convert.ToInt32(data["hp"]);
            }
		}
        if (data.ContainsKey("max_power")) {
            max_power = Convert.ToInt32(data["max_power"]);
        }
        if (data.ContainsKey("has_get")) {
            hasGet = Convert.ToInt32(data["has_get"]) == 1 ? true : false;
        }
		if(data.ContainsKey("known")){
            if (isPropertyBase) {
                BaseBra = Convert.ToInt32(data["known"]);
                bra = BaseBra + braAdd;
            } else {
                BaseBra = Convert.ToInt32(data["base_known"]);
                bra = Convert.ToInt32(data["known"]);
            }
		}
		if(data.ContainsKey("country")){
			country = Convert.ToInt32(data["country"]);
		}
		if(data.ContainsKey("evo")){
			evo=Convert.ToInt32(data["evo"]);
		}
		if(data.ContainsKey("exp")){
			exp=Convert.ToInt32(data["exp"]);
		}
		if(data.ContainsKey("gid")){
			typeId=Convert.ToInt32(data["gid"]);
		}
        // cost is reset to 5 on every update, whatever the data holds.
        cost = Convert.ToInt32(5);
        if (data.ContainsKey("left_cnt")) {
            leftCnt = Convert.ToInt32(data["left_cnt"]);
        }
        if (data.ContainsKey("max_cnt")) {
            maxCnt = Convert.ToInt32(data["max_cnt"]);
        }
        if(data.ContainsKey("fp")){
			fp=Convert.ToInt32(data["fp"]);
		}
		if(data.ContainsKey("left_time")){
			left_time=Convert.ToInt32(data["left_time"]);
		}
        if (data.ContainsKey("ex_type")) {
            exType = data["ex_type"].ToString();
        }
		if (data.ContainsKey("ai")) {
			ai=Convert.ToInt32(data["ai"]);
		}
        
        // Assigned to the backing field, so the level setter's stat recalculation does not run
        // here.
        _level = GetInt("level");

        // "gpic" is preferred over "pic". When neither gives a non-empty value, the picture
        // becomes typeId + "_0", for example "1203_0" for typeId 1203.
        var s = "gpic";
        if (!data.ContainsKey(s))
            s = "pic";
		if(data.ContainsKey(s) && !string.IsNullOrEmpty(Convert.ToString(data[s])))
			pic=Convert.ToString(data[s]);
		else
			pic = typeId.ToString()+"_0";
		// This can only switch protection on. A missing key or a 0 leaves the current value.
		if (data.ContainsKey("protect") && Convert.ToInt32(data["protect"]) != 0) {
			isProtected = true;
		}
        if (data.ContainsKey("maxLevel"))
        {
            _maxLevel = Convert.ToInt32(data["maxLevel"]);
        }
        else {
            // Without an explicit maxLevel, SR gets 60, R 40 and N 20. Other rates keep the
            // previous value, which is 20 straight after construction.
            switch (rate)
            {
                case GeneralRate.SR:
                    _maxLevel = 60;
                    break;
                case GeneralRate.R:
                    _maxLevel = 40;
                    break;
                case GeneralRate.N:
                    _maxLevel = 20;
                    break;
            }
        }

        if(data.ContainsKey("speed")){
            speed = Convert.ToInt32(data["speed"]);
		}
        if (data.ContainsKey("real_spd"))
        {
            realSpeed = Convert.ToSingle(data["real_spd"]);
        }

        if (data.ContainsKey("name")){
            name = Convert.ToString(data["name"]);
		}
        if (data.ContainsKey("skillCfg") && data["skillCfg"] != null) {
            skill = new GeneralSkill((JsonObject)data["skillCfg"]);
        }
        if (data.ContainsKey("minAtk"))
        {
            minAtk = Convert.ToInt32(data["minAtk"]);
        }
        if (data.ContainsKey("minHp"))
        {
            minHp = Convert.ToInt32(data["minHp"]);
        }
        if (data.ContainsKey("minBra"))
        {
            minBra = Convert.ToInt32(data["minBra"]);
        }
        if (data.ContainsKey("maxAtk"))
        {
            maxAtk = Convert.ToInt32(data["maxAtk"]);
        }
        if (data.ContainsKey("maxHp"))
        {
            maxHp = Convert.ToInt32(data["maxHp"]);
        }
        if (data.ContainsKey("maxBra"))
        {
            maxBra = Convert.ToInt32(data["maxBra"]);
        }
        if (data.ContainsKey("maxEvo"))
        {
            maxEvo = Convert.ToInt32(data["maxEvo"]);
        }
        if (data.ContainsKey("evoAtk"))
        {
            evoAtk = Convert.ToInt32(data["evoAtk"]);
        }
        if (data.ContainsKey("evoHp"))
        {
            evoHp = Convert.ToInt32(data["evoHp"]);
        }
        if (data.ContainsKey("evoBra"))
        {
            evoBra = Convert.ToInt32(data["evoBra"]);
        }
        if (data.ContainsKey("sex")) 
            sex = (Sex)Convert.ToInt16(data["sex"]);
        if (data.ContainsKey("eTxt")) this.eTxt = Util.GetString(data["eTxt"]);

        // 武将进化配置
        if(data.ContainsKey("nextType")) {
            // The soul counts are read only when nextType is present, so they can't change without
            // the type being set too.
            evoSoulType = (GeneralSoulType)Convert.ToInt32(data["nextType"]);
            if (data.ContainsKey("curCnt")) mCurrentSoulCount = Convert.ToInt32(data["curCnt"]);
            if (data.ContainsKey("nextCnt")) mEvoSoulCount = Convert.ToInt32(data["nextCnt"]);
        }

		// Handlers run before position and Version are updated below, so at that point they still
		// see the old values.
		if (OnUpdate != null) {
            try {
                OnUpdate();
            }catch(Exception e) {
                Debug.LogException(e);
            }
		}
        if (data.ContainsKey("pos"))
            position = GetInt("pos");
        // Goes up by one per updateData call, which lets observers tell that new data has arrived.
        Version++;

    }




	public GeneralModel clone(){
		// Builds the copy through the JsonObject constructor, so it has no player or building
		// bonus. Its cfg is the same object as this one's, so later merges into either are seen by
		// both.
		var g = new GeneralModel(cfg);
		return g;
	}
	
	public override bool Equals(object obj){
		if (obj == null) return false;
		// Two models count as equal when their ids match.
		return ((GeneralModel)obj).id == this.id;
	}
	
	/// <summary>
	/// Index i of levelCfg holds the exp at which level i + 2 starts. Level 1 returns 0, and level
	/// L from 2 to Count returns levelCfg[L − 2], so level 3 reads levelCfg[1]. Anything else
	/// throws.
	/// </summary>
	public static int getLevelExp(int pLevel) {
		List<int> levelCfg = ServerCfg.Instance.levelCfg;
        int levelOffset = pLevel - 1;
        int maxLevel = levelCfg.Count;
        
        if (pLevel > 1 && pLevel <= maxLevel) {
            return levelCfg[pLevel - 2];   
        } else if (pLevel == 1) {
            return 0;
        } else {
            throw new Exception("getLevelExp error, pLevel invalid " + pLevel);    
        }
	}

	
	public void protect(bool pIsProtected, Action<PomeloResponse> cb=null){
		// The local flag, and so OnChange, is set before the request is sent. cb receives the
		// server's response.
		isProtected = pIsProtected;
        string route = "player.generalHandler.protect";
        var p = new JsonObject();
        p.Add("gid", id);
        p.Add("protect", pIsProtected ? 1 : 0);
        NetworkManager.request(route, p, cb);
	}

	/// <summary>
	/// The base value depends on rate and cost and is scaled by (level / 2 + 0.5), then floored.
	/// For example, R with cost 5 at level 3 gives 100 × 2 = 200. Rates not listed give 0.
	/// </summary>
	public int getMixExp(){
		int value = 0;
		switch (rate) {
			case GeneralRate.N:
				value = 5 + cost;
				break;
			case GeneralRate.R:
				value = 50 + cost * 10;
				break;
			case GeneralRate.SR:
				value = 490 + cost * 10;
				break;
		}
		return Mathf.FloorToInt((float)(value * (level / 2f + 0.5)));
	}

    public int power {
        // hp / 2 is integer division. For example, atk 100, bra 80 and hp 301 give 330.
        get { return atk + bra + hp / 2; }
    }

    public int BasePower {
        get { return BaseAtk + BaseBra + BaseHp / 2; }
    }

	/// <summary>
	/// The level parameter shadows the property. For example, R at level 5 needs 4 × 10 + 250 =
	/// 290.
	/// </summary>
	public int getMixGoldNeed(int level){
		int gold = 0;
		int grow = 0;
		switch (rate) {
			case GeneralRate.N:
				gold = 50;
				grow = 2;
				break;
			case GeneralRate.R:
				gold = 250;
				grow = 10;
				break;
			case GeneralRate.SR:
				gold = 500;
				grow = 20;
				break;
		}
		return (level - 1) * grow + gold;
	}
	
	public int sellGold {
		get {
			// With cost at 5, as updateData sets it, this is 200. Each point of cost above 5 adds
			// 10.
			return 200 + (cost > 5 ? (cost - 5) * 10 : 0);
		}
	}

    /// <summary>
    /// Returns i + 1 for the first entry that exp is below, which matches getLevelExp. With
    /// levelCfg starting [100, 300], exp 150 gives level 2. Exp at or above every entry gives
    /// Count.
    /// </summary>
    public static int getExpLevel(int pExp) {
        List<int> levelCfg = ServerCfg.Instance.levelCfg;
        int curLevel = 0;
        int maxLevel = levelCfg.Count;

        for (int i = 0; i < maxLevel; i ++) {
            if (pExp < levelCfg[i]) {
                curLevel = i + 1;
                return curLevel;
            }
        }
        return maxLevel;
    }

	/// <summary>
	/// evo is clamped to evoMax. Returns true only if evo actually rose, so evoTimes of 0 or less
	/// returns false. Stats are not recomputed here.
	/// </summary>
	public bool doEvo(int evoTimes = 1){
		var prev_evo = evo;
		//需要判断是否是最大进化
		if(evo < evoMax){
            evo = Mathf.Min(evoMax, evo + evoTimes);
            return evo > prev_evo;
		}
        return false;
	}

    /// <summary>
    /// Caps exp at the last table entry, then caps the level derived from it at maxLevel. Assigning
    /// level runs the setter, which recomputes stats if the level changed.
    /// </summary>
    public void addExp(int pExp) {
        List<int> levelCfg = ServerCfg.Instance.levelCfg;
        int maxExp = levelCfg[levelCfg.Count - 1];//获取经验最大值
        exp = Mathf.Min(maxExp, exp + pExp);
        
        int curLv = getExpLevel(exp);
        level = Mathf.Min(curLv, maxLevel);
    }

    /// <summary>
    /// Any type other than "atk", "bra" or "hp" returns 0.
    /// </summary>
    public int getLevelProperty(int pLevel, string type) {
        switch (type) {
            case "atk":
                return computeLevelProperty(pLevel, minAtk, maxAtk, evoAtk);
            case "bra":
                return computeLevelProperty(pLevel, minBra, maxBra, evoBra);
            case "hp":
                return computeLevelProperty(pLevel, minHp, maxHp, evoHp);
            default:
                return 0;
        }
    }

    /// <summary>
    /// 计算当前等级的属性
    /// </summary>
    /// <param name="pLevel">P level.</param>
    /// <param name="baseVal">Base value.</param>
    /// <param name="maxVal">Max value.</param>
    private int computeLevelProperty(int pLevel, int baseVal, int maxVal, int evoVal=0) {
        //满级属性 - 第一级武将属性 + 每提升一级的成长值
        float stepVal = (maxVal - baseVal) * 1f / (_maxLevel - 1);
        float lvVal = baseVal + (pLevel - 1) * stepVal + evo * evoVal;
        return Mathf.FloorToInt(lvVal);
    }

	//是否满级
	public bool isMaxLevel(bool isBaseLevel = false){
        // Both branches compare against the same cap. The base form uses >=, while the default
        // needs an exact match.
        if (isBaseLevel) {
            return level >= _maxLevel;
        } else {
            return level == maxLevel;
        }
	}

	//是否最大进化
	public bool isMaxEvo(){
		// Exact match, so an evo above evoMax would not count.
		return evo == evoMax;
	}

	
	/// <summary>
	/// Filled from the "sex" key through an Int16 cast. The constructors default it to UNKNOW.
	/// </summary>
	public enum Sex {
		MALE = 0,
		FEMALE = 1,
        UNKNOW = 2,
	}

    void init(){

        // Looks up this typeId's entry in Config and throws if there is none.
        cfg = getCfg(typeId);
        
        if (cfg == null)
            throw new Exception("找不到武将配置:" + typeId);
    }

    /// <summary>
    /// These defaults are set before any updateData call, so keys missing from the data keep them.
    /// </summary>
    public GeneralModel() {
        ai = 1;
        sex = Sex.UNKNOW;
        _level = 1;
        _maxLevel = 20;
        evoMax = 4;
    }
    public GeneralModel(JsonObject data):base(data) {
        ai = 1;
        sex = Sex.UNKNOW;
        _level = 1;
        _maxLevel = 20;
        evoMax = 4;
        updateData(data, true);
	}

    public GeneralModel(JsonObject data, Player player, bool isPropertyBase=true) :base(data) {
        ai = 1;
        sex = Sex.UNKNOW;
        _level = 1;
        _maxLevel = 20;
        evoMax = 4;
        // The player is set before updateData, so the totals computed during the load already
        // include its building bonus.
        this.player = player;
        updateData(data, isPropertyBase);
    }

    public GeneralModel(JsonObject data, BuildingProperty p_buildadd) :base(data) {
        ai = 1;
        sex = Sex.UNKNOW;
        _level = 1;
        _maxLevel = 20;
        evoMax = 4;
        // Also set before updateData, for the same reason. This bonus is used only while no player
        // is set.
        mBuildAdd = p_buildadd;
        updateData(data, true);
    }

    public int x;
    public int y;
    public int ai;
    private Player player;
    private BuildingProperty mBuildAdd;
    public Sex sex;
	public int speed;
    public float realSpeed;
    int _level;
    int _maxLevel;
    public int exp;

    public int evo;
    public int evoMax;
	
	JsonObject cfg;
    bool _isProtected;
    public GeneralSkill skill;

    /// <summary>
    /// 值缓存
    /// </summary>
    static JsonObject _configFromResources = null;
    static Dictionary<string, int> ant = new Dictionary<string, int> {
        { "green", 0 },
        { "blue", 1 },
        { "purple", 2 },
    };
    static Dictionary<string, int> anu = new Dictionary<string, int> {
        { "N", 0 },
        { "R", 1 },
        { "S", 2 },
    };
    static Dictionary<string, int> anv = new Dictionary<string, int> {
        { "N", (int)GeneralRate.N },
        { "R", (int)GeneralRate.R },
        { "S", (int)GeneralRate.SR },
    };
    /// <summary>
    /// Entries are keyed by typeId as a string. Returns null when there is no entry, and throws
    /// when Config itself could not be loaded.
    /// </summary>
    public static JsonObject getCfg(int typeId) {
        if (Config != null) {
            var typeIdStr = Convert.ToString(typeId);
            if (Config.ContainsKey(typeIdStr)) {
                return (JsonObject)Config[typeIdStr];
            }
        } else {
            throw new FieldAccessException("读取武将配置文件失败");
        }

        return null;
    }

    /// <summary>
    /// Unknown kinds default to N. evo is then added to the enum value, so "S" with evo 2 gives
    /// GeneralRate.SR + 2.
    /// </summary>
    public static GeneralRate getRate(string kind,int evo) {
        var temp_rate = GeneralRate.N;
        switch (kind) {
            case "N":
                temp_rate = GeneralRate.N;
                break;
            case "R":
                temp_rate = GeneralRate.R;
                break;
            case "S":
                temp_rate = GeneralRate.SR;
                break;
        }
        if (evo > 0) temp_rate += evo;
        return temp_rate;
    }

    // Comparison Method
    public static int SortById(GeneralModel y, GeneralModel x) {
        // The parameters are in (y, x) order, so x.CompareTo(y) sorts in descending order. Ids 3
        // and 7 put 7 first. The other comparers below follow the same pattern.
        return x.id.CompareTo(y.id);
    }

    public static int SortByPower(GeneralModel y, GeneralModel x) {
        return x.power.CompareTo(y.power);
    }

    public static int SortByLevel(GeneralModel y, GeneralModel x) {
        return x.level.CompareTo(y.level);
    }

    public static int SortByAtk(GeneralModel y, GeneralModel x) {
        return x.atk.CompareTo(y.atk);
    }

    public static int SortByBra(GeneralModel y, GeneralModel x) {
        return x.bra.CompareTo(y.bra);
    }

    public static int SortByHp(GeneralModel y, GeneralModel x) {
        return x.hp.CompareTo(y.hp);
    }

    public static int SortByGrow(GeneralModel y, GeneralModel x) {
        return x.grow.CompareTo(y.grow);
    }

    /// <summary>
    /// Keys are the display labels. An unknown label returns null, so callers must check before
    /// sorting.
    /// </summary>
    public static Comparison<GeneralModel> GetSorter(string key) {
        switch (key) {
            case "战斗力":
                return new Comparison<GeneralModel>(SortByPower);
            case "等级":
                return new Comparison<GeneralModel>(SortByLevel);
            case "攻击力":
                return new Comparison<GeneralModel>(SortByAtk);
            case "智力":
                return new Comparison<GeneralModel>(SortByBra);
            case "生命力":
                return new Comparison<GeneralModel>(SortByHp);
            case "入手时间": // 按入手时间排序
                return new Comparison<GeneralModel>(SortById);
            case "资质":
                return new Comparison<GeneralModel>(SortByGrow);
            default:
                return null;
        }
    }
}
