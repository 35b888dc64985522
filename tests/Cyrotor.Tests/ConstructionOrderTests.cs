/*
 * Checks that a construction order posted by a player controller puts an element in the city's
 * construction queue, and that the same unique element cannot be queued twice. A unique
 * improvement is added to the constructible database inside a committed revision. One major empire
 * with one city is built, and the player controller is connected to the test wire from
 * OrderHandlerTests. The order is posted, then the queue and the entity repository are checked.
 * Last, only the server's Preprocess check is asked about a second, identical order.
 */
using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Input;
using Xunit;

namespace Cyrotor.Tests
{
	public class ConstructionOrderTests
	{
		/// <summary>
		/// The construction panel's order goes to the server, whose department of industry gives
		/// the construction its GUID; the client's puts it in the city's queue under that GUID. A
		/// unique element already queued is refused.
		/// </summary>
		[Fact]
		public void QueuedConstructionJoinsTheCityQueueOnce()
		{
			// Each manager is created only when its service is not yet registered, so a test
			// running after another does not create it a second time.
			if (Services.GetService<IDownloadableContentService>() == null)
			{
				FrameworkTests.CreateManager<DownloadableContentManager>();
			}
			if (Services.GetService<IKeyMappingService>() == null)
			{
				FrameworkTests.CreateManager<KeyMappingManager>();
			}
			// The current revision is remembered and committed, so RollbackTo in the finally block
			// removes the improvement added below even when an assertion fails.
			int revision = Databases.CurrentRevision;
			Databases.Commit();
			try
			{
				CityImprovementDefinition improvement = new CityImprovementDefinition { XmlSerializableName = "ConstructionOrderTestsImprovement", IsUnique = true };
				Databases.GetDatabase<DepartmentOfIndustry.ConstructibleElement>(true).Add(improvement);
				MajorEmpire empire = new MajorEmpire("ConstructionOrderTests#0", null, 0);
				OrderHandlerTests.Initialize(empire, 0);
				global::Game game = new global::Game { Empires = new global::Empire[] { empire } };
				DepartmentOfIndustry departmentOfIndustry = empire.GetAgency<DepartmentOfIndustry>();
				GameEntityRepository repository = new GameEntityRepository();
				// The department of industry gets this repository through its non-public property,
				// so the GUID it gives the construction can be looked up afterwards.
				typeof(DepartmentOfIndustry).GetProperty("GameEntityRepositoryService", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(departmentOfIndustry, repository);
				City city = new City((GameEntityGUID)7000UL);
				typeof(DepartmentOfTheInterior).GetMethod("AddCity", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(empire.GetAgency<DepartmentOfTheInterior>(), new object[] { city, false });
				departmentOfIndustry.AddQueueTo(city);
				global::PlayerController playerController = new global::PlayerController(new OrderHandlerTests.Wire(game)) { PlayerID = "Player#0" };

				playerController.PostOrder(new OrderQueueConstruction(empire.Index, city.GUID, improvement, string.Empty));
				ConstructionQueue queue = departmentOfIndustry.GetConstructionQueue(city);
				Assert.Equal(1, queue.Length);
				Assert.Equal("ConstructionOrderTestsImprovement", (string)queue.Peek().ConstructibleElement.Name);
				// The queued construction's GUID must be known to the repository, which shows that
				// the department of industry generated it.
				Assert.True(repository.Contains(queue.Peek().GUID));

				OrderQueueConstruction again = new OrderQueueConstruction(empire.Index, city.GUID, improvement, string.Empty);
				// Only Preprocess runs here, so the queue stays unchanged; it returns false
				// because IsUnique is set and the element is already queued.
				Assert.False(GameServer.FindOrderProcessorInfo(null, game, again).Preprocess(again));
			}
			finally
			{
				Databases.RollbackTo(revision);
			}
		}
	}
}
