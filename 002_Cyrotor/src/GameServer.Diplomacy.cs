using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The server's checks of the orders between empires that the diplomacy manager carries out: a
/// relation moved to another state, two empires meeting, and the attitude an AI shows another
/// empire; and of the diplomacy points an army claims at a pacified village.
/// </summary>
[OrderProcessor(typeof(OrderChangeDiplomaticRelationState), "ChangeDiplomaticRelationState")]
[OrderProcessor(typeof(OrderClaimDiplomacyPoints), "ClaimDiplomacyPoints")]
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
	/// An army of the empire that may claim at the village (the army action's rules), whose empire
	/// can pay the claim; the order gets the claim's cost and the reward the village's droplist
	/// gives.
	/// </summary>
	private bool ClaimDiplomacyPointsPreprocessor(OrderClaimDiplomacyPoints order)
	{
		global::Empire empire = this.GetOrderEmpire(order.EmpireIndex);
		Army army = (empire != null) ? empire.GetAgency<DepartmentOfDefense>().GetArmy(order.InstigatorGUID) : null;
		IGameEntityRepositoryService gameEntityRepositoryService = (this.Game != null) ? this.Game.GetService<IGameEntityRepositoryService>() : null;
		PointOfInterest pointOfInterest;
		IDatabase<ArmyAction> armyActions = Databases.GetDatabase<ArmyAction>(false);
		ArmyAction armyAction;
		if (army == null || gameEntityRepositoryService == null || !gameEntityRepositoryService.TryGetValue<PointOfInterest>(order.TargetGUID, out pointOfInterest) || armyActions == null || !armyActions.TryGetValue(order.ArmyActionName, out armyAction) || !(armyAction is ArmyAction_ReceiveDiplomacy))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the army, the village or the action is not valid.");
			return false;
		}
		System.Collections.Generic.List<StaticString> failureFlags = new System.Collections.Generic.List<StaticString>();
		if (!armyAction.CanExecute(army, ref failureFlags, pointOfInterest))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the army may not claim at the village ({0}).", string.Join(", ", failureFlags.Select((StaticString flag) => (string)flag).ToArray()));
			return false;
		}
		order.EmpirePointsCost = ((ArmyAction_ReceiveDiplomacy)armyAction).GetClaimCost(army).Sum((ConstructionCost cost) => cost.GetValue());
		IDatabase<Droplist> droplists = Databases.GetDatabase<Droplist>(false);
		Droplist droplist;
		IDroppable reward = (droplists != null && !string.IsNullOrEmpty(order.DroplistName) && droplists.TryGetValue(order.DroplistName, out droplist)) ? Droplist.GetReward(empire, droplist) : null;
		order.QuestRewards = (reward != null) ? new QuestReward[] { new QuestReward(0, false, new IDroppable[] { reward }, string.Empty) } : new QuestReward[0];
		return true;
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
