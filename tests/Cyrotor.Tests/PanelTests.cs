using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	using Path = System.IO.Path;

	/// <summary>
	/// The panels that the GUI service creates without their prefabs, through the program as it starts: a
	/// control's handler is called as its click calls it (the message sent to the panel with the control).
	/// </summary>
	[Collection("Framework")]
	public class PanelTests
	{
		private const string ModuleName = "PanelTests";

		[Fact]
		public void TheModsScreenOpensFromTheMainMenuAndListsTheModulesFound()
		{
			MenuMainScreen mainScreen = PanelTests.ToTheMainMenu();
			PanelTests.WithModule(delegate(List<string> errors)
			{
				MenuModScreen screen = PanelTests.OpenFromTheMainMenu<MenuModScreen>(mainScreen, "OnModsCB", mainScreen.ModsButton);
				try
				{
					// The game's own module is the default game, not a line.
					ModLine line = Assert.Single(screen.ModsTable.GetChildren().Where(child => child.Visible).Select(child => child.GetComponent<ModLine>()), modLine => modLine.Title.Text == PanelTests.ModuleName);
					Assert.False(screen.NoModsTitle.AgeTransform.Visible);

					screen.gameObject.SendMessage("OnSelectModLineCB", line.LineSelect.gameObject, SendMessageOptions.RequireReceiver);
					Assert.Equal(PanelTests.ModuleName, screen.ModTitle.Text);
					Assert.True(screen.ValidateButton.AgeTransform.Enable);
					Assert.Empty(errors);
				}
				finally
				{
					PanelTests.BackToTheMainMenu(screen);
				}
			});
		}

		[Fact]
		public void TheModuleSetupScreenOpensFromTheMainMenuAndListsTheModulesFound()
		{
			MenuMainScreen mainScreen = PanelTests.ToTheMainMenu();
			PanelTests.WithModule(delegate(List<string> errors)
			{
				MenuModuleSetupScreen screen = PanelTests.OpenFromTheMainMenu<MenuModuleSetupScreen>(mainScreen, "OnModuleSetupCB", mainScreen.ModuleSetupButton);
				try
				{
					// The game's own module is implied by every configuration: the vanilla playlist's card stands for it.
					Assert.Single(screen.AvailableGuiModulesTable.GetChildren().Where(child => child.Visible), line => line.GetComponent<ModuleLine>().GuiModule.Name == PanelTests.ModuleName);
					ModulePlaylistCard card = Assert.Single(screen.GuiModulePlaylistsTable.GetChildren().Where(child => child.Visible)).GetComponent<ModulePlaylistCard>();
					Assert.Equal("Vanilla", Assert.Single(card.GuiModulePlaylist.ModulePlaylist.Configuration).ModuleName);
					Assert.Equal(0, screen.EnabledGuiModulesTable.ComputeVisibleChildren());
					Assert.True(screen.NoEnabledModulesLabel.Visible);
					Assert.Empty(errors);
				}
				finally
				{
					PanelTests.BackToTheMainMenu(screen);
				}
			});
		}

		[Fact]
		public void TheWorldScreenLoadsInAGameLaunchedFromTheMainMenu()
		{
			GameManagerTests.Start();
			PanelTests.RecordErrors(delegate(List<string> errors)
			{
				GameManagerTests.Launch(null);
				GameWorldScreen screen = Services.GetService<global::IGuiService>().GetGuiPanel<GameWorldScreen>();
				PanelTests.RunFramesWhile(() => screen.Empire == null);
				Assert.True(screen.IsLoaded);
				Assert.Same(PanelTests.UserPlayerController().Empire, screen.Empire);
				Assert.DoesNotContain(errors, error => error.Contains("left unloaded"));
			});
		}

		[Fact]
		public void TheInGameScreensReplaceTheLoadingScreenAtTheLaunchOfAGameFromTheMainMenu()
		{
			GameManagerTests.Start();
			GameManagerTests.Launch(null);
			global::IGuiService guiService = Services.GetService<global::IGuiService>();
			Assert.True(guiService.GetGuiPanel<LoadingScreen>().IsVisible);
			PanelTests.RunFramesWhile(() => !Services.GetService<IEndTurnService>().CanEndTurn());
			Assert.False(guiService.GetGuiPanel<LoadingScreen>().IsVisible);
			Assert.True(guiService.GetGuiPanel<GameWorldScreen>().IsVisible);
			Assert.True(guiService.GetGuiPanel<GameOverlayPanel>().IsVisible);
			Assert.True(guiService.GetGuiPanel<EndTurnPanel>().IsVisible);
		}

		[Fact]
		public void TheResearchScreenListsTheShippedTechnologiesAndAClickQueuesOne()
		{
			GameManagerTests.Start();
			GameManagerTests.Launch(null);
			PanelTests.RunFramesWhile(() => !Services.GetService<IEndTurnService>().CanEndTurn());
			PanelTests.RecordErrors(delegate(List<string> errors)
			{
				global::IGuiService guiService = Services.GetService<global::IGuiService>();
				guiService.Show(typeof(GameResearchScreen));
				GameResearchScreen screen = guiService.GetGuiPanel<GameResearchScreen>();
				PanelTests.RunFramesWhile(() => !screen.IsVisible || screen.IsShowing);
				try
				{
					// Each shipped technology has its frame on its era's disk.
					List<TechnologyFrame> frames = screen.ErasTable.GetChildren<TechnologyFrame>(true).Where(frame => frame.AgeTransform.IsVisibleInHierarchy()).ToList();
					TechnologyDefinition[] shipped = Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false).OfType<TechnologyDefinition>().ToArray();
					Assert.NotEmpty(shipped);
					Assert.Equal(shipped.Select(technology => technology.Name).OrderBy(name => (string)name), frames.Select(frame => frame.TechnologyDefinition.Name).OrderBy(name => (string)name));

					DepartmentOfScience departmentOfScience = screen.Empire.GetAgency<DepartmentOfScience>();
					TechnologyFrame clicked = frames[0];
					PanelTests.Click(clicked.Button);
					PanelTests.RunFramesWhile(() => !departmentOfScience.ResearchQueue.Contains(clicked.TechnologyDefinition));
					Assert.Equal(DepartmentOfScience.ConstructibleElement.State.InProgress, departmentOfScience.GetTechnologyState(clicked.TechnologyDefinition));
					Assert.Same(clicked.TechnologyDefinition, screen.SelectedTechnology);
					Assert.Empty(errors);
				}
				finally
				{
					screen.Hide(true);
				}
			});
		}

		[Fact]
		public void TheCityPanelOfTheUsersCityShowsItsDataAndAClickOnAConstructibleQueuesIt()
		{
			GameManagerTests.Start();
			GameManagerTests.Launch(null);
			PanelTests.RunFramesWhile(() => !Services.GetService<IEndTurnService>().CanEndTurn());
			global::PlayerController playerController = PanelTests.UserPlayerController();
			MajorEmpire empire = (MajorEmpire)playerController.Empire;
			Army settlers = Assert.Single(empire.GetAgency<DepartmentOfDefense>().Armies);
			// The settlers found the city as the colonization action's button does: the action posts the order.
			ArmyAction colonization = Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionColonization");
			Ticket ticket;
			colonization.Execute(settlers, playerController, out ticket, null);
			DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
			PanelTests.RunFramesWhile(() => departmentOfTheInterior.Cities.Count == 0);
			City city = departmentOfTheInterior.Cities[0];
			PanelTests.RecordErrors(delegate(List<string> errors)
			{
				global::IGuiService guiService = Services.GetService<global::IGuiService>();
				GameWorldScreen worldScreen = guiService.GetGuiPanel<GameWorldScreen>();
				// The world screen is up since the launch: the city is selected as a notification selects it.
				Services.GetService<global::IViewService>().SelectAndCenter(city, true);
				MetaPanelCity panel = guiService.GetGuiPanel<MetaPanelCity>();
				try
				{
					PanelTests.RunFramesWhile(() => !panel.IsVisible || panel.IsShowing);

					Assert.Same(city, panel.City);
					PanelTests.RunFramesWhile(() => panel.CityInfoPanel.CityName.Text != city.LocalizedName);
					Assert.Equal(GuiFormater.FormatGui(city.GetPropertyValue(SimulationProperties.Population), false, true, false, 0), panel.CityInfoPanel.PopulationValue.Text);

					// The shipped city improvement is an option; a click on it queues it in the city.
					CityOptionsPanel options = panel.GetComponentInChildren<CityOptionsPanel>(true);
					AgeControlButton button = Assert.Single(options.OptionsTable.GetChildren().Where(child => child.Visible).Select(child => child.GetComponent<AgeControlButton>()), option => (string)((DepartmentOfIndustry.ConstructibleElement)option.OnActivateDataObject).Name == "CityImprovementRoads");
					PanelTests.Click(button);
					ConstructionQueue queue = empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(city);
					PanelTests.RunFramesWhile(() => queue.Length == 0);
					Assert.Equal("CityImprovementRoads", (string)queue.Peek().ConstructibleElement.Name);
					Assert.Empty(errors);
				}
				finally
				{
					worldScreen.Hide(true);
				}
			});
		}

		[Fact]
		public void TheEndTurnButtonEndsTheTurn()
		{
			GameManagerTests.Start();
			GameManagerTests.Launch(null);
			global::Game game = (global::Game)Services.GetService<Cyrotor.Unity.Game.IGameService>().Game;
			PanelTests.RunFramesWhile(() => !Services.GetService<IEndTurnService>().CanEndTurn());
			PanelTests.RecordErrors(delegate(List<string> errors)
			{
				global::IGuiService guiService = Services.GetService<global::IGuiService>();
				GameOverlayPanel overlay = guiService.GetGuiPanel<GameOverlayPanel>();
				overlay.Show();
				EndTurnPanel panel = guiService.GetGuiPanel<EndTurnPanel>();
				try
				{
					PanelTests.RunFramesWhile(() => !panel.IsVisible || panel.IsShowing);
					panel.gameObject.SendMessage("OnEndTurnCB", panel.EndTurnButton.gameObject, SendMessageOptions.RequireReceiver);
					PanelTests.RunFramesWhile(() => game.Turn == 0);
					Assert.Equal(1, game.Turn);
					Assert.Empty(errors);
				}
				finally
				{
					overlay.Hide(true);
				}
			});
		}

		/// <summary>
		/// The console key (Return) shows the console out of its discreet mode, its input focused; Ctrl+Left and
		/// Ctrl+Right in the empty input move nothing; a text typed and validated goes to the server as a global
		/// chat message and comes back as a line with the user's name and the text, the input emptied.
		/// </summary>
		[Fact]
		public void TheConsoleKeyOpensTheConsoleAndATextValidatedComesBackAsAChatLine()
		{
			GameManagerTests.Start();
			GameManagerTests.Launch(null);
			PanelTests.RunFramesWhile(() => !Services.GetService<IEndTurnService>().CanEndTurn());
			PanelTests.RecordErrors(delegate(List<string> errors)
			{
				InGameConsolePanel console = Services.GetService<global::IGuiService>().GetGuiPanel<InGameConsolePanel>();
				// The console's asset names the input's handlers; its placeholder has none.
				console.InputTextfield.OnValidateMethod = "OnValidateCB";
				console.InputTextfield.OnKeyDownObject = console.gameObject;
				console.InputTextfield.OnKeyDownMethod = "OnKeyDownCB";
				try
				{
					PanelTests.Press(KeyCode.Return, null);
					Assert.True(console.IsVisible);
					Assert.False(console.IsDiscreet);
					Assert.Same(console.InputTextfield, AgeManager.Instance.FocusedControl);

					InputDevice.SetKey(KeyCode.LeftControl, true);
					PanelTests.Press(KeyCode.LeftArrow, null);
					PanelTests.Press(KeyCode.RightArrow, null);
					InputDevice.SetKey(KeyCode.LeftControl, false);
					PlayerLoop.RunFrame();
					Assert.Empty(errors);

					PanelTests.Press(KeyCode.H, "hello everyone");
					PanelTests.Press(KeyCode.Return, null);
					PanelTests.RunFramesWhile(() => console.LinesContainer.GetChildren<ConsoleLine>(false).Count == 0);
					string user = ((MajorEmpire)PanelTests.UserPlayerController().Empire).Players[0].LocalizedName;
					Assert.NotEmpty(user);
					Assert.Contains(user + ": hello everyone", Assert.Single(console.LinesContainer.GetChildren<ConsoleLine>(false)).Content.Text);
					Assert.Equal(string.Empty, console.InputLabel.Text);
					Assert.Empty(errors);
				}
				finally
				{
					console.IsDiscreet = true;
					console.Hide(true);
				}
			});
		}

		/// <summary>
		/// A key pressed for a frame, with the text that it types, then released.
		/// </summary>
		private static void Press(KeyCode key, string text)
		{
			InputDevice.SetKey(key, true);
			if (text != null)
			{
				InputDevice.Type(text);
			}

			PlayerLoop.RunFrame();
			InputDevice.SetKey(key, false);
			PlayerLoop.RunFrame();
		}

		/// <summary>
		/// A left click on the button: pressed, then released.
		/// </summary>
		internal static void Click(AgeControlButton button)
		{
			AgeMouseEventData mouseEventData = new AgeMouseEventData { MouseButtonIndex = 0 };
			button.MouseDown(mouseEventData);
			button.MouseUp(mouseEventData);
		}

		/// <summary>
		/// The user's player controller in the game.
		/// </summary>
		private static global::PlayerController UserPlayerController()
		{
			global::Game game = (global::Game)Services.GetService<Cyrotor.Unity.Game.IGameService>().Game;
			return (global::PlayerController)game.Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
		}

		[Fact]
		public void TheModsScreenWithNoModuleButTheGamesOwnShowsAnEmptyTable()
		{
			MenuMainScreen mainScreen = PanelTests.ToTheMainMenu();
			PanelTests.RecordErrors(delegate(List<string> errors)
			{
				MenuModScreen screen = PanelTests.OpenFromTheMainMenu<MenuModScreen>(mainScreen, "OnModsCB", mainScreen.ModsButton);
				try
				{
					Assert.Equal(0, screen.ModsTable.ComputeVisibleChildren());
					Assert.True(screen.NoModsTitle.AgeTransform.Visible);
					Assert.False(screen.ValidateButton.AgeTransform.Enable);
					Assert.Empty(errors);
				}
				finally
				{
					PanelTests.BackToTheMainMenu(screen);
				}
			});
		}

		/// <summary>
		/// Places a second module (a conversion) in the game's module folder and has the runtime
		/// manager read the folders again, as it reads them at the start; the module is taken away afterwards.
		/// </summary>
		private static void WithModule(Action<List<string>> action)
		{
			int revision = Databases.CurrentRevision;
			Databases.Commit();
			string directory = Path.Combine(Cyrotor.Unity.Framework.Path.GetFullPath("Public/Modules"), PanelTests.ModuleName);
			Directory.CreateDirectory(directory);
			File.WriteAllText(Path.Combine(directory, PanelTests.ModuleName + ".xml"), "<RuntimeModule Name=\"PanelTests\" Type=\"Conversion\"><Title>PanelTests</Title><Author>PanelTests</Author><Version Major=\"1\" Minor=\"0\" Revision=\"0\" /></RuntimeModule>");
			try
			{
				((RuntimeManager)Services.GetService<IRuntimeService>()).LoadRuntimeModuleDatabase();
				PanelTests.RecordErrors(action);
			}
			finally
			{
				Directory.Delete(directory, true);
				Databases.RollbackTo(revision);
			}
		}

		/// <summary>
		/// Runs the action with the list of the exceptions logged meanwhile, and of the panels left unloaded.
		/// </summary>
		internal static void RecordErrors(Action<List<string>> action)
		{
			List<string> errors = new List<string>();
			UnityEngine.Application.LogCallback logged = delegate(string condition, string stackTrace, LogType type)
			{
				if (type == LogType.Exception || condition.Contains("exception") || condition.Contains("left unloaded"))
				{
					errors.Add(condition);
				}
			};

			UnityEngine.Application.logMessageReceived += logged;
			try
			{
				action(errors);
			}
			finally
			{
				UnityEngine.Application.logMessageReceived -= logged;
			}
		}

		/// <summary>
		/// Starts the program and brings it to the main menu (a game there is left).
		/// </summary>
		private static MenuMainScreen ToTheMainMenu()
		{
			GameManagerTests.Start();
			GameManagerTests.PlayTheGuiAnimations();
			Services.GetService<IRuntimeService>().Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame));
			PlayerLoop.RunFrame();
			MenuMainScreen mainScreen = Services.GetService<global::IGuiService>().GetGuiPanel<MenuMainScreen>();
			PanelTests.RunFramesWhile(() => !mainScreen.IsVisible || mainScreen.IsShowing);
			return mainScreen;
		}

		/// <summary>
		/// Clicks the main menu's button of that handler and runs frames until the screen it opens is shown.
		/// </summary>
		private static T OpenFromTheMainMenu<T>(MenuMainScreen mainScreen, string handler, AgeControlButton button) where T : GuiMenuScreen
		{
			mainScreen.gameObject.SendMessage(handler, button.gameObject, SendMessageOptions.RequireReceiver);
			T screen = Services.GetService<global::IGuiService>().GetGuiPanel<T>();
			PanelTests.RunFramesWhile(() => !screen.IsVisible || screen.IsShowing || mainScreen.IsVisible);
			Assert.True(screen.IsLoaded);
			return screen;
		}

		/// <summary>
		/// Cancels the screen (the escape key), which goes back to the main menu.
		/// </summary>
		private static void BackToTheMainMenu(GuiMenuScreen screen)
		{
			screen.HandleCancelRequest();
			PanelTests.RunFramesWhile(() => screen.IsVisible);
		}

		internal static void RunFramesWhile(Func<bool> condition)
		{
			// The GUI's animations play in real time, so a fast machine needs more frames than a slow one.
			float until = UnityEngine.Time.realtimeSinceStartup + 10f;
			for (int frame = 0; (frame < 120 || UnityEngine.Time.realtimeSinceStartup < until) && condition(); frame++)
			{
				PlayerLoop.RunFrame();
			}

			Assert.False(condition());
		}
	}
}
