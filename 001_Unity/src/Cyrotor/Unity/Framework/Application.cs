namespace Cyrotor.Unity.Framework
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Reflection;

	/// <summary>
	/// The application: its name, version, folders, command line and registry (the user's settings).
	/// The bootloader creates one (of the most derived class the game declares) before the managers.
	/// The registry holds the defaults shipped in the game's "Public/Registry.xml" and, over them, the
	/// user's settings, read from and saved to "Registry.xml" in the user's folder.
	/// </summary>
	public class Application : Manager
	{
		public const string RegistryFileName = "Registry.xml";

		static Application()
		{
			Application.Registry = new Registry();
			Application.HasFocus = true;
			Application.Name = "Cyrotor";
			Application.Version = new Version();
		}

		public Application()
		{
		}

		/// <summary>
		/// The component that started the application (the first scene's bootloader).
		/// </summary>
		public static Bootloader Bootstrapper { get; internal set; }

		public static CommandLineArguments CommandLineArguments { get; private set; }

		/// <summary>
		/// The game's folder: the project root, one level above the data folder.
		/// </summary>
		public static string GameDirectory
		{
			get
			{
				return System.IO.Path.GetFullPath(Cyrotor.Unity.Framework.Path.FullPath);
			}
		}

		public static string GameSaveDirectory
		{
			get
			{
				return System.IO.Path.Combine(Application.UserDirectory, "Save Files");
			}
		}

		public static bool HasFocus { get; private set; }

		public static Application Instance { get; private set; }

		public static string Name { get; protected set; }

		public static Registry Registry { get; private set; }

		public static string TempDirectory
		{
			get
			{
				return UnityEngine.Application.temporaryCachePath;
			}
		}

		public static string UserDirectory
		{
			get
			{
				return UnityEngine.Application.persistentDataPath;
			}
		}

		/// <summary>
		/// The user's account number on the online service; 0 while no user is logged on.
		/// </summary>
		public static ulong UserUniqueID { get; protected set; }

		public static Version Version { get; protected set; }

		public static void Quit()
		{
			Diagnostics.Log("[Application] Quitting...");
			UnityEngine.Application.Quit();
		}

		/// <summary>
		/// Writes the registry to the user's settings file.
		/// </summary>
		public static void SaveRegistry()
		{
			try
			{
				Application.Registry.Save(System.IO.Path.Combine(Application.UserDirectory, Application.RegistryFileName));
			}
			catch (Exception exception)
			{
				Diagnostics.LogError("[Application] Failed to save the registry: {0}", exception.Message);
			}
		}

		/// <summary>
		/// Reads the command line, the registry and the version; called by the bootloader before any manager
		/// is created.
		/// </summary>
		public virtual IEnumerator Initialize(string[] commandLineArgs)
		{
			Application.Instance = this;
			Application.CommandLineArguments = Application.CreateCommandLineArguments();
			Application.CommandLineArguments.Parse(commandLineArgs);
			Diagnostics.Log(Application.CommandLineArguments.ToString());

			Application.Registry.Import(Cyrotor.Unity.Framework.Path.GetFullPath("Public/" + Application.RegistryFileName));
			Application.Registry.Import(System.IO.Path.Combine(Application.UserDirectory, Application.RegistryFileName));

			Application.Name = Application.Registry.GetValue<string>("Application/Name", Application.Name);
			Application.Version = Cyrotor.Unity.Framework.Version.Parse(
				Application.Registry.GetValue<string>("Application/Version", "1.0.0"),
				Application.Registry.GetValue<Accessibility>("Application/Accessibility", Accessibility.Public));
			Diagnostics.Log("[Application] {0} version {1} ({2}), game directory '{3}'.", Application.Name, Application.Version, Application.Version.Accessibility, Application.GameDirectory);
			yield break;
		}

		protected virtual void OnApplicationFocus(bool focus)
		{
			Application.HasFocus = focus;
		}

		protected virtual void OnApplicationQuit()
		{
			Application.SaveRegistry();
		}

		/// <summary>
		/// The game's own command line class (the most derived one) when it declares one.
		/// </summary>
		private static CommandLineArguments CreateCommandLineArguments()
		{
			Type type = Bootloader.FindMostDerivedType(typeof(CommandLineArguments));
			return (CommandLineArguments)Activator.CreateInstance(type);
		}

		public static class Preferences
		{
			/// <summary>
			/// Shows the tools meant for modders (set from the command line).
			/// </summary>
			public static bool EnableModdingTools { get; set; }
		}
	}
}
