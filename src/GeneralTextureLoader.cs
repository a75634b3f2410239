/*
 * Collects textures for several generals through GeneralTextureManager.getTexture, storing each
 * under a key made of type id, size and max-level suffix, and sets isDone once the count of
 * returned textures reaches the count requested.
 */
using UnityEngine;
using System.Collections.Generic;

public class GeneralTextureLoader
{
    public bool isDone=false;
    public Sprite sprite;
    public int spriteCount = 0; // the count of textures to load

    public Dictionary<string, Texture2D> sprites = new Dictionary<string, Texture2D>();
    public int loadedCount = 0;
    public string err = string.Empty;

    public GeneralTextureLoader(GeneralModel general, string size) { }
    public GeneralTextureLoader() { }

    private void OnLoaded(Sprite obj)
    {
        if (obj != null)
        {
            sprite = obj;
        }
        isDone = true;
    }
    public void Add(GeneralModel gen, string size)
    {
        // The total is raised before the request, so a callback that runs at once for an already
        // held texture is compared against the updated total.
        spriteCount++;
        GeneralTextureManager.getTexture(gen, size, (obj) =>
        {
            // A null texture returns without counting, so isDone stays false if any request yields
            // null.
            if (this == null || obj == null)
            {
                return;
            }

            if (obj!=null && sprites != null)
            {
                loadedCount++;
                // Example: typeId 7, size "s" and max level give "7_s_max"; a repeated request
                // overwrites that entry.
                var key = gen.typeId.ToString() + "_" + size + (gen.isMaxLevel() ? "_max" : string.Empty);

                if (sprites.ContainsKey(key))
                {
                    sprites[key] = obj;
                }
                else
                {
                    sprites.Add(key, obj);
                }

                if (loadedCount >= spriteCount)
                {
                    isDone = true;
                }
            }
        });
    }
}
