// Stand-in for the engine (Unity): Time, Debug, Application, Screen, SystemInfo and quality settings.
using System;
using System.IO;

namespace UnityEngine
{
	public static partial class Time
	{
		public const float Step = 1f / 60f;
		public static float time { get; private set; }
		/// <summary>
		/// Always a fixed 1/60 s times timeScale here; Unity measures the real length of the last
		/// frame.
		/// </summary>
		public static float deltaTime { get { return Step * timeScale; } }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;

		internal static void Advance()
		{
			frameCount++;
			time += deltaTime;
			// Grows by the fixed step each frame here, not by wall-clock time as in Unity.
			realtimeSinceStartup += Step;
		}
		internal static void Reset()
		{
			time = realtimeSinceStartup = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}

	public static partial class Debug
	{
		/// <summary>
		/// Always true here; Unity gives true only in the editor and in development builds.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine(message); }
		public static void LogException(Exception exception) { Console.WriteLine(exception); }
	}

	public enum SystemLanguage { Chinese = 6, English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Russian = 30, Spanish = 34 }
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WP8Player = 20 }
	public enum ThreadPriority { Low = 0 }

	public static partial class Application
	{
		static readonly string _root = Environment.GetEnvironmentVariable("SOLAR_DATA") ?? Path.Combine(Path.GetTempPath(), "solarsystem-player");

		// A player with a managed path for every backend.
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static string dataPath { get; set; } = FindAssets();
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		public static string persistentDataPath { get { return Folder("persistent"); } }
		public static string temporaryCachePath { get { return Folder("cache"); } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static ThreadPriority backgroundLoadingPriority { get; set; }

		// Where the player keeps its files: a folder under SOLAR_DATA, or under the system's temp folder.
		static string Folder(string name)
		{
			var path = Path.Combine(_root, name);
			Directory.CreateDirectory(path);
			return path;
		}
		static string FindAssets()
		{
			for (var dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
				if (Directory.Exists(Path.Combine(dir, "Assets")) && Directory.Exists(Path.Combine(dir, "src")))
					return Path.Combine(dir, "Assets");
			return Path.Combine(Directory.GetCurrentDirectory(), "Assets");
		}

		public static void LoadLevel(string name) { Engine.ScheduleLevel(name); }
		public static void Quit() { Engine.Quit(); }
		/// <summary>
		/// Only logs the address here; Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal int frames;
		int _startFrame = Time.frameCount;
		/// <summary>
		/// Done once the set number of frames has passed since creation; Unity's reflects the real
		/// operation.
		/// </summary>
		public bool isDone { get { return Time.frameCount - _startFrame >= frames; } }
	}

	public enum ScreenOrientation { Unknown = 0, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }
	public enum DeviceOrientation { Unknown, LandscapeLeft = 3, LandscapeRight = 4 }

	public struct Resolution
	{
		public int width;
		public int height;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}
	public static partial class Screen
	{
		public static int width { get; set; } = 1024;
		public static int height { get; set; } = 768;
		public static float dpi { get; set; }
		public static bool fullScreen { get; set; }
		public static int sleepTimeout { get; set; }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
		public static void SetResolution(int w, int h, bool full)
		{
			width = w;
			height = h;
			fullScreen = full;
		}
	}

	public static partial class SystemInfo
	{
		/// <summary>
		/// These return fixed values here; Unity reports the real device and graphics hardware.
		/// </summary>
		public static string deviceModel { get { return "PC"; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static int systemMemorySize { get { return 4096; } }
		public static int graphicsMemorySize { get { return 1024; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static int graphicsDeviceVendorID { get { return 0; } }
		public static string graphicsDeviceVersion { get { return "OpenGL 2.0 stand-in"; } }
		public static int graphicsPixelFillrate { get { return -1; } }
		public static int graphicsShaderLevel { get { return 30; } }
		public static bool supportsVertexPrograms { get; set; } = true;
		public static bool supportsRenderTextures { get { return true; } }
		public static bool supportsComputeShaders { get { return false; } }
	}
}
