using System.Collections;
using Cyrotor;

/// <summary>
/// The game's application: the framework's, with the game's registry paths, command line, Steam
/// application number and preferences.
/// </summary>
public class Application : Cyrotor.Unity.Framework.Application
{
	public Application()
	{
	}

	/// <summary>
	/// The game's own command line arguments.
	/// </summary>
	public static new global::CommandLineArguments CommandLineArguments
	{
		get
		{
			return Cyrotor.Unity.Framework.Application.CommandLineArguments as global::CommandLineArguments;
		}
	}

	/// <summary>
	/// Whether the engine is playing (forwarded, since this class hides the engine's own Application in
	/// the game's files).
	/// </summary>
	public static bool isPlaying
	{
		get
		{
			return UnityEngine.Application.isPlaying;
		}
	}

	/// <summary>
	/// The game's number on Steam, read from the registry ("Application/SteamAppID").
	/// </summary>
	public static int SteamAppID { get; private set; }

	public override IEnumerator Initialize(string[] commandLineArgs)
	{
		yield return base.Initialize(commandLineArgs);
		Application.SteamAppID = Cyrotor.Unity.Framework.Application.Registry.GetValue<int>("Application/SteamAppID", 0);
		if (Application.CommandLineArguments != null)
		{
			Cyrotor.Unity.Framework.Application.Preferences.EnableModdingTools |= Application.CommandLineArguments.EnableModdingTools;

			// The lobby named on the command line (+connect_lobby, as Steam starts the game for an
			// invitation) is the one the runtime joins once started.
			if (Application.CommandLineArguments.ConnectLobby != 0UL)
			{
				Cyrotor.Unity.Runtime.RuntimeManager.LobbyData = new Cyrotor.Interop.Steamworks.SteamID(Application.CommandLineArguments.ConnectLobby);
			}
		}

		Application.FantasyPreferences.EnableAIEntityCityReRun = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Application.FantasyPreferences.Registers.EnableAIEntityCityReRun, false);
		Application.FantasyPreferences.EnableAIOnEmpire0 = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Application.FantasyPreferences.Registers.EnableAIOnEmpire0, false);
	}

	/// <summary>
	/// Paths of the application's settings in the registry.
	/// </summary>
	public static class Registers
	{
		public static StaticString AnonymousModulePlaylist = new StaticString("Settings/Modding/AnonymousModulePlaylist");

		public static StaticString LastModulePlaylistActivated = new StaticString("Settings/Modding/LastModulePlaylistActivated");

		public static StaticString LastModulePlaylistActivatedUrl = new StaticString("Settings/Modding/LastModulePlaylistActivatedUrl");

		public static StaticString SteamCloudRemoteStorage = new StaticString("Settings/Steam/CloudRemoteStorage");
	}

	/// <summary>
	/// The game's debugging preferences, read from the registry at start.
	/// </summary>
	public static class FantasyPreferences
	{
		/// <summary>
		/// Lets the AI run its city evaluation again within a turn.
		/// </summary>
		public static bool EnableAIEntityCityReRun { get; set; }

		/// <summary>
		/// Lets the AI play the first empire.
		/// </summary>
		public static bool EnableAIOnEmpire0 { get; set; }

		public static class Registers
		{
			public static StaticString EnableAIEntityCityReRun = new StaticString("Preferences/EnableAIEntityCityReRun");

			public static StaticString EnableAIOnEmpire0 = new StaticString("Preferences/EnableAIOnEmpire0");
		}
	}
}
