using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Each client's processing of the orders between empires: the diplomacy manager moves the
/// relation of both empires, and the empires are told; and of the diplomacy points claimed at a
/// village.
/// </summary>
[OrderProcessor(typeof(OrderChangeDiplomaticRelationState), "ChangeDiplomaticRelationState")]
[OrderProcessor(typeof(OrderClaimDiplomacyPoints), "ClaimDiplomacyPoints")]
[OrderProcessor(typeof(OrderNotifyEmpireDiscovery), "NotifyEmpireDiscovery")]
[OrderProcessor(typeof(OrderSendAIAttitudeFeedback), "SendAIAttitudeFeedback")]
public partial class GameClient
{
	/// <summary>
	/// Both empires' relations with each other take the state.
	/// </summary>
	private IEnumerator ChangeDiplomaticRelationStateProcessor(OrderChangeDiplomaticRelationState order)
	{
		IDiplomacyControl diplomacyControl = (this.Game != null) ? this.Game.GetService<IDiplomacyService>() as IDiplomacyControl : null;
		global::Empire empire = this.GetEmpire(order.InitiatorEmpireIndex);
		global::Empire otherEmpire = this.GetEmpire(order.TargetEmpireIndex);
		if (diplomacyControl != null && empire != null && otherEmpire != null)
		{
			diplomacyControl.SetDiplomaticRelationStateBetweenEmpires(empire, otherEmpire, order.NewDiplomaticRelationStateName);
		}
		yield break;
	}

	/// <summary>
	/// Two empires that meet leave the unknown for the cold war, and each learns where it met the
	/// other.
	/// </summary>
	private IEnumerator NotifyEmpireDiscoveryProcessor(OrderNotifyEmpireDiscovery order)
	{
		IDiplomacyControl diplomacyControl = (this.Game != null) ? this.Game.GetService<IDiplomacyService>() as IDiplomacyControl : null;
		global::Empire empire = this.GetEmpire(order.InitiatorEmpireIndex);
		global::Empire discoveredEmpire = this.GetEmpire(order.DiscoveredEmpireIndex);
		if (diplomacyControl == null || empire == null || discoveredEmpire == null)
		{
			yield break;
		}
		diplomacyControl.SetDiplomaticRelationStateBetweenEmpires(empire, discoveredEmpire, DiplomaticRelationState.Names.ColdWar);
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventMajorFactionDiscovery(empire, discoveredEmpire, order.DiscoveredEmpirePosition));
			eventService.Notify(new EventMajorFactionDiscovery(discoveredEmpire, empire, order.InitiatorEmpirePosition));
		}
	}

	/// <summary>
	/// The target empire receives what the AI's empire lets it know of its attitude.
	/// </summary>
	private IEnumerator SendAIAttitudeFeedbackProcessor(OrderSendAIAttitudeFeedback order)
	{
		IEventService eventService = Services.GetService<IEventService>();
		global::Empire empire = this.GetEmpire(order.TargetEmpireIndex);
		global::Empire referenceEmpire = this.GetEmpire(order.ReferenceEmpireIndex);
		if (eventService != null && empire != null && referenceEmpire != null)
		{
			eventService.Notify(new EventAIAttitudeFeedbackReceived(empire, referenceEmpire, order.FeedbackLocalizationString));
		}
		yield break;
	}

	/// <summary>
	/// The army spends its action points, the empire pays the claim and gets the village's
	/// reward, and the village is claimed for the empire (the action is no more open to it there).
	/// </summary>
	private IEnumerator ClaimDiplomacyPointsProcessor(OrderClaimDiplomacyPoints order)
	{
		global::Empire empire = this.GetEmpire(order.EmpireIndex);
		Army army = (empire != null) ? empire.GetAgency<DepartmentOfDefense>().GetArmy(order.InstigatorGUID) : null;
		IGameEntityRepositoryService gameEntityRepositoryService = (this.Game != null) ? this.Game.GetService<IGameEntityRepositoryService>() : null;
		PointOfInterest pointOfInterest;
		if (army == null || gameEntityRepositoryService == null || !gameEntityRepositoryService.TryGetValue<PointOfInterest>(order.TargetGUID, out pointOfInterest))
		{
			yield break;
		}
		if (order.NumberOfActionPointsToSpend > 0f)
		{
			ArmyAction.SpendSomeNumberOfActionPoints(army, order.NumberOfActionPointsToSpend);
		}
		if (order.EmpirePointsCost > 0f)
		{
			empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpirePoint, -order.EmpirePointsCost);
		}
		for (int index = 0; order.QuestRewards != null && index < order.QuestRewards.Length; index++)
		{
			for (int droppableIndex = 0; order.QuestRewards[index].Droppables != null && droppableIndex < order.QuestRewards[index].Droppables.Length; droppableIndex++)
			{
				IDroppableWithRewardAllocation droppable = order.QuestRewards[index].Droppables[droppableIndex] as IDroppableWithRewardAllocation;
				if (droppable != null)
				{
					droppable.AllocateRewardTo(empire, army);
				}
			}
		}
		pointOfInterest.Interaction.AddInteractionLock(empire.Index, order.InteractionName);
	}

	private global::Empire GetEmpire(int empireIndex)
	{
		return (this.Game != null && this.Game.Empires != null && empireIndex >= 0 && empireIndex < this.Game.Empires.Length) ? this.Game.Empires[empireIndex] : null;
	}
}
