/*
 * Checks the unit disband order against the department of defense of one major empire whose army
 * holds two units. CreateArmy builds that empire and its army, and CreateGame wraps the empire in
 * a game. One test posts the order through a player controller on the test wire and then checks
 * the army. The other asks only the server's Preprocess check whether the army's hero may be
 * disbanded.
 */
using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Xunit;

namespace Cyrotor.Tests
{
	public class DefenseOrderTests
	{
		/// <summary>
		/// A unit disbanded from an army of the empire passes the server's check and leaves the army
		/// on the client; the army keeps its other unit.
		/// </summary>
		[Fact]
		public void DisbandedUnitLeavesItsArmy()
		{
			Army army;
			DepartmentOfDefense departmentOfDefense = DefenseOrderTests.CreateArmy(out army);
			Unit unit = army.StandardUnits[0];
			global::PlayerController playerController = new global::PlayerController(new OrderHandlerTests.Wire(DefenseOrderTests.CreateGame(departmentOfDefense))) { PlayerID = "Player#0" };

			// Empire index 0 matches the index the empire was created with in CreateArmy.
			playerController.PostOrder(new OrderDisbandUnits(0, new GameEntityGUID[] { unit.GUID }));

			// Of the two units only the other one remains, and the department can no longer find
			// the disbanded unit by its GUID.
			Assert.Single(army.StandardUnits);
			Assert.DoesNotContain(unit, army.StandardUnits);
			Assert.Null(departmentOfDefense.GetUnitByGUID(unit.GUID));
		}

		/// <summary>
		/// A hero is unassigned, never disbanded.
		/// </summary>
		[Fact]
		public void HeroIsNotDisbanded()
		{
			Army army;
			DepartmentOfDefense departmentOfDefense = DefenseOrderTests.CreateArmy(out army);
			Unit hero = new Unit(OrderHandlerTests.NewGUID(), new UnitProfile("Hero"));
			// The hero is attached with SetHero rather than AddUnit, so it is not counted among
			// the standard units.
			army.SetHero(hero);
			OrderDisbandUnits order = new OrderDisbandUnits(0, new GameEntityGUID[] { hero.GUID });

			// Preprocess returns false for a hero, so no processing would follow.
			Assert.False(GameServer.FindOrderProcessorInfo(null, DefenseOrderTests.CreateGame(departmentOfDefense), order).Preprocess(order));
		}

		private static DepartmentOfDefense CreateArmy(out Army army)
		{
			if (Services.GetService<IDownloadableContentService>() == null)
			{
				FrameworkTests.CreateManager<DownloadableContentManager>();
			}

			MajorEmpire empire = new MajorEmpire("DefenseOrderTests#0", null, 0);
			OrderHandlerTests.Initialize(empire, 0);
			DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
			army = new Army(OrderHandlerTests.NewGUID());
			army.AddUnit(new Unit(OrderHandlerTests.NewGUID(), new UnitDesign("Unit")));
			army.AddUnit(new Unit(OrderHandlerTests.NewGUID(), new UnitDesign("Unit")));
			// AddArmy is non-public, so it is called through reflection to register the army with
			// the department.
			typeof(DepartmentOfDefense).GetMethod("AddArmy", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(departmentOfDefense, new object[] { army });
			return departmentOfDefense;
		}

		private static global::Game CreateGame(DepartmentOfDefense departmentOfDefense)
		{
			return new global::Game { Empires = new global::Empire[] { (global::Empire)departmentOfDefense.Empire } };
		}
	}
}
