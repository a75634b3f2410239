/*
 * Turns a chat or broadcast JSON object into a message whose flag and sender data decide how it is
 * shown. Both JSON constructors call init, which reads the message fields and then runs
 * SetActionType. That step compares the sender and clan ids against Player.instance(), so the
 * local player's pid, clan_id and isClanAdmin must be current when a message is built.
 * FormatContent turns the chosen action into rich text, and GetChannelColorText gives the channel
 * prefix.
 */
using System;
using SimpleJson;

public class ChatModel : BasePlayerModel {
	#region flags
	public enum NetRequestType
	{
		Ask = 0,
		ApplyList,
		Agree,
		invite,
		ClanGiftGet
	}
	
	public enum ActionType
	{
		None = 0,
		Pay,
		ApplyGet,
		Invitation,
		DoGift,
		MyPlay,
		AddClan,
		belongRed,
		GoRankIndex
	}
	
	public enum Channel
	{
		Undefined = 0,
		Clan = 1,
		Private,
		World,
	}
	
	/// <summary>
	/// Pay is 22 and DoRed is 23, counting on from Red = 21.
	/// </summary>
	public enum Flag
	{
		Undefined = 0,
		User = 1,
		HongBao = 2,
		Red = 21,
		Pay,
		DoRed,
		Fight = 31,
	}
	#endregion

	protected Flag mFlag;
	protected ActionType mActionType;

	public string content{ get; protected set; }
	
	public Type type{ get; protected set; }
	
	public Channel channel{ get; protected set; }
	
	public int red_value{ get; protected set; }
	
	public string pname{ get; protected set; }
	
	public string cname{ get; protected set; }
	
	public Flag flag{ get; protected set; }
	
	public int clan_id{ get; protected set; }
	
	public int sender{ get; protected set; }
	
	public ActionType actionType{
		get{ return mActionType; }
	}
	
	public int pg_id{ get; protected set; }
	//标示时间段
	public bool timeRange{ get; protected set; }
	//标示最后一条
	public bool useLess{ get; protected set;}

	// color为小写2位十六进制/字母
	public string FormatContent(string color = "d0461b"){
		// Text stays empty unless the message is a red packet or a fight. Red packets pick a
		// template by mActionType and wrap names and amounts in [color]...[-] tags. A HongBao flag
		// gets no action from SetActionType, so it uses the None template.
		var text = string.Empty;
		if(IsRed()){
			switch(mActionType){
			case ActionType.None:
				text = string.Format("[{2}]{0}玩家[-]，正在[{2}]{1}[-]大量派发红包！", pname, cname, color);
				break;
			case ActionType.Pay:
				text = string.Format("[{2}]{0}[-]充值获得大量红包，价值[{2}]{1}[-]礼金，已被万人敬仰。", pname, red_value, color);
				break;
			case ActionType.ApplyGet:
				if(mFlag == Flag.Pay){
					text = string.Format("加入军团抢红包！[{2}]{0}[-]充值获得大量红包，价值[{2}]{1}[-]礼金，赶快加入他的军团吧。", pname, red_value, color);
					break;
				}
				text = string.Format("加入军团抢红包！[{2}]{0}[-]军团正在发放大量红包，价值[{2}]{1}[-]礼金，赶快加入他的军团吧。", cname, red_value, color);
				break;
			case ActionType.Invitation:
				text = string.Format("[{2}]{0}[-]充值获得大量红包，价值[{2}]{1}[-]礼金，赶快拉他入会。", pname, red_value, color);
				break;
			case ActionType.DoGift:
				if(mFlag == Flag.Red){
					text = string.Format("你的军团[{2}]{0}[-]发放红包啦，价值[{2}]{1}[-]礼金，赶快去抢吧。", pname, red_value, color);
					break;
				}
				text = string.Format("[{2}]{0}[-]玩家在您的军团抢到了价值[{2}]{1}[-]礼金的红包，还等什么呢。", pname, red_value, color);
				break;
			case ActionType.MyPlay:
				// Three values come before the colour here, so the colour is placeholder {3}.
				text = string.Format("[{3}]{0}[-]军团的[{3}]{1}[-]发放红包啦，价值[{3}]{2}[-]礼金，已被万人敬仰。", cname, pname, red_value, color);
				break;
			case ActionType.AddClan:
				text = string.Format("[{2}]{0}[-]充值获得大量红包，价值[{2}]{1}[-]礼金，加入军团便可抢红包哦。",pname, red_value, color);
				break;
			case ActionType.belongRed:
				text = string.Format("您在军团中抢到了价值[{1}]{0}[-]礼金的红包，恭喜您！", red_value, color);
				break;
			default:
				break;
			}
		}else if(IsFight()){
			text = content;
		}else{
			
		}

		return text;
	}

	#region 逻辑判断组
	/// <summary>
	/// True when the local player belongs to any clan; the message's clan is not compared.
	/// </summary>
	public bool IsMyClan(){
		if(Player.instance().clan_id == 0)
			return false;
		return true;
	}
	
