// Stand-in of the Unity player: the start. It builds the scene root that the game's first scene
// holds ("GameApplication" with its components and a child UI camera), runs the engine stand-in's
// frames about 30 times a second, prints the screen and takes typed commands on standard input:
//   screen | click PATH | type PATH TEXT | drag PATH PATH | key Escape|Return | wait SECONDS | quit
// Animation clips are missing art: the methods that their clips' events call are sent at the
// events' times into a blank clip that plays when such a component starts on a placeholder object
// (or when its Animator's bool turns true).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using SimpleJson;
using UnityEngine;

namespace UnityPlayer
{
	public static class Scene
	{
		// component type -> its clip's events (named in the code's comments): seconds into the clip, the
		// method, its argument or null. The clip starts with the component; a "Type/param" clip starts
		// when the component's Animator bool param turns true. Clip time stands still at Animator speed 0.
		static readonly Dictionary<string, (float at, string method, object arg)[]> clipEvents = new Dictionary<string, (float, string, object)[]> {
			{ "WelcomeLogo", new[] { (1f, "PlayEnd", (object)null) } },
			{ "BattleStartPanel", new[] { (0.5f, "SetPause", (object)1), (1f, "StartBattle", null) } },
			{ "WuJiangOneAni", new[] { (1f, "OnAnimatorFinish", (object)null) } },
			{ "BuildingCompleteAnimController", new[] { (1f, "OnFinish", (object)null) } },
			{ "BattleMainCamera", new[] { (1f, "onCameraResetDone", (object)null) } },
			{ "GeneralAdvance/play", new[] { (1f, "OpenTankuang", (object)null) } },
			{ "BattleTranscript", new[] { (1f, "playFinish", (object)null) } },
		};
		// prefab path -> child path ("" = root) -> the scripts that the missing prefab carries there and
		// that the code relies on without asking for them (prefab-scripts.json)
		static JsonObject prefabScripts;
		// clips playing: the component, its events, the clip's time, the next event
		class Clip { public MonoBehaviour mb; public (float at, string method, object arg)[] events; public float time; public int next; }
		static readonly List<Clip> pendingClips = new List<Clip>();
		// components whose clip starts on an Animator bool: the component, the param, whether it was true
		static readonly List<(MonoBehaviour mb, string param, bool[] was)> watchedAnimators = new List<(MonoBehaviour, string, bool[])>();
		static bool hooked;

		public static GameObject Build(string gateUrl, string account, string dataDir)
		{
			EngineHost.Reset();
			pendingClips.Clear();
			watchedAnimators.Clear();
			if (!hooked)
			{
				hooked = true;
				EngineHost.ComponentStarting += OnComponentStarting;
				prefabScripts = (JsonObject)SimpleJson.SimpleJson.DeserializeObject(System.IO.File.ReadAllText(
					System.IO.Path.Combine(AppContext.BaseDirectory, "prefab-scripts.json")));
				EngineHost.PrefabLoaded += AddPrefabScripts;
			}
			EngineHost.PersistentDataPath = dataDir;
			SdkActivity.account = account;
			GameApplication.GateUrl = gateUrl;
			Defines.HTTP_GATE_URL_BACKUP = gateUrl;

			GameObject root = new GameObject("GameApplication");
			root.SetActive(false);
			root.AddComponent<UIRoot>();
			root.AddComponent<UIPanel>();
			root.AddComponent<NetworkManager>();
			root.AddComponent<SdkApadter>();
			root.AddComponent<UnlockChecker>().enabled = false;
			root.AddComponent<NetworkResourceLoader>();
			GameApplication app = root.AddComponent<GameApplication>();
			GameObject cam = new GameObject("Camera");
			cam.transform.parent = root.transform;
			// an NGUI camera: orthographic, one unit high each way
			Camera uiCam = cam.AddComponent<Camera>();
			uiCam.orthographic = true;
			uiCam.orthographicSize = 1f;
			app.uiCamera = cam.AddComponent<UICamera>();
			app.sdkApadter = root.GetComponent<SdkApadter>();
			// the SDK's messages go to their own object: SdkApadter has methods of the same names
			GameObject receiver = new GameObject("UnityMessageReceiver");
			receiver.transform.parent = root.transform;
			receiver.AddComponent<UnityMessageReceiver>();
			// SoundManager finds the scene's SoundHelper, with its music and effect sources
			GameObject sound = new GameObject("SoundHelper");
			sound.transform.parent = root.transform;
			sound.AddComponent<AudioSource>();
			sound.AddComponent<AudioSource>();
			sound.AddComponent<SoundHelper>();
			root.SetActive(true);
			return root;
		}

