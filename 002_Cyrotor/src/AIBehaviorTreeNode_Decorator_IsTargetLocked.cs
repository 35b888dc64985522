/*
 * Tests whether an army held in TargetVarName is locked, completing on a locked army and failing
 * otherwise, or the reverse when Inverted is set. An army counts as locked if its own IsLocked
 * flag is set. Failing that, it also counts as locked if any encounter in the game's encounter
 * repository holds it as a garrison.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class AIBehaviorTreeNode_Decorator_IsTargetLocked : AIBehaviorTreeNode_Decorator
{
	[XmlAttribute]
	public bool Inverted { get; set; }

	[XmlAttribute]
	public string TargetVarName { get; set; }

	public AIBehaviorTreeNode_Decorator_IsTargetLocked()
	{
		this.Inverted = false;
	}

	protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
	{
		Army army = aiBehaviorTree.Variables[this.TargetVarName] as Army;
		if (army == null)
		{
			aiBehaviorTree.ErrorCode = 10;
			return State.Failed;
		}
		bool isLocked = false;
		IAIDataRepositoryAIHelper aiDataRepository = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
		Diagnostics.Assert(aiDataRepository != null);
		AIData_Army armyAIData;
		// An army with no AI data record fails here without setting ErrorCode, before any lock
		// test.
		if (aiDataRepository.TryGetAIData<AIData_Army>(army.GUID, out armyAIData))
		{
			isLocked = army.IsLocked;
		}
		else
		{
			aiBehaviorTree.LogError("ArmyGUID {0} not found in AIDataRepository", new object[]
			{
				army.GUID
			});
			return State.Failed;
		}
		if (!isLocked)
		{
			IGameService gameService = Services.GetService<IGameService>();
			IEncounterRepositoryService encounterRepositoryService = gameService.Game.Services.GetService<IEncounterRepositoryService>();
			if (encounterRepositoryService != null)
			{
				// The encounter repository is enumerated directly as the sequence of encounters.
				// This check runs only when the flag alone did not lock the army.
				IEnumerable<Encounter> encounters = encounterRepositoryService;
				if (encounters != null)
				{
					isLocked = encounters.Any((Encounter encounter) => encounter.IsGarrisonInEncounter(army.GUID, false));
				}
			}
		}
		if (this.Inverted)
		{
			if (!isLocked)
			{
				return State.Completed;
			}
			aiBehaviorTree.ErrorCode = 17;
			return State.Failed;
		}
		else
		{
			if (isLocked)
			{
				return State.Completed;
			}
			aiBehaviorTree.ErrorCode = 16;
			return State.Failed;
		}
	}
}
