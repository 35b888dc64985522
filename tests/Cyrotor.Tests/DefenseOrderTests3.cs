/*
 * Builds a one-empire game by hand with a city whose militia holds two units, then posts an order
 * to destroy one of them through a player controller wired to that game. Reflection reaches
 * non-public members so that the defense department reads the test's repository and the interior
 * department owns the city.
 */
using System.Linq;
using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

namespace Cyrotor.Tests
{
	public class DefenseOrderTests3
	{
		/// <summary>
		/// The militia units the interior lists leave the city's militia and the game; the others stay.
		/// </summary>
		[Fact]
		public void ListedMilitiaUnitsLeaveTheCity()
		{
			// The manager is created only when no such service is registered yet, so one left by
			// an earlier test is reused.
			if (Services.GetService<IDownloadableContentService>() == null)
			{
				FrameworkTests.CreateManager<DownloadableContentManager>();
			}
			MajorEmpire empire = new MajorEmpire("DefenseOrderTests3#0", null, 0);
			OrderHandlerTests.Initialize(empire, 0);
			GameEntityRepository repository = new GameEntityRepository();
			// The defense department's repository is swapped in through its non-public property,
			// so the test can inspect what the order removes.
			typeof(DepartmentOfDefense).GetProperty("GameEntityRepositoryService", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(empire.GetAgency<DepartmentOfDefense>(), repository);
			City city = new City(OrderHandlerTests.NewGUID()) { Militia = new Militia(OrderHandlerTests.NewGUID()) };
			typeof(DepartmentOfTheInterior).GetMethod("AddCity", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(empire.GetAgency<DepartmentOfTheInterior>(), new object[] { city, false });
			repository.Register(city);
			Unit kept = new Unit(OrderHandlerTests.NewGUID(), new UnitDesign("Unit"));
			Unit removed = new Unit(OrderHandlerTests.NewGUID(), new UnitDesign("Unit"));
			city.Militia.AddUnit(kept);
			city.Militia.AddUnit(removed);
			// Only the removed unit is registered, so the last assertion shows that the order
			// unregistered it.
			repository.Register(removed);
			global::PlayerController playerController = new global::PlayerController(new OrderHandlerTests.Wire(new global::Game { Empires = new global::Empire[] { empire } })) { PlayerID = "Player#0" };

			playerController.PostOrder(new OrderDestroyMilitiaUnits(empire.Index) { CityGameEntityGUID = city.GUID, GameEntityGUIDs = new GameEntityGUID[] { removed.GUID } });

			Assert.Equal(new Unit[] { kept }, city.Militia.StandardUnits.ToArray());
			Assert.False(repository.Contains(removed.GUID));
		}
	}
}
