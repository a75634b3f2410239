/*
 * Builds the full battle description from the server JSON on top of the base fields: stages with
 * their enemy waves, the player's team, bosses, the optional helper general, star goals and reward
 * entries. Each list is filled only when its key is present, so absent keys leave empty lists and
 * null references. The boss list must be filled before the current boss is applied, because the
 * current boss writes its hit points into that list by index.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using SimpleJson;

/// <summary>
/// 战斗数据对象
/// </summary>
public class BattleFightData : BattleFightBaseData
{
    public List<BattleFightStage> levels = new List<BattleFightStage>();//关卡和波数
    public List<GeneralModel> team = new List<GeneralModel>();//上阵的武将
    public List<BattleFightEnemy> bosses = new List<BattleFightEnemy>();//Boss信息
    public BattleFightEnemy currentBoss = null;//当前Boss
    public int fightType = 0;//游戏类型1代表四维，2代表甘罗
    public GeneralModel supportGeneral; //助阵武将
    public List<int> winStars = new List<int>(); //是否获得三星
    public int drop_odds;	            //获得boss掉落概率
    public List<BattleFightBonus> bouns = new List<BattleFightBonus>(); //奖励数据
    public BattleFightBonus bossBonus = null; //boss商城奖励
    public GameItemType bonusType = GameItemType.None; //比赛资源奖励类型


    /// <summary>
    /// 所有关卡中总共出现的兵个数
    /// </summary>
    public int TotalArmyCount
    {
        get
        {
            // Recounted on every read: with stages holding 4, 5 and 2 enemies the result is 11.
            int c = 0;
            levels.ForEach(level => c += level.enemies.Count);
            return c;
        }
    }

    public int InjuryMulti { get; private set; }

    public BattleFightData(JsonObject data)
        : base(data)
    {
        if (data.ContainsKey("node"))
        {
            (data["node"] as List<object>).ForEach(n => 
            {
                this.levels.Add(new BattleFightStage(n as JsonObject));
            });
        }
        if (data.ContainsKey("team"))
        {
            (data["team"] as List<object>).ForEach(g =>  
            {
                this.team.Add(new GeneralModel(g as JsonObject,Player.instance(),true));
            });
        }
        if (data.ContainsKey("fightType"))
        {
            fightType = Convert.ToInt32(data["fightType"]);
        }
        if (data.ContainsKey("boss"))
        {
            Util.JsonArrayToList(data["boss"]).ForEach(b => 
            {
                bosses.Add(new BattleFightEnemy(b, BattleObject.ObjectSide.Object_Side_Enemy));
            });
        }
        if (data.ContainsKey("cur_boss"))
        {
            // The current boss's idx selects its entry in bosses, so the boss key must be present
            // with enough entries, and that entry's currHp is overwritten with this boss's hp.
            var bossData = data["cur_boss"] as JsonObject;
            this.currentBoss = new BattleFightEnemy(bossData, BattleObject.ObjectSide.Object_Side_Enemy);
            bosses[currentBoss.index].currHp = currentBoss.hp;
        }
        if (data.ContainsKey("my_multi"))
        {
            // Clamped to at least 1: a value of 0 or -2 becomes 1, while 3 stays 3.
            InjuryMulti = Mathf.Max(1, Util.GetInt(data["my_multi"]));
        }
        else
        {
            InjuryMulti = 1;
        }
        if (data.ContainsKey("friend") && data["friend"] != null) 
        {
            supportGeneral = new GeneralModel(data["friend"] as JsonObject);
        }
        if (data.ContainsKey("win_star"))
        {
            (data["win_star"] as List<object>).ForEach(s => 
            {
                winStars.Add(Convert.ToInt32(s));
            });
        }
        if (data.ContainsKey("drop_bak"))
        {
            // drop_bak takes precedence over drop; its entries get consecutive indexes 0, 1, 2
            // from this counter, while drop entries all keep index 0.
            int index = 0;
            (data["drop_bak"] as List<object>).ForEach(d =>
            {
                bouns.Add(new BattleFightBonus(d as JsonObject,index++));
            });
        } 
        else if (data.ContainsKey("drop"))
        {
             (data["drop"] as List<object>).ForEach(d =>
             {
                 bouns.Add(new BattleFightBonus(d as JsonObject));
             });
        }

        if (data.ContainsKey("drop_win"))
        {
            bossBonus = new BattleFightBonus(data["drop_win"] as JsonObject);
            // Marked so the boss shop reward can be told apart from ordinary entries in bouns.
            bossBonus.isBossBonus = true;
        }

        if (data.ContainsKey("drop_per"))
        {
            drop_odds = Util.GetInt(data["drop_per"]);
        }

        if (data.ContainsKey("resType"))
        {
            bonusType = GameItemTools.getItemType(Convert.ToString(data["resType"]));
        }
    }
}
