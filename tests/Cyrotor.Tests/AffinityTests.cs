using System.IO;
using System.Xml.Serialization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The strategic resource the user's empire chooses for its affinity, in a game launched as the
	/// program launches one, through its player controller.
	/// </summary>
	[Collection("Framework")]
	public class AffinityTests
	{
		/// <summary>
		/// Only an empire whose faction has the trait chooses; the resource chosen gives the empire
		/// its affinity descriptor, a second choice is refused until it is given up, and it is
		/// given up once.
		/// </summary>
		[Fact]
		public void AStrategicResourceChosenForTheAffinityAppliesItsEffectUntilItIsGivenUp()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Empire empire = (global::Empire)playerController.Empire;
			DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderSelectAffinityStrategicResource(empire.Index, "Strategic1")));

			// The faction trait that lets the empire choose, as its faction would give it.
			empire.AddDescriptor((SimulationDescriptor)new XmlSerializer(typeof(SimulationDescriptor)).Deserialize(new StringReader("<SimulationDescriptor Name='FactionTraitAffinityStrategic' Type='FactionTrait'/>")), true);
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderSelectAffinityStrategicResource(empire.Index, "EmpireMoney")));
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderSelectAffinityStrategicResource(empire.Index, "Strategic1")));
			Assert.True(empire.SimulationObject.Tags.Contains("AffinityStrategic1"));
			Assert.Equal("Strategic1", (string)treasury.GetAffinityStrategicResource().Name);
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderSelectAffinityStrategicResource(empire.Index, "Strategic1")));

			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderRemoveAffinityStrategicResource(empire.Index, "Strategic1")));
			Assert.False(empire.SimulationObject.Tags.Contains("AffinityStrategic1"));
			Assert.Null(treasury.GetAffinityStrategicResource());
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderRemoveAffinityStrategicResource(empire.Index, "Strategic1")));
		}
	}
}
