/*
 * Checks the hexagon world's position types and the pathfinding that runs on them. WorldPosition
 * values are written as XML and as binary, then read back. Neighbours, distances, lines, cones and
 * rects are tried with column wrap on and off, where a position is row then column. The
 * pathfinding tests build a small map in memory through LoadPathfinding, which registers an
 * IGameService holding a fresh Game. It then ignites the world effect manager, world positionning
 * and pathfinding and loads the world into the last two, so later calls reach those services
 * through Services.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Utilities.Maps;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	public class WorldTests
	{
		[Fact]
		public void WorldPositionWrittenAsXmlAndReadBack()
		{
			WorldPosition position = new WorldPosition(12, 34);
			StringWriter text = new StringWriter();
			using (Cyrotor.Xml.XmlWriter writer = Cyrotor.Xml.XmlWriter.Create(text))
			{
				writer.WriteElementSerializable<WorldPosition>("Position", ref position);
			}

			// Starting from Invalid, the equality below passes only if the reader overwrote the
			// value.
			WorldPosition read = WorldPosition.Invalid;
			using (Cyrotor.Xml.XmlReader reader = Cyrotor.Xml.XmlReader.Create(new StringReader(text.ToString())))
			{
				reader.ReadElementSerializable<WorldPosition>("Position", ref read);
				// EOF right after the element shows the written text held that one element and
				// nothing after it.
				Assert.True(reader.EOF);
			}

			Assert.Equal(position, read);
		}

		[Fact]
		public void WorldPositionPackedAndUnpacked()
		{
			MemoryStream stream = new MemoryStream();
			// A negative row and a column above a byte's range check that both values come back
			// unchanged.
			IBinarySerializable written = new WorldPosition(-1, 300);
			written.Serialize(new BinaryWriter(stream));
			stream.Position = 0;
			WorldPosition read = WorldPosition.Zero;
			read.Deserialize(new BinaryReader(stream));
			Assert.Equal(new WorldPosition(-1, 300), read);
			// The stream ends where reading stopped: Deserialize read every byte Serialize wrote.
			Assert.Equal(stream.Length, stream.Position);
		}

		[Fact]
		public void NeighboursLieOneTileAwayAndWrapOnACyclicWorld()
		{
			WorldParameters cyclic = new WorldParameters(10, 6, true);
			// Row 1, column 0 on a 10-column cyclic world: the west side wraps to column 9, so all
			// six neighbours exist.
			List<WorldPosition> neighbours = new WorldPosition(1, 0).GetNeighbours(cyclic);
			Assert.Equal(6, neighbours.Count);
			Assert.Contains(new WorldPosition(1, 9), neighbours);
			foreach (WorldPosition neighbour in neighbours)
			{
				Assert.Equal(1, WorldPosition.GetDistance(new WorldPosition(1, 0), neighbour, true, 10));
			}

			// At the corner of a world without wrap, only two neighbours stay on the map; the rest
			// would lie in row -1 or column -1.
			Assert.Equal(2, new WorldPosition(0, 0).GetNeighbours(new WorldParameters(10, 6, false)).Count);
			// Columns 1 and 8 of a row: wrapping, the short way is 1, 0, 9, 8, three steps;
			// without wrap it is 8 - 1 = 7.
			Assert.Equal(3, WorldPosition.GetDistance(new WorldPosition(0, 1), new WorldPosition(0, 8), true, 10));
			Assert.Equal(7, WorldPosition.GetDistance(new WorldPosition(0, 1), new WorldPosition(0, 8), false, 10));
		}

		[Fact]
		public void LinesAndConesHoldTheirTilesAndConesWrapOnACyclicWorld()
		{
			WorldParameters cyclic = new WorldParameters(10, 6, true);
			// A line of length 3 from row 2, column 2 heading east holds its start and column 4.
			// The tile behind it (column 1) and the row below are outside it.
			WorldLine line = new WorldLine(new WorldPosition(2, 2), 3, WorldOrientation.East);
			Assert.True(line.Contains(new WorldPosition(2, 2), cyclic));
			Assert.True(line.Contains(new WorldPosition(2, 4), cyclic));
			Assert.False(line.Contains(new WorldPosition(3, 2), cyclic));
			Assert.False(line.Contains(new WorldPosition(2, 1), cyclic));

			// A cone at column 9 pointing east reaches columns 0 and 1 only by wrapping; column 8,
			// behind its apex, is outside.
			WorldCone cone = new WorldCone(new WorldPosition(2, 9), 2, WorldOrientation.East);
			Assert.True(cone.Contains(new WorldPosition(2, 0), cyclic));
			Assert.True(cone.Contains(new WorldPosition(2, 1), cyclic));
			Assert.False(cone.Contains(new WorldPosition(2, 8), cyclic));
		}

		[Fact]
		public void RectsRingTouchAndCoverTheRectsAroundThem()
		{
			WorldParameters world = new WorldParameters(10, 6, false);
			WorldRect rect = new WorldRect(new WorldPosition(2, 2), WorldOrientation.East, 2, 2, world);
			WorldPosition[] ring = rect.GetNeighbourTiles(world);
			// Twelve tiles ring the 2 by 2 rect, the diagonal (1,1) among them, and none of them
			// lies inside the rect.
			Assert.Equal(12, ring.Length);
			Assert.Contains(new WorldPosition(1, 1), ring);
			Assert.All(ring, (WorldPosition tile) => Assert.False(rect.Contains(tile, world)));
			Assert.True(rect.IsAdjacent(new WorldRect(new WorldPosition(1, 2), WorldOrientation.East, 1, 1, world), world));

			WorldRect inner = new WorldRect(new WorldPosition(3, 3), WorldOrientation.East, 1, 1, world);
			// A 1 by 1 rect inside a 3 by 3 one counts as intersecting it.
			Assert.True(inner.Intersects(new WorldRect(new WorldPosition(2, 2), WorldOrientation.East, 3, 3, world), world));
		}

		[Fact]
		public void NeighboursLieAtTheirOrientationOnTheHexagonGrid()
		{
			WorldPosition center = new WorldPosition(2, 2);
			// Count ends the enum, so the loop covers the six real orientations.
			for (WorldOrientation orientation = WorldOrientation.East; orientation < WorldOrientation.Count; orientation++)
			{
				WorldPosition neighbour = WorldPosition.GetNeighbourTile(center, orientation);
				Assert.Equal(orientation, WorldPosition.GetOrientation(center, neighbour, false, 10));
				// Each orientation's angle is its index times pi/3 radians: East 0, the next pi/3,
				// the last 5pi/3.
				Assert.Equal((int)orientation * Mathf.PI / 3f, WorldPosition.GetRealAngleBetween(center, neighbour), 4);
			}
		}

		[Fact]
		public void PathFoundOnTheGridAndNoneForAShipOnLand()
		{
			// A 5 by 5 map with no terrain array given.
			PathfindingManager pathfindingManager = WorldTests.LoadPathfinding(5, 5);
			PathfindingContext walker = WorldTests.CreateContext(PathfindingMovementCapacity.Ground);
			PathfindingResult result = pathfindingManager.FindPath(walker, new WorldPosition(0, 0), new WorldPosition(4, 3));
			Assert.NotNull(result);
			List<WorldPosition> path = new List<WorldPosition>(result.GetCompletePath());
			Assert.Equal(new WorldPosition(0, 0), path[0]);
			Assert.Equal(new WorldPosition(4, 3), path[path.Count - 1]);
			// On tiles of equal cost, a shortest path holds the hex distance plus one tiles, the
			// start included; each step below then moves exactly one tile.
			Assert.Equal(WorldPosition.GetDistance(new WorldPosition(0, 0), new WorldPosition(4, 3), false, 5) + 1, path.Count);
			for (int index = 1; index < path.Count; index++)
			{
				Assert.Equal(1, WorldPosition.GetDistance(path[index - 1], path[index], false, 5));
			}

			PathfindingContext ship = WorldTests.CreateContext(PathfindingMovementCapacity.Water);
			// The map holds no water, so a ship gets null.
			Assert.Null(pathfindingManager.FindPath(ship, new WorldPosition(0, 0), new WorldPosition(4, 3)));
			// The world context limits the search to a circle of radius 2 around the start; the
			// target lies outside it, so even the walker gets null.
			Assert.Null(pathfindingManager.FindPath(walker, new WorldPosition(0, 0), new WorldPosition(4, 3), PathfindingManager.RequestMode.Default, new PathfindingWorldContext(new WorldCircle(new WorldPosition(0, 0), 2), null)));
		}

		[Fact]
		public void WalkersGoRoundALakeThatShipsSail()
		{
			// Column 2 is a lake from row 0 to row 3; row 4 is land all along.
			byte[] terrain = new byte[25];
			for (int row = 0; row < 4; row++)
			{
				// Row-major index into five columns: row 3 gives 3 * 5 + 2 = 17. A 1 selects
				// TerrainTypeInlandWaters in the table that LoadPathfinding registers.
				terrain[(row * 5) + 2] = 1;
			}

			PathfindingManager pathfindingManager = WorldTests.LoadPathfinding(5, 5, terrain);
			IWorldPositionningService worldPositionningService = Services.GetService<IGameService>().Game.Services.GetService<IWorldPositionningService>();
			// Row 1, column 2 is lake; row 4, column 2 was left 0 and so is land.
			Assert.True(worldPositionningService.IsWaterTile(new WorldPosition(1, 2)));
			Assert.False(worldPositionningService.IsWaterTile(new WorldPosition(4, 2)));

			PathfindingResult walk = pathfindingManager.FindPath(WorldTests.CreateContext(PathfindingMovementCapacity.Ground), new WorldPosition(0, 0), new WorldPosition(0, 4));
			Assert.NotNull(walk);
			List<WorldPosition> walked = new List<WorldPosition>(walk.GetCompletePath());
			Assert.Equal(new WorldPosition(0, 4), walked[walked.Count - 1]);
			Assert.DoesNotContain(walked, position => worldPositionningService.IsWaterTile(position));
			// Column 2 is water from row 0 to row 3, so the walker can cross it only through row
			// 4.
			Assert.Contains(walked, position => position.Row == 4);

			// Rows 0 to 3 of column 2 are all lake, so the ship keeps to water.
			PathfindingResult sail = pathfindingManager.FindPath(WorldTests.CreateContext(PathfindingMovementCapacity.Water), new WorldPosition(0, 2), new WorldPosition(3, 2));
			Assert.NotNull(sail);
			Assert.All(sail.GetCompletePath(), position => Assert.True(worldPositionningService.IsWaterTile(position)));
		}

		[Fact]
		public void WorldEffectsRaiseTheCostOfTheTilesInTheirRange()
		{
			PathfindingManager pathfindingManager = WorldTests.LoadPathfinding(5, 5);
			IWorldEffectService worldEffectService = Services.GetService<IGameService>().Game.Services.GetService<IWorldEffectService>();
			WorldEffectDefinition_MovementCostModifier mud = new WorldEffectDefinition_MovementCostModifier { Range = 1, MovementCostModifier = 2f };
			worldEffectService.AddWorldEffect(mud, new WorldPosition(2, 2), 0, (GameEntityGUID)7UL);
			worldEffectService.AddWorldEffect(mud, new WorldPosition(2, 3), 0, (GameEntityGUID)8UL);
			// Each effect adds 2 to tiles within 1 of it. Row 2, column 2 is in range of both: 1 +
			// 2 + 2 = 5. Row 2, column 1 lies two tiles from the second effect, so 1 + 2 = 3, and
			// row 0, column 0 keeps the base 1.
			Assert.Equal(5f, pathfindingManager.GetTileCost(new WorldPosition(2, 2), PathfindingMovementCapacity.Ground, null));
			Assert.Equal(3f, pathfindingManager.GetTileCost(new WorldPosition(2, 1), PathfindingMovementCapacity.Ground, null));
			Assert.Equal(1f, pathfindingManager.GetTileCost(new WorldPosition(0, 0), PathfindingMovementCapacity.Ground, null));

			// Removing owner 7's effect leaves owner 8's. Row 2, column 2 is next to it, giving 3,
			// and row 2, column 1 drops back to 1.
			worldEffectService.RemoveWorldEffectFromOwnerGUID((GameEntityGUID)7UL);
			Assert.Equal(3f, pathfindingManager.GetTileCost(new WorldPosition(2, 2), PathfindingMovementCapacity.Ground, null));
			Assert.Equal(1f, pathfindingManager.GetTileCost(new WorldPosition(2, 1), PathfindingMovementCapacity.Ground, null));
		}

		/// <summary>
		/// A context with a zero GUID for the given movement capacity, refreshed with fixed values
		/// so every path search here uses the same settings.
		/// </summary>
		private static PathfindingContext CreateContext(PathfindingMovementCapacity movementCapacity)
		{
			PathfindingContext pathfindingContext = new PathfindingContext(GameEntityGUID.Zero, null, movementCapacity);
			pathfindingContext.RefreshProperties(1f, 4f, false, false, 4f, 4f);
			return pathfindingContext;
		}

		/// <summary>
		/// A game on a world of that size (land, or lake where terrain holds 1), whose world effects,
		/// world positionning and pathfinding are ignited and loaded as the game's ancillaries are.
		/// </summary>
		internal static PathfindingManager LoadPathfinding(short columns, short rows, byte[] terrain = null)
		{
			global::Game game = new GameObject("Game").AddComponent<global::Game>();
			WorldAtlas atlas = new WorldAtlas();
			// The terrain grid is sized by the arguments. The table below maps value 0 to plains
			// and 1 to inland waters, which IsWaterTile reads.
			atlas.RegisterMapInstance<GridMap<byte>>(new GridMap<byte>(WorldAtlas.Maps.Terrain, columns, rows, terrain));
			atlas.RegisterMapInstance<Map<TerrainTypeName>>(new Map<TerrainTypeName>(WorldAtlas.Tables.Terrains, new TerrainTypeName[]
			{
				new TerrainTypeName { TypeValue = 0, Value = "TerrainTypePlains" },
				new TerrainTypeName { TypeValue = 1, Value = "TerrainTypeInlandWaters" }
			}));
			// Built without wrap, so the distances in the path asserts pass false.
			game.World = new World(new WorldParameters(columns, rows, false), atlas);
			// Registered so the tests can reach the game's own services through IGameService.
			Services.AddService<IGameService>(new WorldTestGameService(game));
			WorldPositionning worldPositionning = new GameObject("WorldPositionning").AddComponent<WorldPositionning>();
			PathfindingManager pathfindingManager = new GameObject("PathfindingManager").AddComponent<PathfindingManager>();
			// Each Ignite, then each OnWorldLoaded, runs to its end in this order before IsReady
			// is checked.
			WorldTests.Run(new GameObject("WorldEffectManager").AddComponent<WorldEffectManager>().Ignite(game));
			WorldTests.Run(worldPositionning.Ignite(game));
			WorldTests.Run(pathfindingManager.Ignite(game));
			WorldTests.Run(worldPositionning.OnWorldLoaded(game.World));
			WorldTests.Run(pathfindingManager.OnWorldLoaded(game.World));
			Assert.True(pathfindingManager.IsReady);
			return pathfindingManager;
		}

		/// <summary>
		/// Recursive form of the coroutine runner. A yielded IEnumerator is run fully before its
		/// parent continues, other yielded values are ignored, and an enumerator that never ends
		/// never returns.
		/// </summary>
		private static void Run(System.Collections.IEnumerator coroutine)
		{
			while (coroutine.MoveNext())
			{
				System.Collections.IEnumerator inner = coroutine.Current as System.Collections.IEnumerator;
				if (inner != null)
				{
					WorldTests.Run(inner);
				}
			}
		}

		/// <summary>
		/// Holds the test's game where the pathfinding looks for it.
		/// </summary>
		private class WorldTestGameService : IGameService
		{
			/// <summary>
			/// The game is fixed at construction; the events are never raised here, and CreateGame
			/// and ReleaseGame do nothing.
			/// </summary>
			public WorldTestGameService(IGame game)
			{
				this.Game = game;
			}

			public event EventHandler<CreateGameCompleteEventArgs> CreateGameComplete;

			public event EventHandler<CreateGameProgressChangeEventArgs> CreateGameProgressChange;

			public event EventHandler<GameChangeEventArgs> GameChange;

			public IGame Game { get; private set; }

			public void CreateGame()
			{
			}

			public void ReleaseGame()
			{
			}
		}
	}
}
