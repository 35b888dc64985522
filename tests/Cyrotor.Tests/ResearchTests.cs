using System;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The research queue of the user's empire, in a game launched as the program launches one: the
	/// orders the research screen posts, checked by the server and applied by the client, and the
	/// turns that research the technologies queued.
	/// </summary>
	[Collection("Framework")]
	public class ResearchTests
	{
		private const string Technology = "TechnologyDefinitionMarketplaceResources";

		[Fact]
		public void ATechnologyQueuedIsResearchedOverTheTurnsAndItsEffectApplies()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Empire empire = (global::Empire)playerController.Empire;
			DepartmentOfScience departmentOfScience = empire.GetAgency<DepartmentOfScience>();
			Assert.False(departmentOfScience.CanTradeResourcesAndBoosters(false));
			Assert.Equal(0f, empire.GetPropertyValue(SimulationProperties.NetEmpireResearch));
			City city = GameWorldOrderTests.Colonize(empire, playerController);
			// The city builds meanwhile, as the player keeps it at work (an idle city holds the turn).
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderQueueConstruction(empire.Index, city.GUID, Databases.GetDatabase<DepartmentOfIndustry.ConstructibleElement>(false).GetValue("CityImprovementRoads"), string.Empty)));

			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderQueueResearch(empire.Index, ResearchTests.Technology)));
			Construction research = Assert.Single(departmentOfScience.ResearchQueue.PendingConstructions);
			Assert.Equal(ResearchTests.Technology, (string)research.ConstructibleElement.Name);
			Assert.Equal(DepartmentOfScience.ConstructibleElement.State.InProgress, departmentOfScience.GetTechnologyState(ResearchTests.Technology));

			float cost = DepartmentOfTheTreasury.GetProductionCostWithBonus(empire.SimulationObject, research.ConstructibleElement, DepartmentOfTheTreasury.Resources.EmpireResearch);
			// The empire's research: its city's, which its districts yield.
			float researchOutput = empire.GetPropertyValue(SimulationProperties.NetEmpireResearch);
			Assert.Equal(city.GetPropertyValue(SimulationProperties.NetCityResearch), researchOutput);
			Assert.True(researchOutput > 0f && researchOutput < cost);
			ResearchTests.EndTurn();
			Assert.Equal(researchOutput, research.CurrentConstructionStock[0].Stock);
			for (int turn = 1; turn < 10 && departmentOfScience.ResearchQueue.Length > 0; turn++)
			{
				ResearchTests.EndTurn();
			}

			Assert.Equal(0, departmentOfScience.ResearchQueue.Length);
			Assert.Equal(DepartmentOfScience.ConstructibleElement.State.Researched, departmentOfScience.GetTechnologyState(ResearchTests.Technology));
			Assert.True(empire.SimulationObject.Tags.Contains("TechnologyMarketplaceResources"));
			Assert.True(departmentOfScience.CanTradeResourcesAndBoosters(false));
		}

		[Fact]
		public void AResearchCancelledLeavesTheQueueAndTheServerRefusesWhatCannotBeQueued()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Empire empire = (global::Empire)playerController.Empire;
			DepartmentOfScience departmentOfScience = empire.GetAgency<DepartmentOfScience>();

			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderQueueResearch(empire.Index, "TechnologyEraDefinition1")));
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderQueueResearch(empire.Index, "ResearchTestsNoTechnology")));
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderQueueResearch(empire.Index, ResearchTests.Technology)));
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderQueueResearch(empire.Index, ResearchTests.Technology)));
			Construction research = Assert.Single(departmentOfScience.ResearchQueue.PendingConstructions);

			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderCancelResearch(empire.Index, research.GUID)));
			Assert.Equal(0, departmentOfScience.ResearchQueue.Length);
			Assert.Equal(DepartmentOfScience.ConstructibleElement.State.Available, departmentOfScience.GetTechnologyState(ResearchTests.Technology));
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderCancelResearch(empire.Index, research.GUID)));
		}

		/// <summary>
		/// Launches a new game and gives, once its first turn runs, the active player controller (the
		/// user's empire's).
		/// </summary>
		internal static global::PlayerController LaunchGame()
		{
			GameManagerTests.Start();
			GameManagerTests.Launch(null);
			for (int frame = 0; frame < 600 && !Services.GetService<IEndTurnService>().CanEndTurn(); frame++)
			{
				PlayerLoop.RunFrame();
			}

			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			return (global::PlayerController)game.Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
		}

		/// <summary>
		/// Posts the order and runs frames until the server answered it and, when it passed, the
		/// client applied it (a controller of the server's is answered once the server has checked
		/// the order: then until the order applied holds).
		/// </summary>
		internal static PostOrderResponse Post(global::PlayerController playerController, Cyrotor.Unity.Game.Orders.Order order, Func<bool> applied = null)
		{
			Ticket ticket;
			PostOrderResponse? response = null;
			playerController.PostOrder(order, out ticket, (object sender, TicketRaisedEventArgs e) => response = e.Result);
			for (int frame = 0; frame < 300 && (response == null || (response == PostOrderResponse.Processed && applied != null && !applied())); frame++)
			{
				PlayerLoop.RunFrame();
			}

			Assert.NotNull(response);
			return response.Value;
		}

		/// <summary>
		/// The major empire of the game that is not the user's: the AI's.
		/// </summary>
		internal static MajorEmpire OtherEmpire(global::Empire empire)
		{
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			return game.Empires.OfType<MajorEmpire>().Single((MajorEmpire other) => other != empire);
		}

		/// <summary>
		/// Ends the turn as the player does and runs frames until the next turn has begun.
		/// </summary>
		internal static void EndTurn()
		{
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
			int turn = game.Turn;
			bool ended = false;
			for (int frame = 0; frame < 1200 && !(game.Turn > turn && endTurnService.CanEndTurn()); frame++)
			{
				PlayerLoop.RunFrame();
				ended = ended || endTurnService.TryToEndTurn();
			}

			Assert.True(game.Turn > turn);
		}
	}
}