	public bool IsSenderClan(){
		if(clan_id == 0)
			return false;
		return true;
	}

	public bool IsMy(){
		if(sender == Player.instance().pid)
			return true;
		return false;
	}

	/// <summary>
	/// Requires the same clan as the local player and a positive id, so two clanless players never
	/// match.
	/// </summary>
	public bool IsClan(){
		if(clan_id == Player.instance().clan_id && clan_id > 0)
			return true;
		return false;
	}

	// 是否是战斗推送
	public bool IsFight(){
		if(flag == Flag.Fight)
			return true;
		return false;
	}

	// 判断是否是红包发送
	public bool IsRed(){
		if(flag == Flag.HongBao || flag == Flag.Red || flag == Flag.Pay || flag == Flag.DoRed)
			return true;
		return false;
	}
	#endregion
	
	/// <summary>
	/// Undefined, and any value not listed, fall back to the default tag.
	/// </summary>
	public string GetChannelColorText(){
		switch(channel){
		case Channel.Clan:
			return "[42fdff]【军团】[-] ";
		case Channel.Private:
			return "[70ff4a]【私聊】[-] ";
		case Channel.World:
			return "[ffd974]【世界】[-] ";
		default:
			return "[d0461b]【默认】[-] ";
		}
	}

	/// <summary>
	/// The type key fills channel and replaces any channel passed to the two-argument constructor.
	/// useLess and timeRange are reset before SetActionType may set them.
	/// </summary>
	void init ()
	{
		if (json.ContainsKey ("content")) {
			content = GetString ("content");
		}

		if (json.ContainsKey ("pg_id")) {
				pg_id = GetInt ("pg_id");
		}
		if (json.ContainsKey ("type")) {
			channel = (Channel)GetInt ("type");
		}
		if (json.ContainsKey ("flag")) {
			flag = (Flag)GetInt ("flag");
		}
		
		if (json.ContainsKey ("clan_id")) {
			clan_id = GetInt ("clan_id");
		}
		
		if (json.ContainsKey ("sender")) {
			sender = GetInt ("sender");
		}
		
		if (json.ContainsKey ("pname")) {
			pname = GetString ("pname");
		}
		
		if (json.ContainsKey ("cname")) {
			cname = GetString ("cname");
		}
		
		if (json.ContainsKey ("red_val")) {
			red_value = GetInt ("red_val");
		}

		useLess = false;
		timeRange = false;
		
		SetActionType ();
	}
	
	void SetActionType ()
	{
		mFlag = flag;
		switch (mFlag) {
		case Flag.Red:
			if (IsMy ()) {
				mActionType = ActionType.MyPlay;
			} else if (IsClan ()) {
				mActionType = ActionType.DoGift;
			} else if (!IsClan () && IsMyClan ()) {
				mActionType = ActionType.MyPlay;
			} else if (!IsMyClan ()) {
				mActionType = ActionType.ApplyGet;
			} else {
				mActionType = ActionType.None;
			}
			break;
		case Flag.Pay:
			if(IsMy()){
				mActionType = ActionType.Pay;
			}
			else if(IsSenderClan() && IsMyClan())
			{
				mActionType = ActionType.Pay;
			}
			else if(IsSenderClan() && !IsMyClan())
			{
				mActionType = ActionType.ApplyGet;
			}
			else if(!IsSenderClan() && IsMyClan() && Player.instance().isClanAdmin)
			{
				mActionType = ActionType.Invitation;
			}
			else if(!IsSenderClan() && IsMyClan() && !Player.instance().isClanAdmin)
			{
				mActionType = ActionType.Pay;
			}
			else if(!IsSenderClan() && !IsMyClan())
			{
				mActionType = ActionType.AddClan;
			}
			else{
				mActionType = ActionType.None;
			}
			break;
		// For DoRed: mine gives belongRed, and the same clan gives DoGift. Both in different clans
		// marks useLess with no action, and having no clan of my own marks timeRange with
		// ApplyGet.
		case Flag.DoRed:
			if (IsMy ()) {
				mActionType = ActionType.belongRed;
			}
			else if(IsClan())
			{
				mActionType = ActionType.DoGift;
			}
			else if(!IsClan() && IsSenderClan() && IsMyClan())
			{
				useLess = true;
				mActionType = ActionType.None;
			}
			else if(!IsMyClan()){
				timeRange = true;
				mActionType = ActionType.ApplyGet;
			}
			else{
				mActionType = ActionType.None;
			}
			break;
		case Flag.Fight:
			mActionType = ActionType.GoRankIndex;
			break;
		default:
			break;
		}
	}
	
	public ChatModel(JsonObject obj) : base(obj) {
		init ();
	}
	
	public ChatModel() : base() 
	{	}
	
	public ChatModel(ChatModel.Channel channel, JsonObject obj) : base(obj) {
		this.channel = channel;
		init ();

	}
}
