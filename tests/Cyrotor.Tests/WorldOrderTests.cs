using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The world's structures and seasons in a game launched as the program launches one: pillars,
	/// terraformation devices, the heat wave's map boosts, the wind of the weather control, the
	/// winter's immunity bids and the roads of the cadaster.
	/// </summary>
	[Collection("Framework")]
	public class WorldOrderTests
	{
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

			System.Console.WriteLine("DBG regions " + game.World.Regions.Length + " " + string.Join(",", game.World.Regions.Select(r => r.WorldPositions.Length + ":" + r.IsOcean)) + " defs " + Databases.GetDatabase<MapBoostDefinition>(false).GetValues().Length + " rules " + Databases.GetDatabase<MapBoostAttractivenessRule>(false).GetValues().Length + " pct " + Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>("Gameplay/Ancillaries/MapBoost/WorldMapBoostSpawnTilePercentage", -1f));
			mapBoostService.SpawnMapBoosts();
			WorldOrderTests.RunFramesUntil(() => mapBoostRepositoryService.Count > 0);
			MapBoost mapBoost = ((IEnumerable<MapBoost>)mapBoostRepositoryService).First();
			Assert.Same(mapBoost, mapBoostService.GetMapBoostAtPosition(mapBoost.WorldPosition));
			Assert.Same(mapBoost, game.Services.GetService<IGameEntityRepositoryService>()[mapBoost.GUID]);
			Assert.Equal("TerrainTypePlains", (string)game.Services.GetService<IWorldPositionningService>().GetTerrainTypeMappingName(game.Services.GetService<IWorldPositionningService>().GetTerrainType(mapBoost.WorldPosition)));

			mapBoostService.OrderMapBoostRemoval();
			WorldOrderTests.RunFramesUntil(() => mapBoostRepositoryService.Count == 0);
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
				WorldOrderTests.RunFramesUntil(() => weatherService.ControlledWind.IsValid());
				Assert.Equal(new Wind(4, 2), weatherService.ControlledWind);
				Assert.Equal(new Wind(4, 2), told);
			}
			finally
			{
				weatherService.WindChange -= windChange;
			}
		}

		/// <summary>
		/// The empire's bid for immunity is recorded; as the winter begins (the season manager
		/// settles the bids through the server), the best bidder becomes immune to it.
		/// </summary>
		[Fact]
		public void TheBestBidForImmunityMakesItsEmpireImmuneAsTheWinterBegins()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			global::Empire empire = (global::Empire)playerController.Empire;
			ISeasonService seasonService = game.Services.GetService<ISeasonService>();
			empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(empire.SimulationObject, DepartmentOfTheTreasury.Resources.Orb, 10f);

			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderWinterImmunityBid(empire.Index, 4)));
			WorldOrderTests.RunFramesUntil(() => seasonService.GetImmunityBid(empire.Index) == 4);
			Assert.False(empire.SimulationObject.Tags.Contains(SeasonEffect.WinterEffectImmunity));

			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(empire.PlayerControllers.Server, new OrderUpdateWinterImmunityBids(true)));
			WorldOrderTests.RunFramesUntil(() => empire.SimulationObject.Tags.Contains(SeasonEffect.WinterEffectImmunity));
			Assert.Equal(4, seasonService.GetImmunityBid(empire.Index));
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
