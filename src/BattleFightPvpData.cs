/*
 * Builds a PvP battle description from a server JSON object. The base class parses its share
 * first, then this constructor sets defaults and overwrites them from whichever keys are present.
 * Team and enemy generals are built with their own side's building bonus, and reward counts and
 * ranks come from a nested cfg object. The camera, opponent name and drop list are read last, and
 * positions are kept in lists parallel to the general lists.
 */
using System;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

/**
 * Pvp数据
 */
public class BattleFightPvpData : BattleFightBaseData {
    //属性叠加
    public BuildingProperty buildAdd;
    public BuildingProperty enemyBuildAdd;
    //奖励
    public List<BattleFightBonus> bouns;
    public Int32 gold;
    public Int32 wood;
    public Int32 fp;
    public Int32 wuhunS;
    public Int32 eqStoneR;
    //可攻打次数
    public Int32 ocnt;
    //胜利后会升级到的排名
    public Int32 rank_from;
    public Int32 rank_to;

    //敌人信息
    public List<GeneralModel> enemies;
    //队伍信息
    public List<GeneralModel> team;
    //敌人位置
    public List<Vector2> enemiesPosotion;
    //队伍位置
    public List<Vector2> teamPosition;
    //摄像机
    public Vector3 cameraPosition;  
    //切换加战的系数
    public Single enemyPropertyAdd;
    //对手的名字
    public String enemyName;

    //玩家信息
    public BattleFightPlayer myInfo;
    public BattleFightPlayer taInfo;
    
    /// <summary>
    /// Every key is optional, and an absent key leaves the default set here; for example, with no
    /// cfg, gold stays 0 and rank_from and rank_to stay -1.
    /// </summary>
    public BattleFightPvpData(JsonObject data) : base(data) {
        //初始化默认值
        bouns = new List<BattleFightBonus>();
        //没有rank则不显示排名（天演之路）
        rank_from = rank_to = -1;
        
        enemies = new List<GeneralModel>();
        team = new List<GeneralModel>();
        enemiesPosotion = new List<Vector2>();
        teamPosition = new List<Vector2>();
        cameraPosition = new Vector3(0, 0, 0);

        enemyPropertyAdd = 1;

        enemyName = String.Empty;

        //加载属性加成
        if(data.ContainsKey("buildAdd"))
            buildAdd = new BuildingProperty((JsonObject)data["buildAdd"]);
        //解析Team
        if(data.ContainsKey("team")) 
            ((List<System.Object>)data["team"]).ForEach(delegate(System.Object d) {
                var tmpJson = (JsonObject)d;
                // buildAdd is read before this loop so that each team general gets the bonus; if
                // there is no buildAdd key, null is passed instead.
                team.Add(new GeneralModel(tmpJson, buildAdd));
                // The JSON z coordinate becomes the Vector2 y, and teamPosition[i] stays paired
                // with team[i] because both are appended in the same step.
                teamPosition.Add(new Vector2(Convert.ToSingle(tmpJson["x"]), Convert.ToSingle(tmpJson["z"])));
            });
        //加载属性加成
        if(data.ContainsKey("enemyAdd"))
            enemyBuildAdd = new BuildingProperty((JsonObject)data["enemyAdd"]);
        //解析Enemy
        if(data.ContainsKey("enemy")) 
            ((List<System.Object>)data["enemy"]).ForEach(delegate(System.Object e) {
                var tmpJson = (JsonObject)e;
                // Enemies follow the same pattern: enemyAdd is parsed just above so each enemy
                // general receives it, and enemiesPosotion[i] matches enemies[i].
                enemies.Add(new GeneralModel(tmpJson, enemyBuildAdd));
                enemiesPosotion.Add(new Vector2(Convert.ToSingle(tmpJson["x"]), Convert.ToSingle(tmpJson["z"])));
            });
        
        //切换加成系数（天演之路）
        if(data.ContainsKey("enemyPropertyAdd")) {
            enemyPropertyAdd = Util.GetFloat(data["enemyPropertyAdd"]);
        }
        //解析cfg
        if(data.ContainsKey("cfg")) {
            var cfg = (JsonObject)data["cfg"];
            if(cfg.ContainsKey("gold")) {
                gold = Convert.ToInt32(cfg["gold"]);
            }
            if(cfg.ContainsKey("stock")) {
                // The cfg key stock fills the wood field.
                wood = Convert.ToInt32(cfg["stock"]);
            }
            if(cfg.ContainsKey("fp")) {
                fp = Convert.ToInt32(cfg["fp"]);
            }
            if(cfg.ContainsKey("eqStoneR")) {
                eqStoneR = Convert.ToInt32(cfg["eqStoneR"]);
            }
            if(cfg.ContainsKey("wuhunS")) {
                wuhunS = Convert.ToInt32(cfg["wuhunS"]);
            }
            if(cfg.ContainsKey("ocnt")) {
                ocnt = Convert.ToInt32(cfg["ocnt"]);
            }
            if(cfg.ContainsKey("myIdx")) {
                // Each rank is replaced only when its index is present, so a missing index keeps
                // that value at -1.
                rank_from = Convert.ToInt32(cfg["myIdx"]);
            }
            if(cfg.ContainsKey("tpIdx")) {
                rank_to = Convert.ToInt32(cfg["tpIdx"]);
            }
            if(cfg.ContainsKey("myInfo")) {
                var myInfoJson = (JsonObject)cfg["myInfo"];
                myInfo = new BattleFightPlayer(myInfoJson);
            }
            if(cfg.ContainsKey("taInfo")) {
                var taInfoJson = (JsonObject)cfg["taInfo"];
                taInfo = new BattleFightPlayer(taInfoJson);
            }
        }
        //摄像机
        if(data.ContainsKey("camera")) {
            var cameraJson = (JsonObject)data["camera"];
            // These lines overwrite the components of the zero vector set above, one at a time.
            cameraPosition.x = Convert.ToSingle(cameraJson["x"]);
            cameraPosition.y = Convert.ToSingle(cameraJson["y"]);
            cameraPosition.z = Convert.ToSingle(cameraJson["z"]);
        }
        //玩家名字
        if(data.ContainsKey("tname"))
            enemyName = Convert.ToString(data["tname"]);

        //解析物品掉落
        if(data.ContainsKey("drop")) {
            ((List<System.Object>)data["drop"]).ForEach(delegate(System.Object d) {
                // Each drop entry becomes a bonus with 0 as its second argument.
                bouns.Add(new BattleFightBonus((JsonObject)d, 0));
            });
        }
    }
}