		static void AddPrefabScripts(string path, GameObject prefab)
		{
			object children;
			if (!prefabScripts.TryGetValue(path, out children))
				return;
			foreach (KeyValuePair<string, object> child in (JsonObject)children)
			{
				GameObject go = child.Key == "" ? prefab : prefab.transform.Find(child.Key).gameObject;
				foreach (object script in (JsonArray)child.Value)
				{
					// a script is its type name, or {"script": name, "fields": {...}, "enabled": ...} with the values its inspector held
					JsonObject spec = script as JsonObject;
					string name = spec == null ? (string)script : (string)spec["script"];
					// "inactive": the object is saved inactive in the prefab (a tab page shown later)
					if (name == "inactive") { go.SetActive(false); continue; }
					// "only": the object carries just the scripts listed (a drop slot that is no item)
					if (name == "only") { EngineHost.Complete(go); continue; }
					// the game's scripts, the engine's components (a collider), or NGUI's (a button the code finds with GetComponentsInChildren)
					Component c = go.AddComponent(typeof(GameApplication).Assembly.GetType(name) ?? typeof(GameObject).Assembly.GetType("UnityEngine." + name)
						?? typeof(UIButton).Assembly.GetType(name, true));
					if (spec != null && spec.ContainsKey("fields")) SetFields(c, (JsonObject)spec["fields"]);
					// "enabled": false, a script the prefab holds switched off until the code turns it on
					if (spec != null && spec.ContainsKey("enabled")) ((Behaviour)c).enabled = Convert.ToBoolean(spec["enabled"]);
				}
			}
		}

		// inspector values: an object fills the field's own value, [x, y] is a Vector2 and [x, y, z] a Vector3, a list of strings
		// is a List<string> (a popup's items), a number or string is converted
		static void SetFields(object target, JsonObject fields)
		{
			foreach (KeyValuePair<string, object> kv in fields)
			{
				System.Reflection.FieldInfo f = target.GetType().GetField(kv.Key);
				if (kv.Value is JsonObject) SetFields(f.GetValue(target), (JsonObject)kv.Value);
				else if (kv.Value is JsonArray && f.FieldType == typeof(List<string>))
					f.SetValue(target, ((JsonArray)kv.Value).Select(Convert.ToString).ToList());
				else if (kv.Value is JsonArray)
				{
					float[] v = ((JsonArray)kv.Value).Select(Convert.ToSingle).ToArray();
					f.SetValue(target, v.Length == 3 ? (object)new Vector3(v[0], v[1], v[2]) : new Vector2(v[0], v[1]));
				}
				else f.SetValue(target, Convert.ChangeType(kv.Value, f.FieldType));
			}
		}

		static void OnComponentStarting(MonoBehaviour mb)
		{
			if (!EngineHost.IsPlaceholder(mb.gameObject))
				return;
			string type = mb.GetType().Name;
			if (clipEvents.ContainsKey(type))
				pendingClips.Add(new Clip { mb = mb, events = clipEvents[type] });
			foreach (string key in clipEvents.Keys.Where(k => k.StartsWith(type + "/")))
				watchedAnimators.Add((mb, key.Substring(type.Length + 1), new bool[1]));
		}

		public static void Frame()
		{
			watchedAnimators.RemoveAll(w => w.mb == null);
			foreach (var w in watchedAnimators)
			{
				Animator animator = w.mb.GetComponents<Animator>().FirstOrDefault();
				bool on = animator != null && animator.GetBool(w.param);
				if (on && !w.was[0])
					pendingClips.Add(new Clip { mb = w.mb, events = clipEvents[w.mb.GetType().Name + "/" + w.param] });
				w.was[0] = on;
			}
			foreach (Clip clip in pendingClips.ToList())
			{
				if (clip.mb == null) { pendingClips.Remove(clip); continue; }
				Animator animator = clip.mb.GetComponents<Animator>().FirstOrDefault();
				clip.time += Time.deltaTime * (animator != null ? animator.speed : 1f);
				while (clip.mb != null && clip.next < clip.events.Length && clip.events[clip.next].at <= clip.time)
				{
					var e = clip.events[clip.next++];
					clip.mb.SendMessage(e.method, e.arg, SendMessageOptions.DontRequireReceiver);
				}
				if (clip.next >= clip.events.Length) pendingClips.Remove(clip);
			}
			EngineHost.RunFrame();
		}

