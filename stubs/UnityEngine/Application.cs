// Stand-in of the Unity engine's Application: persistentDataPath (the folder that the player or the tests set),
// level loading (the next frame destroys what is not DontDestroyOnLoad, loads a blank placeholder scene and sends
// OnLevelWasLoaded), Quit (OnApplicationQuit, then EngineHost.QuitRequested) and OpenURL (logged: no browser here).
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        // the build's scene list: the first is the start scene; "plain" = 2 is the scene that ends a battle
        // (BattleMain loads it, GameApplication.OnLevelWasLoaded leaves the fight on level 2)
        static readonly List<string> levels = new List<string> { "main", "battlefield", "plain" };
        static int level;

        public static string persistentDataPath { get { Directory.CreateDirectory(EngineHost.PersistentDataPath); return EngineHost.PersistentDataPath; } }
        public static int targetFrameRate { get; set; } = -1;

        public static int loadedLevel { get { return level; } }
        public static bool isLoadingLevel { get { return EngineHost.LoadingLevel; } }

        public static void LoadLevel(string name) { EngineHost.LoadLevel(name, null); }
        public static AsyncOperation LoadLevelAsync(string name)
        {
            AsyncOperation op = new AsyncOperation();
            EngineHost.LoadLevel(name, op);
            return op;
        }

        internal static void SetLoadedLevel(string name)
        {
            if (!levels.Contains(name)) levels.Add(name);
            level = levels.IndexOf(name);
        }
        internal static void ResetLevels() { level = 0; }

        public static void Quit() { EngineHost.ApplicationQuit(); }
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
    }
}
