// Stand-in for Unity's Time, Debug, Application, Screen, SystemInfo, SleepTimeout and the script attributes (written from the game's calls).
using System;
using System.IO;

namespace UnityEngine
{
	// Game time advances a fixed 1/60 s per frame, scaled by timeScale: no wall clock, so runs repeat.
	public class Time
	{
		internal static double timeAsDouble;
		static float delta = 1f / 60f, scale = 1f;
		static int frames;

		public static float deltaTime { get { return delta; } }
		public static float unscaledDeltaTime { get { return 1f / 60f; } }
		public static float time { get { return (float)timeAsDouble; } }
		public static float timeScale { get { return scale; } set { scale = value; } }
		public static int frameCount { get { return frames; } }
		public static float realtimeSinceStartup { get { return frames / 60f; } }

		internal static void BeginFrame()
		{
			frames++;
			delta = (float)(scale / 60.0);
			timeAsDouble += scale / 60.0;
		}

		internal static void Reset()
		{
			timeAsDouble = 0;
			frames = 0;
			scale = 1f;
			delta = 1f / 60f;
		}
	}

	// Errors go to standard error as the host shows the game's exceptions; logs and warnings are quiet unless EngineHost.Verbose.
	public class Debug
	{
		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogError(object message) { Console.Error.WriteLine("[error] " + message); }

		static void Write(string kind, object message)
		{
			if (EngineHost.Verbose) Console.Error.WriteLine(kind + message);
		}
	}

	public sealed class Application
	{
		static string dataPath = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");

		public static int targetFrameRate { get; set; } = 60;
		internal static int loadedLevel;

		// Where PlayerPrefs are kept; the host may set it (the prefs are then read from there).
		public static string persistentDataPath { get { return dataPath; } set { dataPath = value; } }

		// The scene registered with EngineHost.RegisterScene, at the end of the current frame.
		public static void LoadLevel(int index) { EngineHost.LoadLevel(index); }

		public static void OpenURL(string url) { EngineHost.OpenURL(url); }

		public static void Quit() { EngineHost.RequestQuit(); }
	}

	// A phone held upright.
	public sealed class Screen
	{
		public static int width { get { return 480; } }
		public static int height { get { return 800; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	public sealed class SystemInfo
	{
		public static int systemMemorySize { get { return 2048; } }
		public static string deviceModel { get { return "Stand-in phone"; } }
		public static string deviceName { get { return "Stand-in player"; } }
		public static string deviceUniqueIdentifier { get { return "0123456789abcdef0123456789abcdef"; } }
		public static string operatingSystem { get { return "Windows Phone 8.0"; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
	public class HeaderAttribute : PropertyAttribute
	{
		public readonly string header;

		public HeaderAttribute(string header) { this.header = header; }
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class RangeAttribute : PropertyAttribute
	{
		public readonly float min, max;

		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}
}