		public static void RunFor(float seconds)
		{
			int frames = Mathf.CeilToInt(seconds / EngineHost.FrameTime);
			for (int i = 0; i < frames; i++)
				Frame();
		}

		/// Runs frames until the condition holds or the seconds of game time pass; real time is
		/// given too, for answers from the server.
		public static bool RunUntil(Func<bool> condition, float seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			float gameEnd = Time.time + seconds;
			while (!condition())
			{
				if (DateTime.Now > end && Time.time > gameEnd)
					return false;
				Frame();
				Thread.Sleep(2);
			}
			return true;
		}

		static string PathOf(Transform t)
		{
			return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
		}

		static IEnumerable<GameObject> Active()
		{
			return EngineHost.AllObjects().Where(go => go != null && go.activeInHierarchy);
		}

		// GetComponents never grows a placeholder object, as GetComponent does
		static T Get<T>(GameObject go) where T : Component
		{
			T[] found = go.GetComponents<T>();
			return found.Length > 0 ? found[0] : null;
		}

		static bool Clickable(GameObject go)
		{
			UIButton button = Get<UIButton>(go);
			if (button != null)
				return button.isEnabled;
			if (Get<UIEventListener>(go) != null || Get<UIToggle>(go) != null || Get<Collider>(go) != null)
				return true;
			return go.GetComponents<MonoBehaviour>().Any(mb => mb.GetType().GetMethod("OnClick",
				System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) != null);
		}

		/// The active widgets as "path: text", with " [click]" on what can be clicked.
		public static string Screen()
		{
			StringBuilder sb = new StringBuilder();
			foreach (GameObject go in Active().OrderBy(g => PathOf(g.transform), StringComparer.Ordinal))
			{
				List<string> parts = new List<string>();
				UILabel label = Get<UILabel>(go);
				if (label != null && label.enabled && !string.IsNullOrEmpty(label.text)) parts.Add(label.text.Replace("\n", "\\n"));
				UIInput input = Get<UIInput>(go);
				if (input != null) parts.Add("input \"" + input.value + "\"");
				UIToggle toggle = Get<UIToggle>(go);
				if (toggle != null) parts.Add("toggle " + (toggle.value ? "on" : "off"));
				ToggleButton switcher = Get<ToggleButton>(go);
				if (switcher != null) parts.Add("toggle " + (switcher.value ? "on" : "off"));
				UIProgressBar bar = Get<UIProgressBar>(go);
				if (bar != null) parts.Add("progress " + bar.value.ToString("0.00"));
				UISprite sprite = Get<UISprite>(go);
				if (sprite != null && sprite.enabled && !string.IsNullOrEmpty(sprite.spriteName)) parts.Add("sprite " + sprite.spriteName);
				UI2DSprite sprite2D = Get<UI2DSprite>(go);
				if (sprite2D != null && sprite2D.enabled && sprite2D.sprite2D != null) parts.Add("sprite " + sprite2D.sprite2D.name);
				bool click = Clickable(go);
				if (parts.Count == 0 && !click)
					continue;
				sb.Append(PathOf(go.transform)).Append(": ").Append(string.Join(" | ", parts.ToArray()));
				if (click) sb.Append(" [click]");
				sb.Append('\n');
			}
			return sb.ToString();
		}

