// Stand-in for Unity's Input, Application, Debug, PlayerPrefs, Resources, scene list and inspector
// attributes. Input is set by the host each frame; PlayerPrefs live in a file under
// Application.persistentDataPath, which the setting PERSISTENT_DATA_PATH points at.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum KeyCode { None, Space, Escape, Return, KeypadEnter, B, Mouse0 }

	public static class Input
	{
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), lastKeys = new HashSet<KeyCode>();
		static readonly bool[] mouse = new bool[3], lastMouse = new bool[3];
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		public static Vector3 mousePosition;

		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !lastKeys.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !keys.Contains(key) && lastKeys.Contains(key); }
		public static bool GetMouseButton(int button) { return mouse[button]; }
		public static bool GetMouseButtonDown(int button) { return mouse[button] && !lastMouse[button]; }
		public static bool GetMouseButtonUp(int button) { return !mouse[button] && lastMouse[button]; }
		public static float GetAxis(string name) { float v; return axes.TryGetValue(name, out v) ? v : 0f; }

		// Stand-in only: the host sets the state that the next frame sees.
		public static void SetKey(KeyCode key, bool down) { if (down) keys.Add(key); else keys.Remove(key); }
		public static void SetMouseButton(int button, bool down) { mouse[button] = down; }
		public static void SetAxis(string name, float value) { axes[name] = value; }
		internal static void EndFrame()
		{
			lastKeys.Clear(); lastKeys.UnionWith(keys);
			Array.Copy(mouse, lastMouse, 3);
		}
		internal static void Reset()
		{
			keys.Clear(); lastKeys.Clear(); axes.Clear();
			Array.Clear(mouse, 0, 3); Array.Clear(lastMouse, 0, 3);
			mousePosition = Vector3.zero;
		}
	}

	public enum ThreadPriority { Low, BelowNormal, Normal, High }
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		static LogCallback registered;
		public static void RegisterLogCallback(LogCallback handler) { registered = handler; }
		internal static void Log(string text, string stack, LogType type)
		{
			if (registered != null) registered(text, stack, type);
			if (logMessageReceived != null) logMessageReceived(text, stack, type);
		}

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "hexgame");
				Directory.CreateDirectory(path);
				return path;
			}
		}
		/// <summary>
		/// Here this is the folder above the program's base directory; in Unity a player's dataPath
		/// is its data folder, and the editor's is the project's Assets folder.
		/// </summary>
		public static string dataPath { get { return Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/', '\\')); } }
		public static ThreadPriority backgroundLoadingPriority = ThreadPriority.Normal;
		/// <summary>
		/// Fixed at true here; Unity gives false in the editor outside Play mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }

		public static void LoadLevel(int index) { Engine.RequestLoad(index); }
		public static void LoadLevel(string name) { Engine.RequestLoad(SceneList.IndexOf(name)); }
		public static AsyncOperation LoadLevelAsync(string name) { return Engine.RequestLoadAsync(SceneList.IndexOf(name)); }
		public static void Quit() { Engine.Quit(); }
	}

	public static class Debug
	{
		public static TextWriter output = Console.Out;
		static void Write(string text, LogType type)
		{
			output.WriteLine(text);
			Application.Log(text, "", type);
		}
		public static void Log(object message) { Write(message == null ? "Null" : message.ToString(), LogType.Log); }
		/// <summary>
		/// The context object is dropped here; Unity uses it to highlight that object in the editor
		/// when the message is selected.
		/// </summary>
		public static void Log(object message, Object context) { Log(message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Write(message == null ? "Null" : message.ToString(), LogType.Warning); }
		public static void LogError(object message) { Write(message == null ? "Null" : message.ToString(), LogType.Error); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception e) { output.WriteLine(e); Application.Log(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception); }
		/// <summary>
		/// Both draw nothing here; in Unity they draw a line in the editor's Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }
		static Dictionary<string, string> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, string>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath).Where(l => l.Contains('\t')))
						values[line.Substring(0, line.IndexOf('\t'))] = line.Substring(line.IndexOf('\t') + 1);
				return values;
			}
		}
		// Stand-in only: read the file afresh, as a new run would.
		public static void Reload() { values = null; }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		/// <summary>
		/// Values are kept as text, so a key saved by SetString or SetFloat is parsed here and
		/// throws unless it reads as an integer; Unity keeps each key's type and returns the
		/// default instead.
		/// </summary>
		public static int GetInt(string key, int defaultValue) { string v; return Values.TryGetValue(key, out v) ? int.Parse(v) : defaultValue; }
		public static void SetInt(string key, int value) { Values[key] = value.ToString(CultureInfo.InvariantCulture); }
		public static float GetFloat(string key, float defaultValue) { string v; return Values.TryGetValue(key, out v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
		public static void SetFloat(string key, float value) { Values[key] = value.ToString("R", CultureInfo.InvariantCulture); }
		public static string GetString(string key, string defaultValue) { string v; return Values.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void DeleteAll() { Values.Clear(); }
		public static void Save() { File.WriteAllLines(FilePath, Values.Select(p => p.Key + "\t" + p.Value)); }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		// Stand-in only: the game's start registers what its Resources folder holds. A GameObject
		// registered here lives outside the scenes, like a prefab.
		public static void Register(string path, Object asset)
		{
			if (asset is GameObject go) Prefab.Make(go);
			assets[path] = asset;
		}
		public static Object Load(string path) { Object o; return assets.TryGetValue(path, out o) ? o : null; }
		public static T Load<T>(string path) where T : Object { return Load(path) as T; }
		public static Object Load(string path, Type type) { Object o = Load(path); return type.IsInstanceOfType(o) ? o : null; }
	}

	// Stand-in only: marks a GameObject as a prefab asset: outside any scene, never updated, never
	// found, kept across scene loads; Instantiate makes live copies of it.
	public static class Prefab
	{
		public static GameObject Make(GameObject go)
		{
			go.isAsset = true;
			return go;
		}
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	/// <summary>
	/// Header, Tooltip and Range drop their arguments here; Unity's versions keep them in public
	/// fields (header, tooltip, min and max) for the inspector.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
	public class ScriptableObject : Object { }
	public class UnityException : Exception { public UnityException(string message) : base(message) { } }
}

namespace UnityEngine.SceneManagement
{
	// Stand-in only: Unity's build settings scene list; the game's start adds each scene's builder.
	public static class SceneList
	{
		static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		public static void Add(string name, Action build) { scenes.Add(new KeyValuePair<string, Action>(name, build)); }
		public static int IndexOf(string name) { return scenes.FindIndex(s => s.Key == name); }
		internal static void Build(int index) { scenes[index].Value(); }
	}
}
