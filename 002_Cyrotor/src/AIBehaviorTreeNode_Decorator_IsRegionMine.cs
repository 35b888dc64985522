/*
 * Tests whether the region under a world position held in a behavior-tree variable is colonized by
 * the commanding AI empire. The position is mapped to a region index through the world's region
 * grid map. That region and the empire are then passed to the world-atlas AI helper. Inverted
 * flips the test to "not colonized". Each failure sets its own ErrorCode, except a missing
 * variable, which is only logged.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Utilities.Maps;

public class AIBehaviorTreeNode_Decorator_IsRegionMine : AIBehaviorTreeNode_Decorator
{
	[XmlAttribute]
	public bool Inverted { get; set; }

	[XmlAttribute]
	public string PositionVarName { get; set; }

	public AIBehaviorTreeNode_Decorator_IsRegionMine()
	{
		this.Inverted = false;
	}

	protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
	{
		if (!aiBehaviorTree.Variables.ContainsKey(this.PositionVarName))
		{
			aiBehaviorTree.LogError("${0} not set", new object[]
			{
				this.PositionVarName
			});
			return State.Failed;
		}
		// The variable must hold a WorldPosition; the direct cast offers no fallback.
		WorldPosition worldPosition = (WorldPosition)aiBehaviorTree.Variables[this.PositionVarName];
		if (!worldPosition.IsValid)
		{
			aiBehaviorTree.ErrorCode = 2;
			return State.Failed;
		}
		IGameService gameService = Services.GetService<IGameService>();
		Game game = gameService.Game as Game;
		GridMap<short> gridMap = game.World.Atlas.GetMap(WorldAtlas.Maps.Regions) as GridMap<short>;
		short regionIndex = gridMap.GetValue(worldPosition);
		IWorldAtlasAIHelper worldAtlasHelper = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
		Diagnostics.Assert(worldAtlasHelper != null);
		if (this.Inverted)
		{
			if (!worldAtlasHelper.IsRegionColonized(aiBehaviorTree.AICommander.Empire, game.World.Regions[regionIndex]))
			{
				return State.Completed;
			}
			aiBehaviorTree.ErrorCode = 7;
			return State.Failed;
		}
		else
		{
			if (worldAtlasHelper.IsRegionColonized(aiBehaviorTree.AICommander.Empire, game.World.Regions[regionIndex]))
			{
				return State.Completed;
			}
			aiBehaviorTree.ErrorCode = 6;
			return State.Failed;
		}
	}
}
