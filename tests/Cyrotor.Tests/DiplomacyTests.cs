using System.Linq;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The relations between the user's empire and the AI's, in a game launched as the program
	/// launches one: the orders of the game (empires meeting, relations changing) through the
	/// server's controller, checked by the server and carried out by the diplomacy manager on each
	/// client; and the treasury's transfers.
	/// </summary>
	[Collection("Framework")]
	public class DiplomacyTests
	{
		[Fact]
		public void EmpiresThatMeetAndGoFromPeaceToWarSeeTheirRelationChangeOnBothSides()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Empire empire = (global::Empire)playerController.Empire;
			MajorEmpire other = ResearchTests.OtherEmpire(empire);
			DepartmentOfForeignAffairs ours = empire.GetAgency<DepartmentOfForeignAffairs>();
			DepartmentOfForeignAffairs theirs = other.GetAgency<DepartmentOfForeignAffairs>();
			global::PlayerController server = empire.PlayerControllers.Server;
			Assert.Equal(DiplomaticRelationState.Names.Unknown, ours.GetDiplomaticRelation(other).State.Name);

			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(server, new OrderNotifyEmpireDiscovery(empire.Index, other.Index), () => theirs.GetDiplomaticRelation(empire).State.Name == DiplomaticRelationState.Names.ColdWar));
			Assert.Equal(DiplomaticRelationState.Names.ColdWar, ours.GetDiplomaticRelation(other).State.Name);
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(server, new OrderChangeDiplomaticRelationState(empire.Index, other.Index, DiplomaticRelationState.Names.Peace), () => theirs.IsFriend(empire)));
			Assert.True(ours.IsFriend(other));
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(server, new OrderChangeDiplomaticRelationState(empire.Index, other.Index, DiplomaticRelationState.Names.War), () => theirs.IsAtWarWith(empire)));
			Assert.True(ours.IsAtWarWith(other));
			Assert.False(ours.IsFriend(other));
		}

		/// <summary>
		/// The server refuses a state the relation is in already or the database lacks, a relation
		/// of an empire with itself, and empires meeting twice; the AI's attitude reaches the
		/// empire it is shown to.
		/// </summary>
		[Fact]
		public void TheServerRefusesRelationChangesThatCannotBeAndTheAttitudeReachesItsTarget()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Empire empire = (global::Empire)playerController.Empire;
			MajorEmpire other = ResearchTests.OtherEmpire(empire);
			global::PlayerController server = empire.PlayerControllers.Server;

			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(server, new OrderChangeDiplomaticRelationState(empire.Index, other.Index, DiplomaticRelationState.Names.Unknown)));
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(server, new OrderChangeDiplomaticRelationState(empire.Index, other.Index, "DiplomacyTestsNoState")));
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(server, new OrderChangeDiplomaticRelationState(empire.Index, empire.Index, DiplomaticRelationState.Names.War)));
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(server, new OrderNotifyEmpireDiscovery(other.Index, empire.Index), () => empire.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(other).State.Name == DiplomaticRelationState.Names.ColdWar));
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(server, new OrderNotifyEmpireDiscovery(empire.Index, other.Index)));

			EventAIAttitudeFeedbackReceived received = null;
			System.EventHandler<EventRaiseEventArgs> handler = (object sender, EventRaiseEventArgs e) => received = received ?? e.RaisedEvent as EventAIAttitudeFeedbackReceived;
			Services.GetService<IEventService>().EventRaise += handler;
			try
			{
				Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(other.PlayerControllers.AI, new OrderSendAIAttitudeFeedback(other.Index, empire.Index, "%DiplomacyTestsFeedback"), () => received != null));
			}
			finally
			{
				Services.GetService<IEventService>().EventRaise -= handler;
			}

			Assert.Same(empire, received.Empire);
			Assert.Same(other, received.EmpireWhichSendTheFeedback);
		}

		/// <summary>
		/// A prerequisite on the receiver's relation toward the provider reads that relation, not the provider's.
		/// </summary>
		[Fact]
		public void AnAbilityPrerequisiteFromTheReceiverReadsTheReceiversRelation()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Empire empire = (global::Empire)playerController.Empire;
			MajorEmpire other = ResearchTests.OtherEmpire(empire);
			empire.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(other).AddDiplomaticAbility(new DiplomaticAbilityDefinition { XmlSerializableName = "DiplomacyTestsGiven" });
			DiplomaticAbilityPrerequisite prerequisite = new DiplomaticAbilityPrerequisite { XmlSerializableDiplomaticAbilityName = "DiplomacyTestsGiven", TargetRelation = DiplomaticAbilityPrerequisite.PrerequisiteTargetRelation.ReceiverToProvider };
			DiplomaticAbilityDefinition definition = new DiplomaticAbilityDefinition { XmlSerializableName = "DiplomacyTestsNeeding", DiplomaticPrerequisites = new DiplomaticPrerequisite[] { prerequisite } };

			Assert.False(definition.CheckDiplomaticAbilityPrerequisites(empire, other));
			Assert.True(definition.CheckDiplomaticAbilityPrerequisites(other, empire));
		}

		/// <summary>
		/// The treasury takes money in and gives it out of the empire's stock; it refuses to give
		/// what the stock has not.
		/// </summary>
		[Fact]
		public void ResourcesTransferredEnterAndLeaveTheEmpiresStockWithinItsBounds()
		{
			global::PlayerController playerController = ResearchTests.LaunchGame();
			global::Empire empire = (global::Empire)playerController.Empire;
			DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();

			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderTransferResources(empire.Index, "EmpireMoney", 30f)));
			Assert.Equal(30f, empire.GetPropertyValue("EmpireMoneyStock"));
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderTransferResources(empire.Index, "EmpireMoney", -40f)));
			Assert.Equal(PostOrderResponse.Processed, ResearchTests.Post(playerController, new OrderTransferResources(empire.Index, "EmpireMoney", -20f)));
			Assert.Equal(10f, empire.GetPropertyValue("EmpireMoneyStock"));
			Assert.True(treasury.CanAfford(10f, DepartmentOfTheTreasury.Resources.EmpireMoney));
			Assert.Equal(PostOrderResponse.PreprocessHasFailed, ResearchTests.Post(playerController, new OrderTransferResources(empire.Index, "DiplomacyTestsNoResource", 5f)));
		}
	}
}
