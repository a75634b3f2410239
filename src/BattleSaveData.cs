/*
 * Holds a snapshot of a battle in progress (army units, buildings, defeated player armies, dropped
 * rewards and battle-wide counters) and converts it to and from SimpleJson objects.
 * LoadDataFromServer reads a JsonObject into the fields and appends to the four lists.
 * saveDataToServer assembles a JsonObject under the same keys through four private builder
 * methods, one per list. Both directions store a position's y component under the key posZ.
 * Loading only appends, so Clear is the step that empties the lists and resets the counters before
 * a fresh load.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJson;
using System;

[System.Serializable]
public class BattleSaveData 
{
    [System.Serializable]
    public class AppearedArmyDataFormat
    {
        public int hp;
        public Vector2 pos;
        public int appearIndex;
        
        public AppearedArmyDataFormat(int appearIndex, Vector2 pos, int hp)
        {
            this.appearIndex = appearIndex;
            this.pos = pos;
            this.hp = hp;
        }
    }
    
    /// <summary>
    /// A building's hp, map position and side; it round-trips through the buildings array with the
    /// keys hp, posX, posZ and side.
    /// </summary>
    [System.Serializable]
    public class BuildingDataFormat
    {
        public int hp;
        public Vector2 pos;
        public BattleObject.ObjectSide side;
        public BuildingDataFormat(BattleObject.ObjectSide side, Vector2 pos, int hp)
        {
            this.side = side;
            this.pos = pos;
            this.hp = hp;
        }
    }
    /// <summary>
    /// Full state of one army unit; the enum fields travel as their integer values and buffDict as
    /// an object holding an array of numbers per buff key.
    /// </summary>
    [System.Serializable]
    public class ArmyDataFormat
    {
        public int id;
        public int hp;
        public Vector2 pos;
        public int appearNumber;
        public BattleObject.ObjectSide side;
        public BattleArmy.ArmyEffect effect;
        public BattleArmy.ArmyType type;
        /// <summary>
        /// Maps a buff key to a list of floats; the JSON methods write and read only the keys atk,
        /// bra, def and speed, and loading takes exactly the first three numbers of each.
        /// </summary>
        public Dictionary<string,List<float>> buffDict;
        public float playerSkillGuage;
        
        public ArmyDataFormat(int id, BattleObject.ObjectSide side, Vector2 pos, int hp,int appearNumber,BattleArmy.ArmyEffect effect, BattleArmy.ArmyType type,Dictionary<string,List<float>> buffDict,float playerSkillGuage)
        {
            this.id = id;
            this.side = side;
            this.pos = pos;
            this.hp = hp;
            this.effect = effect;
            this.type = type;
            this.appearNumber = appearNumber;
			// Copies into a new dictionary so later adds on this record leave the caller's
			// dictionary untouched; the List values inside are the same objects, and a null
			// argument throws ArgumentNullException.
			this.buffDict = new Dictionary<string,List<float>>(buffDict);
            this.playerSkillGuage = playerSkillGuage;
        }
    }
    
    /// <summary>
    /// Identifies a defeated player army by id and appearNumber; loading uses -1 for appearNumber
    /// when that key is absent.
    /// </summary>
    [System.Serializable]
    public class PlayerDeathArmyDataFormat
    {
        public int id;
        public int appearNumber;
        public PlayerDeathArmyDataFormat(int id,int appearNumber)
        {
            this.id = id;
            this.appearNumber = appearNumber;
        }
    }
    
    
	/// <summary>
	/// Battle-wide gauge for the enemy side, kept apart from each army's own playerSkillGuage.
	/// </summary>
	public float enemySkillGauge;
    public List<ArmyDataFormat> armyDataList = new List<ArmyDataFormat>();
    public List<BuildingDataFormat> buildingDataList = new List<BuildingDataFormat>();
    public List<PlayerDeathArmyDataFormat> playerDeathArmyDataList = new List<PlayerDeathArmyDataFormat>();
	public bool isContinue;
    public int curEventIndex;
    public int dropedExp;
    public int dropedMoney;
    
    /// <summary>
    /// Rewards dropped so far; each entry round-trips as an object whose id holds dropArmyGid and
    /// whose picture holds dropArmyPicture.
    /// </summary>
    public List<BattleController.DropArmyData> dropedArmysArray = new List<BattleController.DropArmyData>();	
	
    public int loopCount; 

    /// <summary>
    /// Zeroes the counters and empties the four lists; curEventIndex goes to -1 rather than 0, and
    /// isContinue keeps its value. Call it before LoadDataFromServer, which appends to the lists
    /// instead of replacing them.
    /// </summary>
    public void Clear()
    {
        enemySkillGauge = 0;
        loopCount = 0;
        curEventIndex = -1;
        dropedExp = 0;
        dropedMoney = 0;
        armyDataList.Clear();
        buildingDataList.Clear();
        dropedArmysArray.Clear();
        playerDeathArmyDataList.Clear();
    }

    #region save and laod datas        
    /// <summary>
    /// The armys key marks that a save exists: a null object or one without that key leaves every
    /// field as it was. Past that check, the scalar keys and the buildings, playerDeathArmys and
    /// drops arrays are read without any presence check. Numbers pass through Convert, so a field
    /// accepts either an integer or a fractional JSON number.
    /// </summary>
    public void LoadDataFromServer(JsonObject data)
    {        
		if (data == null || !data.ContainsKey("armys"))
			return;
        
		enemySkillGauge = (float)System.Convert.ToDouble(data["enemySkillGauge"]);
		isContinue = System.Convert.ToBoolean(data["isContinue"]);
		curEventIndex = System.Convert.ToInt32(data["curEventIndex"]);
		
		
		dropedExp = System.Convert.ToInt32(data["dropedExp"]);
		dropedMoney = System.Convert.ToInt32(data["dropedMoney"]);
		loopCount = System.Convert.ToInt32(data["loopCount"]);

		JsonArray buildArray = (JsonArray)data["buildings"];
        JsonArray armyArray = (JsonArray)data["armys"];
        JsonArray deathArray = (JsonArray)data["playerDeathArmys"];
        JsonArray dropedArray = (JsonArray)data["drops"];
        
        // Each building starts with placeholder side, position and hp, which are all overwritten
        // from the JSON; posZ fills pos.y.
        int dataCount = buildArray.Count;
        for (int i=0;i<dataCount;i++) {
            JsonObject dataObj = (JsonObject)buildArray[i];
            BuildingDataFormat newDataObject = new BuildingDataFormat(BattleObject.ObjectSide.Object_Side_Self, new Vector2(0f, 0f), 0);
            
            newDataObject.hp = System.Convert.ToInt32(dataObj["hp"]);
            newDataObject.pos.x = (float)System.Convert.ToDouble(dataObj["posX"]);
            newDataObject.pos.y= (float)System.Convert.ToDouble(dataObj["posZ"]);
            newDataObject.side = (BattleObject.ObjectSide)System.Convert.ToInt32 (dataObj["side"]);
            buildingDataList.Add(newDataObject);
        } 
        
        dataCount = deathArray.Count;
        for (int i=0;i<dataCount;i++) {
            JsonObject dataObj = (JsonObject)deathArray[i];
            // appearNumber starts at -1 and stays there for entries saved without that key, while
            // id must be present.
            PlayerDeathArmyDataFormat newDataObject = new PlayerDeathArmyDataFormat(0,-1);
            
            newDataObject.id = System.Convert.ToInt32 (dataObj["id"]);
            if(dataObj.ContainsKey("appearNumber"))
                newDataObject.appearNumber =  System.Convert.ToInt32 (dataObj["appearNumber"]);
            playerDeathArmyDataList.Add(newDataObject);
        }

        dataCount = armyArray.Count;
        for (int i=0; i<dataCount; i++) {
            JsonObject dataObj = (JsonObject)armyArray[i];
            Dictionary<string, List<float>> tDic = new Dictionary<string, List<float>>() ;
            // Every placeholder is replaced below except the buff dictionary, which starts empty;
            // the constructor copies tDic, so buffs go into newDataObject.buffDict and tDic itself
            // stays empty.
            ArmyDataFormat newDataObject = new ArmyDataFormat(0, BattleObject.ObjectSide.Object_Side_Self, new Vector2(0f, 0f), 0, 0, BattleArmy.ArmyEffect.Army_Effect_None, BattleArmy.ArmyType.Army_Type_Bow,tDic,0);

            newDataObject.id = System.Convert.ToInt32 (dataObj["id"]);
            newDataObject.hp = System.Convert.ToInt32 (dataObj["hp"]);
            newDataObject.pos.x = (float)System.Convert.ToDouble(dataObj["posX"]);
            newDataObject.pos.y = (float)System.Convert.ToDouble(dataObj["posZ"]);
            newDataObject.side = (BattleObject.ObjectSide)System.Convert.ToInt32 (dataObj["side"]);
            newDataObject.appearNumber = System.Convert.ToInt32 (dataObj["appearNumber"]);
            newDataObject.effect = (BattleArmy.ArmyEffect)System.Convert.ToInt32 (dataObj["effect"]);
            newDataObject.type = (BattleArmy.ArmyType)System.Convert.ToInt32 (dataObj["type"]);
            newDataObject.playerSkillGuage = (float)System.Convert.ToDouble(dataObj["playerSkillGuage"]);			
            
            // buffDict must be present as an object, but each of the four buff keys is optional. A
            // present key must hold an array of at least three numbers, and only indices 0 to 2
            // are kept; for example atk: [1.2, 5, 0] becomes the list {1.2, 5, 0}.
            JsonObject dicData = (JsonObject)dataObj["buffDict"];
            
            if(dicData.ContainsKey("atk"))
            {
                JsonArray tArray				= (JsonArray)dicData["atk"];
                List<float> tList				= new List<float>();
                tList.Add((float)System.Convert.ToDouble(tArray[0]));
                tList.Add((float)System.Convert.ToDouble(tArray[1]));
                tList.Add((float)System.Convert.ToDouble(tArray[2]));
                newDataObject.buffDict.Add("atk",tList);
            }
            
            if(dicData.ContainsKey("bra"))
            {
                JsonArray tArray				= (JsonArray)dicData["bra"];
                List<float> tList				= new List<float>();
                tList.Add((float)System.Convert.ToDouble(tArray[0]));
                tList.Add((float)System.Convert.ToDouble(tArray[1]));
                tList.Add((float)System.Convert.ToDouble(tArray[2]));
                newDataObject.buffDict.Add("bra",tList);
            }
            
            if(dicData.ContainsKey("def"))
            {
                JsonArray tArray				= (JsonArray)dicData["def"];
                List<float> tList				= new List<float>();
                tList.Add((float)System.Convert.ToDouble(tArray[0]));
                tList.Add((float)System.Convert.ToDouble(tArray[1]));
                tList.Add((float)System.Convert.ToDouble(tArray[2]));
                newDataObject.buffDict.Add("def",tList);
            }
            
            if(dicData.ContainsKey("speed"))
            {
                JsonArray tArray				= (JsonArray)dicData["speed"];
                List<float> tList				= new List<float>();
                tList.Add((float)System.Convert.ToDouble(tArray[0]));
                tList.Add((float)System.Convert.ToDouble(tArray[1]));
                tList.Add((float)System.Convert.ToDouble(tArray[2]));
                newDataObject.buffDict.Add("speed",tList);
            }			
            armyDataList.Add(newDataObject);
        }

        // Each drop's id becomes dropArmyGid and its picture, converted with Convert.ToString,
        // becomes dropArmyPicture.
        dataCount = dropedArray.Count;
        for (int i=0; i<dataCount; i++) {
            JsonObject dataObj = (JsonObject)dropedArray[i];
            BattleController.DropArmyData newDataObject = new BattleController.DropArmyData();
            newDataObject.dropArmyGid = System.Convert.ToInt32 (dataObj["id"]);
            newDataObject.dropArmyPicture = System.Convert.ToString (dataObj["picture"]);
            dropedArmysArray.Add(newDataObject);
        }
	}	
	
	/// <summary>
	/// Writes the scalars and the four arrays into a new JsonObject under the same keys
	/// LoadDataFromServer reads; a key renamed here has to be renamed there too, or a reload will
	/// not find it.
	/// </summary>
	public void saveDataToServer()
    {
        JsonObject baseData			= new JsonObject();
        baseData["enemySkillGauge"]	= enemySkillGauge;
        baseData["isContinue"]		= isContinue;
        baseData["curEventIndex"]	= curEventIndex;
		baseData["dropedExp"]		= dropedExp;
		baseData["dropedMoney"]		= dropedMoney;
		baseData["loopCount"]		= loopCount;
		baseData.Add("armys",buildServerArmy());		
		baseData.Add("buildings",buildServerDataBuild());		
		baseData.Add("playerDeathArmys",buildServerDataPlayerDeathArmy());		
		baseData.Add("drops",buildServerDataDroped());
	}
	
	/// <summary>
	/// Mirrors the army loop in LoadDataFromServer: enums are written as ints and pos.y under posZ.
	/// Only the four known buff keys are copied into the buffDict object, so any other key in an
	/// army's dictionary is left out of the JSON.
	/// </summary>
	JsonArray buildServerArmy()
	{
		JsonArray retArray	= new JsonArray();
		foreach (ArmyDataFormat per in this.armyDataList) {
			JsonObject perObj		= new JsonObject();
			perObj["id"] = per.id;
			perObj["hp"] = per.hp;
			perObj["posX"] = per.pos.x;
			perObj["posZ"] = per.pos.y;
			perObj["side"] = (int)per.side;
			perObj["effect"] = (int)per.effect;
			perObj["type"] = (int)per.type;
			perObj["appearNumber"] = per.appearNumber;
			perObj["playerSkillGuage"] = per.playerSkillGuage;

			JsonObject buffDct		= new JsonObject();
			if(per.buffDict.ContainsKey("atk"))
			{
				buffDct.Add("atk",builServerArmyBuff(per.buffDict["atk"]));
			}
			if(per.buffDict.ContainsKey("bra"))
			{
				buffDct.Add("bra",builServerArmyBuff(per.buffDict["bra"]));
			}
			if(per.buffDict.ContainsKey("def"))
			{
				buffDct.Add("def",builServerArmyBuff(per.buffDict["def"]));
			}
			if(per.buffDict.ContainsKey("speed"))
			{
				buffDct.Add("speed",builServerArmyBuff(per.buffDict["speed"]));
			}
			perObj["buffDict"] = buffDct;
			retArray.Add(perObj);
		}
		return  retArray;
	}
	
	/// <summary>
	/// Writes every float of the list in order, so a list longer than three is saved whole even
	/// though loading keeps only the first three, and an empty list gives an empty array.
	/// </summary>
	JsonArray builServerArmyBuff(List<float> aBuff)
	{
		int num							= aBuff.Count;
		JsonArray retArray				= new JsonArray();
		for (int i=0; i<num; i++) {
			retArray.Add(aBuff[i]);
		}
		return retArray;
	}
	
	JsonArray buildServerDataBuild()
	{
		
		JsonArray retArray	= new JsonArray();
		foreach (BuildingDataFormat per in this.buildingDataList) {
			JsonObject perObj		= new JsonObject();
			perObj["hp"] = per.hp;
			perObj["posX"] = per.pos.x;
			perObj["posZ"] = per.pos.y;
			perObj["side"] = (int)per.side;
			retArray.Add(perObj);
		}
		return  retArray;
	}
	
	/// <summary>
	/// appearNumber is always written, -1 included, so a reload restores the saved value instead of
	/// falling back to the default.
	/// </summary>
	JsonArray buildServerDataPlayerDeathArmy()
	{
		
		JsonArray retArray	= new JsonArray();
		foreach (PlayerDeathArmyDataFormat per in this.playerDeathArmyDataList) {
			JsonObject perObj		= new JsonObject();
			perObj["id"] = per.id;
			perObj["appearNumber"] = per.appearNumber;
			retArray.Add(perObj);
		}
		return  retArray;
	}
	
	/// <summary>
	/// Writes each drop as an object with id and picture, the inverse of the last loop in
	/// LoadDataFromServer.
	/// </summary>
	JsonArray buildServerDataDroped()
	{
		JsonArray retArray	= new JsonArray();
		foreach (BattleController.DropArmyData per in this.dropedArmysArray) {
			JsonObject perObj		= new JsonObject();
			perObj["id"] = per.dropArmyGid;
			perObj["picture"] = per.dropArmyPicture;
			retArray.Add(perObj);
		}
		return  retArray;
	}
    #endregion
}
