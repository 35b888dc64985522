using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The user's turns played through the panels, in a game launched from New game: the panels that the GUI scene
	/// holds from the start (the message panel, the wait panel), the city's options with its units, and the turns
	/// ended with the end-turn button.
	/// </summary>
	[Collection("Framework")]
	public class UserTurnTests : IDisposable
	{
		/// <summary>
		/// Once the research screen and the city panel have been opened, a click queued in each, and both closed,
		/// the end-turn button ends the turn, and the next (the panels loaded with the city panel follow the end of
		/// turn through the message panel).
		/// </summary>
		[Fact]
		public void TheTurnsEndOnceTheResearchScreenAndTheCityPanelHaveBeenOpened()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			City city = GameWorldOrderTests.Colonize((global::Empire)playerController.Empire, playerController);
			PanelTests.RecordErrors(delegate(List<string> errors)
			{
				global::IGuiService guiService = Services.GetService<global::IGuiService>();
				guiService.Show(typeof(GameResearchScreen));
				GameResearchScreen researchScreen = guiService.GetGuiPanel<GameResearchScreen>();
				PanelTests.RunFramesWhile(() => !researchScreen.IsVisible || researchScreen.IsShowing);
				PanelTests.Click(researchScreen.ErasTable.GetChildren<TechnologyFrame>(true).First(frame => frame.AgeTransform.IsVisibleInHierarchy()).Button);
				researchScreen.HandleCancelRequest();
				PanelTests.RunFramesWhile(() => researchScreen.IsVisible);

				MetaPanelCity cityPanel = UserTurnTests.OpenTheCityPanel(city);
				PanelTests.Click(UserTurnTests.Options(cityPanel).First(button => (string)((DepartmentOfIndustry.ConstructibleElement)button.OnActivateDataObject).Name == "CityImprovementRoads"));
				PanelTests.RunFramesWhile(() => playerController.Empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(city).Length == 0);
				cityPanel.HandleCancelRequest();

				UserTurnTests.EndTurnWithTheButton();
				UserTurnTests.EndTurnWithTheButton();
				Assert.Empty(errors);
			});
		}

		/// <summary>
		/// The message panel is there from the start: the lobby that the command line names (+connect_lobby) cannot be
		/// joined with Steam absent, and the error is shown in it; its button hides it.
		/// </summary>
		[Fact]
		public void TheErrorOfALobbyNotJoinedIsShownInTheMessagePanelAndItsButtonHidesIt()
		{
			GameManagerTests.Start();
			IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
			// What the bootstrapper does with the lobby of the command line.
			runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_Lobby), new Cyrotor.Interop.Steamworks.SteamID(109775241058430976UL));
			MessagePanel panel = MessagePanel.Instance;
			PanelTests.RunFramesWhile(() => !panel.IsVisible || panel.IsShowing);
			Assert.Equal("a Private session needs Steam, and Steam is not running.", panel.TextProperties.Label.Text);
			AgeControlButton button = panel.ButtonsProperties.ButtonProperties[0].Button;
			Assert.True(button.AgeTransform.Visible);

			panel.gameObject.SendMessage("OnButton1CB", button.gameObject, SendMessageOptions.RequireReceiver);
			PanelTests.RunFramesWhile(() => panel.IsVisible);
			Assert.IsType<RuntimeState_OutGame>(runtimeService.Runtime.FiniteStateMachine.CurrentState);
		}

		/// <summary>
		/// Once its first construction is built, the user's city lists the settlers among its options; a click queues
		/// them, the turn ends and the city builds them.
		/// </summary>
		[Fact]
		public void TheCityListsTheSettlersOnceItsFirstConstructionIsBuiltAndAClickQueuesThem()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Empire empire = (global::Empire)playerController.Empire;
			City city = GameWorldOrderTests.Colonize(empire, playerController);
			DepartmentOfIndustry departmentOfIndustry = empire.GetAgency<DepartmentOfIndustry>();
			ConstructionQueue queue = departmentOfIndustry.GetConstructionQueue(city);
			DepartmentOfIndustry.ConstructibleElement roads;
			Assert.True(departmentOfIndustry.ConstructibleElementDatabase.TryGetValue("CityImprovementRoads", out roads));
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderQueueConstruction(empire.Index, city.GUID, roads, string.Empty), () => queue.Length > 0));
			while (queue.Length > 0)
			{
				ResearchTests.EndTurn();
			}

			MetaPanelCity cityPanel = UserTurnTests.OpenTheCityPanel(city);
			AgeControlButton settlers = Assert.Single(UserTurnTests.Options(cityPanel), button => button.OnActivateDataObject is UnitDesign && (string)((UnitDesign)button.OnActivateDataObject).Name == "UnitDesignSettler");
			PanelTests.Click(settlers);
			PanelTests.RunFramesWhile(() => queue.Length == 0);
			Assert.Same(settlers.OnActivateDataObject, queue.Peek().ConstructibleElement);
			cityPanel.HandleCancelRequest();

			UserTurnTests.EndTurnWithTheButton();
			// The turn's production builds them: they join the city's garrison.
			Assert.Contains(city.StandardUnits, unit => (string)unit.UnitDesign.Name == "UnitDesignSettler");
		}

		/// <summary>
		/// The turns of a game, each ended with the end-turn button, the city given settlers to build through its
		/// panel whenever it is idle, until the game ends (the AI's empire holds the two cities of the shipped
		/// expansion first): each turn ends; the game-ended notification's item opens the game's end, whose Scores
		/// show the score screen of the user's defeat, whose cancel goes back to the main menu; no exception is logged
		/// and no panel is left unloaded.
		/// </summary>
		[Fact]
		public void TheTurnsEndedWithTheButtonReachTheGamesEndWhoseScoresGoBackToTheMainMenu()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			City city = GameWorldOrderTests.Colonize((global::Empire)playerController.Empire, playerController);
			ConstructionQueue queue = playerController.Empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(city);
			global::IGuiService guiService = Services.GetService<global::IGuiService>();
			PanelTests.RecordErrors(delegate(List<string> errors)
			{
				for (int turn = 0; turn < 12 && UserTurnTests.GameEndedItem() == null; turn++)
				{
					if (queue.Length == 0)
					{
						MetaPanelCity cityPanel = UserTurnTests.OpenTheCityPanel(city);
						PanelTests.Click(UserTurnTests.Options(cityPanel).First(button => button.OnActivateDataObject is UnitDesign));
						PanelTests.RunFramesWhile(() => queue.Length == 0);
						cityPanel.HandleCancelRequest();
					}

					UserTurnTests.EndTurnWithTheButton();
				}

				NotificationItem item = UserTurnTests.GameEndedItem();
				Assert.NotNull(item);
				GameEndedModalPanel panel = guiService.GetGuiPanel<GameEndedModalPanel>();
				if (!panel.IsVisible)
				{
					item.Toggle.State = true;
					item.SendMessage("OnToggleEventCB", item.Toggle.gameObject, SendMessageOptions.RequireReceiver);
				}

				PanelTests.RunFramesWhile(() => !panel.IsVisible || panel.IsShowing);
				Assert.Equal(AgeLocalizer.Instance.LocalizeString("%NotificationGameEndedVictoryDescription"), panel.DescriptionText);
				panel.gameObject.SendMessage("OnScoresCB", panel.ScoresButton.gameObject, SendMessageOptions.RequireReceiver);
				MenuScoreScreen scoreScreen = guiService.GetGuiPanel<MenuScoreScreen>();
				PanelTests.RunFramesWhile(() => !scoreScreen.IsVisible || scoreScreen.IsShowing);
				Assert.Equal("%ScoreScreenDefeatedTitle", scoreScreen.MainOutcomeTitle.Text);
				GameManagerTests.PlayTheGuiAnimations();
				scoreScreen.gameObject.SendMessage("OnCancelCB", null, SendMessageOptions.RequireReceiver);
				GameWorldOrderTests.RunFramesUntil(() => Services.GetService<Cyrotor.Unity.Session.ISessionService>().Session == null && guiService.GetGuiPanel<MenuMainScreen>().IsVisible);
				Assert.Empty(errors);
			});
		}

		/// <summary>
		/// The player goes back to the main menu, which closes the game's session.
		/// </summary>
		public void Dispose()
		{
			GameWorldOrderTests.QuitToTheMainMenu();
		}

		/// <summary>
		/// The city is selected as a notification selects it, which opens its panel.
		/// </summary>
		private static MetaPanelCity OpenTheCityPanel(City city)
		{
			Services.GetService<global::IViewService>().SelectAndCenter(city, true);
			MetaPanelCity cityPanel = Services.GetService<global::IGuiService>().GetGuiPanel<MetaPanelCity>();
			PanelTests.RunFramesWhile(() => !cityPanel.IsVisible || cityPanel.IsShowing || cityPanel.City != city);
			return cityPanel;
		}

		/// <summary>
		/// The buttons of the options that the city panel lists.
		/// </summary>
		private static List<AgeControlButton> Options(MetaPanelCity cityPanel)
		{
			CityOptionsPanel options = cityPanel.GetComponentInChildren<CityOptionsPanel>(true);
			PanelTests.RunFramesWhile(() => options.Options.Count == 0);
			return options.OptionsTable.GetChildren().Where(child => child.Visible).Select(child => child.GetComponent<AgeControlButton>()).ToList();
		}

		/// <summary>
		/// The game-ended notification's item in the notification list, once listed.
		/// </summary>
		private static NotificationItem GameEndedItem()
		{
			return Services.GetService<global::IGuiService>().GetGuiPanel<NotificationListPanel>().NotificationTable.GetChildren<NotificationItem>(true).FirstOrDefault(item => item.GuiNotification is GuiNotificationGameEnded);
		}

		/// <summary>
		/// Clicks the end-turn button and runs frames until the next turn has begun and may be ended, or the game's
		/// end is listed.
		/// </summary>
		private static void EndTurnWithTheButton()
		{
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
			int turn = game.Turn;
			EndTurnPanel endTurnPanel = Services.GetService<global::IGuiService>().GetGuiPanel<EndTurnPanel>();
			endTurnPanel.gameObject.SendMessage("OnEndTurnCB", endTurnPanel.EndTurnButton.gameObject, SendMessageOptions.RequireReceiver);
			for (int frame = 0; frame < 1200 && !(game.Turn > turn && endTurnService.CanEndTurn()) && UserTurnTests.GameEndedItem() == null; frame++)
			{
				PlayerLoop.RunFrame();
			}

			Assert.True(game.Turn > turn && (endTurnService.CanEndTurn() || UserTurnTests.GameEndedItem() != null), "The turn " + turn + " has not ended.");
		}
	}
}
