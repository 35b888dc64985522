/*
 * Tests of infiltration actions run without launching a game: Setup builds by hand a game of two
 * empires, where empire 1's city has a governor and empire 0's spy is infiltrated there, and adds
 * the given action to the infiltration database. Each test then executes that action through the
 * database as empire 0's player controller, or looks a unit up, and checks the city, the governor,
 * the prisoners or the spy. Read turns inline XML into the simulation descriptors that give the
 * governor and the spied garrison the properties and classes these checks read.
 */
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	public class InfiltrationOrderTests
	{
		/// <summary>
		/// A spy infiltrated in a foreign city injures its governor: the server checks the spy and
		/// draws the city's anti-spy check (no anti-spy: the spy goes unnoticed), the client injures
		/// the governor, who leaves the city, and the spy stays. Once the governor is gone, the
		/// action is refused, and so it is once the spy is called back.
		/// </summary>
		[Fact]
		public void AnInfiltratedSpyInjuresTheGovernorAndStaysUnnoticed()
		{
			global::Game game;
			Unit governor;
			Unit spy;
			global::PlayerController playerController;
			City city = InfiltrationOrderTests.Setup(new InfiltrationActionOnCity_InjureGovernor { XmlSerializableName = "InfiltrationOrderTestsInjure" }, out game, out governor, out spy, out playerController);
			DepartmentOfIntelligence departmentOfIntelligence = game.Empires[0].GetAgency<DepartmentOfIntelligence>();
			Ticket ticket;

			// The action is fetched by the name Setup added it under, so the XmlSerializableName
			// given to Setup and this lookup name must match.
			Assert.True(Databases.GetDatabase<InfiltrationAction>(false).GetValue("InfiltrationOrderTestsInjure").Execute(city, playerController, out ticket, null));

			Assert.Null(city.Hero);
			Assert.True(DepartmentOfEducation.IsLocked(governor));
			Unit stayed;
			InfiltrationProcessus.InfiltrationState state;
			Assert.True(departmentOfIntelligence.TryGetSpyOnGarrison(city, out stayed, out state));
			Assert.Equal(InfiltrationProcessus.InfiltrationState.Infiltrated, state);
			// The order is preprocessed directly through the server's order processor. It fails
			// while the city has no governor, passes once the governor is set back, and fails
			// again after the spy's infiltration stops.
			OrderInjureHeroByInfiltration again = new OrderInjureHeroByInfiltration(0, governor.GUID, city.GUID, "InfiltrationOrderTestsInjure");
			Assert.False(GameServer.FindOrderProcessorInfo(null, game, again).Preprocess(again));
			city.SetHero(governor);
			Assert.True(GameServer.FindOrderProcessorInfo(null, game, again).Preprocess(again));
			departmentOfIntelligence.StopInfiltration(spy);
			Assert.False(GameServer.FindOrderProcessorInfo(null, game, again).Preprocess(again));
		}

		/// <summary>
		/// The spy captures the city's governor: the spy's empire holds it captive.
		/// </summary>
		[Fact]
		public void AnInfiltratedSpyCapturesTheGovernor()
		{
			global::Game game;
			Unit governor;
			Unit spy;
			global::PlayerController playerController;
			City city = InfiltrationOrderTests.Setup(new InfiltrationActionOnCity_CaptureGovernor { XmlSerializableName = "InfiltrationOrderTestsCapture" }, out game, out governor, out spy, out playerController);
			Ticket ticket;

			Assert.True(Databases.GetDatabase<InfiltrationAction>(false).GetValue("InfiltrationOrderTestsCapture").Execute(city, playerController, out ticket, null));

			Assert.Null(city.Hero);
			// The prisoner is held by empire 0, the spy's empire, not by the city's owner.
			Assert.Contains(game.Empires[0].GetAgency<DepartmentOfEducation>().Prisoners, (Prisoner prisoner) => prisoner.UnitGuid == governor.GUID);
		}

		/// <summary>
		/// Looking a unit up in the governor's empire leaves the governor's infiltration cooldown as it was.
		/// </summary>
		[Fact]
		public void LookingUpAUnitLeavesTheInfiltrationCooldownOfTheGovernor()
		{
			global::Game game;
			Unit governor;
			Unit spy;
			global::PlayerController playerController;
			InfiltrationOrderTests.Setup(new InfiltrationActionOnCity_CaptureGovernor { XmlSerializableName = "InfiltrationOrderTestsCapture" }, out game, out governor, out spy, out playerController);
			// The descriptor adds an InfiltrationCooldown property with no base value.
			governor.AddDescriptor(InfiltrationOrderTests.Read("<SimulationDescriptor Name='InfiltrationOrderTestsCooldown' Type='Hero'><SimulationPropertyDescriptors><SimulationPropertyDescriptor Name='InfiltrationCooldown'/></SimulationPropertyDescriptors></SimulationDescriptor>"), true);

			// The returned unit is discarded; the test only checks that the lookup leaves the
			// governor's cooldown as it was.
			game.Empires[1].GetAgency<DepartmentOfDefense>().GetUnitByGUID(governor.GUID);
			// Refresh recomputes the governor's properties before the remaining turns are read, so
			// that any change the lookup made would show.
			governor.Refresh(false);
			Assert.Equal(0, DepartmentOfIntelligence.InfiltrationRemainingTurns(governor));
		}

		/// <summary>
		/// Empire 1 owns a city with a governor; empire 0's spy is infiltrated in it; the action is known.
		/// </summary>
		private static City Setup(InfiltrationAction action, out global::Game game, out Unit governor, out Unit spy, out global::PlayerController playerController)
		{
			// An earlier test may already have registered this service, so the manager is created
			// only when it is missing.
			if (Services.GetService<IDownloadableContentService>() == null)
			{
				FrameworkTests.CreateManager<DownloadableContentManager>();
			}

			WorldTests.LoadPathfinding(1, 1);
			game = (global::Game)Services.GetService<IGameService>().Game;
			// The entity repository is ignited and run before its service is fetched from the game
			// just below.
			OrderHandlerTests.Run(new GameObject("GameEntityRepository").AddComponent<GameEntityRepository>().Ignite(game));
			IGameEntityRepositoryService repository = game.GetService<IGameEntityRepositoryService>();
			game.Empires = new global::Empire[] { new MajorEmpire("InfiltrationOrderTests#0", null, 0), new MajorEmpire("InfiltrationOrderTests#1", null, 1) };
			// Initialize records each empire in GiveBackAttribute.Empires, so both are released
			// after the test.
			OrderHandlerTests.Initialize(game.Empires[0], 0);
			OrderHandlerTests.Initialize(game.Empires[1], 1);
			// Two tests add a capture action under the same name; the check keeps a second action
			// of that name out of the database.
			if (!Databases.GetDatabase<InfiltrationAction>(true).ContainsKey(action.Name))
			{
				Databases.GetDatabase<InfiltrationAction>(true).Add(action);
			}

			City city = new City(OrderHandlerTests.NewGUID());
			// AddCity is not public, so it is invoked by reflection.
			typeof(DepartmentOfTheInterior).GetMethod("AddCity", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(game.Empires[1].GetAgency<DepartmentOfTheInterior>(), new object[] { city, false });
			governor = new Unit(OrderHandlerTests.NewGUID(), new UnitDesign("Governor"));
			// The class descriptor gives the governor a MaximumInjuredValue of 3 and a
			// CurrentInjuredValue; the Refresh below computes them before the governor is set on
			// the city.
			governor.AddDescriptor(InfiltrationOrderTests.Read("<SimulationDescriptor Name='ClassUnit' Type='Class'><SimulationPropertyDescriptors><SimulationPropertyDescriptor Name='MaximumInjuredValue' BaseValue='3'/><SimulationPropertyDescriptor Name='CurrentInjuredValue'/></SimulationPropertyDescriptors></SimulationDescriptor>"), true);
			governor.Refresh(false);
			city.SetHero(governor);
			spy = new Unit(OrderHandlerTests.NewGUID(), new UnitDesign("Spy"));
			// The city and the spy are registered so the repository can resolve their GUIDs.
			repository.Register(city);
			repository.Register(spy);
			DepartmentOfIntelligence departmentOfIntelligence = game.Empires[0].GetAgency<DepartmentOfIntelligence>();
			departmentOfIntelligence.StartInfiltration(spy, city, false, 0);
			// The fresh department's only spied garrison is the one just started, hence index 0.
			departmentOfIntelligence.SpiedGarrisons[0].AddDescriptor(InfiltrationOrderTests.Read("<SimulationDescriptor Name='SpiedGarrison' Type='Class'/>"), true);
			// The tests execute their actions as this controller, which plays empire 0.
			playerController = new global::PlayerController(new OrderHandlerTests.Wire(game)) { PlayerID = "Player#0", Empire = game.Empires[0] };
			return city;
		}

		private static SimulationDescriptor Read(string xml)
		{
			// The single-quoted attributes in the test strings are valid XML for XmlSerializer.
			return (SimulationDescriptor)new XmlSerializer(typeof(SimulationDescriptor)).Deserialize(new StringReader(xml));
		}
	}
}
