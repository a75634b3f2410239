// Test helper: the server stand-in on free loopback ports and the game's scene built by the player's
// own start code, with frames run until a condition holds. The engine's state is static, so tests run
// one at a time, each on a fresh scene and with the game's statics as a new process has them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Reflection;
using GameServer;
using SimpleJson;
using UnityEngine;
using UnityPlayer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public sealed class GameSession : IDisposable
    {
        public readonly Server Server = new Server();
        public readonly string Account;
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        public GameSession(string account, Action<JsonObject> setUp = null)
        {
            Account = account;
            Server.Start(0, 0);
            if (setUp != null)
                Server.Edit(account, setUp);
            Directory.CreateDirectory(dataDir);
            ResetGameStatics();
            Scene.Build("http://127.0.0.1:" + Server.GatePort + "/", account, dataDir);
        }

        static Dictionary<FieldInfo, object> initialStatics;

        /// The game's static fields as a new process has them: taken once, after every class
        /// constructor has run, and put back (collections refilled) before each scene.
        static void ResetGameStatics()
        {
            Type[] types = typeof(GameApplication).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters).ToArray();
            if (initialStatics == null)
            {
                foreach (Type t in types)
                    try { RuntimeHelpers.RunClassConstructor(t.TypeHandle); } catch (TypeInitializationException) { }
                initialStatics = types.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(f => !f.IsLiteral).ToDictionary(f => f, f => Copy(f.GetValue(null), null));
                return;
            }
            foreach (KeyValuePair<FieldInfo, object> field in initialStatics)
            {
                if (field.Key.IsInitOnly)
                    Copy(field.Value, field.Key.GetValue(null));
                else
                    field.Key.SetValue(null, Copy(field.Value, null));
            }
        }

        static object Copy(object value, object into)
        {
            IDictionary dictionary = value as IDictionary;
            IList list = value as IList;
            if ((dictionary == null && list == null) || value is Array)
                return value;
            object copy = into ?? Activator.CreateInstance(value.GetType());
            if (dictionary != null)
            {
                ((IDictionary)copy).Clear();
                foreach (DictionaryEntry e in dictionary)
                    ((IDictionary)copy).Add(e.Key, e.Value);
            }
            else
            {
                ((IList)copy).Clear();
                foreach (object e in list)
                    ((IList)copy).Add(e);
            }
            return copy;
        }

        public void Until(Func<bool> condition, string what, float seconds = 30)
        {
            Assert.True(Scene.RunUntil(condition, seconds), "timed out waiting for " + what + "\n" + Scene.Screen());
        }

        public bool Shows(string path)
        {
            try { Scene.Find(path); return true; }
            catch (ArgumentException) { return false; }
        }

        public void Click(string path)
        {
            Until(() => Shows(path), path);
            Scene.Click(path);
        }

        public string Text(string path)
        {
            Until(() => Shows(path), path);
            UILabel[] labels = Scene.Find(path).GetComponents<UILabel>();
            return labels.Length > 0 ? labels[0].text : null;
        }

        /// Signs in through the SDK stand-in; the gate's server list follows.
        public void SignIn()
        {
            Click("SdkLoginBtn");
            Until(() => Shows("StartBtn") && Scene.Find("StartBtn").GetComponent<UIButton>().isEnabled, "the start button");
        }

        /// Enters the game on the chosen server.
        public void Enter()
        {
            Click("StartBtn");
            Until(() => Player.instance() != null, "the player");
        }

        public void Login()
        {
            SignIn();
            Enter();
        }

        /// Logs in and waits for the city.
        public void EnterCity()
        {
            Login();
            Until(() => GameApplication.instance.CurrentCtrlId == ControllerId.CityHome, "the city");
        }

        /// A player's tap: the object shows, a moment passes (its view starts), then the click.
        public void Tap(string path)
        {
            Until(() => Shows(path), path);
            Scene.RunFor(0.3f);
            Click(path);
        }

        /// Logs in to the city and clicks a button of its second bar.
        public void OpenSecondBar(string button)
        {
            EnterCity();
            string path = "SecondBar/buttons/" + button;
            Until(() => Shows(path) && Scene.Find(path).GetComponents<UIButton>().Length > 0, "the second bar");
            Click(path);
        }

        /// Logs in to the city and opens the game menu with the main screen's menu button.
        public void OpenMenu()
        {
            EnterCity();
            Click("Container/MoreBtns/CaiDanButton");
        }

        public JsonObject State { get { return Server.State(Account); } }

        public void Dispose()
        {
            EngineHost.Reset();
            Server.Stop();
            try { Directory.Delete(dataDir, true); } catch (IOException) { }
        }
    }
}
