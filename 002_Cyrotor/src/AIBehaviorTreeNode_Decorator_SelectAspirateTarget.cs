/*
 * Chooses, for a major empire's army, an unimproved resource deposit from the list of world
 * positionables in TargetListVarName, and stores it in Output_TargetVarName. Each candidate's
 * score is divided by one plus its estimated travel turns, and the best score above a 0.1 floor
 * wins. When OpportunityMaximumTurn is positive, the choice is treated as a detour from a main
 * target. It is rejected if it adds too many turns.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class AIBehaviorTreeNode_Decorator_SelectAspirateTarget : AIBehaviorTreeNode_Decorator
{
	private const float MinimumWarDesire = 0.25f;

	private const float MaximumAllyDesire = 0.5f;

	private IWorldPositionningService worldPositionningService;

	private IDownloadableContentService downloadableContentService;

	[XmlAttribute]
	public float MaximumTurnDistance { get; set; }

	[XmlAttribute]
	public string TargetListVarName { get; set; }

	[XmlAttribute]
	public string Output_TargetVarName { get; set; }

	[XmlAttribute]
	public float OpportunityMaximumTurn { get; set; }

	[XmlAttribute]
	public string OpportunityMaximumTurnName { get; set; }

	[XmlAttribute]
	public string OpportunityMainTargetPosition { get; set; }

	public AIBehaviorTreeNode_Decorator_SelectAspirateTarget()
	{
		// A non-positive OpportunityMaximumTurn, as in this default of -1, disables the detour
		// check.
		this.MaximumTurnDistance = 5f;
		this.OpportunityMaximumTurn = -1f;
	}

	/// <summary>
	/// Caches the positioning and content services that Execute uses, so Initialize must run before
	/// the node executes.
	/// </summary>
	public override bool Initialize(BehaviourTree behaviourTree)
	{
		IGameService gameService = Services.GetService<IGameService>();
		this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		this.downloadableContentService = Services.GetService<IDownloadableContentService>();
		return base.Initialize(behaviourTree);
	}

	protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
	{
		if (!this.downloadableContentService.IsShared(DownloadableContent13.ReadOnlyName))
		{
			return State.Failed;
		}
		Army army;
		if (base.GetArmyUnlessLocked(aiBehaviorTree, "$Army", out army) != AIArmyMission.AIArmyMissionErrorCode.None)
		{
			return State.Failed;
		}
		if (!(army.Empire is MajorEmpire))
		{
			return State.Failed;
		}
		if (!string.IsNullOrEmpty(this.OpportunityMaximumTurnName) && aiBehaviorTree.Variables.ContainsKey(this.OpportunityMaximumTurnName))
		{
			// The value overwrites the attribute on the node instance itself and remains for later
			// executions. The variable must hold a boxed float.
			this.OpportunityMaximumTurn = (float)aiBehaviorTree.Variables[this.OpportunityMaximumTurnName];
		}
		List<IWorldPositionable> targets = null;
		if (!string.IsNullOrEmpty(this.TargetListVarName) && aiBehaviorTree.Variables.ContainsKey(this.TargetListVarName))
		{
			targets = (aiBehaviorTree.Variables[this.TargetListVarName] as List<IWorldPositionable>);
		}
		if (targets == null)
		{
			aiBehaviorTree.ErrorCode = 10;
			return State.Failed;
		}
		if (targets.Count == 0)
		{
			aiBehaviorTree.ErrorCode = 10;
			return State.Failed;
		}
		float movement = army.GetPropertyValue(SimulationProperties.Movement);
		AIEntity_Empire empireEntity = aiBehaviorTree.AICommander.AIPlayer.GetEntity<AIEntity_Empire>();
		float bestScore = 0.1f;
		float maximumMovement = army.GetPropertyValue(SimulationProperties.MaximumMovement);
		IWorldPositionable bestTarget = null;
		for (int i = 0; i < targets.Count; i++)
		{
			IWorldPositionable target = targets[i];
			if (target != null)
			{
				PointOfInterest pointOfInterest = target as PointOfInterest;
				if (pointOfInterest != null)
				{
					if (pointOfInterest.Type == (StaticString)"ResourceDeposit")
					{
						if (pointOfInterest.PointOfInterestImprovement == null)
						{
							float score = 0.5f;
							if (empireEntity != null)
							{
								// ComputeResourceScore returns 0.5 as well. With or without an
								// empire entity, each candidate therefore starts from the same
								// score, and travel turns alone decide.
								score = this.ComputeResourceScore(pointOfInterest, empireEntity, army);
							}
							if (score > 0f)
							{
								float distance = this.worldPositionningService.GetDistance(army.WorldPosition, target.WorldPosition);
								// Turns are distance in units of full movement, plus one when the
								// target lies beyond the movement left this turn. For example,
								// distance 6, maximum movement 4 and movement left 2 give 1.5 + 1
								// = 2.5 turns. A maximum movement of 0 yields infinite or NaN
								// turns, which the range check rejects.
								float turns = distance / maximumMovement;
								if (distance > movement)
								{
									turns += 1f;
								}
								if (turns <= this.MaximumTurnDistance)
								{
									float turnWeight = 1f;
									float divisor = 1f + turnWeight * turns;
									// The score becomes 0.5 / (1 + turns). At 2.5 turns this is
									// about 0.143, which beats the 0.1 floor. At 4 turns it is
									// exactly 0.1 and loses, so the floor is stricter than the
									// default 5-turn limit. Ties keep the earlier target in list
									// order.
									score /= divisor;
									if (score > bestScore)
									{
										bestScore = score;
										bestTarget = target;
									}
								}
							}
						}
					}
				}
			}
		}
		if (bestTarget != null)
		{
			if (this.OpportunityMaximumTurn > 0f)
			{
				int detourTurns = 0;
				int mainTargetTurns = 0;
				if (aiBehaviorTree.Variables.ContainsKey(this.OpportunityMainTargetPosition))
				{
					WorldPosition worldPosition = (WorldPosition)aiBehaviorTree.Variables[this.OpportunityMainTargetPosition];
					// When the main target position is known, the detour must pass the fast check,
					// which also yields both turn counts. Without that position, both counts stay
					// 0 and the limit below cannot be exceeded.
					if (!AIBehaviorTreeNode_Decorator_EvaluateOpportunity.IsDetourWorthCheckingFast(this.worldPositionningService, army, bestTarget.WorldPosition, worldPosition, out mainTargetTurns, out detourTurns))
					{
						return State.Failed;
					}
				}
				IAIDataRepositoryAIHelper aiDataRepository = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
				Diagnostics.Assert(aiDataRepository != null);
				float turnFactor = 1f;
				AIData_Army armyData;
				if (aiDataRepository.TryGetAIData<AIData_Army>(army.GUID, out armyData))
				{
				}
				// For example, with a main target 3 turns away, a detour of 5 turns and a limit of
				// 1, the extra 2 turns exceed the limit and the node fails.
				if (detourTurns - mainTargetTurns > this.OpportunityMaximumTurn * turnFactor)
				{
					return State.Failed;
				}
			}
			if (aiBehaviorTree.Variables.ContainsKey(this.Output_TargetVarName))
			{
				aiBehaviorTree.Variables[this.Output_TargetVarName] = bestTarget;
			}
			else
			{
				aiBehaviorTree.Variables.Add(this.Output_TargetVarName, bestTarget);
			}
			return State.Completed;
		}
		return State.Failed;
	}

	private float ComputeResourceScore(PointOfInterest poi, AIEntity_Empire entityEmpire, Army army)
	{
		float score = 0.5f;
		return score;
	}
}
