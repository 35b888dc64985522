/*
 * Picks, from a list in TargetListVarName, the foreign city that the hero-assignation AI layer
 * most wants a spy to look at, and writes it to Output_TargetVarName. Only cities owned by another
 * empire, for which the layer reports a spy waiting for visibility, are scored. Each one's
 * assignation score is boosted according to how many turns away it lies. Since the best score
 * starts at zero, the node fails unless some city scores above zero.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class AIBehaviorTreeNode_Decorator_SelectCityLookAtToInfiltrate : AIBehaviorTreeNode_Decorator
{
	[XmlAttribute]
	public float MaximumTurnDistance { get; set; }

	[XmlAttribute]
	public string Output_TargetVarName { get; set; }

	[XmlAttribute]
	public string TargetListVarName { get; set; }

	public AIBehaviorTreeNode_Decorator_SelectCityLookAtToInfiltrate()
	{
		this.MaximumTurnDistance = 10f;
	}

	protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
	{
		Army army;
		if (base.GetArmyUnlessLocked(aiBehaviorTree, "$Army", out army) != AIArmyMission.AIArmyMissionErrorCode.None)
		{
			return State.Failed;
		}
		// A missing list variable fails without setting ErrorCode, unlike the null or empty list
		// below.
		if (!aiBehaviorTree.Variables.ContainsKey(this.TargetListVarName))
		{
			return State.Failed;
		}
		List<IWorldPositionable> targets = aiBehaviorTree.Variables[this.TargetListVarName] as List<IWorldPositionable>;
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
		AIEntity_Empire empireEntity = aiBehaviorTree.AICommander.AIPlayer.GetEntity<AIEntity_Empire>();
		if (empireEntity == null)
		{
			aiBehaviorTree.ErrorCode = 10;
			return State.Failed;
		}
		AILayer_HeroAssignation heroAssignationLayer = empireEntity.GetLayer<AILayer_HeroAssignation>();
		if (heroAssignationLayer == null)
		{
			aiBehaviorTree.ErrorCode = 10;
			return State.Failed;
		}
		float bestScore = 0f;
		float maximumMovement = army.GetPropertyValue(SimulationProperties.MaximumMovement);
		IWorldPositionable bestTarget = null;
		IGameService gameService = Services.GetService<IGameService>();
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		for (int i = 0; i < targets.Count; i++)
		{
			City city = targets[i] as City;
			if (city != null)
			{
				if (city.Empire != army.Empire)
				{
					if (heroAssignationLayer.IsSpyWaitingForVisibilityOn(city))
					{
						float score = heroAssignationLayer.GetAssignationScore(city);
						float distance = worldPositionningService.GetDistance(army.WorldPosition, city.WorldPosition);
						// The factor is 0.5 minus the travel turns as a fraction of
						// MaximumTurnDistance. For example, distance 8, maximum movement 4 and the
						// default 10 turns give 0.5 - 0.2 = 0.3, so the boost argument is 0.09.
						// Cities more than half of MaximumTurnDistance turns away get a negative
						// argument.
						float distanceFactor = 0.5f - distance / maximumMovement / this.MaximumTurnDistance;
						score = AILayer.Boost(score, distanceFactor * 0.3f);
						if (score > bestScore)
						{
							bestScore = score;
							bestTarget = city;
						}
					}
				}
			}
		}
		if (bestTarget != null)
		{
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
}
