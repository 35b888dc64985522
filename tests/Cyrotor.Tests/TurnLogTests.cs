using System;
using System.Collections.Generic;
using Cyrotor.Unity.AI.Amas.Simulation;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Session;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// What is logged over the turns of a game launched as the program launches one, with the AI
	/// playing the other empire: the resources the departments and the AI ask the treasury for
	/// (research, orbs, production) are those the Vanilla module ships.
	/// </summary>
	[Collection("Framework")]
	public class TurnLogTests
	{
		/// <summary>
		/// Over the turns ended as the end-turn button ends them, while the user's city builds and
		/// the AI plays, researches and builds, no error is logged, nothing asserts (from the launch, while
		/// the empires have no city yet, on) and no resource is unknown to the treasury; once the AI's
		/// empire has its city, the AI's money agent has a positive range (its city's workers yield
		/// dust). The research of a turn with nothing queued goes once into the empire's stock.
		/// </summary>
		[Fact]
		public void NoErrorIsLoggedOverTheTurnsOfAGameWithAnAIEmpire()
		{
			// The program runs first: what is recorded is the game's, from New game on.
			GameManagerTests.Start();
			List<string> logged = new List<string>();
			Action<Diagnostics.LogMessage> handler = message =>
			{
				if (message.Type == Diagnostics.LogType.Error || message.Type == Diagnostics.LogType.Assert || (message.Type == Diagnostics.LogType.Warning && message.Message.Contains("resource '")))
				{
					logged.Add(message.Message);
				}
			};
			Diagnostics.MessageLogged += handler;
			try
			{
				global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
				global::Empire empire = (global::Empire)playerController.Empire;
				MajorEmpire aiEmpire = ResearchTests.OtherEmpire(empire);
				City city = GameWorldOrderTests.Colonize(empire, playerController);
				// The city builds meanwhile (an idle city holds the turn).
				Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderQueueConstruction(empire.Index, city.GUID, Databases.GetDatabase<DepartmentOfIndustry.ConstructibleElement>(false).GetValue("CityImprovementRoads"), string.Empty)));
				ConstructionQueue queue = empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(city);
				float research = empire.GetPropertyValue(SimulationProperties.NetEmpireResearch);
				Assert.True(research > 0f);

				ResearchTests.EndTurn();
				Assert.Equal(research, empire.GetPropertyValue("EmpireResearchStock"));
				for (int turn = 1; turn < 10 && queue.Length > 0; turn++)
				{
					ResearchTests.EndTurn();
				}

				Assert.True(((global::Game)Services.GetService<IGameService>().Game).Turn >= 3);
				GameServer gameServer = (GameServer)((global::Session)Services.GetService<ISessionService>().Session).GameServer;
				AIPlayer_MajorEmpire aiPlayer;
				Assert.True(gameServer.AIScheduler.TryGetMajorEmpireAIPlayer(aiEmpire, out aiPlayer));
				SimulationNormalizedAgent money = (SimulationNormalizedAgent)aiPlayer.GetEntity<AIEntity_Amas>().GetLayer<AILayer_ResourceAmas>().Amas.GetAgent("NetEmpireMoney");
				Assert.True(money.MaximumValue > money.MinimumValue);

				Assert.Empty(logged);
			}
			finally
			{
				Diagnostics.MessageLogged -= handler;
				GameWorldOrderTests.QuitToTheMainMenu();
			}
		}
	}
}
