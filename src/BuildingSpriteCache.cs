/*
 * Provides a static sprite lookup across registered sprite sheets. AddTextureCache records sheet
 * paths, and LoadSprite searches them in registration order with Resources.LoadAll, caching every
 * sprite it meets by name. Building sprite names come from type and level through GetAllPath, and
 * ReleaseTextureCache drops all cached state, including the registered paths.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildingSpriteCache  {
    private static List<string> buildingTextures = new List<string>();
    private static Dictionary<string, Sprite> mSprites = new Dictionary<string, Sprite>();
    private static Dictionary<string, Sprite[]> mTextures = new Dictionary<string, Sprite[]>();

    public static void AddTextureCache(string texturePath) {
        // Duplicate paths are ignored, so each sheet is searched at most once per lookup.
        if (!buildingTextures.Contains(texturePath)) {
            buildingTextures.Add(texturePath);
        }
    }

    public static void ReleaseTextureCache() {
        buildingTextures.Clear();
        mTextures.Clear();
        mSprites.Clear();
    }

    public static Sprite LoadSprite(int buildingType,int buildingLevel){
        return LoadSprite(GetAllPath(buildingType,buildingLevel));
    }
    
    public static string GetAllPath(int buildingType,int buildingLevel){
        // Example: type 3 at level 2 gives building_3_lv2.png.
        return "building_" + buildingType + "_lv" + buildingLevel + ".png";
    }

    public static Sprite LoadSprite(string spriteName) {
        Sprite sprite = null;
        if (mSprites.ContainsKey(spriteName))
        {
            sprite = mSprites[spriteName];
        }
        if (sprite == null)
        {
            // On a cache miss, registered sheets are loaded in turn until one holds the name, and
            // sprites from every sheet loaded along the way are cached. A name found in no sheet
            // returns null, and each later lookup for it reloads all the sheets.
            foreach (string path in buildingTextures)
            {
                Sprite[] spriteArray = Resources.LoadAll<Sprite>(path);
                bool isFind = false;
                foreach (Sprite sp in spriteArray)
                {
                    if (sp.name.Equals(spriteName))
                    {
                        sprite = sp;
                        isFind = true;
                    }
                    // The first sheet to provide a name wins, and later sprites with that name are
                    // not stored.
                    if (!mSprites.ContainsKey(sp.name))
                    {
                        mSprites.Add(sp.name, sp);
                    }
                }
                if (!mTextures.ContainsKey(path))
                {
                    mTextures.Add(path, spriteArray);
                }
                if (isFind)
                {
                    break;
                }
            }
        }
        return sprite;
    }
}
