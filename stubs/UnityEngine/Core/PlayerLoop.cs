// Part of the engine stand-in (stubs/UnityEngine): the player loop that the player stand-in (stubs/Player) calls in
// place of the engine's native player: Initialize once, then RunFrame once a frame until IsQuitting.
using System.IO;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		/// <summary>Sets the player's folders (dataPath, streamingAssetsPath, persistentDataPath, temporaryCachePath,
		/// PlayerPrefs under rootFolder) and the screen size.</summary>
		public static void Initialize(string dataPath, string rootFolder, int screenWidth, int screenHeight)
		{
			dataPath = Path.GetFullPath(dataPath).Replace('\\', '/');
			rootFolder = Path.GetFullPath(rootFolder).Replace('\\', '/');
			Application.dataPath = dataPath;
			Application.streamingAssetsPath = dataPath + "/StreamingAssets";
			Application.persistentDataPath = rootFolder + "/Persistent";
			Application.temporaryCachePath = rootFolder + "/Temp";
			Directory.CreateDirectory(Application.persistentDataPath);
			Directory.CreateDirectory(Application.temporaryCachePath);
			PlayerPrefs.Open(rootFolder + "/PlayerPrefs.txt");
			Screen.SetSize(screenWidth, screenHeight);
			Time.Reset();
		}

		/// <summary>Runs one frame: Start of new scripts, FixedUpdate steps, Update, Invoke calls, coroutines' waits,
		/// LateUpdate, WaitForEndOfFrame; destructions happen after each step.</summary>
		public static void RunFrame()
		{
			Engine.RunFrame();
			if (IsQuitting)
			{
				PlayerPrefs.Save();
			}
		}

		/// <summary>True once Application.Quit has been called.</summary>
		public static bool IsQuitting
		{
			get { return Engine.QuitRequested; }
		}
	}
}
