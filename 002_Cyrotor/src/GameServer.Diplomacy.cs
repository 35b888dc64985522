using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The server's checks of the orders between empires that the diplomacy manager carries out: a
/// relation moved to another state, two empires meeting, and the attitude an AI shows another
/// empire.
/// </summary>
[OrderProcessor(typeof(OrderChangeDiplomaticRelationState), "ChangeDiplomaticRelationState")]
[OrderProcessor(typeof(OrderNotifyEmpireDiscovery), "NotifyEmpireDiscovery")]
[OrderProcessor(typeof(OrderSendAIAttitudeFeedback), "SendAIAttitudeFeedback")]
public partial class GameServer
{
	/// <summary>
	/// Two major empires, a state of the database that their relation is not in yet.
	/// </summary>
	private bool ChangeDiplomaticRelationStatePreprocessor(OrderChangeDiplomaticRelationState order)
	{
		DiplomaticRelation diplomaticRelation = this.GetDiplomaticRelation(order.InitiatorEmpireIndex, order.TargetEmpireIndex);
		IDatabase<DiplomaticRelationState> database = Databases.GetDatabase<DiplomaticRelationState>(false);
		if (diplomaticRelation == null || database == null || !database.ContainsKey(order.NewDiplomaticRelationStateName))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the empires {0} and {1} have no relation that may be '{2}'.", order.InitiatorEmpireIndex, order.TargetEmpireIndex, order.NewDiplomaticRelationStateName);
			return false;
		}
		if (diplomaticRelation.State != null && diplomaticRelation.State.Name == order.NewDiplomaticRelationStateName)
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the relation is '{0}' already.", order.NewDiplomaticRelationStateName);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Two major empires that have not met yet.
	/// </summary>
	private bool NotifyEmpireDiscoveryPreprocessor(OrderNotifyEmpireDiscovery order)
	{
		DiplomaticRelation diplomaticRelation = this.GetDiplomaticRelation(order.InitiatorEmpireIndex, order.DiscoveredEmpireIndex);
		if (diplomaticRelation == null || diplomaticRelation.State == null || diplomaticRelation.State.Name != DiplomaticRelationState.Names.Unknown)
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the empires {0} and {1} have met already.", order.InitiatorEmpireIndex, order.DiscoveredEmpireIndex);
			return false;
		}
		return true;
	}

	private bool SendAIAttitudeFeedbackPreprocessor(OrderSendAIAttitudeFeedback order)
	{
		return this.GetDiplomaticRelation(order.ReferenceEmpireIndex, order.TargetEmpireIndex) != null && !StaticString.IsNullOrEmpty(order.FeedbackLocalizationString);
	}

	/// <summary>
	/// The relation of the first empire with the second, both major ones (null otherwise).
	/// </summary>
	private DiplomaticRelation GetDiplomaticRelation(int empireIndex, int otherEmpireIndex)
	{
		MajorEmpire empire = this.GetOrderEmpire(empireIndex) as MajorEmpire;
		MajorEmpire otherEmpire = this.GetOrderEmpire(otherEmpireIndex) as MajorEmpire;
		DepartmentOfForeignAffairs departmentOfForeignAffairs = (empire != null && otherEmpire != null && empire != otherEmpire) ? empire.GetAgency<DepartmentOfForeignAffairs>() : null;
		return (departmentOfForeignAffairs != null) ? departmentOfForeignAffairs.GetDiplomaticRelation(otherEmpire) : null;
	}
}
