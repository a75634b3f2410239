/*
 * Parses the state of a clan fight: a ranking of up to three clans, the boss, the damage
 * multiplier and its cost, the remaining time and the revive cost. ClanInfo turns the info list
 * into three numbered slots, each with its own list of fight records. The casts require info to
 * hold a list and multi_cost and relive_cost to hold JSON objects.
 */
using System;
using System.Collections.Generic;
using SimpleJson;

// 
// 军团战数据封装
// 
public class ClanFightInfoModel : Model
{
	public ClanInfo clanInfo;

	public BattleFightEnemy boss;

	public int injuryMulti;

	public bool multiFree;

	public int leftTime;

	public int gemCost;

	public int blueCost;

	public int reliveTime;

	public int reliveCost_gem;

	public int reliveCost_blue;

	public ClanFightInfoModel(JsonObject obj) : base(obj){

		clanInfo = new ClanInfo((List<object>)obj["info"]);
		boss = new BattleFightEnemy(obj["boss"] as JsonObject, BattleObject.ObjectSide.Object_Side_Enemy);
		this.injuryMulti = GetInt("multi");
		this.leftTime = GetInt("left_time");
		// The gem costs come from cnt; the blue costs are assigned only when the cost object has
		// key2 and otherwise stay 0.
		var multiCost = (JsonObject)obj["multi_cost"];
		gemCost = Convert.ToInt32(multiCost["cnt"]);
		if(multiCost.ContainsKey("key2")){
			blueCost = Convert.ToInt32(multiCost["cnt"]);
		}
		// Any value other than 1 means the multiplier is not free.
		this.multiFree = GetInt("multi_free") == 1 ? true : false;
		this.reliveTime = GetInt("relive_time");
		var reliveCost = (JsonObject)obj["relive_cost"];
		reliveCost_gem = Convert.ToInt32(reliveCost["cnt"]);
		if(reliveCost.ContainsKey("key2")){
			reliveCost_blue = Convert.ToInt32(reliveCost["cnt"]);
		}
	}
	// 
	// 军团信息,是个排名
	// 
	public class ClanInfo : Model{
		public bool empty;
		public string id1;
		public string name1;
		public int score1;
		public string id2;
		public string name2;
		public int score2;
		public string id3;
		public string name3;
		public int score3;


		// 第一名对战记录，用于生成看板(根据列表是否为empty决定是否显示看板)
		public List<FightRecordModel> list1 = new List<FightRecordModel>();
		public List<FightRecordModel> list2 = new List<FightRecordModel>();
		public List<FightRecordModel> list3 = new List<FightRecordModel>();

		/// <summary>
		/// An empty list only sets empty and leaves all three record lists empty. Otherwise entries
		/// 0 to 2 are indexed directly, so a non-empty list needs at least three clan objects.
		/// </summary>
		public ClanInfo(List<object> obj)
		{
			if(obj.Count == 0){
				empty = true;
				return;
			}
			List<JsonObject> jsonClan = new List<JsonObject>();
			obj.ForEach(item => {
				jsonClan.Add((JsonObject)item);
			});

			id1 = jsonClan[0]["ckey"].ToString();
			id2 = jsonClan[1]["ckey"].ToString();
			id3 = jsonClan[2]["ckey"].ToString();

			name1 = jsonClan[0]["name"].ToString();
			name2 = jsonClan[1]["name"].ToString();
			name3 = jsonClan[2]["name"].ToString();

			score1 = Convert.ToInt32(jsonClan[0]["score"]);
			score2 = Convert.ToInt32(jsonClan[1]["score"]);
			score3 = Convert.ToInt32(jsonClan[2]["score"]);

			// Each entry becomes a FightRecordModel in order; a missing list leaves that rank's
			// records empty.
			if(jsonClan[0].ContainsKey("list")){
				List<object> list1_arr = (List<object>)jsonClan[0]["list"];
				list1_arr.ForEach(item => {
					JsonObject itemm = (JsonObject)item;
					FightRecordModel record = new FightRecordModel(itemm);
					list1.Add(record);
				});
			}

			if(jsonClan[1].ContainsKey("list")){
				List<object> list2_arr = (List<object>)jsonClan[1]["list"];
				list2_arr.ForEach(item => {
					JsonObject itemm = (JsonObject)item;
					FightRecordModel record = new FightRecordModel(itemm);
					list2.Add(record);
				});
			}

			if(jsonClan[2].ContainsKey("list")){
				List<object> list3_arr = (List<object>)jsonClan[2]["list"];
				list3_arr.ForEach(item => {
					JsonObject itemm = (JsonObject)item;
					FightRecordModel record = new FightRecordModel(itemm);
					list3.Add(record);
				});
			}
		}
	}
}
