using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Options;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	using Path = System.IO.Path;

	/// <summary>
	/// The framework's services through the program as it starts: the module playlist the runtime
	/// starts with, the workshop without Steam, the GUI's settings, and the game's checksums between
	/// the clients and the server.
	/// </summary>
	[Collection("Framework")]
	public class FrameworkServicesTests
	{
		private const string ModuleName = "FrameworkServicesTests";

		[Fact]
		public void AModuleChosenInAPlaylistIsLoadedWithVanillaAtTheNextStartOfTheRuntime()
		{
			GameManagerTests.Start();
			IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
			string directory = Path.Combine(Cyrotor.Unity.Framework.Path.GetFullPath("Public/Modules"), FrameworkServicesTests.ModuleName);
			Directory.CreateDirectory(directory);
			File.WriteAllText(Path.Combine(directory, FrameworkServicesTests.ModuleName + ".xml"), "<RuntimeModule Name=\"FrameworkServicesTests\" Type=\"Extension\"><Title>FrameworkServicesTests</Title></RuntimeModule>");
			try
			{
				// What the module setup screen keeps of the playlist it activates; the second name is
				// no module's, and is dropped.
				ModulePlaylist playlist = new ModulePlaylist(FrameworkServicesTests.ModuleName, string.Empty, null, ModulePlaylist.ParseConfigurationUrl("Vanilla,FrameworkServicesTests,Missing"));
				FrameworkServicesTests.ActivateModulePlaylist(playlist);
				FrameworkServicesTests.RestartRuntime();

				Assert.Equal(new string[] { "Vanilla", FrameworkServicesTests.ModuleName }, runtimeService.Runtime.RuntimeModules.Select(module => (string)module.Name).ToArray());
				ModulePlaylist current = Services.GetService<IRuntimeModulePlaylistService>().CurrentModulePlaylist;
				Assert.Equal(FrameworkServicesTests.ModuleName, current.Name);
				Assert.Equal(new string[] { "Missing" }, current.MissingModules.ToArray());
			}
			finally
			{
				Directory.Delete(directory, true);
				FrameworkServicesTests.ActivateModulePlaylist(ModulePlaylist.GetVanillaModulePlaylist(Databases.GetDatabase<RuntimeModule>(false).GetValue("Vanilla")));
				FrameworkServicesTests.RestartRuntime();
			}

			Assert.Equal(new string[] { "Vanilla" }, runtimeService.Runtime.RuntimeModules.Select(module => (string)module.Name).ToArray());
		}

		[Fact]
		public void WithoutSteamTheWorkshopSubscriptionsAndPublicationsFailWithTheirErrorLogged()
		{
			GameManagerTests.Start();
			IRuntimeModuleSubscriptionService subscriptions = Services.GetService<IRuntimeModuleSubscriptionService>();
			IRuntimeModulePublicationService publications = Services.GetService<IRuntimeModulePublicationService>();
			List<string> errors = new List<string>();
			Action<Diagnostics.LogMessage> logged = message =>
			{
				if (message.Type == Diagnostics.LogType.Error)
				{
					errors.Add(message.Message);
				}
			};
			Diagnostics.MessageLogged += logged;
			try
			{
				subscriptions.Subscribe(123456789UL);
				Assert.False(publications.Publish((RuntimeModuleEx)Databases.GetDatabase<RuntimeModule>(false).GetValue("Vanilla"), "Notes", null));
			}
			finally
			{
				Diagnostics.MessageLogged -= logged;
			}

			Assert.Contains(errors, error => error.Contains("subscribe to the workshop item 123456789: Steam is not running"));
			Assert.Contains(errors, error => error.Contains("publish the runtime module 'Vanilla': Steam is not running"));
			Assert.False(subscriptions.IsSubscribed(123456789UL));
			Assert.Empty(subscriptions.Downloads);
			Assert.Null(publications.CurrentRuntimeModulePublicationTask);

			// A save's modules: a missing workshop module can be subscribed to, another can't be had.
			string[] missingWorkshopItems;
			string[] missingNonWorkshopItems;
			Assert.Equal(RuntimeModuleConfigurationState.Green, subscriptions.GetRuntimeModuleListState(new string[] { "Vanilla" }, out missingWorkshopItems, out missingNonWorkshopItems));
			Assert.Equal(RuntimeModuleConfigurationState.Yellow, subscriptions.GetRuntimeModuleListState(new string[] { "Vanilla", "Workshop:123456789" }, out missingWorkshopItems, out missingNonWorkshopItems));
			Assert.Equal(new string[] { "Workshop:123456789" }, missingWorkshopItems);
			Assert.Equal(RuntimeModuleConfigurationState.Red, subscriptions.GetRuntimeModuleListState(new string[] { "Vanilla", "Workshop:123456789", "Missing" }, out missingWorkshopItems, out missingNonWorkshopItems));
			Assert.Equal(new string[] { "Missing" }, missingNonWorkshopItems);
		}

		[Fact]
		public void AGuiSettingChangedIsKeptInTheRegistryAndReadBackAtTheNextStart()
		{
			GameManagerTests.Start();
			global::GuiManager guiManager = (global::GuiManager)Services.GetService<IGuiSettingsService>();
			try
			{
				// The settings screen's option: offered on a screen large enough, it waits for the
				// screen's validation; with no palettes to choose among, the palette is not offered.
				Assert.Equal(OptionTypeConstrainedResult.Disabled, Option.GetOptions(guiManager, typeof(IGuiSettingsService), true, true).Single().CheckConstraint());
				Screen.SetResolution(2560, 1440, false);
				Option highDefinition = Option.GetOptions(guiManager, typeof(IGuiSettingsService), true, true).Single();
				Assert.Equal(OptionTypeConstrainedResult.Satisfied, highDefinition.CheckConstraint());
				highDefinition.Value = true;
				Assert.False(guiManager.HighDefinitionUI);
				Assert.True(highDefinition.Commit());
				guiManager.EmpireColorPalette = "Pastel";
				Assert.False(AgeUtils.HighDefinition);

				Cyrotor.Unity.Framework.Application.SaveRegistry();
				Registry saved = new Registry();
				Assert.True(saved.Import(Path.Combine(Cyrotor.Unity.Framework.Application.UserDirectory, Cyrotor.Unity.Framework.Application.RegistryFileName)));
				Assert.True(saved.GetValue<bool>("Settings/UI/HighDefinitionUI", false));
				Assert.Equal("Pastel", saved.GetValue<string>("Settings/UI/EmpireColorPalette", null));

				// At a start the view service shows its world view before the GUI loads its screens (a game's end
				// leaves none shown).
				global::IViewService viewService = Services.GetService<global::IViewService>();
				viewService.PostViewChange(typeof(WorldView));
				for (int frame = 0; frame < 10 && viewService.CurrentView == null; frame++)
				{
					PlayerLoop.RunFrame();
				}

				FrameworkServicesTests.RestartManager(guiManager);
				Assert.True(guiManager.HighDefinitionUI);
				Assert.Equal("Pastel", guiManager.EmpireColorPalette);
				Assert.True(AgeUtils.HighDefinition);
			}
			finally
			{
				Screen.SetResolution(1920, 1080, false);
				guiManager.HighDefinitionUI = false;
				guiManager.EmpireColorPalette = "Standard";
				AgeUtils.HighDefinition = false;
				Cyrotor.Unity.Framework.Application.SaveRegistry();
			}
		}

		[Fact]
		public void TheChecksumOfAClientMatchesTheServersAfterATurnAndDiffersWhenItsStateDiffers()
		{
			GameManagerTests.Start();
			GameServer gameServer = GameManagerTests.Launch(null);
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
			for (int frame = 0; frame < 1200 && !(game.Turn == 1 && endTurnService.CanEndTurn()); frame++)
			{
				PlayerLoop.RunFrame();
				endTurnService.TryToEndTurn();
			}

			Assert.Equal(1, game.Turn);
			IGameDiagnosticsService diagnostics = Services.GetService<IGameDiagnosticsService>();
			List<SynchronizationState> states = new List<SynchronizationState>();
			EventHandler<SynchronizationStateChangedArgs> changed = (sender, e) => states.Add(e.SyncState);
			Services.GetService<ISynchronizationService>().SynchronizationStateChanged += changed;
			DumpingMethod dumpingMethod = GameManager.DumpingMethod;
			GameManager.DumpingMethod = DumpingMethod.Checksum;
			Player player = game.GetService<IPlayerRepositoryService>().Single(item => item.Type == PlayerType.Human);
			SimulationObject other = new SimulationObject(FrameworkServicesTests.ModuleName);
			try
			{
				string checksum = diagnostics.ComputeChecksum();
				FrameworkServicesTests.SendDiagnostics(gameServer, player, checksum);
				Assert.Equal(SynchronizationState.Synchronized, player.SynchronizationState);
				Assert.Equal(1, player.GameDiagnosticsInfo.Turn);

				// A client whose empire holds one more simulation object.
				game.Empires[0].SimulationObject.AddChild(other);
				string otherChecksum = diagnostics.ComputeChecksum();
				game.Empires[0].SimulationObject.RemoveChild(other);
				Assert.NotEqual(checksum, otherChecksum);
				Assert.Equal(checksum, diagnostics.ComputeChecksum());
				FrameworkServicesTests.SendDiagnostics(gameServer, player, otherChecksum);
				Assert.Equal(SynchronizationState.ChecksumMismatch, player.SynchronizationState);
				Assert.Equal(new SynchronizationState[] { SynchronizationState.Synchronized, SynchronizationState.ChecksumMismatch }, states.ToArray());

				// The dump a client writes instead, when the session asks for files.
				string dump = diagnostics.Dump(FrameworkServicesTests.ModuleName);
				Assert.StartsWith("Turn 1", dump);
				Assert.Equal(dump, File.ReadAllText(Path.Combine(Cyrotor.Unity.Framework.Application.UserDirectory, "Dumps", "FrameworkServicesTests Turn 1.txt")));
			}
			finally
			{
				GameManager.DumpingMethod = dumpingMethod;
				Services.GetService<ISynchronizationService>().SynchronizationStateChanged -= changed;
				GameWorldOrderTests.QuitToTheMainMenu();
			}
		}

		/// <summary>
		/// What the module setup screen keeps in the registry of the playlist it activates.
		/// </summary>
		private static void ActivateModulePlaylist(ModulePlaylist playlist)
		{
			Cyrotor.Unity.Framework.Application.Registry.SetValue(global::Application.Registers.LastModulePlaylistActivated, playlist.Name);
			Cyrotor.Unity.Framework.Application.Registry.SetValue(global::Application.Registers.LastModulePlaylistActivatedUrl, ModulePlaylist.GetConfigurationUrl(playlist.Configuration));
		}

		/// <summary>
		/// Starts the runtime manager again, as the program does at its next start (it finds the modules anew: one
		/// whose folder has gone is no more), and runs frames until its runtime reaches the main menu.
		/// </summary>
		private static void RestartRuntime()
		{
			IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
			GameManagerTests.PlayTheGuiAnimations();
			runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame));
			PlayerLoop.RunFrame();
			FrameworkServicesTests.RestartManager((Manager)runtimeService, () => Databases.GetDatabase<RuntimeModule>(true).Clear());
			for (int frame = 0; frame < 600 && !(runtimeService.Runtime != null && runtimeService.Runtime.FiniteStateMachine.CurrentState is RuntimeState_OutGame); frame++)
			{
				PlayerLoop.RunFrame();
			}

			Assert.IsType<RuntimeState_OutGame>(runtimeService.Runtime.FiniteStateMachine.CurrentState);
		}

		/// <summary>
		/// Releases the manager and ignites it again, as the bootloader does, over frames (what a new process would
		/// not hold any more is forgotten in between).
		/// </summary>
		private static void RestartManager(Manager manager, Action released = null)
		{
			manager.Release();
			if (released != null)
			{
				released();
			}

			manager.StartCoroutine(manager.Ignite());
			for (int frame = 0; frame < 60 && !manager.HasBeenIgnited; frame++)
			{
				PlayerLoop.RunFrame();
			}

			Assert.True(manager.HasBeenIgnited);
		}

		/// <summary>
		/// Sends the server the client's diagnostics of the turn, as the client's turn dump state does
		/// in a session of several players, and runs frames until the server has read them.
		/// </summary>
		private static void SendDiagnostics(GameServer gameServer, Player player, string checksum)
		{
			global::Session session = (global::Session)Services.GetService<ISessionService>().Session;
			Message message = new GameClientDiagnosticsInfoMessage(gameServer.Game.Turn, DumpingMethod.Checksum, checksum);
			((GameClient)session.GameClient).SendMessageToServer(ref message);
			for (int frame = 0; frame < 60 && player.GameDiagnosticsInfo.Checksum != checksum; frame++)
			{
				PlayerLoop.RunFrame();
			}

			Assert.Equal(checksum, player.GameDiagnosticsInfo.Checksum);
		}
	}
}
