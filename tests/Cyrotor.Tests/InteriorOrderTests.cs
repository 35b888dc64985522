using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Xunit;

namespace Cyrotor.Tests
{
	public class InteriorOrderTests
	{
		/// <summary>
		/// Workers dragged from food to industry go through the server, whose preprocessor writes
		/// the counts after the move, and the client's processor sets them and tells the panels;
		/// moving more workers than the job has is refused, and so is a colonization by an army that
		/// has no settler.
		/// </summary>
		[Fact]
		public void WorkersMoveBetweenJobsButNoMoreThanTheJobHasAndOnlySettlersColonize()
		{
			if (Services.GetService<IDownloadableContentService>() == null)
			{
				FrameworkTests.CreateManager<DownloadableContentManager>();
			}

			MajorEmpire empire = new MajorEmpire("InteriorOrderTests#0", null, 0);
			OrderHandlerTests.Initialize(empire, 0);
			global::Game game = new global::Game { Empires = new global::Empire[] { empire } };
			DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
			City city = new City(OrderHandlerTests.NewGUID());
			XmlSerializer serializer = new XmlSerializer(typeof(SimulationDescriptor));
			city.AddDescriptor((SimulationDescriptor)serializer.Deserialize(new StringReader(
				"<SimulationDescriptor Name='ClassCity' Type='Class'><SimulationPropertyDescriptors>" +
				"<SimulationPropertyDescriptor Name='FoodPopulation' BaseValue='3'/><SimulationPropertyDescriptor Name='IndustryPopulation'/>" +
				"</SimulationPropertyDescriptors></SimulationDescriptor>")), false);
			typeof(DepartmentOfTheInterior).GetMethod("AddCity", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(departmentOfTheInterior, new object[] { city, false });
			int changes = 0;
			departmentOfTheInterior.PopulationRepartitionChanged += (sender, e) => changes++;
			global::PlayerController playerController = new global::PlayerController(new OrderHandlerTests.Wire(game)) { PlayerID = "Player#0" };

			playerController.PostOrder(new OrderMovePopulation(0, city.GUID, SimulationProperties.FoodPopulation, SimulationProperties.IndustryPopulation, 2));
			Assert.Equal(1f, city.GetPropertyValue(SimulationProperties.FoodPopulation));
			Assert.Equal(2f, city.GetPropertyValue(SimulationProperties.IndustryPopulation));
			Assert.Equal(1, changes);

			OrderMovePopulation tooMany = new OrderMovePopulation(0, city.GUID, SimulationProperties.IndustryPopulation, SimulationProperties.FoodPopulation, 3);
			Assert.False(GameServer.FindOrderProcessorInfo(null, game, tooMany).Preprocess(tooMany));

			// Only an army with a unit able to colonize founds a city.
			Army army = new Army(OrderHandlerTests.NewGUID());
			typeof(DepartmentOfDefense).GetMethod("AddArmy", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(empire.GetAgency<DepartmentOfDefense>(), new object[] { army });
			OrderColonize colonize = new OrderColonize(0, army.GUID, "ArmyActionColonization");
			Assert.False(GameServer.FindOrderProcessorInfo(null, game, colonize).Preprocess(colonize));
		}
	}
}
