/*
 * Adds clan-fight health to a player; the JSON constructor reads left into hp and replaces the
 * default maxHp of 3 with max.
 */
using SimpleJson;
using UnityEngine;


public class ClanFightPlayerModel : BasePlayerModel {
	// 是否是对手
	public bool isOpponent;

	// 对方TPID,暂时只接收展示卡左右的玩家TPID,其余玩家不接受
	public string tpid;

	// 当前血量
	public int hp;

	// 默认最高血量
	public int maxHp = 3;

	public  ClanFightPlayerModel () : base (){

	}
	public  ClanFightPlayerModel (JsonObject obj) : base (obj){
		this.tpid = GetString("tpid");
		this.hp = GetInt("left");
		this.maxHp = GetInt("max");
	}
}
