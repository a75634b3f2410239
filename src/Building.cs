/*
 * Keeps the client model of one building slot, read from server JSON: kind, level, layout, upgrade
 * costs and a lifecycle state. The JSON constructor stores the id, and init loads config through
 * updateCfg, resolves the template and level properties, and maps the server state code. Later
 * replies go through build, setUpgrading, setCompleted, setFinish, cancel and toSpace. State
 * changes notify listeners added with addStateListener, and expireTime changes call
 * onExpireChange. Resource buildings derive their current output from productStartTime,
 * initProducted and productSpeed.
 */
using System;
using UnityEngine;

public class Building {
	/// <summary>
	/// Set only by the JSON constructor; the parameterless one leaves it 0.
	/// </summary>
	public readonly int id;
	public int level;
	public BuildTypes type;
	/// <summary>
	///  0 建造中, 1 建造完成, 2 升级中， 3 升级完成, 4 正常运行
	/// </summary>
	public enum State:int
	{
		Building          , 
		Completed         ,
		Upgrading         ,
		UpgradeCompleted  ,
		Normal            
		
	}
	private State _state;
	public bool pending= false;
	public int location = 0;
	public DateTime completeTime;
	private int mPicId;				//当前图片Id
	public int next_level_pic;		//下一级图片Id.
	public float offset = 0;
	private DateTime _expireTime;
	public int upgrade_time;
	public int rebuild_time;
	public delegate void OnExpireChange();
	public OnExpireChange onExpireChange;
	
	public Vector2 size = Vector2.one;
	public Vector2 pos = Vector2.zero;
	private BuildingTemplate template;
	
	public BuildingProperty property;
	public BuildingProperty next_property;
	
	public DateTime productStartTime;
	/// <summary>
	/// The amount already produced at productStartTime, added to the output counted from then on.
	/// </summary>
	private int initProducted = 0;		// 产量开始时间，初始化产了多少
	private Building targetBuilding;
	
	public int upgradeGem;
	public int upgradeGold;
	public int upgradeWood;
	
	
	public Building()
	{
		
	}
	
	public Building(SimpleJson.JsonObject data)
	{
		id = Convert.ToInt32(data["id"]);
		init(data);
	}
	
	public string name {
		get {
			return this.template.name;
		}
	}
	
	public string desc {
		get {
			return this.template.desc;
		}
	}
	
	private System.Action<State> onChangeListeners;
	
	public State state {
		get{
			return _state;
		}
		// Listeners run only on a real change, so assigning the current state again notifies no
		// one.
		private set{
			if(_state != value) {
				_state = value;
				if(onChangeListeners != null) {
					onChangeListeners(value);
				}
			}
		}
	}
	
	public int pic
	{
		get {
			// Returns 1 while under construction, once construction is complete, or on an empty
			// lot; otherwise it returns the server-sent pic.
			if(isBuilding() || _state == State.Completed || type == BuildTypes.SPACE) {
				return 1;
			}
			else {
				return mPicId;
			}
		}
	}
	
	public DateTime expireTime {
		get {
			return _expireTime;
		}
		
		set {
			if(_expireTime != value) {
				_expireTime = value;
				if(onExpireChange != null) {
					onExpireChange();
				}
			}
		}
	}
	
	public void updateExpireTime(int time) {
		// Sets the expiry to now plus the given seconds, in UTC, which fires onExpireChange when
		// the value differs.
		expireTime = DateTime.UtcNow.AddSeconds(time);
	}
	
	public int time
	{
		get {
			if(isBuilding()) {
				Debug.Log("total time:"+this.template.time);
				return this.template.time;
			}
			else if(isUpgrading()) {
				return this.upgrade_time;
			}
			return 0;
		}
	}
	
	public int getExpireTime() 
	{
		return Util.timeDiff(DateTime.UtcNow, expireTime);
		
	}
	public int productMax {
		get {
			int resType = this.resourceType();
			// Type 1 (SHOP) caps at goldMax and type 2 (SAWMILL) at woodMax; any other kind
			// returns 0.
			if(resType == 1) {
			    return this.property.goldMax;
			}
			else if(resType == 2) {
			    return this.property.woodMax;
			}
			return 0;
		}
	}
	
	public int productNextMax {
		get {
			int resType = this.resourceType();
			if(resType == 1) {
				return this.next_property.goldMax;
			}else if(resType == 2) {
				return this.next_property.woodMax;
			}
			
			return 0;
		}
	}
	
	
	/// <summary>
	/// 单位产量.
	/// </summary>
	/// <value>The size of the product.</value>
	public int productSpeed {
		get {
			return this.property.productSpeed;
		}
	}
	
	
	public int producted {
		get {
			int diffTime = Util.timeDiff(productStartTime,  DateTime.UtcNow);
			if(diffTime <= 0) {
				return 0;
			}
			// Example: a productSpeed of 3600 per hour, 120 s elapsed and initProducted of 10 give
			// 10 + 1 × 120 = 130, truncated to an int and capped at productMax. Elapsed time of
			// zero or less returns 0.
			float count = initProducted + (float)productSpeed/3600 * diffTime;
			return Mathf.Min(productMax, (int)count);
			
		}
	}
	
	
	public void resetProducted() {
		initProducted = 0;
		productStartTime = DateTime.UtcNow;
	}
	
