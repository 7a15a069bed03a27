// Stand-in for Unity's player loop (messages, coroutines, Invoke, Destroy at the end of the frame,
// scene loads) driven by a host program a frame at a time on a fixed simulated time step.
// `Engine` is the stand-in's own entry point (Unity's runtime has no such class).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object wait;
		internal float waitStart;
		internal int waitFrame;
		internal bool done, stopped;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal int scene;
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation = true;
		public int priority;
	}

	public static class Engine
	{
		internal sealed class Invocation { public string method; public float next, rate; }

		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static bool loading;
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
		static int pendingLoad = -1;
		static bool initialized;

		public static float FrameTime = 1f / 60f;
		public static bool QuitRequested { get; internal set; }
		public static int LoadedScene { get; private set; } = -1;

		// A clean world: every object dropped without messages; time, input and the headset back at the start.
		public static void Reset()
		{
			foreach (GameObject g in gameObjects.Where(g => !g.transform.root.gameObject.isAsset).ToList()) { g.destroyed = true; g.components.ForEach(c => c.destroyed = true); }
			gameObjects.Clear(); behaviours.Clear(); coroutines.Clear(); destroyQueue.Clear(); loads.Clear();
			pendingLoad = -1; LoadedScene = -1; QuitRequested = false;
			Time.Reset(); Input.Reset(); PlayerPrefs.Reload(); Oculus.Platform.Core.Reset();
			OVRInput.SetActiveController(OVRInput.Controller.Touchpad);
			OVRInput.LocalControllerRotation = OVRCameraRig.HeadRotation = Quaternion.identity;
			OVRPlugin.userPresent = true;
		}

		// Runs the [RuntimeInitializeOnLoadMethod] starts of the game's assembly (Assembly-CSharp) once, then loads the scene.
		public static void Start(string scene) { Init(); Start(SceneList.IndexOf(scene)); }
		public static void Start(int scene) { Init(); Load(scene, false); }
		static void Init()
		{
			if (!initialized)
			{
				initialized = true;
				foreach (MethodInfo m in Assembly.Load("Assembly-CSharp").GetTypes()
					.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
					.Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))))
					m.Invoke(null, null);
			}
		}

		public static void RunFrames(int n) { for (int i = 0; i < n && !QuitRequested; i++) Frame(); }
		public static void RunSeconds(float seconds)
		{
			float end = Time.unscaledTime + seconds - FrameTime / 2;
			while (Time.unscaledTime < end && !QuitRequested) Frame();
		}

		public static void Frame()
		{
			Time.Advance(FrameTime);
			Oculus.Platform.Callback.RunCallbacks();
			foreach (MonoBehaviour b in behaviours.ToList())
				if (!b.started && b.awoken && Live(b) && b.enabled)
				{
					b.started = true;
					if (Send(b, "Start") is IEnumerator e) StartCoroutine(b, e);
				}
			Each("Update");
			foreach (MonoBehaviour b in behaviours.ToList())
				foreach (Invocation i in b.invokes.ToList())
					if (Live(b) && Time.time >= i.next && b.invokes.Contains(i))
					{
						if (i.rate < 0) b.invokes.Remove(i); else i.next += Math.Max(i.rate, FrameTime);
						Call(b, FindMethod(b.GetType(), i.method, 0), null);
					}
			foreach (Coroutine c in coroutines.ToList())
				if (!c.done && Ready(c)) Step(c);
			coroutines.RemoveAll(c => c.done);
			Each("LateUpdate");
			foreach (var d in destroyQueue.Where(d => d.Value <= Time.time).ToList())
			{
				destroyQueue.Remove(d);
				DestroyNow(d.Key);
			}
			foreach (AsyncOperation op in loads.ToList())
			{
				// A load moves forward by 0.3 a frame, capped at 0.9. A load requested now
				// therefore finishes on the third frame (0.3, 0.6, 0.9), whatever the scene, while
				// in Unity the pace depends on real loading work.
				op.progress = Math.Min(0.9f, op.progress + 0.3f);
				if (op.progress >= 0.9f && op.allowSceneActivation) { loads.Remove(op); pendingLoad = op.scene; op.progress = 1; op.isDone = true; }
			}
			if (pendingLoad >= 0) { int s = pendingLoad; pendingLoad = -1; Load(s, true); }
			Input.EndFrame();
		}

		static bool Live(MonoBehaviour b) { return !b.destroyed && b.gameObject.activeInHierarchy; }
		static void Each(string message)
		{
			foreach (MonoBehaviour b in behaviours.ToList())
				if (b.started && Live(b) && b.enabled) Send(b, message);
		}

		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		internal static MethodInfo FindMethod(Type type, string name, int parameters)
		{
			string key = type.FullName + "." + name + parameters;
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameters);
			return methods[key] = m;
		}

		// Sends a Unity message to one component; an exception is logged and the frame goes on.
		internal static object Send(Component c, string message, params object[] args)
		{
			if (!(c is MonoBehaviour)) return null;
			return Call(c, FindMethod(c.GetType(), message, args.Length), args);
		}
		static object Call(object target, MethodInfo m, object[] args)
		{
			if (m == null) return null;
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}

		public static void SendToAll(string message, params object[] args)
		{
			foreach (MonoBehaviour b in behaviours.ToList())
				if (b.awoken && Live(b)) Send(b, message, args);
		}

		internal static void WakeComponent(Component c)
		{
			c.awoken = true;
			Send(c, "Awake");
			if (!c.destroyed && (!(c is Behaviour b) || b.enabled) && c.gameObject.activeInHierarchy) Send(c, "OnEnable");
		}

		internal static void Wake(GameObject root)
		{
			if (!root.activeInHierarchy) return;
			foreach (Component c in root.components.ToList())
				if (!c.awoken) WakeComponent(c);
			foreach (Transform child in root.transform.children.ToList()) Wake(child.gameObject);
		}

		internal static void ActivationChanged(GameObject go, bool was)
		{
			bool now = go.activeInHierarchy;
			if (loading || was == now) return;
			if (now) Enable(go); else Disable(go, true);
		}
		static void Enable(GameObject go)
		{
			if (!go.activeSelf) return;
			foreach (Component c in go.components.ToList())
				if (!c.awoken) WakeComponent(c);
				else if (!(c is Behaviour b) || b.enabled) Send(c, "OnEnable");
			foreach (Transform child in go.transform.children.ToList()) Enable(child.gameObject);
		}
		static void Disable(GameObject go, bool root = false)
		{
			if (!go.activeSelf && !root) return;
			foreach (Component c in go.components.ToList())
			{
				if (c.awoken && (!(c is Behaviour b) || b.enabled)) Send(c, "OnDisable");
				if (c is MonoBehaviour m) StopCoroutines(m, null);
			}
			foreach (Transform child in go.transform.children.ToList()) Disable(child.gameObject);
		}

		internal static void QueueDestroy(Object obj, float time) { destroyQueue.Add(new KeyValuePair<Object, float>(obj, time)); }
		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy) Disable(go);
				DestroyTree(go);
				go.transform.parentValue?.children.Remove(go.transform);
				go.transform.parentValue = null;
			}
			else if (obj is Component c && !(obj is Transform))
			{
				if (c.awoken && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled)) Send(c, "OnDisable");
				if (c.awoken) Send(c, "OnDestroy");
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				if (c is MonoBehaviour m) behaviours.Remove(m);
			}
			else if (!(obj is Transform)) obj.destroyed = true;
		}
		static void DestroyTree(GameObject go)
		{
			foreach (Transform child in go.transform.children.ToList()) DestroyTree(child.gameObject);
			foreach (Component c in go.components.ToList())
				if (c.awoken) Send(c, "OnDestroy");
			go.destroyed = true;
			foreach (Component c in go.components) { c.destroyed = true; if (c is MonoBehaviour m) behaviours.Remove(m); }
			gameObjects.Remove(go);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(c);
			Step(c);
			return c;
		}
		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine c in coroutines)
				if (c.owner == owner && (routine == null || c.routine == routine)) c.stopped = true;
		}

		static bool Ready(Coroutine c)
		{
			if (c.stopped || !Live(c.owner)) { c.done = true; return false; }
			if (c.wait is WaitForSeconds w) return Time.time >= c.waitStart + w.seconds;
			if (c.wait is Coroutine child) return child.done || child.stopped;
			if (c.wait is AsyncOperation op) return op.isDone;
			return Time.frameCount > c.waitFrame;
		}

		static void Step(Coroutine c)
		{
			try
			{
				if (!c.routine.MoveNext()) { c.done = true; return; }
			}
			catch (Exception e) { Debug.LogException(e); c.done = true; return; }
			c.wait = c.routine.Current;
			if (c.wait is IEnumerator nested) c.wait = StartCoroutine(c.owner, nested);
			c.waitStart = Time.time;
			c.waitFrame = Time.frameCount;
		}

		internal static void RequestLoad(int scene) { pendingLoad = scene; }
		internal static AsyncOperation RequestLoadAsync(int scene)
		{
			var op = new AsyncOperation { scene = scene };
			loads.Add(op);
			return op;
		}

		// Replaces the scene: objects kept by DontDestroyOnLoad stay; the new scene wakes, then OnLevelWasLoaded.
		static void Load(int scene, bool notify)
		{
			foreach (GameObject g in gameObjects.Where(g => g.transform.parent == null && !g.keepOnLoad && !g.isAsset).ToList())
				DestroyNow(g);
			// Prefabs need no place in the lists (never updated or found); dropping them keeps loads from piling them up.
			gameObjects.RemoveAll(g => g.transform.root.gameObject.isAsset);
			behaviours.RemoveAll(b => b.transform.root.gameObject.isAsset);
			int first = gameObjects.Count;
			loading = true;
			try { SceneList.Build(scene); }
			finally { loading = false; }
			LoadedScene = scene;
			Time.LevelLoaded();
			foreach (GameObject g in gameObjects.Skip(first).Where(g => g.transform.parent == null).ToList()) Wake(g);
			if (notify) SendToAll("OnLevelWasLoaded", scene);
		}

		internal static void Quit()
		{
			SendToAll("OnApplicationQuit");
			PlayerPrefs.Save();
			QuitRequested = true;
		}
	}

	/// <summary>
	/// Unlike Unity's attribute, this one takes no load type. Engine.Start runs every marked method
	/// before the first scene is built, whereas Unity's default runs them after the first scene
	/// loads.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }

	public static class Time
	{
		public static float time { get; private set; }
		/// <summary>
		/// This is settable here, unlike Unity, where deltaTime is read-only.
		/// </summary>
		public static float deltaTime { get; set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// This is simulated here and equals unscaledTime. In Unity it is wall-clock time, which
		/// keeps running between frames.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static int frameCount { get; private set; }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		public static float timeScale = 1f;
		static float levelLoadTime;

		internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = levelLoadTime = 0; frameCount = 0; timeScale = 1; }
		internal static void LevelLoaded() { levelLoadTime = time; }
		/// <summary>
		/// Each frame adds the fixed step passed in by Frame, FrameTime (1/60 s by default), scaled
		/// by timeScale for time. Unity measures the real length of each frame instead.
		/// </summary>
		internal static void Advance(float step)
		{
			frameCount++;
			unscaledDeltaTime = step;
			unscaledTime += step;
			deltaTime = step * timeScale;
			time += deltaTime;
		}
	}
}
