// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Application: the
// folders the player set up (PlayerLoop.Initialize), the platform, and Quit (which ends the player's loop).
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static string dataPath { get; internal set; } = Path.Combine(Directory.GetCurrentDirectory(), "Data").Replace('\\', '/');
		public static string streamingAssetsPath { get; internal set; } = Path.Combine(Directory.GetCurrentDirectory(), "Data", "StreamingAssets").Replace('\\', '/');
		public static string persistentDataPath { get; internal set; } = Path.Combine(Path.GetTempPath(), "Cyrotor", "Persistent").Replace('\\', '/');
		public static string temporaryCachePath { get; internal set; } = Path.Combine(Path.GetTempPath(), "Cyrotor", "Temp").Replace('\\', '/');

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isFocused { get; internal set; } = true;

		public static bool runInBackground { get; set; }

		public static int targetFrameRate { get; set; } = -1;

		public static string productName { get; set; } = "Cyrotor";

		public static string companyName { get; set; } = string.Empty;

		public static string version { get; set; } = "1.0";

		public static string unityVersion
		{
			get { return "5.6.0f3"; }
		}

		public static SystemLanguage systemLanguage
		{
			get { return SystemLanguage.English; }
		}

		public static RuntimePlatform platform
		{
			get
			{
				if (OperatingSystem.IsWindows())
				{
					return RuntimePlatform.WindowsPlayer;
				}

				return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
			}
		}

		/// <summary>Asks the player to quit: the current frame ends, OnApplicationQuit runs, then the loop stops.</summary>
		public static void Quit()
		{
			Engine.QuitRequested = true;
		}

		/// <summary>Nothing is drawn here, so no screenshot can be taken: it says so in the log.</summary>
		public static void CaptureScreenshot(string filename)
		{
			CaptureScreenshot(filename, 1);
		}

		public static void CaptureScreenshot(string filename, int superSize)
		{
			Debug.LogWarning("Application.CaptureScreenshot: no screen to capture (" + filename + ").");
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
		{
			LogCallback handler = logMessageReceived;
			if (handler != null)
			{
				handler(condition, stackTrace, type);
			}
		}
	}
}
