// Stand-in of the Unity engine's Resources and TextAsset. A TextAsset is read from EngineHost.ResourcesRoot/<path>
// .json, .txt or .bytes (null when absent); the engine assets (textures, sprites, audio, materials) are missing, so
// any other asset is a blank placeholder instance and a prefab is a blank placeholder prefab (a GameObject outside the
// scene that grows on demand once instantiated). Assets are cached per path as Unity does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        internal TextAsset(string name, byte[] bytes) { m_Name = name; m_Bytes = bytes; }
        public byte[] bytes { get { return m_Bytes; } }
        public string text
        {
            get
            {
                int bom = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, bom, m_Bytes.Length - bom);
            }
        }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, null); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance;
            if (type == null || type.IsAssignableFrom(typeof(TextAsset)))
            {
                TextAsset text = LoadText(path);
                if (text != null || type == typeof(TextAsset)) return text;
                if (type == null || type == typeof(Object)) type = GuessType(path);
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = (GameObject)Load(path, typeof(GameObject));
                return prefab.GetComponent(type);
            }
            if (type == typeof(Texture)) type = typeof(Texture2D);
            if (type.IsAbstract) return null;
            string key = type.FullName + ":" + path;
            Object asset;
            if (cache.TryGetValue(key, out asset)) return asset;
            string name = Path.GetFileName(path);
            asset = type == typeof(GameObject) ? EngineHost.NewPlaceholder(name) : (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            cache[key] = asset;
            if (type == typeof(GameObject)) EngineHost.OnPrefabLoaded(path, (GameObject)asset);
            return asset;
        }

        // the project's missing assets: sounds live under audio/, pictures under a texture folder, all else is a prefab
        static Type GuessType(string path)
        {
            string p = path.ToLowerInvariant();
            if (p.StartsWith("audio/") || p.StartsWith("sound")) return typeof(AudioClip);
            if (p.Contains("texture")) return typeof(Texture2D);
            return typeof(GameObject);
        }

        static TextAsset LoadText(string path)
        {
            foreach (string ext in new[] { ".json", ".txt", ".bytes" })
            {
                string file = Path.Combine(EngineHost.ResourcesRoot, path + ext);
                if (File.Exists(file)) return new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
            }
            return null;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            ResourceRequest req = new ResourceRequest();
            req.m_Asset = Load(path, typeof(T));
            EngineHost.NextFrame(() => req.m_Done = true);
            return req;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            // a sprite sheet is missing with its art, but not its slicing: the names of its sprites, one a line, in <path>.txt
            TextAsset slices = typeof(T) == typeof(Sprite) ? LoadText(path) : null;
            if (slices != null)
                return slices.text.Split('\n').Select(n => n.Trim()).Where(n => n.Length > 0).Select(n => Load<T>(path + "/" + n)).ToArray();
            T asset = Load<T>(path);
            return asset != null ? new[] { asset } : new T[0];
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_Done = true }; }
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (string key in cache.Where(kv => ReferenceEquals(kv.Value, assetToUnload)).Select(kv => kv.Key).ToList()) cache.Remove(key);
        }

        internal static void ClearCache() { cache.Clear(); }
    }
}
