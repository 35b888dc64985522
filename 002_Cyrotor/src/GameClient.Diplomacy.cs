using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Each client's processing of the orders between empires: the diplomacy manager moves the
/// relation of both empires, and the empires are told.
/// </summary>
[OrderProcessor(typeof(OrderChangeDiplomaticRelationState), "ChangeDiplomaticRelationState")]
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

	private global::Empire GetEmpire(int empireIndex)
	{
		return (this.Game != null && this.Game.Empires != null && empireIndex >= 0 && empireIndex < this.Game.Empires.Length) ? this.Game.Empires[empireIndex] : null;
	}
}