		/// The active object at a full path, or the one whose path ends with "/PATH".
		public static GameObject Find(string path)
		{
			// PATH#n: the n-th (from 1) of several objects at PATH, in the screen's order
			int hash = path.LastIndexOf('#'), nth;
			if (hash > 0 && int.TryParse(path.Substring(hash + 1), out nth))
			{
				string at = path.Substring(0, hash);
				List<GameObject> all = Active().Where(go => { string p = PathOf(go.transform); return p == at || p.EndsWith("/" + at, StringComparison.Ordinal); })
					.OrderBy(g => PathOf(g.transform), StringComparer.Ordinal).ToList();
				if (nth < 1 || nth > all.Count) throw new ArgumentException("no active object at " + path);
				return all[nth - 1];
			}
			List<GameObject> found = Active().Where(go => {
				string p = PathOf(go.transform);
				return p == path || p.EndsWith("/" + path, StringComparison.Ordinal);
			}).ToList();
			GameObject exact = found.FirstOrDefault(go => PathOf(go.transform) == path);
			if (exact != null)
				return exact;
			if (found.Count != 1)
				throw new ArgumentException((found.Count == 0 ? "no active object at " : "more than one object at ") + path);
			return found[0];
		}

		public static void Click(string path)
		{
			UICamera.Click(Find(path));
		}

		/// Presses the first mouse button at one screen point, moves over a few frames and lets go at another.
		public static void Drag(Vector3 a, Vector3 b)
		{
			for (int i = 0; i <= 5; i++)
			{
				EngineHost.Pointer(Vector3.Lerp(a, b, i / 5f), true);
				Frame();
			}
			EngineHost.Pointer(b, false);
			Frame();
		}

		/// Drags an NGUI drag-and-drop item onto another object, or else presses the pointer on one object and lets
		/// go on the other.
		public static void Drag(GameObject from, GameObject to)
		{
			if (Get<UIDragDropItem>(from) != null)
				UICamera.DragDrop(from, to);
			else
				Drag(OnScreen(from), OnScreen(to));
			Frame();
		}

		/// Where the camera that draws an object shows it.
		public static Vector3 OnScreen(GameObject go)
		{
			Camera cam = Camera.allCameras.Reverse().First(c => (c.cullingMask & (1 << go.layer)) != 0);
			return cam.WorldToScreenPoint(go.transform.position);
		}

		public static void Type(string path, string text)
		{
			UIInput input = Get<UIInput>(Find(path));
			if (input == null)
				throw new ArgumentException("no input at " + path);
			input.value = text;
		}
	}

	public static class Program
	{
		public static int Main(string[] args)
		{
			string gate = "http://127.0.0.1:8106/", account = "player", data = "player-data";
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
				case "--gate": gate = args[i + 1]; break;
				case "--account": account = args[i + 1]; break;
				case "--data": data = args[i + 1]; break;
				}
			}
			System.IO.Directory.CreateDirectory(data);
			Scene.Build(gate, account, System.IO.Path.GetFullPath(data));

			ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
			bool inputClosed = false;
			Thread reader = new Thread(() => {
				string line;
				while ((line = Console.ReadLine()) != null)
					commands.Enqueue(line);
				inputClosed = true;
			});
			reader.IsBackground = true;
			reader.Start();

			DateTime waitUntil = DateTime.MinValue;
			while (true)
			{
				DateTime frameStart = DateTime.Now;
				string command;
				while (frameStart >= waitUntil && commands.TryDequeue(out command))
				{
					string[] words = command.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
					if (words.Length == 0)
						continue;
					try
					{
						switch (words[0])
						{
						case "screen": Console.Write(Scene.Screen()); break;
						case "click": Scene.Click(string.Join(" ", words.Skip(1).ToArray())); break;
						case "type": Scene.Type(words[1], words.Length > 2 ? words[2] : string.Empty); break;
						case "drag": Scene.Drag(Scene.Find(words[1]), Scene.Find(words[2])); break;
						case "key": EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true)); break;
						case "wait": waitUntil = DateTime.Now.AddSeconds(double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); break;
						case "quit": return 0;
						default: Console.WriteLine("commands: screen | click PATH | type PATH TEXT | drag PATH PATH | key Escape|Return | wait SECONDS | quit"); break;
						}
					}
					catch (Exception e)
					{
						Console.WriteLine("error: " + e.Message);
					}
					Console.Out.Flush();
				}
				if (EngineHost.QuitRequested || (inputClosed && commands.IsEmpty && DateTime.Now >= waitUntil))
					return 0;
				Scene.Frame();
				int rest = (int)(EngineHost.FrameTime * 1000 - (DateTime.Now - frameStart).TotalMilliseconds);
				if (rest > 0)
					Thread.Sleep(rest);
			}
		}
	}
}
