/*
 * Static helpers used across the game: request signing and form building, JSON and prefab loading,
 * timestamp and countdown text, texture-to-sprite conversion, NGUI child cleanup and
 * level-filtered logging. View creation goes through CreateObject(GameObject), which parents each
 * instance under GameApplication.instance and hands it to the current controller, so the
 * application object must exist before any view is built. Type-to-prefab lookup reads
 * Defines.PrefabPaths. Logging is gated by the shared, mutable LOG_LEVEL bitmask.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class Util{

	//调试    输出信息信息
	public const int LOG_LEVEL_INFO = 1;
	//调试	输出错误警告信息
	public const int LOG_LEVEL_WARNING = 4;
	//调试	只输出错误信息
	public const int LOG_LEVEL_ERROR = 8;
	/// <summary>
	/// Bits 1, 4 and 8 give 13 by default; setting it to LOG_LEVEL_ERROR (8) makes Log drop info
	/// and warnings.
	/// </summary>
	public static int LOG_LEVEL = LOG_LEVEL_INFO | LOG_LEVEL_WARNING | LOG_LEVEL_ERROR;

	/// <summary>
	/// 生成md5
	/// </summary>
	public static string getMd5(string strToEncrypt) {
		// Each of the 16 digest bytes becomes two lowercase hex digits (0x0a gives "a", padded to
		// "0a"), so the string is already 32 characters and the final PadLeft changes nothing.
		System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
		byte[] bytes = ue.GetBytes(strToEncrypt);

		// encrypt bytes
		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		byte[] hashBytes = md5.ComputeHash(bytes);

		// Convert the encrypted bytes back to a string (base 16)
		string hashString = "";

		for (int i = 0; i < hashBytes.Length; i++) {
			hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
		}

		return hashString.PadLeft(32, '0');
	}


	public static string GetSortValuesString(Dictionary<string, object> list, string sep_str = "|") {
		// Values are ordered by key with the default string comparer, so {b:2, a:1} gives "1|2"; a
		// null value becomes an empty field.
		SortedDictionary<string, object> sorted_list = new SortedDictionary<string, object>(list);

		string[] sep_list = new string[list.Count];
		int count = 0;
		foreach (KeyValuePair<string, object> item in sorted_list)
		{
			sep_list[count++] = string.Format("{0}", item.Value);
		}
		return string.Join(sep_str, sep_list);
	}

	/// <summary>
	/// MD5 of the sorted values plus the secret, e.g. {a:1, b:2} with "k" hashes "1|2|k"; an empty
	/// secret leaves a trailing "|".
	/// </summary>
	public static string sign(Dictionary<string, object> list, string secret_key = "") {
		string str = GetSortValuesString (list);
		return getMd5(string.Format("{0}|{1}", str, secret_key));
	}

	/// <summary>
	/// Fields are added in dictionary order; "sign" is added only for a non-empty secret_key and is
	/// computed by sign over the same entries.
	/// </summary>
	public static WWWForm DictToForm(Dictionary<string, object> list, string secret_key = "") {

		WWWForm form = new WWWForm();

		foreach (KeyValuePair<string, object> kvp in list) {
				form.AddField(kvp.Key, Convert.ToString(kvp.Value));
		}

		if (!string.IsNullOrEmpty (secret_key)) {
			form.AddField ("sign", sign (list));
		}
		return form;
	}



	/// <summary>
	/// 加载资源
	/// </summary>
	public static T loadJson<T> (string filename) {
		// Any failure, including a missing asset whose null TextAsset throws on .text, is logged
		// with the file name and returns default(T).
		try {
			TextAsset textAsset = Resources.Load (filename, typeof(TextAsset)) as TextAsset;
			return SimpleJson.SimpleJson.DeserializeObject<T> (textAsset.text);
		}
		catch(Exception e) {
			Debug.LogError ("loadJson exception:< " + filename + "> " + e.Message + "\n" + e.StackTrace);
			return default(T);
		}
	}
	

	/// <summary>PHP的time(),C#做一个相同的方法 Returns a timestamp as an integer.</summary>
	public static int now() {
		return (int)(System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1))).TotalSeconds;

	}
	/// <summary>DateTime To Timestamp </summary>
	public static int DateTimeToTimestamp(DateTime dt) {
		// dt is subtracted as given with no time-zone conversion, so a local DateTime is counted
		// against a local-time epoch.
		return (int)(dt.Subtract(new System.DateTime(1970, 1, 1))).TotalSeconds;
	}

	/// <summary>C# DateTime from seconds. </summary>
	public static System.DateTime TimestampToDateTime(int seconds) {
		return TimestampToDateTime((double)seconds);
	}

	/// <summary>C# DateTime from seconds. </summary>
	public static System.DateTime TimestampToDateTime(double seconds) {
		// The epoch has unspecified kind, which ToLocalTime treats as UTC, so the seconds are read
		// as UTC and returned as local time.
		return new System.DateTime(1970, 1, 1).AddSeconds(seconds).ToLocalTime();
	}

	public static int timeDiff(DateTime dt, DateTime df) {

		// Positive when df is later, e.g. 10:00:00 to 10:01:30 gives 90.
		return (int)(df - dt).TotalSeconds;		
	}

	/// <summary>
	/// 时间格式化，“11天11小时”
	/// </summary>
	public static string TimeSpanToStr(int seconds) {
		return TimeSpanToStr (new TimeSpan (0, 0, seconds));
	}

	/// <summary>
	/// Days and hours appear when non-zero, minutes only with no days, seconds only with neither
	/// days nor hours; minutes take 分钟 when they stand alone with zero seconds, else 分. Traces: 120
	/// gives "2分钟", 125 "2分5秒", 3661 "1小时1分", 90061 "1天1小时". Zero or negative spans give an empty
	/// string, since every test is &gt; 0.
	/// </summary>
	public static string TimeSpanToStr(TimeSpan ts) {
		
		StringBuilder stb = new StringBuilder ();

		if (ts.Days > 0) {
			stb.Append(ts.Days + "天");
		}
		if(ts.Hours > 0) {
			stb.Append(ts.Hours + "小时");
		}
		if(ts.Days == 0 && ts.Minutes > 0) {
			if (stb.Length == 0 && ts.Seconds == 0) {
				stb.Append (ts.Minutes + "分钟");
			}
			else {
				stb.Append (ts.Minutes + "分");
			}
		}
		if (ts.Days == 0 && ts.Hours == 0 && ts.Seconds > 0) {
			stb.Append (ts.Seconds + "秒");
		}
		return stb.ToString ();
	}

	public static string ClearTimeSpanToStr(int seconds)
	{
		return ClearTimeSpanToStr (new TimeSpan (0, 0, seconds));
	}

	public static string ClearTimeSpanToStr(TimeSpan ts)
	{
		// Layout "D天HH:MM:SS": the day slot is empty with no days and the rest are zero-padded,
		// e.g. 90061 gives "1天01:01:01" and 59 gives "00:00:59".
		string[] array = new string[4];
		int num = 0;
		if (ts.Days > 0)
		{
			array[num++] = ts.Days.ToString() + "天";
		}
		else
		{
			array[num++] = string.Empty;

		}
		if (ts.Hours >= 10)
		{
			array[num++] = ts.Hours.ToString() + ":";
		}
		else
		{
			array[num++] = "0" + ts.Hours.ToString() + ":";
		}
		if (ts.Minutes >= 10)
		{
			array[num++] = ts.Minutes.ToString() + ":";
		}
		else
		{
			array[num++] = "0" + ts.Minutes.ToString() + ":";
		}
		if (ts.Seconds >= 10)
		{
			array[num++] = ts.Seconds.ToString();
		}
		else
		{
			array[num++] = "0" + ts.Seconds.ToString()+string.Empty;
		}
		return string.Join(string.Empty, array);
	}

	/// <summary>
	/// 时间格式化，“11天11小时”
	/// </summary>
	public static string diffDate(DateTime dt) {

		// dt is compared with UtcNow, so it must be UTC; a dt already past yields an empty string.
		TimeSpan ts = dt - System.DateTime.UtcNow;


		return TimeSpanToStr (ts);
	}

	public static string diffDate2(System.DateTime dt) {
		string[] _time = new string[3];
		// Non-zero hours, minutes and seconds each get a trailing colon and zero parts are
		// skipped; days lead with 天 and a space, e.g. 1d 2h 0m 5s gives "1天 2:5:". With no days
		// the null slot joins as empty, leaving a leading space.
		TimeSpan ts = dt - System.DateTime.UtcNow;
		int index = 0;
		if(ts.Hours > 0) {
			_time[index]  = (ts.Hours + ":");
			index ++;
		}
		if(ts.Minutes > 0) {
			_time[index]  = (ts.Minutes + ":");
			index ++;
		}
		if(ts.Seconds > 0) {
			_time[index]  = (ts.Seconds + ":");
			index ++;
		}
		
		string[] strResult = new string[2];
		if(ts.Days > 0) {
			strResult[0]  = (ts.Days + "天");
		}
		strResult[1] = string.Join("", _time);

		return string.Join(" ", strResult);
	}


	/// <summary> 计算字符串长度 </summary>
	public static int GetLength(string str) {
		// Every byte the ASCII encoder writes as '?' (63) counts two; that covers non-ASCII
		// characters and a literal '?', so "ab中" gives 1+1+2 = 4.
		if (str.Length == 0)
			return 0;

		System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();
		int templen = 0;
		byte[] bit = ascii.GetBytes(str);
		for (int i = 0; i < bit.Length; i++) {
			if (bit[i] == 63) {
				templen += 2;
			}
			else {
				templen += 1;
			}
		}
		return templen;
	}

	public static void TimeConsume(System.Action action, string tag = "") {
		DateTime time = DateTime.Now;
		
		action ();
		
		DateTime lateTime = DateTime.Now;
		Debug.Log (string.Format("/*********************{0}*******************/", tag));
		Debug.Log ((lateTime - time).TotalMilliseconds + " ms");
		Debug.Log ("/****************************************/");
	}

	public static void resetOnBattle2dSprite(string lic, UI2DSprite sprite, string type, int w = 0, int h = 0, GameObject hideObject = null) {
		
		// lic is "url,flag", split into at most two parts; flag 1 means local. Without a comma
		// nothing loads, and a non-numeric flag makes Convert.ToInt32 throw.
		string[] array = lic.Split(new char[]
		                           {
			','
		}, 2);
		if (array.Length == 2)
		{
			string api_url = Convert.ToString(array[0]);
			bool isLocal = (Convert.ToInt32(array[1]) == 1 ? true : false);

			// On arrival the sprite takes the texture's pixel size, then w and h override it if
			// either is positive; because of the early return, hideObject is hidden only when both
			// sprite and texture exist.
			GeneralTextureManager.getTexture(api_url, type, isLocal, (tex) => {
				if (sprite == null || tex == null) {
					return;
				}
				
				
				Sprite sp = TextureToSprite(tex);
				
				if (sp != null && sprite != null) {
					sprite.sprite2D = sp;
					sprite.SetDimensions(sp.texture.width, sp.texture.height);
					sprite.MakePixelPerfect();
				}
				
				if (w > 0 || h > 0) {
					sprite.SetDimensions(w, h);
				}
				
				if (hideObject != null) {
					hideObject.SetActive(false);
				}
			});
		}
	}

	public static void resetOnBattle2dSprite(string lic, UITexture sprite, string type, int w = 0, int h = 0, GameObject hideObject = null) {
		
		string[] array = lic.Split(new char[]
		                           {
			','
		}, 2);
		if (array.Length == 2)
		{
			string api_url = Convert.ToString(array[0]);
			bool isLocal = (Convert.ToInt32(array[1]) == 1 ? true : false);
			
			// Unlike the UI2DSprite overload, hideObject is hidden even when no texture arrived.
			GeneralTextureManager.getTexture(api_url, type, isLocal, (tex) => {
				
				if (tex != null && sprite != null) {
					sprite.mainTexture = tex;
					sprite.SetDimensions(tex.width, tex.height);
					sprite.MakePixelPerfect();
				}

				if (sprite != null && (w > 0 || h > 0)) {
					sprite.SetDimensions(w, h);
				}

				if (hideObject != null) {
					hideObject.SetActive(false);
				}
			});
		}
	}

	public static void SetLayerRecursively(GameObject go, int layerNumber)
	{
		// The true argument includes the root and inactive descendants.
		foreach (Transform trans in go.GetComponentsInChildren<Transform>(true))
		{
			trans.gameObject.layer = layerNumber;
		}
	}

	public static Texture2D BytesToTexture(byte[] bytes) {
		
		// The 4×4 texture is replaced by LoadImage with the decoded size; null, empty bytes or a
		// thrown exception give null.
		Texture2D tex = new Texture2D(4, 4);
		if (bytes != null && bytes.Length > 0) {
			try {
				tex.LoadImage(bytes);
				Debug.Log ("Texture2D Created, width:" + tex.width + " height:" + tex.height);
			}
			catch(System.Exception) {
				return null;
			}
			return tex;
		}
		return null;
	}

	public static Sprite TextureToSprite(Texture2D tex) {
		// Whole-texture rect with the pivot at the bottom-left corner.
		Rect rect = new Rect(0 , 0, tex.width, tex.height);			
		Debug.Log ("Sprite rect:" + rect);
		Sprite sp = Sprite.Create(tex, rect, Vector2.zero);

		return sp;
	}

	public static Sprite BytesToSprite(byte[] bytes) {

		DateTime startTime = DateTime.UtcNow;

		Texture2D tex = BytesToTexture (bytes);
		
		DateTime endTime = DateTime.UtcNow;
		
		Debug.Log ("to Texture2D time:" + (endTime - startTime).Milliseconds);

		if (tex == null) {
			return null;
		}

		
		return TextureToSprite(tex);
	}

	public static Bounds calcIntersectBounds(Bounds a, Bounds b) {
		// Only x and y are intersected: larger mins, smaller maxes, e.g. a (0,0)-(4,4) and b
		// (2,1)-(6,3) give (2,1)-(4,3). The Vector2 values widen with z = 0.
		Bounds c = new Bounds ();

		Vector2 mina = Vector2.zero;
		Vector2 maxa = Vector2.zero;

		mina.x = Mathf.Max (a.min.x, b.min.x);
		mina.y = Mathf.Max (a.min.y, b.min.y);

		maxa.x = Mathf.Min (a.max.x, b.max.x);
		maxa.y = Mathf.Min (a.max.y, b.max.y);

		c.min = mina;
		c.max = maxa;

		return c;
	}

	public static char NumToChineseChar(char x) {
		string str1 = "零一二三四五六七八九";
		string str2 = "0123456789";
		
		// A non-digit makes IndexOf return -1 and the indexer throw.
		return str1 [str2.IndexOf (x)];
	}

	/// <summary> 数字转中文</summary>
	public static string NumToChinese(int num) {
		// For 0–99: a tens digit of 1 is just 十 and a zero units digit is dropped, so 10 gives
		// "十", 15 "十五", 23 "二十三", 0 an empty string.
		List<string> list = new List<string> ();
		
		if (num >= 10) {
			int x = num / 10;
			if (x > 1)
				list.Add (NumToChineseChar(x.ToString()[0]).ToString());
			// 十
			list.Add ("十");
		}
		int y = num % 10;
		if (y > 0) {
			list.Add (NumToChineseChar(y.ToString()[0]).ToString());
		}
		return string.Join ("", list.ToArray ());
	}

	public static void MakeUITextureSizeFixed(UI2DSprite tex, Vector2 max) {
		// MakePixelPerfect restores native size, then the side that would overflow max is pinned
		// and NGUI derives the other. Max 200×100 (2.0) with a 400×100 image (4.0) pins width 200,
		// giving 200×50; a 100×100 image pins height 100.
		tex.MakePixelPerfect ();

		int of_w = tex.width;
		int of_h = tex.height;
		float de_w = max.x / max.y; // width / height
		float tex_w = (float)of_w / (float)of_h;


		if (de_w >= tex_w) {
			tex.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
			tex.height = Mathf.FloorToInt(max.y);
		}
		else {
			tex.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
			tex.width = Mathf.FloorToInt(max.x);
			
		}
	}



	public static string DateStringFromNow(DateTime dt) {
		// Against local DateTime.Now with strict thresholds: over 60 days the short date, then
		// month, two-week and one-week labels, then floored days, hours or minutes, e.g. 3.5 days
		// gives "3天前". One minute or less, or a future dt, gives "刚刚".
		TimeSpan span = DateTime.Now - dt;
		if (span.TotalDays > 60) {
			return dt.ToShortDateString();
		} else if (span.TotalDays > 30){
			return "1个月前";
		} else if (span.TotalDays > 14){
			return "2周前";
		} else if (span.TotalDays > 7){
			return "1周前";
		} else if (span.TotalDays > 1){
			return string.Format ("{0}天前", (int)Math.Floor(span.TotalDays));
		} else if (span.TotalHours > 1){
			return string.Format ("{0}小时前", (int)Math.Floor(span.TotalHours));
		} else if (span.TotalMinutes > 1){
			return string.Format ("{0}分钟前", (int)Math.Floor(span.TotalMinutes));
		} else {
			return "刚刚";
		}
	}

	public static void Log(int log_level, string msg, params object[] list) {
		
		if ((LOG_LEVEL & log_level) == 0) return;
		
		if (list.Length > 0) {
			try {
				// On a bad format string the exception is logged and the unformatted msg is still
				// written.
				msg = string.Format(msg, list);
				
			} catch (System.Exception ex) {
				LogException(ex);
				
			}
		}
		
		// Only the three exact values print; a combined level such as 5 passes the filter but hits
		// default and prints nothing.
		switch (log_level) {
		case LOG_LEVEL_INFO:
			Debug.Log (msg);
			break;
			
		case LOG_LEVEL_WARNING:
			Debug.LogWarning(msg);
			break;
			
		case LOG_LEVEL_ERROR:
			Debug.LogError(msg);
			break;

		default:
			break;
		}
	}
	
	public static void Log(string msg, params object[] list) {
		Log (LOG_LEVEL_INFO, msg, list);
	}
	
	public static void LogWarning(string msg, params object[] list) {
		Log (LOG_LEVEL_WARNING, msg, list);
	}

	public static void LogError(string msg, params object[] list) {
		Log (LOG_LEVEL_ERROR, msg, list);
	}

	public static void LogException(System.Exception e) {
		Debug.LogException (e);
	}

	public static void LogRequestError(PomeloRequest req) {
		int code = -1;
		string err = string.Empty;
		if (req.response != null) {
			code = req.response.Code;
			err = req.response.getErr();
		}
		LogError ("[PomeloRequest] route:{0}\nmsg:{1}\ncode:{2}\nerr:{3}", req.route, req.msg, code, err);
	}


	// 提取Find方法 增加泛型&& 空值检测
	public static T Find<T>(this Transform tran, string path) where T : Component{
		
		// path is relative to tran; null when the child is missing, otherwise whatever
		// GetComponent<T> returns.
		Transform child = tran.FindChild (path);
		if (child != null) {
			return child.GetComponent<T>();
		} 
		
		return null;
	}

	public static int DestroyPartChilds(UnityEngine.Transform tran, List<UnityEngine.Transform> exc) {
		// 清空当前容器中的所有对象
		List<UnityEngine.GameObject> items = new List<UnityEngine.GameObject>();
		// Collecting first keeps destruction out of the Transform enumeration.
		foreach (Transform v in tran) {
			if (v != null && v.gameObject != null) {
				items.Add (v.gameObject);
			}
		}
		
		// A child survives if its GameObject matches any entry in exc; the returned count includes
		// kept children.
		items.ForEach (go => {
			bool isDel = true;
			exc.ForEach(ex => {
				if (ex.gameObject == go.gameObject) {
					isDel = false;
				}
			});
			if (isDel) {
				NGUITools.Destroy (go);
			}
		});
		
		return items.Count;
	}

	public static int DestroyTransformChilds(UnityEngine.Transform tran) {
		// 清空当前容器中的所有对象
		List<UnityEngine.GameObject> items = new List<UnityEngine.GameObject>();
		foreach (Transform v in tran) {
			if (v != null && v.gameObject != null) {
				items.Add (v.gameObject);
			}
		}
		
		items.ForEach (go => {
			NGUITools.Destroy (go);
		});

		return items.Count;
	}

	/// <summary>
	/// Destroies the list. 销毁列表中的东西
	/// </summary>
	public static void DestroyList(List<GameObject> list) {
		// 清空当前容器中的所有对象
		
		list.ForEach (v => {
			NGUITools.Destroy (v);
		});
	}

	/// <summary>
	/// 调用 android 原生方法
	/// </summary>
	/// <param name="method">Method.</param>
	public static void androidCall(System.Action<AndroidJavaObject> method)
	{
		// 直接取得目前的 Activiti
		using ( AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" ) )
		{
			// Both Java references are disposed when method returns, so method must not keep
			// objActivity.
			using ( AndroidJavaObject objActivity = cls_UnityPlayer.GetStatic<AndroidJavaObject>( "currentActivity" ) )
			{
				method(objActivity);
			}
		}
	}

	public static List<SimpleJson.JsonObject> JsonArrayToList(object obj) {

		List<SimpleJson.JsonObject> ret = new List<SimpleJson.JsonObject> ();

		// obj must be a List<object> or ForEach throws; elements that are not JsonObject are added
		// as null.
		List<object> list = obj as List<object>;

		list.ForEach (d => {
			ret.Add (d as SimpleJson.JsonObject);
		});
		
		return ret;
	}
	
	public static T CreateListView<T> () where T: View {

		return CreateView<T>(string.Empty);
	}
	
	public static T CreateView<T>(string path = "") where T: View {
		
		// An empty path uses the prefab registered for T; T is added if missing and the view is
		// shown without animation.
		GameObject obj = string.IsNullOrEmpty (path) ? CreateObject<T>() : CreateObject(Resources.Load<GameObject> (path));
		
		T t = NGUITools.AddMissingComponent<T>(obj);
		t.Show (View.AnimatorType.None, null, null, 0.2f, 0f);
		
		return t;
	}

	public static PopupView CreatePopupView(System.Type type) {
		string pathname = GetPrefabPath (type);
		GameObject obj = CreateObject(pathname);
		
		if (obj == null) {
			throw new System.NullReferenceException(type.ToString());
		}
		
		PopupView t = obj.GetComponent (type) as PopupView;
		if (t == null) {
			t = obj.AddComponent (type) as PopupView;
		}
		return t;
	}
	
	public static GameObject CreateObject<T>() where T: MonoBehaviour {
		
		// Throws ArgumentException when no path is registered and NullReferenceException when
		// nothing loads from it.
		string pathname = GetPrefabPath<T> ();
		
		if (string.IsNullOrEmpty(pathname)) {
			throw new System.ArgumentException(typeof(T).ToString());
		}
		
		GameObject item_prefab = Resources.Load<GameObject> (pathname);
		
		if (item_prefab == null) {
			throw new System.NullReferenceException(pathname);
		}
		
		GameObject obj = CreateObject (item_prefab);
		return obj;
	}

	public static GameObject LoadPrefab(string path) {
		GameObject item_prefab = Resources.Load<GameObject> (path);
		
		if (item_prefab == null) {
			throw new System.NullReferenceException(path);
		}
		return item_prefab;
	}

	public static GameObject CreateObject(string path) {
		return CreateObject(LoadPrefab (path));
	}

	public static GameObject CreateObject(GameObject prefab) {

		GameApplication app = GameApplication.instance;
		// GameApplication.instance and its CurrentController must already exist.
		GameObject obj = NGUITools.AddChild (app.gameObject, prefab);
		app.CurrentController.AttachObject (obj);

		return obj;
	}
	
	public static string GetPrefabPath<T>() where T: MonoBehaviour {
		return GetPrefabPath(typeof(T));
	}

	public static string GetPrefabPath(System.Type type) {
		string s = string.Empty;
		// TryGetValue sets s to null on a miss, so an unregistered type yields null, which callers
		// test with IsNullOrEmpty.
		Defines.PrefabPaths.TryGetValue(type, out s);
		return s;
	}

	/// <summary>
	/// Jsons the get int.
	/// </summary>
	/// <returns><c>true</c>, if get int was jsoned, <c>false</c> otherwise.</returns>
	/// <param name="data">Data.</param>
	/// <param name="key">Key.</param>
	/// <param name="value">Value.</param>
	public static bool JsonTryGetInt(SimpleJson.JsonObject data, string key, ref int value) {
		// value is untouched when key is absent; a non-numeric value throws rather than returning
		// false.
		if (data.ContainsKey(key)) {
			value = GetInt (data [key]);
			return true;
		}
		return false;
	}

	public static int GetInt(object val) {
		// Convert rounds to nearest even (2.5 gives 2, 3.5 gives 4) and maps null to 0.
		return Convert.ToInt32 (val);
	}

	public static float GetFloat(object p_val)
	{
		return Convert.ToSingle (p_val);
	}

	public static string GetString(object val) {
		return Convert.ToString (val);
	}

	public static double GetDouble(object val) {
		return Convert.ToDouble (val);
	}
	/// <summary>
	/// 显示/关闭（选中光圈）
	/// </summary>
	/// <param name="tran">父物体</param>
	/// <param name="isActive">是否启动标示</param>
	public static void SetLight(Transform tran,bool isActive)
	{
		if (tran == null) 
			return;
	
		var light_effect = tran.FindChild("light");//名字固定
		if (light_effect != null) {
			light_effect.gameObject.SetActive(isActive);
		}
	}


	/// <summary>
	/// 得到在其他摄像机里的坐标（最典型的场景是，得到3D空间里的坐标在UI摄像机里的坐标）
	/// </summary>
	/// <returns>The position in another camera.</returns>
	/// <param name="gameCamera">Game camera.</param>
	/// <param name="tran">Tran.</param>
	/// <param name="uiCamera">User interface camera.</param>
	public static Vector3 GetPositionInOtherCamera(Camera gameCamera,Transform tran,Camera uiCamera){
		// Viewport coordinates carry the point across cameras; z is zeroed to sit on the UI plane.
		Vector3 pos_viewPort = gameCamera.WorldToViewportPoint(tran.position);
		Vector3 pos = uiCamera.ViewportToWorldPoint(pos_viewPort);
		pos.z = 0;

		return pos;
	}

	public static string BuildQueryString(SimpleJson.JsonObject pms) 
	{
		string[] list = new string[pms.Keys.Count];
		int count = 0;

		foreach (KeyValuePair<string, object> p in pms)  {
			// Values are escaped, keys are not, e.g. {q:"a b"} gives "q=a%20b".
			list[count++] = string.Format("{0}={1}", p.Key, Uri.EscapeDataString(GetString(p.Value)));
		}

		return string.Join ("&", list);
	}
}