	public int resourceType() {
		switch(this.type) {
			case BuildTypes.SHOP:
				return 1;
			case BuildTypes.SAWMILL:
				return 2;
			default:
				return 0;
		};
	}
	
	/// <summary>
	/// 升级或建造完成的剩余时间，秒
	/// </summary>
	/// <param name="rest_time">Rest time.</param>
	private void setRestCompleteTime(int rest_time) {
		// Zero or negative seconds set completion to now.
		if(rest_time > 0) {
			this.completeTime = DateTime.UtcNow.AddSeconds(rest_time);
		}
		else {
			this.completeTime = DateTime.UtcNow;
		}
	}
	
	/// <summary>
	/// 设置为正在升级.
	/// </summary>
	/// <param name="data">中有一个级别和剩余时间.</param>
	public void setUpgrading(SimpleJson.JsonObject data) {
		this.state = State.Upgrading;
		int rest_time = Convert.ToInt32(data["rest_time"]);
		setRestCompleteTime(rest_time);
	}
	
	public void setFinish(SimpleJson.JsonObject data) {
		int level = Util.GetInt(data["level"]);
		// A fresh construction switches type from SPACE to target, recomputes its template and
		// properties, and restarts production for resource kinds. An upgrade only changes level
		// and properties. Config is applied afterwards, and the state ends as Normal.
		if(this.isBuildCompleted() || this.isBuilding()) {
			if(this.target == BuildTypes.SPACE) {
				throw new Exception("type and target is space, cannot to finish");
			}
			this.level = level;
			changeBuildingType(this.target);
			if(this.resourceType() > 0) {
				this.resetProducted();
			}
		}
		else {
			this.level = level;
			updateProperty();
		}
		updateCfg(data);
		this.state = State.Normal;
		this.pending = false;
	}
	
	public void cancel() {
		// Construction returns the slot to an empty lot; an upgrade returns to Normal with the
		// level unchanged; any other state is left as is.
		if(isBuilding()) {
			toSpace();
		}
		else if(isUpgrading()) {
			this.state = State.Normal;
		}
	}
	
	public void toSpace() {
		// Switching to SPACE also resets the level to 1 before properties are reloaded.
		changeBuildingType(BuildTypes.SPACE);
		
		this.expireTime = DateTime.UtcNow;
		this.productStartTime = DateTime.UtcNow;
		this.state = State.Normal;
		this.type = BuildTypes.SPACE;
	}
	
	public BuildTypes target {
		get;
		private set;
	}
	
	/// <summary>
	/// 建造建筑.
	/// </summary>
	/// <param name="data">{kind, level, rest_time}</param>
	public void build(SimpleJson.JsonObject data)
	{
		// Only an empty lot can be built on. type stays SPACE while target holds the new kind, and
		// the template switches to the target's, so name, desc and time describe the building
		// under construction.
		if(this.type != BuildTypes.SPACE)
		{
			 throw new System.Exception("非空地不能建造.");
		}
		
		BuildTypes type = (BuildTypes)Convert.ToInt32(data["kind"]);	//这是用在万建造终态位置的，所以不能设置type
		this.target = type;
		this.state = State.Building;
		this.level = Convert.ToInt32(data["level"]);
		this.template = BuildingTemplate.getTemplate(type);
		
		setRestCompleteTime(Convert.ToInt32(data["rest_time"]));
	}
	
	private void changeBuildingType(BuildTypes toType) 
	{
		// The template must be replaced before updateProperty, which reads it.
		type = toType;
		if(toType == BuildTypes.SPACE) {
		    level = 1;
		}
		
		template = BuildingTemplate.getTemplate(type);
		updateProperty();
	}
	
	private void updateProperty() 
	{
		// next_property is null at max level.
		property = this.template.property.getByLevel(level);
		if(isMaxLevel() == false) {
			next_property = property.getByLevel(level+1);
		}
		else {
			next_property = null;
		}
	}
	
	/// <summary>
	/// Building becomes Completed and returns false; Upgrading becomes UpgradeCompleted and returns
	/// true; any other state is unchanged and returns false.
	/// </summary>
	public bool setCompleted() {
		if(state == State.Building) {
			state = State.Completed;
		}
		
		if(state == State.Upgrading) {
			state = State.UpgradeCompleted;
			return true;
		}
		return false;
	}
	
