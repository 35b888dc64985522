using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Utilities.Maps;
using Xunit;

namespace Cyrotor.Tests
{
	public class GoToAndTests
	{
		/// <summary>
		/// The army (its unit known to the game, the world of one region) is sent to join an army of
		/// its empire standing next to the end of its path: it walks there, and at its arrival (the
		/// client's tick after the leg's time) its unit goes over to the other army.
		/// </summary>
		[Fact]
		public void ArmySentToMergeWalksThereAndGivesItsUnitsAtArrival()
		{
			Unit unit;
			Army army = MoveOrderTests.CreateArmy(null, out unit);
			Army target = new Army(OrderHandlerTests.NewGUID());
			typeof(DepartmentOfDefense).GetMethod("AddArmy", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(army.Empire.GetAgency<DepartmentOfDefense>(), new object[] { target });
			target.SetWorldPositionAndTeleport(new WorldPosition(0, 3));
			global::Game game = (global::Game)Services.GetService<IGameService>().Game;
			game.Services.GetService<IGameEntityRepositoryService>().Register(unit);
			game.World.Atlas.RegisterMapInstance<GridMap<short>>(new GridMap<short>(WorldAtlas.Maps.Regions, 5, 5, null));
			game.World.Regions = new Region[] { new Region() };
			WorldPath worldPath = new WorldPath();
			worldPath.Build(new PathfindingResult(new WorldPosition[] { new WorldPosition(0, 0), new WorldPosition(0, 1), new WorldPosition(0, 2) }, army, PathfindingFlags.IgnoreArmies), 1f);

			army.Empire.PlayerControllers.Server.PostOrder(new OrderGoToAndMerge(0, army.GUID, target.GUID, null, worldPath));
			army.Empire.GetAgency<DepartmentOfTransportation>().UpdateGoToInstructions(double.MaxValue);

			Assert.Equal(new WorldPosition(0, 2), army.WorldPosition);
			Assert.Contains(unit, target.Units);
		}
	}
}
