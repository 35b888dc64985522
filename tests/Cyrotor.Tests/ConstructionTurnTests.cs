/*
 * Checks how queued constructions use a city's production over turn ends, and how a finished
 * improvement reaches the city. Two improvements costing 30 Production each are registered inside
 * a committed database revision. They are queued through a player controller in a city whose net
 * production is 20. Then the empire's "GameClientState_Turn_End" passes run twice, and after each
 * run the test checks the queue length, the head construction's stock and the city's improvements.
 * The revision is rolled back at the end, so the definitions do not reach other tests.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Simulation;
using Xunit;

namespace Cyrotor.Tests
{
	public class ConstructionTurnTests
	{
		/// <summary>
		/// Two improvements of 30 production are queued in a city making 20 a turn: at the first
		/// turn's end the first one stocks 20; at the second's it takes the 10 it lacks, completes,
		/// leaves the queue and the interior gives the city the improvement under the construction's
		/// GUID, and the next one gets the other 10.
		/// </summary>
		[Fact]
		public void QueuedImprovementsProgressInOrderAndTheCompletedOneReachesTheCity()
		{
			// Each manager is created only when its service is not yet registered, so a manager
			// another test already made is reused.
			if (Services.GetService<IDownloadableContentService>() == null)
			{
				FrameworkTests.CreateManager<DownloadableContentManager>();
			}
			if (Services.GetService<IKeyMappingService>() == null)
			{
				FrameworkTests.CreateManager<KeyMappingManager>();
			}
			int revision = Databases.CurrentRevision;
			Databases.Commit();
			try
			{
				CityImprovementDefinition first = ConstructionTurnTests.Improvement("ConstructionTurnTestsFirst");
				CityImprovementDefinition second = ConstructionTurnTests.Improvement("ConstructionTurnTestsSecond");
				MajorEmpire empire = new MajorEmpire("ConstructionTurnTests#0", null, 0);
				OrderHandlerTests.Initialize(empire, 0);
				global::Game game = new global::Game { Empires = new global::Empire[] { empire } };
				DepartmentOfIndustry departmentOfIndustry = empire.GetAgency<DepartmentOfIndustry>();
				// The department of industry needs an entity repository to give constructions
				// their GUIDs; the repository is set through a non-public property.
				typeof(DepartmentOfIndustry).GetProperty("GameEntityRepositoryService", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(departmentOfIndustry, new GameEntityRepository());
				City city = new City(OrderHandlerTests.NewGUID()) { Militia = new Militia(OrderHandlerTests.NewGUID()) };
				XmlSerializer serializer = new XmlSerializer(typeof(SimulationDescriptor));
				// The descriptor is read from XML and gives the city a NetCityProduction base
				// value of 20. That is the production each turn end spends on the queue in this
				// test.
				city.AddDescriptor((SimulationDescriptor)serializer.Deserialize(new StringReader("<SimulationDescriptor Name='ConstructionTurnTestsCity' Type='Class'><SimulationPropertyDescriptors><SimulationPropertyDescriptor Name='NetCityProduction' BaseValue='20'/></SimulationPropertyDescriptors></SimulationDescriptor>")), true);
				typeof(DepartmentOfTheInterior).GetMethod("AddCity", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(empire.GetAgency<DepartmentOfTheInterior>(), new object[] { city, false });
				departmentOfIndustry.AddQueueTo(city);
				global::PlayerController playerController = new global::PlayerController(new OrderHandlerTests.Wire(game)) { PlayerID = "Player#0" };
				playerController.PostOrder(new OrderQueueConstruction(empire.Index, city.GUID, first, string.Empty));
				playerController.PostOrder(new OrderQueueConstruction(empire.Index, city.GUID, second, string.Empty));
				ConstructionQueue queue = departmentOfIndustry.GetConstructionQueue(city);
				// The head construction is kept in a variable, so its stock can be checked and its
				// GUID compared after it has left the queue.
				Construction firstConstruction = queue.Peek();

				// After the first turn end the first construction has 20 of its 30, so nothing
				// completes: both constructions stay queued and the city has no improvement.
				OrderHandlerTests.Run(empire.DoPasses("GameClientState_Turn_End"));
				Assert.Equal(2, queue.Length);
				Assert.Equal(20f, firstConstruction.CurrentConstructionStock[0].Stock);
				Assert.Empty(city.CityImprovements);

				// At the second turn end the first construction takes the 10 it lacks (20 + 10 =
				// 30), completes and leaves the queue. The remaining 20 - 10 = 10 goes into the
				// second construction's stock.
				OrderHandlerTests.Run(empire.DoPasses("GameClientState_Turn_End"));
				Assert.Equal("ConstructionTurnTestsSecond", (string)queue.Peek().ConstructibleElement.Name);
				Assert.Equal(1, queue.Length);
				Assert.Equal(10f, queue.Peek().CurrentConstructionStock[0].Stock);
				CityImprovement improvement = city.CityImprovements.Single();
				Assert.Equal(first, improvement.CityImprovementDefinition);
				// The city's improvement reuses the finished construction's GUID rather than
				// getting a new one.
				Assert.Equal(firstConstruction.GUID, improvement.GUID);
			}
			finally
			{
				Databases.RollbackTo(revision);
			}
		}

		/// <summary>
		/// Creates a definition with one cost of 30 Production and adds it to the constructible
		/// database, so the test's rollback removes it again.
		/// </summary>
		private static CityImprovementDefinition Improvement(string name)
		{
			CityImprovementDefinition improvement = new CityImprovementDefinition { XmlSerializableName = name, XmlSerializableCosts = new object[] { new ConstructionCost("Production", 30f, false, false) } };
			Databases.GetDatabase<DepartmentOfIndustry.ConstructibleElement>(true).Add(improvement);
			return improvement;
		}
	}
}
