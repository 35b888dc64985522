using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities.Maps;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The world's structures and seasons in a game launched as the program launches one: pillars,
	/// terraformation devices, the heat wave's map boosts, the wind of the weather control, the
	/// winter's immunity bids and the roads of the cadaster.
	/// </summary>
	[Collection("Framework")]
	public class GameWorldOrderTests : IDisposable
	{
		/// <summary>
		/// A pillar bought from the pillars' banner and placed with its cursor next to the settlers
		/// stands there for its duration and lightens the moves on the tiles around it.
		/// </summary>
		[Fact]
		public void APillarBoughtIsActivatedAndAppliesItsEffectAroundIt()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			global::Empire empire = (global::Empire)playerController.Empire;
			GameWorldOrderTests.AddFactionTrait(empire, "FactionTraitPillarActivated");
			Army settlers = empire.GetAgency<DepartmentOfDefense>().Armies[0];
			WorldPosition position = new WorldPosition(settlers.WorldPosition.Row, (short)(settlers.WorldPosition.Column + 1));

			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderBuyoutAndActivatePillar(empire.Index, "PillarDefinitionSwiftness", position)));
			IPillarService pillarService = game.Services.GetService<IPillarService>();
			GameWorldOrderTests.RunFramesUntil(() => pillarService.IsPositionOccupiedByAPillar(position));
			Pillar pillar = Assert.Single(game.Services.GetService<IPillarRepositoryService>().AsEnumerable(empire.Index));
			Assert.Equal(3f, pillar.RemainingTime);
			IWorldEffectService worldEffectService = game.Services.GetService<IWorldEffectService>();
			Assert.Equal(new[] { -0.5f }, worldEffectService.GetWorldPositionMovementCostModifiers(new WorldPosition(position.Row, (short)(position.Column + 1))));
			Assert.Empty(worldEffectService.GetWorldPositionMovementCostModifiers(new WorldPosition(position.Row, (short)(position.Column + 3))));
		}

		/// <summary>
		/// A terraformation device placed by the settlers' terraform action where they stand charges
		/// during the turn; as the next turn begins it turns the tiles around it that can be
		/// terraformed into the terrain the world gives them, and is spent.
		/// </summary>
		[Fact]
		public void ATerraformationDevicePlacedAndRunChangesItsTilesTerrain()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			global::Empire empire = (global::Empire)playerController.Empire;
			GameWorldOrderTests.AddFactionTrait(empire, "FactionTraitFlames1");
			Army settlers = empire.GetAgency<DepartmentOfDefense>().Armies[0];
			WorldPosition east = new WorldPosition(settlers.WorldPosition.Row, (short)(settlers.WorldPosition.Column + 1));
			WorldPosition west = new WorldPosition(settlers.WorldPosition.Row, (short)(settlers.WorldPosition.Column - 1));
			byte inlandWaters = (byte)game.World.TerrainTypeValuesByName["TerrainTypeInlandWaters"];
			((GridMap<byte>)game.World.Atlas.GetMap(WorldAtlas.Maps.TerraformState)).SetValue(east, inlandWaters);

			Ticket ticket;
			Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionTerraform").Execute(settlers, playerController, out ticket, null);
			ITerraformDeviceService terraformDeviceService = game.Services.GetService<ITerraformDeviceService>();
			GameWorldOrderTests.RunFramesUntil(() => terraformDeviceService.HasDeviceInPosition(settlers.WorldPosition));
			TerraformDevice device = terraformDeviceService.GetDeviceAtPosition(settlers.WorldPosition);
			Assert.Equal(0f, device.Charges);

			// A dismantling army that no longer exists counts as none: the device charges.
			device.DismantlingArmyGUID = game.Services.GetService<IGameEntityRepositoryService>().GenerateGUID();
			Assert.Equal(device.ChargesPerTurn, device.ChargesNextTurn);
			device.DismantlingArmyGUID = GameEntityGUID.Zero;
			Assert.Equal(settlers.WorldPosition, Assert.Single(game.Services.GetService<ITerraformDeviceRepositoryService>().AsEnumerable(empire.Index)).WorldPosition);

			ResearchTests.EndTurn();
			GameWorldOrderTests.RunFramesUntil(() => !terraformDeviceService.HasDeviceInPosition(settlers.WorldPosition));
			Assert.Equal(inlandWaters, game.World.TerrainMap.GetValue(east));
			Assert.NotEqual(inlandWaters, game.World.TerrainMap.GetValue(west));
			Assert.Equal(0, ((GridMap<byte>)game.World.Atlas.GetMap(WorldAtlas.Maps.TerraformState)).GetValue(east));
		}

		/// <summary>
		/// As the second empire founds its city, the cadaster builds the road between the two
		/// cities, which both cities' cadastral maps hold.
		/// </summary>
		[Fact]
		public void ARoadBuiltBetweenTwoCitiesShowsInTheCadaster()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			City first = GameWorldOrderTests.Colonize((global::Empire)game.Empires[0], playerController);
			City second = GameWorldOrderTests.Colonize((global::Empire)game.Empires[1], ((global::Empire)game.Empires[1]).PlayerControllers.AI);
			ICadasterService cadasterService = game.Services.GetService<ICadasterService>();

			GameWorldOrderTests.RunFramesUntil(() => second.CadastralMap.Roads != null && second.CadastralMap.Roads.Count > 0);
			ushort index = Assert.Single(second.CadastralMap.Roads);
			Assert.Equal(new[] { index }, first.CadastralMap.Roads);
			Road road = cadasterService[index];
			Assert.Equal(PathfindingMovementCapacity.Ground, road.PathfindingMovementCapacity);
			Assert.Equal(new short[] { (short)first.Region.Index, (short)second.Region.Index }, new[] { road.FromRegion, road.ToRegion }.OrderBy((short region) => region));
			Assert.Equal(new[] { first.WorldPosition, second.WorldPosition }, new[] { road.WorldPositions.First(), road.WorldPositions.Last() }.OrderBy((WorldPosition position) => position.Column));
		}

		/// <summary>
		/// The server refuses a pillar to an empire whose faction does not invoke them, on a tile
		/// the empire does not see, or of no known definition; and a terraformation device to an
		/// empire whose faction does not place them, or next to another device.
		/// </summary>
		[Fact]
		public void TheServerRefusesThePillarsAndDevicesTheEmpireMayNotPlaceThere()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			global::Empire empire = (global::Empire)playerController.Empire;
			Army settlers = empire.GetAgency<DepartmentOfDefense>().Armies[0];
			WorldPosition seen = new WorldPosition(settlers.WorldPosition.Row, (short)(settlers.WorldPosition.Column + 1));
			WorldPosition unseen = new WorldPosition(settlers.WorldPosition.Row, (short)(game.World.WorldParameters.Columns - 1));

			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderBuyoutAndActivatePillar(empire.Index, "PillarDefinitionSwiftness", seen)));
			GameWorldOrderTests.AddFactionTrait(empire, "FactionTraitPillarActivated");
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderBuyoutAndActivatePillar(empire.Index, "PillarDefinitionSwiftness", unseen)));
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderBuyoutAndActivatePillar(empire.Index, "GameWorldOrderTestsNoPillar", seen)));
			Assert.Empty(game.Services.GetService<IPillarService>().GetPositionsOccupiedByPillars());

			OrderBuyoutAndPlaceTerraformationDevice device = new OrderBuyoutAndPlaceTerraformationDevice(empire.Index, settlers.GUID, "ArmyActionTerraform", "TerraformDevice1");
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, device));
			GameWorldOrderTests.AddFactionTrait(empire, "FactionTraitFlames1");
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, device));
			GameWorldOrderTests.RunFramesUntil(() => game.Services.GetService<ITerraformDeviceService>().HasDeviceInPosition(settlers.WorldPosition));
			Assert.True(game.Services.GetService<ITerraformDeviceService>().IsPositionNextToDevice(seen));
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderBuyoutAndPlaceTerraformationDevice(empire.Index, settlers.GUID, "ArmyActionTerraform", "TerraformDevice1")));
			Assert.Single(game.Services.GetService<ITerraformDeviceService>().GetDevicesPositions());
		}

		/// <summary>
		/// As a heat wave begins, the map boost manager asks for the spawn tiles and spawns boosts
		/// on them; as it ends, the boosts leave the map.
		/// </summary>
		[Fact]
		public void MapBoostsSpawnedAreFoundOnTheMapAndRemovedAgain()
		{
			ResearchTests.LaunchGame();
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			IMapBoostService mapBoostService = game.Services.GetService<IMapBoostService>();
			IMapBoostRepositoryService mapBoostRepositoryService = game.Services.GetService<IMapBoostRepositoryService>();
			List<MapBoostRepositoryChangeAction> changes = new List<MapBoostRepositoryChangeAction>();
			mapBoostRepositoryService.MapBoostRepositoryChange += (object sender, MapBoostRepositoryChangeEventArgs e) => changes.Add(e.Action);

			mapBoostService.SpawnMapBoosts();
			GameWorldOrderTests.RunFramesUntil(() => mapBoostRepositoryService.Count > 0);
			MapBoost mapBoost = ((IEnumerable<MapBoost>)mapBoostRepositoryService).First();
			Assert.Same(mapBoost, mapBoostService.GetMapBoostAtPosition(mapBoost.WorldPosition));
			Assert.Same(mapBoost, game.Services.GetService<IGameEntityRepositoryService>()[mapBoost.GUID]);
			Assert.Equal("TerrainTypePlains", (string)game.Services.GetService<IWorldPositionningService>().GetTerrainTypeMappingName(game.Services.GetService<IWorldPositionningService>().GetTerrainType(mapBoost.WorldPosition)));

			mapBoostService.OrderMapBoostRemoval();
			GameWorldOrderTests.RunFramesUntil(() => mapBoostRepositoryService.Count == 0);
			Assert.Null(mapBoostService.GetMapBoostAtPosition(mapBoost.WorldPosition));
			Assert.False(game.Services.GetService<IGameEntityRepositoryService>().Contains(mapBoost.GUID));
			Assert.Equal(new[] { MapBoostRepositoryChangeAction.Add, MapBoostRepositoryChangeAction.Clear }, changes.Distinct());
		}

		/// <summary>
		/// The wind the weather control sets is the one the weather manager tells of and moves the
		/// weathers with; a wind off the six directions is refused.
		/// </summary>
		[Fact]
		public void TheWindSetIsTheOneTheWeatherBlows()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			IWeatherService weatherService = game.Services.GetService<IWeatherService>();
			Wind told = Wind.Invalid;
			EventHandler<WindChangeEventArgs> windChange = (object sender, WindChangeEventArgs e) => told = e.NewWind;
			weatherService.WindChange += windChange;
			try
			{
				Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderSetWindPreferences(6, 1)));
				Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderSetWindPreferences(4, 2)));
				GameWorldOrderTests.RunFramesUntil(() => weatherService.ControlledWind.IsValid());
				Assert.Equal(new Wind(4, 2), weatherService.ControlledWind);
				Assert.Equal(new Wind(4, 2), told);
			}
			finally
			{
				weatherService.WindChange -= windChange;
			}
		}

		/// <summary>
		/// The bids for immunity the season manager records are settled as the winter begins (the
		/// season manager posts it through the server): the best bidder becomes immune to it.
		/// </summary>
		[Fact]
		public void TheBestBidForImmunityMakesItsEmpireImmuneAsTheWinterBegins()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			global::Empire empire = (global::Empire)playerController.Empire;
			ISeasonService seasonService = game.Services.GetService<ISeasonService>();
			seasonService.WinterImmunityBid(empire.Index, 4);

			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(empire.PlayerControllers.Server, new OrderUpdateWinterImmunityBids(true)));
			GameWorldOrderTests.RunFramesUntil(() => empire.SimulationObject.Tags.Contains(SeasonEffect.WinterEffectImmunity));
			Assert.Equal(4, seasonService.GetImmunityBid(empire.Index));
			Assert.False(game.Empires[1].SimulationObject.Tags.Contains(SeasonEffect.WinterEffectImmunity));
		}

		/// <summary>
		/// The player goes back to the main menu, which closes the game's session.
		/// </summary>
		public void Dispose()
		{
			GameWorldOrderTests.QuitToTheMainMenu();
		}

		internal static void QuitToTheMainMenu()
		{
			GameManagerTests.PlayTheGuiAnimations();
			Services.GetService<Cyrotor.Unity.Runtime.IRuntimeService>().Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame));
			GameWorldOrderTests.RunFramesUntil(() => Services.GetService<Cyrotor.Unity.Session.ISessionService>().Session == null);
		}

		/// <summary>
		/// Launches a new game and runs frames until the user may play its first turn.
		/// </summary>
		internal static global::PlayerController LaunchGameToTheFirstTurn()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			GameWorldOrderTests.RunFramesUntil(() => Services.GetService<IEndTurnService>().CanEndTurn());
			return playerController;
		}

		/// <summary>
		/// Gives the empire a trait its faction would have.
		/// </summary>
		internal static void AddFactionTrait(global::Empire empire, string name)
		{
			empire.AddDescriptor(Databases.GetDatabase<SimulationDescriptor>(false).GetValue(name), false);
			empire.Refresh(true);
		}

		/// <summary>
		/// The empire's settlers found a city where they stand, through the colonization army action
		/// as its button does.
		/// </summary>
		internal static City Colonize(global::Empire empire, global::PlayerController playerController)
		{
			Army settlers = empire.GetAgency<DepartmentOfDefense>().Armies[0];
			Ticket ticket;
			Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionColonization").Execute(settlers, playerController, out ticket, null);
			DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
			GameWorldOrderTests.RunFramesUntil(() => departmentOfTheInterior.Cities.Count > 0);
			return departmentOfTheInterior.Cities[0];
		}

		internal static void RunFramesUntil(Func<bool> done)
		{
			for (int frame = 0; frame < 300 && !done(); frame++)
			{
				UnityEngine.PlayerLoop.RunFrame();
			}

			Assert.True(done());
		}
	}
}
