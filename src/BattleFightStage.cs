/*
 * Parses one stage of a battle from JSON: enemy and friend unit lists tagged with their side, the
 * win condition as an enum plus text, the camera position, and the team's start and end positions.
 * The lists are created first, so absent keys leave them empty.
 */
using System.Collections.Generic;
using UnityEngine;

using SimpleJson;
using System;

/**
 * 战斗单个阶段数据
 */
public class BattleFightStage {
    //敌人信息
    public List<BattleFightEnemy> enemies;
    //胜利条件
    public BattleController.WinCondition winCondition;
    public string winConditionTxt;
    //镜头位置
    public Vector3 cameraPosition;
    //队伍站位
    public List<Vector2> teamInitPosition;
    public List<Vector2> teamEndPosition;
    //队友信息
    public List<BattleFightEnemy> friends;

    public BattleFightStage(JsonObject data) {
        //初始化数据
        enemies = new List<BattleFightEnemy>();
        teamInitPosition = new List<Vector2>();
        teamEndPosition = new List<Vector2>();
        friends = new List<BattleFightEnemy>();
        //敌人信息
        if(data.ContainsKey("appear"))
                ((List<System.Object>)data["appear"]).ForEach(delegate(System.Object appear) {
                    // Units under appear are tagged as enemies, while friend entries below are
                    // tagged as the player's own side.
                    enemies.Add(new BattleFightEnemy((JsonObject)appear, BattleObject.ObjectSide.Object_Side_Enemy));
                });
        //胜利条件
        if (data.ContainsKey("win"))
            winCondition = (BattleController.WinCondition)Convert.ToInt32(data["win"]);
        if (data.ContainsKey("condition")) {
            winConditionTxt = Convert.ToString(data["condition"]);
        }
        //我方站位
        if(data.ContainsKey("general"))
            ((List<System.Object>)data["general"]).ForEach(delegate(System.Object p) {
                var tmp = (JsonObject)p;
                // The JSON x and z become the Vector2 x and y, and start and end positions are
                // kept in separate lists.
                teamInitPosition.Add(new Vector2(Convert.ToSingle(tmp["x"]), Convert.ToSingle(tmp["z"])));
            });
        //结束站位
        if(data.ContainsKey("end"))
            ((List<System.Object>)data["end"]).ForEach(delegate(System.Object p) {
                var tmp = (JsonObject)p;
                teamEndPosition.Add(new Vector2(Convert.ToSingle(tmp["x"]), Convert.ToSingle(tmp["z"])));
            });
        if(data.ContainsKey("camera")) {
            var tmp = (JsonObject)data["camera"];
            // Without a camera key, cameraPosition stays at the zero vector.
            cameraPosition = new Vector3(Convert.ToSingle(tmp["x"]), Convert.ToSingle(tmp["y"]), Convert.ToSingle(tmp["z"]));
        }
        //解析队友信息
        if(data.ContainsKey("friend"))
            Util.JsonArrayToList(data["friend"]).ForEach(delegate(JsonObject j) {
                friends.Add(new BattleFightEnemy(j, BattleObject.ObjectSide.Object_Side_Self));
            });
    }
}
