/*
 * Decides whether the army in "$Army" has finished moving along the path stored in PathVarName,
 * returning Running while the move is still under way. With TypeOfCheck set to
 * "IsAttackingPositionReached", it first requires the army to be within one tile of the target in
 * TargetVarName. That requirement is skipped if the target has left the entity repository. Any
 * error from GetArmyUnlessLocked fails the node at once.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class AIBehaviorTreeNode_Decorator_MoveEnded : AIBehaviorTreeNode_Decorator
{
	[XmlAttribute]
	public string PathVarName { get; set; }

	[XmlAttribute]
	public string TargetVarName { get; set; }

	[XmlAttribute]
	public string TypeOfCheck { get; set; }

	public AIBehaviorTreeNode_Decorator_MoveEnded()
	{
		// Any other value, the default "Regular" included, skips the target check and only tests
		// path progress.
		this.TypeOfCheck = "Regular";
	}

	protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
	{
		Army army;
		if (base.GetArmyUnlessLocked(aiBehaviorTree, "$Army", out army) != AIArmyMission.AIArmyMissionErrorCode.None)
		{
			return State.Failed;
		}
		if (!aiBehaviorTree.Variables.ContainsKey(this.PathVarName))
		{
			aiBehaviorTree.LogError("${0} not set", new object[]
			{
				this.PathVarName
			});
			return State.Failed;
		}
		if (!string.IsNullOrEmpty(this.TypeOfCheck) && this.TypeOfCheck.Equals("IsAttackingPositionReached"))
		{
			if (!aiBehaviorTree.Variables.ContainsKey(this.TargetVarName))
			{
				aiBehaviorTree.LogError("{0} not set", new object[]
				{
					this.TargetVarName
				});
				return State.Failed;
			}
			IGameService gameService = Services.GetService<IGameService>();
			Diagnostics.Assert(gameService != null);
			IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
			IGameEntity gameEntity = aiBehaviorTree.Variables[this.TargetVarName] as IGameEntity;
			if (gameEntity == null)
			{
				aiBehaviorTree.LogError("Target is not a game entity.", new object[0]);
				return State.Failed;
			}
			// A target that no longer exists counts as reached, so the node completes.
			if (!gameEntityRepositoryService.Contains(gameEntity.GUID))
			{
				return State.Completed;
			}
			IWorldPositionable worldPositionable = aiBehaviorTree.Variables[this.TargetVarName] as IWorldPositionable;
			if (worldPositionable == null)
			{
				aiBehaviorTree.LogError("Target is not positonable.", new object[0]);
				return State.Failed;
			}
			Diagnostics.Assert(AIScheduler.Services != null);
			IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
			// Farther than one tile fails with ErrorCode 12 even if the path itself is done.
			if (worldPositionningService.GetDistance(army.WorldPosition, worldPositionable.WorldPosition) > 1)
			{
				aiBehaviorTree.ErrorCode = 12;
				return State.Failed;
			}
		}
		WorldPath worldPath = aiBehaviorTree.Variables[this.PathVarName] as WorldPath;
		// The move ends when the army stands on the stored path's destination, when its own path
		// is gone or already ends where it stands, or when it has no movement left. The stored
		// variable must hold a WorldPath.
		if (army.WorldPosition == worldPath.Destination || (army.WorldPath == null || army.WorldPath.Destination == army.WorldPosition) || army.GetPropertyValue(SimulationProperties.Movement) == 0f)
		{
			return State.Completed;
		}
		return State.Running;
	}
}
