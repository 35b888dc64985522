// Stand-in for the engine's player (the native program that a Unity game ships with): it plays the first
// scene, which holds one GameObject with the game's Bootloader component, then runs frames through the
// engine stand-in's loop (stubs/UnityEngine) until Application.Quit is called or the frame count given on
// the command line is reached. Nothing is drawn: there is no window.
//
//   dotnet run --project stubs/Player [-- [--frames N] [--root DIR] [--data DIR]]
//
// --data: the game's data folder (Application.dataPath); by default 002_Cyrotor/Data in this checkout.
// --root: where the player keeps what it writes (persistentDataPath, temporaryCachePath, PlayerPrefs);
//         by default a folder "Cyrotor" under the system's temporary folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using UnityEngine;

public static class Program
{
	private const int FramesPerSecond = 60;

	public static int Main(string[] args)
	{
		int frames = -1;
		string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Cyrotor");
		string data = null;
		for (int index = 0; index < args.Length; index++)
		{
			string value = (index + 1 < args.Length) ? args[index + 1] : null;
			switch (args[index])
			{
			case "--frames":
				frames = int.Parse(value);
				index++;
				break;
			case "--root":
				root = value;
				index++;
				break;
			case "--data":
				data = value;
				index++;
				break;
			}
		}

		if (data == null)
		{
			data = System.IO.Path.Combine(Program.FindCheckout(), "002_Cyrotor", "Data");
		}

		// The engine finds a scene's scripts by name in the game's assembly.
		Assembly assembly = Assembly.Load("Cyrotor");
		Type bootloaderType = assembly.GetType("Bootloader");
		if (bootloaderType == null || !typeof(Component).IsAssignableFrom(bootloaderType))
		{
			Console.Error.WriteLine("Player: the first scene's Bootloader component is not in the Cyrotor assembly (build/excluded.txt leaves 002_Cyrotor/src/Bootloader.cs out); nothing to play.");
			return 1;
		}

		PlayerLoop.Initialize(data, root, 1920, 1080);
		GameObject gameObject = new GameObject("Bootloader");
		gameObject.AddComponent(bootloaderType);

		Stopwatch stopwatch = Stopwatch.StartNew();
		long frame = 0;
		while (!PlayerLoop.IsQuitting && (frames < 0 || frame < frames))
		{
			PlayerLoop.RunFrame();
			frame++;
			long wait = (frame * 1000 / FramesPerSecond) - stopwatch.ElapsedMilliseconds;
			if (wait > 0)
			{
				System.Threading.Thread.Sleep((int)wait);
			}
		}

		Console.WriteLine("Player: stopped after " + frame + " frames" + (PlayerLoop.IsQuitting ? " (Application.Quit)." : "."));
		return 0;
	}

	private static string FindCheckout()
	{
		for (DirectoryInfo directory = new DirectoryInfo(AppContext.BaseDirectory); directory != null; directory = directory.Parent)
		{
			if (File.Exists(System.IO.Path.Combine(directory.FullName, "Cyrotor.sln")))
			{
				return directory.FullName;
			}
		}

		return Directory.GetCurrentDirectory();
	}
}
