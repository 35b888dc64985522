using System.Diagnostics;
using System.IO;
using Cyrotor.Unity.Framework;
using Xunit;

namespace Cyrotor.Tests
{
	using Path = System.IO.Path;

	/// <summary>
	/// The program started by the player (stubs/Player, in a process of its own) with the command line's
	/// +load_game and +connect_lobby.
	/// </summary>
	[Collection("Framework")]
	public class CommandLineTests
	{
		private static readonly string Root = Path.Combine(Path.GetTempPath(), "CyrotorCommandLineTests");

		/// <summary>
		/// A save written by the program, in the save folder of the player's user, is loaded at the start to its
		/// turn when the command line names its title.
		/// </summary>
		[Fact]
		public void TheSaveThatLoadGameNamesIsLoadedAtTheStartToItsTurn()
		{
			GameManagerTests.Start();
			GameManagerTests.Launch(null);
			global::Game game = (global::Game)Services.GetService<Cyrotor.Unity.Game.IGameService>().Game;
			game.Turn = 3;
			string root = Path.Combine(CommandLineTests.Root, "LoadGame");
			string saves = Path.Combine(root, "Persistent", "Save Files");
			Directory.CreateDirectory(saves);
			GameManagerTests.Run(Services.GetService<IGameSerializationService>().SaveGameAsync("CommandLineTests", Path.Combine(saves, "CommandLineTests.sav")));

			string output = CommandLineTests.RunPlayer(root, 600, "+load_game", "CommandLineTests");

			Assert.Contains("[Game] Loading the game of the save 'CommandLineTests'...", output);
			Assert.Contains("[Game] The game is created (turn 3, ", output);
			Assert.Contains("GameServerState_GameLaunchedAndReady.", output);
		}

		/// <summary>
		/// With Steam absent, the lobby that +connect_lobby names cannot be joined: the program says why and goes
		/// back to the main menu.
		/// </summary>
		[Fact]
		public void ALobbyThatConnectLobbyNamesIsNotJoinedWithoutSteamAndTheProgramGoesBackToTheMainMenu()
		{
			string output = CommandLineTests.RunPlayer(Path.Combine(CommandLineTests.Root, "ConnectLobby"), 240, "+connect_lobby", "109775241058430976");

			int joining = output.IndexOf("[Runtime] Joining the lobby 109775241058430976.");
			Assert.True(joining >= 0, output);
			Assert.Contains("The session cannot be opened: a Private session needs Steam, and Steam is not running.", output);
			Assert.True(output.IndexOf("[Runtime] State 'RuntimeState_OutGame' begun.", joining) > joining, output);
		}

		/// <summary>
		/// Runs the player (the build of stubs/Player beside the tests' own) for that many frames, with the folder it
		/// writes to and the command line given, and gives what it printed.
		/// </summary>
		private static string RunPlayer(string root, int frames, params string[] arguments)
		{
			string configuration = Path.GetFileName(Path.GetDirectoryName(System.AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)));
			string player = Path.Combine(FrameworkTests.FindCheckout(), "stubs", "Player", "bin", configuration, "net10.0", "Player.dll");
			ProcessStartInfo startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
			startInfo.ArgumentList.Add(player);
			foreach (string argument in arguments)
			{
				startInfo.ArgumentList.Add(argument);
			}

			startInfo.ArgumentList.Add("--frames");
			startInfo.ArgumentList.Add(frames.ToString());
			startInfo.ArgumentList.Add("--root");
			startInfo.ArgumentList.Add(root);
			using (Process process = Process.Start(startInfo))
			{
				System.Threading.Tasks.Task<string> errors = process.StandardError.ReadToEndAsync();
				string output = process.StandardOutput.ReadToEnd() + errors.Result;
				process.WaitForExit();
				return output;
			}
		}
	}
}
