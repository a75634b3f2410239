using System.Collections.Generic;

/// <summary>
/// Holds one general's stats plus, during battles only, the battle report fields below; the team
/// list starts empty, never null.
/// </summary>
public class Vo {
	public int id;               //战将统一ID
	public string name{ get; set; }           //战将名称
	public int pid;              //玩家ID
	public int tpid;             //战将模板ID
	public string place{ get; set; }          //战将所在X，Y
	public int grow;             //成长值
	public int paiming{ get; set; }           //战将排名
	public string serId = string.Empty;         //玩家serial
	public string ext_id = string.Empty;           //玩家ext_serial
	public int wood{ get; set; }               //战将的木材采集数
	public int gold{ get; set; }                 //战将的金矿采集数
	public int food{ get; set; }               //战将的粮草数
	public int guoli{ get; set; }              //国力
	public int power{ get; set; }                //战力
	public string facesprite{ get; set; }        //战将贴图名称
	// 以下是战将生成的战报（仅战斗的时候指定）
	public int win{ get; set; }                     //胜负
	public string talk{ get; set; }                 //对话泡泡
	public string zhuangtai{ get; set; }            //战将的行动状态
	public int jieguo{ get; set; }                 //结果状态
	public int war_back{ get; set; }                //是否返回奖励
	public string time{ get; set; }                 //行动（进攻）的具体时间
	public GeneralRate rate{ get; set; }                //属性变化

	public List<GeneralModel> team = new List<GeneralModel>(); //组队信息
}
