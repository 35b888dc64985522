using System;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The end of a city and its change of owner, in a game launched as the program launches one, the
	/// city founded by the user's settlers.
	/// </summary>
	[Collection("Framework")]
	public class GameCityOrderTests : IDisposable
	{
		/// <summary>
		/// The player goes back to the main menu, which closes the game's session.
		/// </summary>
		public void Dispose()
		{
			GameWorldOrderTests.QuitToTheMainMenu();
		}

		/// <summary>
		/// A city given up (as the AI's auction of cities gives it up) leaves the world: its empire,
		/// its region and the game's entities hold it no more, nor its districts.
		/// </summary>
		[Fact]
		public void ACityDestroyedLeavesTheWorld()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			global::Empire empire = (global::Empire)playerController.Empire;
			City city = GameWorldOrderTests.Colonize(empire, playerController);
			Region region = city.Region;
			GameEntityGUID[] districts = city.Districts.Select((District district) => district.GUID).ToArray();

			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderDestroyCity(empire.Index, city.GUID, true, true, -1)));
			DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
			GameWorldOrderTests.RunFramesUntil(() => departmentOfTheInterior.Cities.Count == 0);
			Assert.Null(region.City);
			IGameEntityRepositoryService gameEntityRepositoryService = game.Services.GetService<IGameEntityRepositoryService>();
			Assert.False(gameEntityRepositoryService.Contains(city.GUID));
			Assert.DoesNotContain(districts, (GameEntityGUID guid) => gameEntityRepositoryService.Contains(guid));
			Assert.Null(game.Services.GetService<IWorldPositionningService>().GetDistrict(city.WorldPosition));
		}

		/// <summary>
		/// A city given to the other empire is that empire's, with its districts; its first owner
		/// holds it no more.
		/// </summary>
		[Fact]
		public void ACityGivenToAnotherEmpireChangesOwner()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			global::Empire empire = (global::Empire)playerController.Empire;
			global::Empire other = game.Empires[1];
			City city = GameWorldOrderTests.Colonize(empire, playerController);

			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderSwapCityOwner(empire.Index, city.GUID, other.Index)));
			GameWorldOrderTests.RunFramesUntil(() => city.Empire == other);
			Assert.Empty(empire.GetAgency<DepartmentOfTheInterior>().Cities);
			Assert.Same(city, Assert.Single(other.GetAgency<DepartmentOfTheInterior>().Cities));
			Assert.Same(city, city.Region.City);
			Assert.NotNull(other.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(city));
		}

		/// <summary>
		/// A city destroyed takes its roads with it: they leave the cadaster and the other city's
		/// cadastral map.
		/// </summary>
		[Fact]
		public void ADestroyedCitysRoadsLeaveTheCadaster()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			global::Empire empire = (global::Empire)playerController.Empire;
			City city = GameWorldOrderTests.Colonize(empire, playerController);
			City other = GameWorldOrderTests.Colonize(game.Empires[1], game.Empires[1].PlayerControllers.AI);
			GameWorldOrderTests.RunFramesUntil(() => other.CadastralMap.Roads != null && other.CadastralMap.Roads.Count > 0);
			ushort road = other.CadastralMap.Roads[0];
			ICadasterService cadasterService = game.Services.GetService<ICadasterService>();
			Assert.NotNull(cadasterService[road]);

			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderDestroyCity(empire.Index, city.GUID, true, true, -1)));
			GameWorldOrderTests.RunFramesUntil(() => cadasterService[road] == null);
			Assert.Empty(other.CadastralMap.Roads);
		}

		/// <summary>
		/// The server keeps a city from being destroyed or given away by an empire that does not
		/// hold it, and from being given to its own empire or to no empire.
		/// </summary>
		[Fact]
		public void OnlyTheCitysEmpireDestroysOrGivesItAndOnlyToAnotherEmpire()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			global::Empire empire = (global::Empire)playerController.Empire;
			global::Empire other = game.Empires[1];
			City city = GameWorldOrderTests.Colonize(empire, playerController);

			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(other.PlayerControllers.AI, new OrderDestroyCity(other.Index, city.GUID, true, true, -1)));
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(other.PlayerControllers.AI, new OrderSwapCityOwner(other.Index, city.GUID, other.Index)));
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderSwapCityOwner(empire.Index, city.GUID, empire.Index)));
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderSwapCityOwner(empire.Index, city.GUID, game.Empires.Length)));
			Assert.Same(city, Assert.Single(empire.GetAgency<DepartmentOfTheInterior>().Cities));
		}
	}
}
