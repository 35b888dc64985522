using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// A city's output in a game launched as the program launches one, the city founded by the
	/// user's settlers on the shipped data: what its districts yield is its production, spent on its
	/// construction queue at each turn's end, and its money, which the empire's stock gets.
	/// </summary>
	[Collection("Framework")]
	public class CityOutputTests : IDisposable
	{
		/// <summary>
		/// The player goes back to the main menu, which closes the game's session.
		/// </summary>
		public void Dispose()
		{
			GameWorldOrderTests.QuitToTheMainMenu();
		}

		[Fact]
		public void ACitysProductionBuildsItsQueueAndItsMoneyFillsTheEmpiresStock()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Empire empire = (global::Empire)playerController.Empire;
			City city = GameWorldOrderTests.Colonize(empire, playerController);
			DepartmentOfIndustry.ConstructibleElement roads = Databases.GetDatabase<DepartmentOfIndustry.ConstructibleElement>(false).GetValue("CityImprovementRoads");
			float production = city.GetPropertyValue(SimulationProperties.NetCityProduction);
			Assert.True(production > 0f && production < DepartmentOfTheTreasury.GetProductionCostWithBonus(city.SimulationObject, roads, DepartmentOfTheTreasury.Resources.Production));
			float money = empire.GetPropertyValue(SimulationProperties.NetEmpireMoney);
			Assert.True(money > 0f);
			Assert.Equal(city.GetPropertyValue(SimulationProperties.NetCityMoney), money);

			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderQueueConstruction(empire.Index, city.GUID, roads, string.Empty)));
			ConstructionQueue queue = empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(city);
			Construction construction = Assert.Single(queue.PendingConstructions);
			float stock = empire.GetPropertyValue("EmpireMoneyStock");
			ResearchTests.EndTurn();
			Assert.Equal(production, construction.CurrentConstructionStock[0].Stock);
			Assert.Equal(stock + money, empire.GetPropertyValue("EmpireMoneyStock"));
			for (int turn = 1; turn < 10 && queue.Length > 0; turn++)
			{
				ResearchTests.EndTurn();
			}

			Assert.Equal(0, queue.Length);
			Assert.Equal(roads, Assert.Single(city.CityImprovements).CityImprovementDefinition);
		}

		/// <summary>
		/// A tile evaluator bound while the user is already the active player hangs its fortress proxy, as
		/// its city proxy, under the user's empire (the game's own evaluator, bound before, taken off).
		/// </summary>
		[Fact]
		public void AnEvaluatorBoundWithAnActivePlayerHangsItsFortressProxyUnderTheEmpire()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			SimulationObject empire = ((global::Empire)playerController.Empire).SimulationObject;
			empire.Children.FindAll(child => child.Name.ToString().StartsWith("WorldPositionSimulationEvaluator.")).ForEach(empire.RemoveChild);
			ServiceContainer services = new ServiceContainer();
			services.AddService<IPlayerControllerRepositoryService>(game.Services.GetService<IPlayerControllerRepositoryService>());
			services.AddService<IWorldPositionningService>(game.Services.GetService<IWorldPositionningService>());
			void Run(System.Collections.IEnumerator routine)
			{
				while (routine.MoveNext())
				{
					if (routine.Current is System.Collections.IEnumerator inner)
					{
						Run(inner);
					}
				}
			}

			Run(new UnityEngine.GameObject("Evaluator").AddComponent<WorldPositionSimulationEvaluator>().BindServices(services));
			Assert.Contains(empire.Children, child => child.Name == "WorldPositionSimulationEvaluator.FortressProxy");
		}
	}
}
