// Stand-in for the Unity engine: the frame loop the host drives (Start/Update/coroutines/Invoke/LateUpdate/destroys/scene loads).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		// ---- registries the host fills ----

		static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>(StringComparer.Ordinal);
		static readonly List<string> s_SceneOrder = new List<string>();
		static readonly Dictionary<string, Func<GameObject>> s_PrefabBuilders = new Dictionary<string, Func<GameObject>>(StringComparer.OrdinalIgnoreCase);

		// Registers the builder of a scene; scenes get their build index in registration order.
		public static void RegisterScene(string name, Action build)
		{
			if (!s_Scenes.ContainsKey(name))
			{
				s_SceneOrder.Add(name);
			}
			s_Scenes[name] = build;
		}

		// Registers the builder of a prefab loaded with Resources.Load(resourcesPath).
		public static void RegisterPrefab(string resourcesPath, Func<GameObject> build)
		{
			s_PrefabBuilders[NormalizeResourcePath(resourcesPath)] = build;
			Resources.ForgetCached(NormalizeResourcePath(resourcesPath));
		}

		// Registers a builder for another asset (texture, clip, material, ...) that Resources.Load(resourcesPath) returns.
		public static void RegisterAsset(string resourcesPath, Func<Object> build)
		{
			Resources.RegisterAsset(resourcesPath, build);
		}

		public static IList<string> SceneNames
		{
			get { return s_SceneOrder.AsReadOnly(); }
		}

		public static bool HasScene(string name)
		{
			return s_Scenes.ContainsKey(name);
		}

		internal static int SceneIndex(string name)
		{
			return s_SceneOrder.IndexOf(name);
		}

		internal static string SceneName(int index)
		{
			return index >= 0 && index < s_SceneOrder.Count ? s_SceneOrder[index] : null;
		}

		internal static Func<GameObject> PrefabBuilder(string path)
		{
			Func<GameObject> b;
			return s_PrefabBuilders.TryGetValue(NormalizeResourcePath(path), out b) ? b : null;
		}

		internal static string NormalizeResourcePath(string path)
		{
			return (path ?? "").Replace('\\', '/').Trim('/');
		}

		// ---- host settings ----

		static string s_ResourcesRoot;

		// The folder holding the Resources data files (Resources.Load looks here).
		public static string ResourcesRoot
		{
			get
			{
				if (s_ResourcesRoot == null)
				{
					s_ResourcesRoot = FindResourcesFolder();
				}
				return s_ResourcesRoot;
			}
			set { s_ResourcesRoot = value; Resources.ClearCache(); }
		}

		static string FindResourcesFolder()
		{
			foreach (string start in new string[] { Environment.CurrentDirectory, AppContext.BaseDirectory })
			{
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				{
					string candidate = Path.Combine(d.FullName, "Resources");
					if (Directory.Exists(candidate))
					{
						return candidate;
					}
				}
			}
			return Path.Combine(Environment.CurrentDirectory, "Resources");
		}

		static string s_PersistentDataPath;

		// Application.persistentDataPath (PlayerPrefs live here too). Default: ~/.local/share/<product>/ or the OS equivalent.
		public static string PersistentDataPath
		{
			get
			{
				if (s_PersistentDataPath == null)
				{
					string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
					if (string.IsNullOrEmpty(baseDir))
					{
						baseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
					}
					s_PersistentDataPath = Path.Combine(baseDir, "UnityGame", Application.productName);
				}
				return s_PersistentDataPath;
			}
			set
			{
				s_PersistentDataPath = value;
				PlayerPrefs.Reload();
			}
		}

		// Set when the game calls Application.Quit.
		public static bool QuitRequested { get; internal set; }

		// All Debug output: (message, stack trace or "", type). Replace Log (or LogWriter) to capture it.
		public static event Action<string, string, LogType> LogMessage;

		// Where Debug output is written; null writes nothing. Default: Console.Out.
		public static TextWriter LogWriter = Console.Out;

		// The URLs passed to Application.OpenURL, in order.
		public static readonly List<string> OpenedUrls = new List<string>();

		internal static void RaiseLog(string message, string stackTrace, LogType type)
		{
			TextWriter w = LogWriter;
			if (w != null)
			{
				string prefix = type == LogType.Log ? "" : (type == LogType.Warning ? "Warning: " : (type == LogType.Exception ? "Exception: " : "Error: "));
				lock (w)
				{
					w.WriteLine(prefix + message);
					if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace))
					{
						w.WriteLine(stackTrace);
					}
				}
			}
			Action<string, string, LogType> handler = LogMessage;
			if (handler != null)
			{
				handler(message, stackTrace ?? "", type);
			}
			Application.RaiseLogCallbacks(message, stackTrace ?? "", type);
		}

		// ---- object building ----

		static int s_AssetDepth;
		static int s_DeferDepth;
		static readonly List<GameObject> s_Pending = new List<GameObject>();

		internal static bool BuildingAsset
		{
			get { return s_AssetDepth > 0; }
		}

		internal static bool Deferring
		{
			get { return s_DeferDepth > 0; }
		}

		internal static void AddPending(GameObject go)
		{
			s_Pending.Add(go);
		}

		// Runs build with Awake/OnEnable held back: objects made inside get them only when build has returned,
		// after every object and field has been set (as when Unity loads a scene).
		public static void Construct(Action build)
		{
			s_DeferDepth++;
			try
			{
				build();
			}
			finally
			{
				s_DeferDepth--;
				if (s_DeferDepth == 0)
				{
					FlushPending();
				}
			}
		}

		// As Construct, returning what build returns.
		public static T Construct<T>(Func<T> build)
		{
			T result = default(T);
			Construct(() => { result = build(); });
			return result;
		}

		internal static void FlushPending()
		{
			while (s_Pending.Count > 0)
			{
				GameObject[] batch = s_Pending.ToArray();
				s_Pending.Clear();
				foreach (GameObject go in batch)
				{
					if (!go.m_Destroyed)
					{
						foreach (Component c in go.m_Components)
						{
							Cloner.Normalize(c);
						}
					}
				}
				foreach (GameObject go in batch)
				{
					go.m_Pending = false;
				}
				foreach (GameObject go in batch)
				{
					if (!go.m_Destroyed && go.m_InScene)
					{
						go.RefreshHierarchyState();
					}
				}
			}
		}

		// Builds a prefab asset: objects made inside are outside the scene (no messages, not found by Find).
		internal static GameObject BuildAsset(Func<GameObject> build)
		{
			s_AssetDepth++;
			s_DeferDepth++;
			GameObject result;
			try
			{
				result = build();
			}
			finally
			{
				s_DeferDepth--;
				s_AssetDepth--;
			}
			if (s_DeferDepth == 0)
			{
				FlushPending();
			}
			return result;
		}

		static readonly Dictionary<string, Type> s_TypeCache = new Dictionary<string, Type>();

		internal static Type FindType(string name)
		{
			Type t;
			if (s_TypeCache.TryGetValue(name, out t))
			{
				return t;
			}
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = a.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type k in types)
				{
					if (k != null && (k.Name == name || k.FullName == name) && typeof(Component).IsAssignableFrom(k))
					{
						s_TypeCache[name] = k;
						return k;
					}
				}
			}
			return null;
		}

		// ---- behaviours ----

		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();

		internal static void RegisterBehaviour(MonoBehaviour mb)
		{
			if (!mb.m_Registered)
			{
				mb.m_Registered = true;
				s_Behaviours.Add(mb);
			}
		}

		// ---- coroutines ----

		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();

		internal static void AddCoroutine(Coroutine c)
		{
			s_Coroutines.Add(c);
		}

		// ---- Invoke ----

		sealed class InvokeEntry
		{
			public MonoBehaviour Owner;
			public string Method;
			public float Time;
			public float Repeat;
			public bool Cancelled;
		}

		static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();

		internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
		{
			if (owner.m_Destroyed)
			{
				return;
			}
			InvokeEntry e = new InvokeEntry();
			e.Owner = owner;
			e.Method = method;
			e.Time = UnityEngine.Time.time + Math.Max(0f, delay);
			e.Repeat = repeat;
			s_Invokes.Add(e);
		}

		internal static void CancelInvokes(MonoBehaviour owner, string method)
		{
			foreach (InvokeEntry e in s_Invokes)
			{
				if (ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method))
				{
					e.Cancelled = true;
				}
			}
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			foreach (InvokeEntry e in s_Invokes)
			{
				if (!e.Cancelled && ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method))
				{
					return true;
				}
			}
			return false;
		}

		// ---- destroys ----

		sealed class DestroyEntry
		{
			public Object Target;
			public float Time;
		}

		static readonly List<DestroyEntry> s_Destroys = new List<DestroyEntry>();

		internal static void QueueDestroy(Object obj, float delay)
		{
			DestroyEntry e = new DestroyEntry();
			e.Target = obj;
			e.Time = UnityEngine.Time.time + Math.Max(0f, delay);
			s_Destroys.Add(e);
		}

		static void ProcessDestroys()
		{
			if (s_Destroys.Count == 0)
			{
				return;
			}
			List<DestroyEntry> due = new List<DestroyEntry>();
			for (int i = 0; i < s_Destroys.Count; i++)
			{
				if (s_Destroys[i].Time <= UnityEngine.Time.time)
				{
					due.Add(s_Destroys[i]);
					s_Destroys.RemoveAt(i);
					i--;
				}
			}
			foreach (DestroyEntry e in due)
			{
				if (!e.Target.m_Destroyed)
				{
					e.Target.DestroyNow();
				}
			}
		}

		// ---- scene loading ----

		sealed class LevelLoad
		{
			public string Name;
			public bool Additive;
			public AsyncOperation Operation;
		}

		static readonly List<LevelLoad> s_LevelLoads = new List<LevelLoad>();

		internal static bool HasPendingLevelLoad
		{
			get { return s_LevelLoads.Count > 0; }
		}

		internal static void QueueLevelLoad(string name, bool additive, AsyncOperation op)
		{
			LevelLoad l = new LevelLoad();
			l.Name = name;
			l.Additive = additive;
			l.Operation = op;
			s_LevelLoads.Add(l);
		}

		static void ProcessLevelLoads()
		{
			while (s_LevelLoads.Count > 0)
			{
				LevelLoad l = s_LevelLoads[0];
				s_LevelLoads.RemoveAt(0);
				LoadScene(l.Name, l.Additive);
				if (l.Operation != null)
				{
					l.Operation.Complete();
				}
			}
		}

		// Loads a scene now: destroys what is not kept (unless additive), runs its builder, wakes its objects,
		// then sends OnLevelWasLoaded. An unknown name logs an error and loads nothing.
		public static bool LoadScene(string name, bool additive = false)
		{
			Action build;
			if (name == null || !s_Scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return false;
			}
			if (!additive)
			{
				foreach (GameObject go in GameObject.AllLive.ToArray())
				{
					if (!go.m_Destroyed && go.m_Transform.m_Parent is null && !go.m_DontDestroyOnLoad)
					{
						go.DestroyNow();
					}
				}
				// Destroys queued for objects that are gone now are dropped; those of survivors stay.
				s_Destroys.RemoveAll(e => e.Target.m_Destroyed);
				NavMesh.ClearWalkableAreas();
				Application.s_LoadedLevelName = name;
				Application.s_LoadedLevel = SceneIndex(name);
				UnityEngine.Time.OnLevelLoaded();
			}
			Application.s_IsLoadingLevel = true;
			try
			{
				Construct(build);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				Debug.LogError("Level '" + name + "' was not built completely.");
			}
			finally
			{
				Application.s_IsLoadingLevel = false;
			}
			int index = SceneIndex(name);
			foreach (GameObject go in GameObject.AllLive.ToArray())
			{
				if (!go.m_Destroyed)
				{
					Messages.SendToObject(go, "OnLevelWasLoaded", index, true);
				}
			}
			return true;
		}

		// ---- the frame ----

		// When true (default), each frame first waits (real time, up to WWWWaitSeconds) for the WWW requests under
		// way, so what the game sees does not depend on how fast the network answers.
		public static bool WaitForWWW = true;
		public static float WWWWaitSeconds = 30f;

		static bool s_InFrame;

		// Runs one frame of dt seconds (real time; game time is scaled by Time.timeScale).
		public static void Frame(float dt)
		{
			if (s_InFrame)
			{
				throw new InvalidOperationException("Engine.Frame called from inside a frame.");
			}
			s_InFrame = true;
			try
			{
				FlushPending();
				if (WaitForWWW)
				{
					WWW.WaitForRequests(WWWWaitSeconds);
				}
				UnityEngine.Time.Advance(dt);
				Handheld.InternalPlayPendingMovie();
				Input.InternalBeginFrame();
				RunStarts();
				RunUpdate(false);
				RunCoroutines(false);
				RunInvokes();
				// What Update, coroutines or Invoke made this frame starts before its first physics step
				// and LateUpdate, as Unity's delayed Start does.
				RunStarts();
				RunFixedUpdates();
				Physics.InternalStep();
				RunUpdate(true);
				RenderLoop.Render();
				RunCoroutines(true);
				ProcessDestroys();
				ProcessLevelLoads();
				Input.InternalEndFrame();
				CompactLists();
			}
			finally
			{
				s_InFrame = false;
			}
		}

		public static void RunFrames(int n, float dt)
		{
			for (int i = 0; i < n && !QuitRequested; i++)
			{
				Frame(dt);
			}
		}

		// Runs frames of dt until at least the given seconds of real time have passed.
		public static void RunSeconds(float seconds, float dt)
		{
			if (dt <= 0f)
			{
				throw new ArgumentException("dt must be positive", "dt");
			}
			int n = (int)Math.Ceiling(seconds / dt - 1e-4);
			RunFrames(Math.Max(1, n), dt);
		}

		// Runs frames until the condition holds or maxSeconds of real time pass. Returns whether it holds.
		public static bool RunUntil(Func<bool> condition, float maxSeconds, float dt)
		{
			float elapsed = 0f;
			while (!condition())
			{
				if (elapsed >= maxSeconds || QuitRequested)
				{
					return false;
				}
				Frame(dt);
				elapsed += dt;
			}
			return true;
		}

		static void RunStarts()
		{
			int count = s_Behaviours.Count;
			for (int i = 0; i < count; i++)
			{
				MonoBehaviour mb = s_Behaviours[i];
				if (mb.m_Started || mb.m_Destroyed || !mb.m_EnabledState)
				{
					continue;
				}
				mb.m_Started = true;
				Messages.CallLifecycle(mb, Messages.Lifecycle(mb.GetType()).Start);
			}
		}

		// FixedUpdate once per frame, right before the physics step (which moves bodies by the frame's deltaTime).
		static void RunFixedUpdates()
		{
			int count = s_Behaviours.Count;
			for (int i = 0; i < count; i++)
			{
				MonoBehaviour mb = s_Behaviours[i];
				if (!mb.m_Started || mb.m_Destroyed || !mb.m_EnabledState)
				{
					continue;
				}
				MethodInfo m = Messages.Lifecycle(mb.GetType()).FixedUpdate;
				if (m != null)
				{
					Messages.Call(mb, m, null);
				}
			}
		}

		static void RunUpdate(bool late)
		{
			int count = s_Behaviours.Count;
			for (int i = 0; i < count; i++)
			{
				MonoBehaviour mb = s_Behaviours[i];
				if (!mb.m_Started || mb.m_Destroyed || !mb.m_EnabledState)
				{
					continue;
				}
				Messages.LifecycleSet set = Messages.Lifecycle(mb.GetType());
				MethodInfo m = late ? set.LateUpdate : set.Update;
				if (m != null)
				{
					Messages.Call(mb, m, null);
				}
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			int count = s_Coroutines.Count;
			int frame = UnityEngine.Time.frameCount;
			for (int i = 0; i < count; i++)
			{
				Coroutine c = s_Coroutines[i];
				if (c.m_Finished)
				{
					continue;
				}
				if (c.m_Owner.m_Destroyed)
				{
					c.Stop();
					continue;
				}
				if (endOfFrame)
				{
					if (c.m_WaitEndOfFrame)
					{
						c.m_WaitEndOfFrame = false;
						c.Step();
					}
				}
				else if (!c.m_WaitEndOfFrame && c.IsReady(frame))
				{
					c.Step();
				}
			}
		}

		static void RunInvokes()
		{
			int count = s_Invokes.Count;
			float now = UnityEngine.Time.time;
			for (int i = 0; i < count; i++)
			{
				InvokeEntry e = s_Invokes[i];
				if (e.Cancelled)
				{
					continue;
				}
				if (e.Owner.m_Destroyed)
				{
					e.Cancelled = true;
					continue;
				}
				if (e.Time > now)
				{
					continue;
				}
				if (e.Repeat > 0f)
				{
					e.Time += e.Repeat;
					if (e.Time <= now)
					{
						// At most one call per frame; catch up by skipping.
						e.Time = now + e.Repeat;
					}
				}
				else
				{
					e.Cancelled = true;
				}
				if (!Messages.CallByName(e.Owner, e.Method))
				{
					Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
					e.Cancelled = true;
				}
			}
		}

		static void CompactLists()
		{
			s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
			s_Coroutines.RemoveAll(c => c.m_Finished);
			s_Invokes.RemoveAll(e => e.Cancelled);
		}

		// ---- application events the host may send ----

		// Sends OnApplicationPause(paused) to every script.
		public static void SendApplicationPause(bool paused)
		{
			foreach (GameObject go in GameObject.AllLive.ToArray())
			{
				Messages.SendToObject(go, "OnApplicationPause", paused, true);
			}
		}

		public static void SendApplicationFocus(bool focused)
		{
			foreach (GameObject go in GameObject.AllLive.ToArray())
			{
				Messages.SendToObject(go, "OnApplicationFocus", focused, true);
			}
		}

		// Sends OnApplicationQuit to every script (the host calls it when it stops).
		public static void SendApplicationQuit()
		{
			foreach (GameObject go in GameObject.AllLive.ToArray())
			{
				Messages.SendToObject(go, "OnApplicationQuit", null, false);
			}
		}

		// ---- reset (tests) ----

		// Destroys every object, drops pending work, resets time and screen; clears the registered scenes and
		// prefabs only when asked. PlayerPrefs are reloaded from their file.
		public static void Reset(bool clearRegistries = false)
		{
			s_InFrame = false;
			s_Pending.Clear();
			s_DeferDepth = 0;
			s_AssetDepth = 0;
			foreach (GameObject go in GameObject.AllLive.ToArray())
			{
				if (!go.m_Destroyed && go.m_Transform.m_Parent is null)
				{
					go.DestroyNow();
				}
			}
			foreach (GameObject go in GameObject.AllAssets.ToArray())
			{
				if (!go.m_Destroyed && go.m_Transform.m_Parent is null)
				{
					go.DestroyNow();
				}
			}
			GameObject.AllLive.Clear();
			GameObject.AllAssets.Clear();
			s_Behaviours.Clear();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_Destroys.Clear();
			s_LevelLoads.Clear();
			Resources.ClearCache();
			if (clearRegistries)
			{
				s_Scenes.Clear();
				s_SceneOrder.Clear();
				s_PrefabBuilders.Clear();
				Resources.ClearRegistered();
			}
			NavMesh.ClearWalkableAreas();
			UnityEngine.Time.ResetTime();
			Application.ResetState();
			QuitRequested = false;
			OpenedUrls.Clear();
			PlayerPrefs.Reload();
		}
	}
}
