// Stand-in for UnityEngine.Application, Time, Debug and the attributes (Unity engine; see README "Stand-ins").
// Time is virtual (each frame advances it by a fixed step); Debug writes to standard output.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;

namespace UnityEngine
{
	public enum RuntimePlatform { LinuxPlayer = 13, LinuxEditor = 16, WindowsPlayer = 2, OSXPlayer = 1 }
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
		French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish,
		Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese,
		ChineseSimplified, ChineseTraditional, Hindi, Unknown, Hungarian = 18
	}

	public static class Application
	{
		public const string k_ProductName = "WorldBuilder";
		public const string k_CompanyName = "Daltavio";
		static string s_PlayerFolder;

		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		public static event Action quitting;
		public static event Func<bool> wantsToQuit;
		public static event Action<bool> focusChanged;

		/// <summary>The folder the player runs from (the build's player folder unless the host sets another).</summary>
		internal static string PlayerFolder
		{
			get => s_PlayerFolder ?? AppContext.BaseDirectory.TrimEnd('/', '\\');
			set => s_PlayerFolder = value == null ? null : Path.GetFullPath(value).TrimEnd('/', '\\');
		}

		public static string productName => k_ProductName;
		public static string companyName => k_CompanyName;
		public static string identifier => "com." + k_CompanyName + "." + k_ProductName;
		public static string version => "1.0.0";
		public static string unityVersion => "2022.3.0f1";
		public static string dataPath => Path.Combine(PlayerFolder, k_ProductName + "_Data");
		public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
		public static string persistentDataPath
		{
			get
			{
				string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
				if (string.IsNullOrEmpty(config)) config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
				return Directory.CreateDirectory(Path.Combine(config, "unity3d", k_CompanyName, k_ProductName)).FullName;
			}
		}
		public static string temporaryCachePath => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), k_CompanyName, k_ProductName)).FullName;
		/// <summary>
		/// Empty here; Unity gives the path of the player's log file.
		/// </summary>
		public static string consoleLogPath => "";
		public static string absoluteURL => "";
		/// <summary>
		/// Fixed at LinuxPlayer on every operating system; Unity reports the platform the player
		/// actually runs on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static bool isEditor => false;
		public static bool isPlaying => true;
		/// <summary>
		/// isFocused and isBatchMode are always true here. In Unity they report whether the window
		/// has focus and whether the player was started with -batchmode.
		/// </summary>
		public static bool isFocused => true;
		public static bool isBatchMode => true;
		public static bool runInBackground { get; set; } = true;
		public static int targetFrameRate { get; set; } = -1;
		public static SystemLanguage systemLanguage =>
			Enum.TryParse(CultureInfo.CurrentUICulture.Parent.EnglishName, out SystemLanguage l) && CultureInfo.CurrentUICulture.Name != "" ? l : SystemLanguage.English;

		/// <summary>
		/// Only logs the address; Unity opens it in the system's browser.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

		public static void Quit() => Quit(0);
		public static void Quit(int exitCode)
		{
			if (PlayerLoop.IsQuitting) return;
			if (wantsToQuit != null)
				foreach (Func<bool> f in wantsToQuit.GetInvocationList())
					if (!f()) return;
			quitting?.Invoke();
			PlayerLoop.Quit();
		}

		internal static void ResetEvents()
		{
			logMessageReceived = null; logMessageReceivedThreaded = null; quitting = null; wantsToQuit = null; focusChanged = null;
		}

		internal static void Log(string condition, string stackTrace, LogType type)
		{
			logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
			if (Thread.CurrentThread.ManagedThreadId == PlayerLoop.MainThreadId) logMessageReceived?.Invoke(condition, stackTrace, type);
			else s_Pending.Enqueue((condition, stackTrace, type));
		}

		static readonly ConcurrentQueue<(string, string, LogType)> s_Pending = new ConcurrentQueue<(string, string, LogType)>();
		internal static void DispatchPendingLogs()
		{
			while (s_Pending.TryDequeue(out var m)) logMessageReceived?.Invoke(m.Item1, m.Item2, m.Item3);
		}
	}

	/// <summary>Unity's engine comes as several module assemblies (UnityEngine.CoreModule, ...); here one assembly holds
	/// them all, so loading a module by name gives this assembly.</summary>
	static class EngineModules
	{
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Register()
		{
			AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
				new System.Reflection.AssemblyName(args.Name).Name.StartsWith("UnityEngine.") ? typeof(Object).Assembly : null;
		}
	}

	public static class Time
	{
		static double s_Time, s_Unscaled;

		public static float time => (float)s_Time;
		public static double timeAsDouble => s_Time;
		public static float unscaledTime => (float)s_Unscaled;
		public static double unscaledTimeAsDouble => s_Unscaled;
		/// <summary>
		/// Here real time since startup is the virtual unscaled clock, not the wall clock as in
		/// Unity, so it stands still between frames.
		/// </summary>
		public static float realtimeSinceStartup => (float)s_Unscaled;
		public static double realtimeSinceStartupAsDouble => s_Unscaled;
		public static float timeSinceLevelLoad => (float)s_Time;
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// No smoothing is done: the value equals deltaTime, where Unity averages recent frames.
		/// </summary>
		public static float smoothDeltaTime => deltaTime;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		/// <summary>
		/// The same as time here; Unity's fixedTime moves in steps of fixedDeltaTime.
		/// </summary>
		public static float fixedTime => (float)s_Time;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }

		internal static void Reset() { s_Time = 0; s_Unscaled = 0; deltaTime = 0; unscaledDeltaTime = 0; frameCount = 0; timeScale = 1f; }
		internal static void Advance(float step)
		{
			frameCount++;
			unscaledDeltaTime = step;
			deltaTime = step * timeScale;
			s_Unscaled += step;
			s_Time += deltaTime;
		}
	}

	public static class Debug
	{
		public static bool isDebugBuild => true;

		static void Write(LogType type, object message, Exception exception = null)
		{
			string text = message is string s ? s : message?.ToString() ?? "Null";
			string prefix = type switch { LogType.Warning => "[Warning] ", LogType.Error => "[Error] ", LogType.Exception => "[Exception] ", LogType.Assert => "[Assert] ", _ => "" };
			string stack = exception?.StackTrace ?? "";
			Console.Out.WriteLine(prefix + text + (exception != null && stack != "" ? "\n" + stack : ""));
			Application.Log(text, stack, type);
		}

		public static void Log(object message) => Write(LogType.Log, message);
		public static void Log(object message, Object context) => Write(LogType.Log, message);
		public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
		public static void LogWarning(object message) => Write(LogType.Warning, message);
		public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
		public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
		public static void LogError(object message) => Write(LogType.Error, message);
		public static void LogError(object message, Object context) => Write(LogType.Error, message);
		public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
		public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception);
		public static void LogException(Exception exception, Object context) => LogException(exception);
		public static void LogAssertion(object message) => Write(LogType.Assert, message);
		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
		/// <summary>
		/// DrawLine, DrawRay and Break do nothing here. In the Unity editor they draw in the Scene
		/// view and pause play mode.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
		public static void Break() { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContextMenu : Attribute
	{
		public readonly string menuItem;
		public ContextMenu(string itemName) { menuItem = itemName; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string menuName { get; set; }
		public string fileName { get; set; }
		public int order { get; set; }
	}
}
