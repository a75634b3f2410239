/*
 * Loads per-level user configuration from the UserLevel JSON array and turns one entry into an
 * object holding the level's experience threshold, map id, build spaces and building list. The
 * array is read on first access to cfg and kept in a static field shared by all instances.
 * Building ids are kept both as an ordered list and as a count per type.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJson;

namespace Lanvario
{
    public class LevelBuilds
    {
        private static JsonArray _cfg;

        public static JsonArray cfg
        {
            get
            {
                if (_cfg == null)
                {
                    // When loading fails the exception is thrown and _cfg stays null, so the next
                    // access tries to load again.
                    _cfg = Util.loadJson<JsonArray>("UserLevel");
                    if (_cfg == null)
                    {
                        throw new System.Exception("UserLevel.json not found");
                    }
                }

                return _cfg;
            }
        }

        public static JsonObject getLevelCfg(int level)
        {
            // Levels are 1-based: level 1 reads index 0, and a level below 1 or above the array
            // length throws from the list indexer.
            return (JsonObject)((List<object>)cfg)[level - 1];
        }

        public static LevelBuilds instance(int level)
        {
            return new LevelBuilds(level);
        }

        private int _level = 1;
        public int level
        {

            get
            {
                return _level;
            }
            set
            {
                _level = value;
            }
        }


        public readonly int levelUpExp; //  user's exp to level up
        public readonly int mapId;

        public List<BuildTypes> buildings = new List<BuildTypes>(); // current buildingList
        public Dictionary<BuildTypes, int> buildLimits = new Dictionary<BuildTypes, int>(); // limit of each building

        List<SpacePosition> _spaces = new List<SpacePosition>();

       


        public List<SpacePosition> spaces
        {
            get
            {
                return _spaces;
            }
        }
        public int getBuildLimit(BuildTypes type)
        {
            var ret = 0;
            // Counts occurrences in buildings, so it equals buildLimits[type] but returns 0 for a
            // type that never appears.
            foreach (var b in buildings)
            {
                if (b == type)
                {
                    ret++;
                }
            }
            return ret;
        }

        public LevelBuilds(int level)
        {
            this.level = level;
            var levelCfg = getLevelCfg(level);
            // Reached only when the entry itself is JSON null; an index outside the array already
            // throws in getLevelCfg.
            if (levelCfg == null)
            {
                throw new System.Exception("[LevelBuild] level " + level + " not found");
            }


            // init space
            JsonArray spaces = (JsonArray)levelCfg["space"];
            if (spaces.Count > 0)
            {
                foreach (JsonObject space in spaces)
                {
                    _spaces.Add(new SpacePosition(space));
                }
            }


            levelUpExp = Convert.ToInt32((object)levelCfg["nEXp"]);



            mapId = Convert.ToInt32((object)levelCfg["mapId"]);

            // init buildings
            JsonArray builds = (JsonArray)levelCfg["Buildings"];

            BuildTypes id;
            // Each element must be a string, since foreach casts it; e.g. ["3","3","5"] gives
            // buildings 3, 3, 5 and buildLimits mapping 3 to 2 and 5 to 1.
            foreach (string strId in builds)
            {   
                id = (BuildTypes)Convert.ToInt32(strId);
                buildings.Add(id); // buildingList, each element responses to building<id>
                
                // init buildLimits
                if (!buildLimits.ContainsKey(id))
                {
                    buildLimits.Add(id, 1);
                }
                else
                {
                    buildLimits[id]++;
                }
            }

        }
    }

    public class SpacePosition
    {
        public readonly int id;
        public readonly int x;
        public readonly int y;




        /// <summary>
        /// Reads the integer id and x and y coordinates from one entry of a level's space array.
        /// </summary>
        public SpacePosition(JsonObject space)
        {
            id = Convert.ToInt32((object)space["id"]);
            x = Convert.ToInt32((object)space["x"]);
            y = Convert.ToInt32((object)space["y"]);
        }
    }
}
