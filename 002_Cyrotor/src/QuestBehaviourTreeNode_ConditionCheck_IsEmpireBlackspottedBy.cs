/*
 * Quest condition node that succeeds when the target empire is blackspotted by the quest
 * initiator. Initialize turns the major empire held in a quest variable into an index when
 * TargetEmpireIndex is still -1. Each check then looks the empire up again by that index in the
 * game's empire list and asks its foreign affairs agency.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class QuestBehaviourTreeNode_ConditionCheck_IsEmpireBlackspottedBy : QuestBehaviourTreeNode_ConditionCheck
{
	public QuestBehaviourTreeNode_ConditionCheck_IsEmpireBlackspottedBy()
	{
		// -1 marks the target as unresolved, so Initialize reads TargetEmpireVarName.
		this.TargetEmpireIndex = -1;
	}

	[XmlAttribute("TargetEmpireVarName")]
	public string TargetEmpireVarName { get; set; }

	[XmlElement]
	public int TargetEmpireIndex { get; set; }

	public override Cyrotor.Unity.AI.BehaviourTree.State CheckCondition(QuestBehaviour questBehaviour, GameEvent gameEvent, params object[] parameters)
	{
		if (this.IsTargetBlackspottedByInitiator(questBehaviour))
		{
			return Cyrotor.Unity.AI.BehaviourTree.State.Success;
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
	}

	public override bool Initialize(QuestBehaviour questBehaviour)
	{
		if (this.TargetEmpireIndex == -1)
		{
			MajorEmpire majorEmpire;
			if (questBehaviour.TryGetQuestVariableValueByName(this.TargetEmpireVarName, out majorEmpire))
			{
				if (majorEmpire == null)
				{
					Diagnostics.LogError("Empire is null, quest variable (varname: '{0}')", new object[]
					{
						this.TargetEmpireVarName
					});
					return false;
				}
				// Only the index is kept, so each check uses the current empire object at that
				// index.
				this.TargetEmpireIndex = majorEmpire.Index;
			}
			else
			{
				Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", new object[]
				{
					this.TargetEmpireVarName
				});
				return false;
			}
		}
		return base.Initialize(questBehaviour);
	}

	protected bool IsTargetBlackspottedByInitiator(QuestBehaviour questBehaviour)
	{
		IGameService service = Services.GetService<IGameService>();
		if (service == null)
		{
			Diagnostics.LogError("Failed to retrieve the game service.");
		}
		Game game = service.Game as Game;
		// A negative index, or an empty slot at that index, gives false instead of a lookup.
		if (this.TargetEmpireIndex < 0 || game.Empires[this.TargetEmpireIndex] == null)
		{
			return false;
		}
		DepartmentOfForeignAffairs agency = game.Empires[this.TargetEmpireIndex].GetAgency<DepartmentOfForeignAffairs>();
		// The question is put to the target's agency, passing the initiator's index; a missing
		// agency counts as not blackspotted.
		return agency != null && agency.IsBlackSpottedBy(questBehaviour.Initiator.Index);
	}
}
