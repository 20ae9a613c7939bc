// Stand-in for the Unity engine: Debug, Application (paths, scene loading, platform), Screen and SystemInfo.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public sealed class Debug
	{
		Debug()
		{
		}

		public static bool isDebugBuild
		{
			get { return Application.s_IsDebugBuild; }
		}

		public static void Log(object message)
		{
			Engine.RaiseLog(Text(message), "", LogType.Log);
		}

		/// <summary>
		/// The context is ignored here and in the overloads below; Unity's console uses it to
		/// highlight that object when the entry is selected.
		/// </summary>
		public static void Log(object message, Object context)
		{
			Engine.RaiseLog(Text(message), "", LogType.Log);
		}

		public static void LogWarning(object message)
		{
			Engine.RaiseLog(Text(message), "", LogType.Warning);
		}

		public static void LogWarning(object message, Object context)
		{
			Engine.RaiseLog(Text(message), "", LogType.Warning);
		}

		public static void LogError(object message)
		{
			Engine.RaiseLog(Text(message), "", LogType.Error);
		}

		public static void LogError(object message, Object context)
		{
			Engine.RaiseLog(Text(message), "", LogType.Error);
		}

		public static void LogException(Exception exception)
		{
			LogException(exception, null);
		}

		public static void LogException(Exception exception, Object context)
		{
			if (exception == null)
			{
				return;
			}
			// The context object is named, as Unity's console points at it.
			string where = context != null ? " (" + context.GetType().Name + " on " + context.name + ")" : "";
			Engine.RaiseLog(exception.GetType().Name + ": " + exception.Message + where, GameFrames(exception.StackTrace), LogType.Exception);
		}

		// The stack trace without the engine's reflection frames below the script's own.
		static string GameFrames(string trace)
		{
			if (string.IsNullOrEmpty(trace))
			{
				return "";
			}
			StringBuilder sb = new StringBuilder();
			foreach (string line in trace.Split('\n'))
			{
				string l = line.TrimEnd('\r');
				if (l.Contains("System.Reflection.") || l.Contains("InvokeStub_"))
				{
					break;
				}
				if (sb.Length > 0)
				{
					sb.Append('\n');
				}
				sb.Append(l);
			}
			return sb.ToString();
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		// Lines and rays are drawn only in the editor's scene view: nothing to draw here.
		public static void DrawLine(Vector3 start, Vector3 end)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest)
		{
		}

		// Pauses the editor; outside it, a note in the log.
		public static void Break()
		{
			Engine.RaiseLog("Debug.Break called", "", LogType.Log);
		}
	}

	public class StackTraceUtility
	{
		// The calling code's stack trace, as text.
		public static string ExtractStackTrace()
		{
			return new System.Diagnostics.StackTrace(1, true).ToString();
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXWebPlayer = 3,
		OSXDashboardPlayer = 4,
		WindowsWebPlayer = 5,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		PS3 = 9,
		XBOX360 = 10,
		Android = 11,
		NaCl = 12,
		LinuxPlayer = 13,
		FlashPlayer = 15,
		MetroPlayerX86 = 18,
		MetroPlayerX64 = 19,
		MetroPlayerARM = 20,
		WP8Player = 21,
		BB10Player = 22
	}

	public enum SystemLanguage
	{
		Afrikaans = 0,
		Arabic = 1,
		Basque = 2,
		Belarusian = 3,
		Bulgarian = 4,
		Catalan = 5,
		Chinese = 6,
		Czech = 7,
		Danish = 8,
		Dutch = 9,
		English = 10,
		Estonian = 11,
		Faroese = 12,
		Finnish = 13,
		French = 14,
		German = 15,
		Greek = 16,
		Hebrew = 17,
		Hugarian = 18,
		Hungarian = 18,
		Icelandic = 19,
		Indonesian = 20,
		Italian = 21,
		Japanese = 22,
		Korean = 23,
		Latvian = 24,
		Lithuanian = 25,
		Norwegian = 26,
		Polish = 27,
		Portuguese = 28,
		Romanian = 29,
		Russian = 30,
		SerboCroatian = 31,
		Slovak = 32,
		Slovenian = 33,
		Spanish = 34,
		Swedish = 35,
		Thai = 36,
		Turkish = 37,
		Ukrainian = 38,
		Vietnamese = 39,
		Unknown = 40
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public sealed class Application
	{
		internal static string s_LoadedLevelName = "";
		internal static int s_LoadedLevel = -1;
		internal static bool s_IsLoadingLevel;
		internal static bool s_IsDebugBuild = true;
		static SystemLanguage? s_SystemLanguage;
		static readonly List<LogCallback> s_LogCallbacks = new List<LogCallback>();
		static bool s_InLogCallback;

		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		Application()
		{
		}

		// ---- levels ----

		public static string loadedLevelName
		{
			get { return s_LoadedLevelName; }
		}

		public static int loadedLevel
		{
			get { return s_LoadedLevel; }
		}

		public static int levelCount
		{
			get { return Engine.SceneNames.Count; }
		}

		public static bool isLoadingLevel
		{
			get { return s_IsLoadingLevel || Engine.HasPendingLevelLoad; }
		}

		// Loads the level at the end of this frame (what is not kept is destroyed, then its builder runs).
		public static void LoadLevel(string name)
		{
			Engine.QueueLevelLoad(name, false, null);
		}

		public static void LoadLevel(int index)
		{
			Engine.QueueLevelLoad(LevelName(index), false, null);
		}

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			AsyncOperation op = new AsyncOperation();
			Engine.QueueLevelLoad(levelName, false, op);
			return op;
		}

		public static AsyncOperation LoadLevelAsync(int index)
		{
			return LoadLevelAsync(LevelName(index));
		}

		public static void LoadLevelAdditive(string name)
		{
			Engine.QueueLevelLoad(name, true, null);
		}

		public static void LoadLevelAdditive(int index)
		{
			Engine.QueueLevelLoad(LevelName(index), true, null);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			AsyncOperation op = new AsyncOperation();
			Engine.QueueLevelLoad(levelName, true, op);
			return op;
		}

		static string LevelName(int index)
		{
			string name = Engine.SceneName(index);
			return name ?? ("#" + index);
		}

		// ---- state ----

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isWebPlayer
		{
			get { return false; }
		}

		public static bool isMobilePlatform
		{
			get { return false; }
		}

		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

		public static string unityVersion
		{
			get { return "4.3.4f1"; }
		}

		// The game's version (the host may set it).
		public static string version { get; set; } = "1.0";

		public static string productName { get; set; } = "Game";

		public static string companyName { get; set; } = "";

		public static int targetFrameRate { get; set; } = -1;

		public static bool runInBackground { get; set; }

		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		// The OS culture's language unless the host sets one.
		public static SystemLanguage systemLanguage
		{
			get
			{
				if (!s_SystemLanguage.HasValue)
				{
					s_SystemLanguage = LanguageFromCulture(CultureInfo.CurrentUICulture);
				}
				return s_SystemLanguage.Value;
			}
			// Unity's systemLanguage has no setter; here a set value replaces the culture lookup
			// from then on.
			set { s_SystemLanguage = value; }
		}

		static SystemLanguage LanguageFromCulture(CultureInfo culture)
		{
			CultureInfo c = culture;
			while (c != null && !c.Equals(CultureInfo.InvariantCulture) && c.Parent != null && !c.Parent.Equals(CultureInfo.InvariantCulture))
			{
				c = c.Parent;
			}
			if (c == null || c.Equals(CultureInfo.InvariantCulture))
			{
				return SystemLanguage.English;
			}
			switch (c.TwoLetterISOLanguageName)
			{
				case "af": return SystemLanguage.Afrikaans;
				case "ar": return SystemLanguage.Arabic;
				case "eu": return SystemLanguage.Basque;
				case "be": return SystemLanguage.Belarusian;
				case "bg": return SystemLanguage.Bulgarian;
				case "ca": return SystemLanguage.Catalan;
				case "zh": return SystemLanguage.Chinese;
				case "cs": return SystemLanguage.Czech;
				case "da": return SystemLanguage.Danish;
				case "nl": return SystemLanguage.Dutch;
				case "en": return SystemLanguage.English;
				case "et": return SystemLanguage.Estonian;
				case "fo": return SystemLanguage.Faroese;
				case "fi": return SystemLanguage.Finnish;
				case "fr": return SystemLanguage.French;
				case "de": return SystemLanguage.German;
				case "el": return SystemLanguage.Greek;
				case "he": return SystemLanguage.Hebrew;
				case "hu": return SystemLanguage.Hungarian;
				case "is": return SystemLanguage.Icelandic;
				case "id": return SystemLanguage.Indonesian;
				case "it": return SystemLanguage.Italian;
				case "ja": return SystemLanguage.Japanese;
				case "ko": return SystemLanguage.Korean;
				case "lv": return SystemLanguage.Latvian;
				case "lt": return SystemLanguage.Lithuanian;
				case "nb":
				case "nn":
				case "no": return SystemLanguage.Norwegian;
				case "pl": return SystemLanguage.Polish;
				case "pt": return SystemLanguage.Portuguese;
				case "ro": return SystemLanguage.Romanian;
				case "ru": return SystemLanguage.Russian;
				case "sr":
				case "hr":
				case "bs": return SystemLanguage.SerboCroatian;
				case "sk": return SystemLanguage.Slovak;
				case "sl": return SystemLanguage.Slovenian;
				case "es": return SystemLanguage.Spanish;
				case "sv": return SystemLanguage.Swedish;
				case "th": return SystemLanguage.Thai;
				case "tr": return SystemLanguage.Turkish;
				case "uk": return SystemLanguage.Ukrainian;
				case "vi": return SystemLanguage.Vietnamese;
				default: return SystemLanguage.Unknown;
			}
		}

		// ---- paths ----

		public static string persistentDataPath
		{
			get
			{
				string p = Engine.PersistentDataPath;
				try
				{
					Directory.CreateDirectory(p);
				}
				catch (IOException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
				return p.Replace('\\', '/');
			}
		}

		static string s_DataPath;

		// The game's data folder: the folder that holds Resources (the host may set another).
		public static string dataPath
		{
			get
			{
				if (s_DataPath == null)
				{
					string root = Engine.ResourcesRoot;
					string parent = Path.GetDirectoryName(Path.GetFullPath(root).TrimEnd('/', '\\'));
					s_DataPath = parent ?? Environment.CurrentDirectory;
				}
				return s_DataPath.Replace('\\', '/');
			}
			set { s_DataPath = value; }
		}

		public static string streamingAssetsPath
		{
			get { return dataPath + "/StreamingAssets"; }
		}

		public static string temporaryCachePath
		{
			get
			{
				string p = Path.Combine(Path.GetTempPath(), "UnityGame", productName);
				try
				{
					Directory.CreateDirectory(p);
				}
				catch (IOException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
				return p.Replace('\\', '/');
			}
		}

		// ---- actions ----

		// Asks to quit: the host reads Engine.QuitRequested and stops running frames.
		public static void Quit()
		{
			Engine.QuitRequested = true;
		}

		/// <summary>
		/// Only recorded and logged here; Unity hands the URL to the system, which opens it in a
		/// browser or the matching app.
		/// </summary>
		public static void OpenURL(string url)
		{
			Engine.OpenedUrls.Add(url);
			Debug.Log("Application.OpenURL: " + url);
		}

		// The paths asked for, in order; no picture is rendered here so none is written.
		public static readonly List<string> CapturedScreenshots = new List<string>();

		public static void CaptureScreenshot(string filename)
		{
			CapturedScreenshots.Add(filename);
		}

		public static void CaptureScreenshot(string filename, int superSize)
		{
			CapturedScreenshots.Add(filename);
		}

		public static void RegisterLogCallback(LogCallback handler)
		{
			s_LogCallbacks.Clear();
			if (handler != null)
			{
				s_LogCallbacks.Add(handler);
			}
		}

		public static void RegisterLogCallbackThreaded(LogCallback handler)
		{
			RegisterLogCallback(handler);
		}

		internal static void RaiseLogCallbacks(string message, string stackTrace, LogType type)
		{
			if (s_LogCallbacks.Count == 0 || s_InLogCallback)
			{
				return;
			}
			s_InLogCallback = true;
			try
			{
				foreach (LogCallback cb in s_LogCallbacks.ToArray())
				{
					cb(message, stackTrace, type);
				}
			}
			finally
			{
				s_InLogCallback = false;
			}
		}

		internal static void ResetState()
		{
			s_LoadedLevelName = "";
			s_LoadedLevel = -1;
			s_IsLoadingLevel = false;
			s_LogCallbacks.Clear();
			CapturedScreenshots.Clear();
		}
	}

	public enum ThreadPriority
	{
		Low = 0,
		BelowNormal = 1,
		Normal = 2,
		High = 4
	}

	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5,
		Landscape = 3
	}

	public enum DeviceOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		FaceUp = 5,
		FaceDown = 6
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;

		SleepTimeout()
		{
		}
	}

	public struct Resolution
	{
		public int width { get; set; }

		public int height { get; set; }

		public int refreshRate { get; set; }
	}

	// The screen: its size is what the host sets (default 1024x768); settings just keep their values.
	public sealed class Screen
	{
		static int s_Width = 1024;
		static int s_Height = 768;

		Screen()
		{
		}

		/// <summary>
		/// Unity's Screen.width and height are read-only; here the host sets them, and anything
		/// below 1 becomes 1.
		/// </summary>
		public static int width
		{
			get { return s_Width; }
			set { s_Width = Math.Max(1, value); }
		}

		public static int height
		{
			get { return s_Height; }
			set { s_Height = Math.Max(1, value); }
		}

		public static float dpi { get; set; } = 96f;

		public static bool fullScreen { get; set; }

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

		public static bool autorotateToPortrait { get; set; }

		public static bool autorotateToPortraitUpsideDown { get; set; }

		public static bool autorotateToLandscapeLeft { get; set; } = true;

		public static bool autorotateToLandscapeRight { get; set; } = true;

		public static bool lockCursor { get; set; }

		public static bool showCursor { get; set; } = true;

		public static Resolution currentResolution
		{
			get
			{
				Resolution r = new Resolution();
				r.width = s_Width;
				r.height = s_Height;
				r.refreshRate = 60;
				return r;
			}
		}

		/// <summary>
		/// Always one entry, the current size; Unity lists every full-screen mode the display
		/// supports.
		/// </summary>
		public static Resolution[] resolutions
		{
			get { return new Resolution[] { currentResolution }; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			SetResolution(width, height, fullscreen, 0);
		}

		/// <summary>
		/// The size changes at once and the refresh rate is ignored; Unity applies a new resolution
		/// only when the current frame ends.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	// What the machine is: this machine's values where .NET can tell them.
	public sealed class SystemInfo
	{
		static string s_DeviceUniqueIdentifier;

		SystemInfo()
		{
		}

		/// <summary>
		/// Unity's SystemInfo properties are read-only; here each can be set, and the graphics ones
		/// hold fixed values rather than the real device's.
		/// </summary>
		public static string operatingSystem { get; set; } = RuntimeInformation.OSDescription + (Environment.Is64BitOperatingSystem ? " 64bit" : "");

		public static string deviceModel { get; set; } = MachineModel();

		public static string deviceName { get; set; } = Environment.MachineName;

		public static DeviceType deviceType { get; set; } = DeviceType.Desktop;

		public static string deviceUniqueIdentifier
		{
			get
			{
				if (s_DeviceUniqueIdentifier == null)
				{
					using (SHA1 sha = SHA1.Create())
					{
						byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
						StringBuilder sb = new StringBuilder();
						foreach (byte b in hash)
						{
							sb.Append(b.ToString("x2"));
						}
						s_DeviceUniqueIdentifier = sb.ToString();
					}
				}
				return s_DeviceUniqueIdentifier;
			}
			set { s_DeviceUniqueIdentifier = value; }
		}

		public static int processorCount { get; set; } = Environment.ProcessorCount;

		public static string processorType { get; set; } = RuntimeInformation.ProcessArchitecture.ToString();

		// Megabytes of memory this machine has.
		public static int systemMemorySize { get; set; } = TotalMemoryMB();

		public static int graphicsMemorySize { get; set; } = 256;

		public static string graphicsDeviceName { get; set; } = "Null Device";

		public static string graphicsDeviceVendor { get; set; } = "None";

		public static string graphicsDeviceVersion { get; set; } = "NULL 1.0 [stand-in]";

		public static int graphicsDeviceID { get; set; }

		public static int graphicsDeviceVendorID { get; set; }

		public static int graphicsShaderLevel { get; set; } = 30;

		public static bool supportsImageEffects { get; set; } = true;

		public static bool supportsRenderTextures { get; set; } = true;

		public static bool supportsShadows { get; set; } = true;

		public static bool supportsVibration { get; set; }

		public static bool supportsAccelerometer { get; set; }

		public static bool supportsGyroscope { get; set; }

		public static bool supportsLocationService { get; set; }

		public static int supportedRenderTargetCount { get; set; } = 1;

		public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
		{
			return supportsRenderTextures;
		}

		static int TotalMemoryMB()
		{
			try
			{
				if (File.Exists("/proc/meminfo"))
				{
					foreach (string line in File.ReadLines("/proc/meminfo"))
					{
						if (line.StartsWith("MemTotal:"))
						{
							string[] parts = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
							return (int)(long.Parse(parts[1], CultureInfo.InvariantCulture) / 1024);
						}
					}
				}
				long bytes = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
				return (int)(bytes / (1024 * 1024));
			}
			catch (Exception)
			{
				return 1024;
			}
		}

		static string MachineModel()
		{
			try
			{
				const string dmi = "/sys/devices/virtual/dmi/id/product_name";
				if (File.Exists(dmi))
				{
					string s = File.ReadAllText(dmi).Trim();
					if (s.Length > 0)
					{
						return s;
					}
				}
			}
			catch (Exception)
			{
			}
			return RuntimeInformation.OSArchitecture + " PC";
		}
	}

	public enum DeviceType
	{
		Unknown = 0,
		Handheld = 1,
		Console = 2,
		Desktop = 3
	}
}
