using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// The trade of a major empire's AI. The layers that lack resources for something they want (a
/// booster, a construction...) tell it here: one resource need a wanted item on the empire's
/// blackboard (an EvaluableMessage_ResourceNeed naming the item), kept up to date while the
/// resources lack and cancelled once they don't.
/// </summary>
public class AILayer_Trade : AILayer
{
	public AILayer_Trade()
	{
	}

	/// <summary>
	/// Posts the need of the item (or updates the one posted) with the resources it lacks and
	/// how much it is wanted.
	/// </summary>
	public static void UpdateResourceNeed(float globalMotivation, float localOpportunity, List<MissingResource> missingResources, StaticString referenceItem, Blackboard blackboard)
	{
		if (blackboard == null)
		{
			return;
		}
		EvaluableMessage_ResourceNeed message = AILayer_Trade.FindResourceNeed(referenceItem, blackboard);
		if (message != null)
		{
			message.UpdateResourceNeeds(globalMotivation, localOpportunity, missingResources);
			return;
		}
		message = new EvaluableMessage_ResourceNeed(globalMotivation, localOpportunity, missingResources, AILayer_AccountManager.NoAccountName, referenceItem);
		blackboard.AddMessage(message);
	}

	/// <summary>
	/// Cancels the need of the item, if one is posted.
	/// </summary>
	public static void CancelResourceNeed(StaticString referenceItem, Blackboard blackboard)
	{
		if (blackboard == null)
		{
			return;
		}
		EvaluableMessage_ResourceNeed message = AILayer_Trade.FindResourceNeed(referenceItem, blackboard);
		if (message != null)
		{
			message.Cancel();
		}
	}

	private static EvaluableMessage_ResourceNeed FindResourceNeed(StaticString referenceItem, Blackboard blackboard)
	{
		return blackboard.FindFirst<EvaluableMessage_ResourceNeed>(BlackboardLayerID.Empire, (EvaluableMessage_ResourceNeed match) => match.ReferenceItem == referenceItem && match.State != BlackboardMessage.StateValue.Message_Canceled && match.EvaluationState != EvaluableMessage.EvaluableMessageState.Cancel);
	}
}
