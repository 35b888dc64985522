/*
 * Abstract base for AI layers that manage global objectives of one type on the empire blackboard.
 * Subclasses gather the current objective messages, post new ones per region, and prune invalid
 * ones through their IsObjectiveValid check. CancelObjective is a hook for cleanup. The layer also
 * tells army management how many commanders its objective type may use.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Xml;

public abstract class AILayerWithObjective : AILayer
{
	protected List<GlobalObjectiveMessage> globalObjectiveMessages = new List<GlobalObjectiveMessage>();

	public HeuristicValue GlobalPriority { get; set; }

	public StaticString ObjectiveType { get; set; }

	public AILayerWithObjective(StaticString objectiveType)
	{
		ObjectiveType = objectiveType;
		GlobalPriority = new HeuristicValue(0f);
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);

		// Registered after base initialization; army management calls GetCommanderLimit for this
		// ObjectiveType, which defaults to one.
		AILayer_ArmyManagement armyManagement = AIEntity.GetLayer<AILayer_ArmyManagement>();
		armyManagement.RegisterCommanderLimitDelegate(ObjectiveType, GetCommanderLimit);
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		if (reader.IsStartElement("Commanders"))
		{
			// A stored Commanders element is skipped and nothing is written in its place, so its
			// content is never read back.
			reader.Skip();
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
	}

	protected abstract bool IsObjectiveValid(StaticString objectiveType, int regionIndex, bool checkLocalPriority = false);

	protected virtual void CancelObjective(GlobalObjectiveMessage canceledObjetive)
	{
	}

	protected void GatherObjectives(StaticString type, ref List<GlobalObjectiveMessage> messages)
	{
		// The list is emptied first, so callers can reuse one list across calls; canceled messages
		// are never included.
		messages.Clear();
		messages.AddRange(AIEntity.AIPlayer.Blackboard.GetMessages<GlobalObjectiveMessage>(BlackboardLayerID.Empire, (GlobalObjectiveMessage match) => match.ObjectiveType == type && match.State != BlackboardMessage.StateValue.Message_Canceled));
	}

	protected void GatherObjectives(StaticString type, bool withSubObjectives, ref List<GlobalObjectiveMessage> messages)
	{
		messages.Clear();

		// True keeps only messages tied to a sub-objective (non-zero GUID); false keeps only
		// top-level ones.
		if (withSubObjectives)
		{
			messages.AddRange(AIEntity.AIPlayer.Blackboard.GetMessages<GlobalObjectiveMessage>(BlackboardLayerID.Empire, (GlobalObjectiveMessage match) => match.ObjectiveType == type && match.SubObjectifGUID != GameEntityGUID.Zero && match.State != BlackboardMessage.StateValue.Message_Canceled));
		}
		else
		{
			messages.AddRange(AIEntity.AIPlayer.Blackboard.GetMessages<GlobalObjectiveMessage>(BlackboardLayerID.Empire, (GlobalObjectiveMessage match) => match.ObjectiveType == type && match.SubObjectifGUID == GameEntityGUID.Zero && match.State != BlackboardMessage.StateValue.Message_Canceled));
		}
	}

	protected GlobalObjectiveMessage GenerateObjective(int regionIndex)
	{
		return GenerateObjective(ObjectiveType, regionIndex, GameEntityGUID.Zero);
	}

	protected GlobalObjectiveMessage GenerateObjective(StaticString objectiveType, int regionIndex, GameEntityGUID subObjectiveGUID)
	{
		GlobalObjectiveMessage objective = new GlobalObjectiveMessage();
		objective.ObjectiveType = objectiveType;
		objective.RegionIndex = regionIndex;
		objective.SubObjectifGUID = subObjectiveGUID;
		objective.TimeOut = 1;

		// The message is posted to the empire blackboard before it is returned, so callers need
		// not add it themselves.
		AIEntity.AIPlayer.Blackboard.AddMessage(objective);

		return objective;
	}

	protected virtual int GetCommanderLimit()
	{
		return 1;
	}

	protected virtual bool IsObjectiveValid(GlobalObjectiveMessage objective)
	{
		return IsObjectiveValid(objective.ObjectiveType, objective.RegionIndex);
	}

	protected void ValidateMessages(ref List<GlobalObjectiveMessage> messages)
	{
		// Walks backwards so RemoveAt does not shift entries not yet visited.
		for (int index = messages.Count - 1; index >= 0; index--)
		{
			if (!IsObjectiveValid(messages[index]))
			{
				// Cancel messages (objectif)
				AIEntity.AIPlayer.Blackboard.CancelMessage(messages[index]);
				CancelObjective(messages[index]);
				messages.RemoveAt(index);
			}
		}
	}
}
