using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Utilities.Maps;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// A new game from the main menu, on the data the project ships, and what it begins with.
	/// </summary>
	[Collection("Framework")]
	public class NewGameTests
	{
		/// <summary>
		/// New game from the main menu: the session gets the options' defaults (two major empires, the user's and
		/// the AI's, of the standard faction), the world generator writes the world of the default size with a
		/// region for each major empire and one of a minor faction, and the game begins with each major empire's
		/// settler army at its spawn location and the minor empire's village garrisoned as its code spawns it.
		/// </summary>
		[Fact]
		public void ANewGameFromTheMainMenuBeginsWithEachEmpiresStartingUnits()
		{
			GameManagerTests.Start();
			GameManagerTests.Launch(null);
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;

			Assert.Equal(15, game.World.WorldParameters.Columns);
			Assert.Equal(3, game.World.Regions.Length);
			Map<WorldPosition> spawnLocations = (Map<WorldPosition>)game.World.Atlas.GetMap(WorldAtlas.Tables.SpawnLocations);
			IWorldPositionningService worldPositionningService = game.Services.GetService<IWorldPositionningService>();
			MajorEmpire[] majorEmpires = game.Empires.OfType<MajorEmpire>().ToArray();
			Assert.Equal(2, majorEmpires.Length);
			Assert.Equal(PlayerType.Human, Assert.Single(majorEmpires[0].Players).Type);
			Assert.True(majorEmpires[1].IsControlledByAI);
			Assert.Equal(PlayerType.AI, Assert.Single(majorEmpires[1].Players).Type);
			foreach (MajorEmpire majorEmpire in majorEmpires)
			{
				Army settlers = Assert.Single(majorEmpire.GetAgency<DepartmentOfDefense>().Armies);
				Assert.True(settlers.IsSettler);
				Assert.Equal(spawnLocations[majorEmpire.Index], settlers.WorldPosition);
				Assert.Equal(majorEmpire.Index, worldPositionningService.GetRegionIndex(settlers.WorldPosition));
			}

			MinorEmpire minorEmpire = Assert.Single(game.Empires.OfType<MinorEmpire>());
			Assert.Equal("MinorFactionVillagers", (string)minorEmpire.MinorFaction.Name);
			Assert.Same(minorEmpire, game.World.Regions[2].MinorEmpire);
			Village village = Assert.Single(minorEmpire.GetAgency<BarbarianCouncil>().Villages);
			Assert.False(minorEmpire.GetAgency<BarbarianCouncil>().IsVillageDestroyed(village));
			Assert.Equal(2, village.StandardUnits.Count);
			Assert.All(village.StandardUnits, (Unit unit) => Assert.Equal("UnitDesignVillager", (string)unit.UnitDesign.Name));
		}

		/// <summary>
		/// The user's settler army, at its start, is sent a tile away through the user's player controller, then
		/// founds the city of its region through the colonization army action, as the action's button does.
		/// </summary>
		[Fact]
		public void TheUsersSettlerWalksAndFoundsTheCityOfItsRegion()
		{
			GameManagerTests.Start();
			GameManagerTests.Launch(null);
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			NewGameTests.RunFramesUntil(() => Services.GetService<IEndTurnService>().CanEndTurn());
			global::PlayerController playerController = (global::PlayerController)game.Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
			MajorEmpire empire = (MajorEmpire)playerController.Empire;
			Army settlers = Assert.Single(empire.GetAgency<DepartmentOfDefense>().Armies);
			WorldPosition destination = new WorldPosition(settlers.WorldPosition.Row, settlers.WorldPosition.Column + 1);

			playerController.PostOrder(new OrderGoTo(empire.Index, settlers.GUID, destination));
			NewGameTests.RunFramesUntil(() => settlers.WorldPosition == destination);
			ArmyAction colonization = Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionColonization");
			List<StaticString> failureFlags = new List<StaticString>();
			Assert.True(colonization.CanExecute(settlers, ref failureFlags), string.Join(", ", failureFlags));
			Ticket ticket;
			colonization.Execute(settlers, playerController, out ticket, null);
			DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
			NewGameTests.RunFramesUntil(() => empire.GetAgency<DepartmentOfDefense>().Armies.Count == 0);

			City city = Assert.Single(departmentOfTheInterior.Cities);
			Assert.Equal(destination, city.WorldPosition);
			Assert.Same(city, game.Services.GetService<IWorldPositionningService>().GetRegion(destination).City);
		}

		/// <summary>
		/// The user's last choice of the world's size (its option, in the registry) gives the new game a world of
		/// that size: the world generator gets the option's item's width and height in its configuration.
		/// </summary>
		[Fact]
		public void ANewGameAfterTheWorldSizeOptionIsChangedHasAWorldOfThatSize()
		{
			GameManagerTests.Start();
			string previous = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>("Settings/WorldGenerator/WorldSize", null);
			Cyrotor.Unity.Framework.Application.Registry.SetValue("Settings/WorldGenerator/WorldSize", "Small");
			try
			{
				GameManagerTests.Launch(null);
			}
			finally
			{
				Cyrotor.Unity.Framework.Application.Registry.SetValue("Settings/WorldGenerator/WorldSize", previous);
			}

			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			Assert.Equal((short)24, game.World.WorldParameters.Columns);
			Assert.Equal((short)14, game.World.WorldParameters.Rows);
			Assert.Equal("Small", Services.GetService<Cyrotor.Unity.Session.ISessionService>().Session.GetLobbyData<string>("WorldSize"));
		}

		private static void RunFramesUntil(System.Func<bool> condition)
		{
			for (int frame = 0; frame < 600 && !condition(); frame++)
			{
				PlayerLoop.RunFrame();
			}

			Assert.True(condition());
		}
	}
}