	private void updateCfg(SimpleJson.JsonObject data) {
		//图片ID.
		if(data.ContainsKey("pic"))
		{
			mPicId = Convert.ToInt32(data["pic"]);
		}
		
		//上移动的量
		if(data.ContainsKey("offset")) {
			offset = Convert.ToSingle(data["offset"]);
		}
		
		//坐标
		if(data.ContainsKey("x") && data.ContainsKey("y")) {
			pos = new Vector2(Convert.ToInt32(data["x"]), Convert.ToInt32(data["y"]));
		}
		
		//尺寸.
		if(data.ContainsKey("w") && data.ContainsKey("h")) {
			size = new Vector2(Convert.ToInt32(data["w"]), Convert.ToInt32(data["h"]));
		}
		
		// 升级花费
		if(data.ContainsKey("next")) {
			SimpleJson.JsonObject nextJson = (SimpleJson.JsonObject)data["next"];
			if(nextJson.ContainsKey("pic")) {
			    next_level_pic = Convert.ToInt32(nextJson["pic"]);
			}
			// Missing costs default to 0, while next_level_pic and upgrade_time keep their earlier
			// values when absent.
			upgradeGem = nextJson.ContainsKey("gem") ? Convert.ToInt32(nextJson["gem"]) : 0;
			upgradeGold = nextJson.ContainsKey("gold") ? Convert.ToInt32(nextJson["gold"]) : 0;
			upgradeWood = nextJson.ContainsKey("wood") ? Convert.ToInt32(nextJson["wood"]) : 0;
			if(nextJson.ContainsKey("time")) {
			    this.upgrade_time = Convert.ToInt32(nextJson["time"]);
			}
		}
		
		//建造时间
		if(data.ContainsKey("time")) {
			this.rebuild_time = Convert.ToInt32(data["time"]);
		}
	}
	
	/// <summary>
	/// 只是记录服务器发送的几个级别数据.
	/// </summary>
	/// <param name="data">Data.</param>
	private void init(SimpleJson.JsonObject data) {
		
		// Config is read before the template is resolved; a missing rest_time counts as 0.
		int iType = Convert.ToInt32(data["kind"]);
		level = Convert.ToInt32(data["level"]);
		updateCfg(data);
		
		type = (BuildTypes)iType;
		template = BuildingTemplate.getTemplate(type);
		
		property = this.template.property.getByLevel(level);
		if(isMaxLevel() == false) {
			this.next_property = property.getByLevel(level+1);
		}
		
		if(data.ContainsKey ("location")) {
			location = Convert.ToInt32(data["location"]);
		}
		
		int rest_time = 0;
		if(data.ContainsKey ("rest_time")) {
			rest_time = Convert.ToInt32(data["rest_time"]);
			setRestCompleteTime(rest_time);
		}
		
		if(data.ContainsKey("state")) {
			int st = Convert.ToInt32(data["state"]);
			
			// Code 0 is Normal. Code 1 is construction: type moves into target and the slot
			// becomes SPACE, Completed when no time remains. Code 2 is an upgrade. Any other code
			// throws.
			switch(st) {
				case 0:
					state = State.Normal;
				break;
				case 1:
					 if(rest_time == 0) {
				         state = State.Completed;
		             }
		            else {
			            state = State.Building;
		            }
				   target = type;
				   type = BuildTypes.SPACE;
				break;
				case 2:
					if(rest_time == 0) {
						state = State.UpgradeCompleted;
					}
					else {
						state = State.Upgrading;
					}
				break;
				default:
					throw new ArgumentOutOfRangeException("data.state");
			}
			// expireTime is read only when a state is present.
			if(data.ContainsKey("expireTime")) {
				updateExpireTime(Convert.ToInt32(data["expireTime"]));
			}
		}
		
		// Production is counted from load time, starting at the server's producted amount, or 0.
		if(resourceType() > 0) {
			productStartTime = DateTime.UtcNow;
			if(data.ContainsKey("producted")) {
				initProducted = Convert.ToInt32(data["producted"]);
			}
			else {
				initProducted = 0;
			}
		}
	}
	
	/// <summary>
	/// Refreshes config and costs only; level, type and state are unchanged.
	/// </summary>
	public void update(SimpleJson.JsonObject data) {
		
		onChangeListeners = null;//必须先清除listener，listener具有传递性，很多listener不知道什么时候被add进去了，还可能会关联到已被销毁的对象上，所以需要清除。
		updateCfg(data);
		
	}
	
	public bool isMaxLevel() {
		return level >= this.template.maxLevel;
	}
	
	public bool isUpgrading() {
		return state == State.Upgrading;
	}
	
	public bool isBuilding() {
		return state == State.Building;
	}
	
	public bool isSpace() {
		return type == BuildTypes.SPACE;
	}
	
	public bool isShield() {
		return type == BuildTypes.SHIELD;
	}
	
	/// <summary>
	/// 满级和升级中都不可以再升级.
	/// </summary>
	/// <returns><c>true</c>, if upgrade was caned, <c>false</c> otherwise.</returns>
	public bool canUpgrade() {
		// Only a Normal building below max level can upgrade.
		if(isMaxLevel() || this.state != State.Normal) {
			return false;
		}
		return true;
	}
	
	public bool isBuildCompleted() {
		return state == State.Completed;
	}
	
	public bool isCompleted() {
		// True for either completion state, construction or upgrade.
		return state == State.Completed || state == State.UpgradeCompleted;
	}
	
	public string getRestTime() 
	{
		return Util.diffDate(this.completeTime);
	}
	
	public void addStateListener(System.Action<State> onchange) {
		this.onChangeListeners += onchange;
	}
	
	public void removeStateListener(System.Action<State> onchange) {
		this.onChangeListeners -= onchange;
	}
}
