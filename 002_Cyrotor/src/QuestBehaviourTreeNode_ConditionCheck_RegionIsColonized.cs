/*
 * Quest behaviour-tree condition that succeeds when a region named by a quest variable has a city.
 * Initialize turns the region variable into RegionIndex, and -1 means not yet resolved.
 * CheckCondition then fetches the region by that index from the current game's world positioning
 * service. Because RegionIndex is serialized, an index that is already set skips the variable
 * lookup.
 */
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_ConditionCheck_RegionIsColonized : QuestBehaviourTreeNode_ConditionCheck
{
	public QuestBehaviourTreeNode_ConditionCheck_RegionIsColonized()
	{
		RegionIndex = -1;  // Set to -1 indicates null.  Must use two-part check to get it initialized
	}

	[XmlAttribute("RegionVarName")]
	public string RegionVarName { get; set; }

	[XmlElement]
	public short RegionIndex { get; set; } // Index of Region

	public override Cyrotor.Unity.AI.BehaviourTree.State CheckCondition(QuestBehaviour questBehaviour, Cyrotor.Unity.Event.GameEvent gameEvent, params object[] parameters)
	{
		// An index of -1 means Initialize never resolved a region, so the check fails without
		// touching any game service.
		if (RegionIndex != -1)
		{
			Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
			Cyrotor.Diagnostics.Assert(gameService != null);
			Game game = gameService.Game as Game;
			if (game == null)
			{
				// no turn in progress, aborting.
				return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
			}

			IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
			Region region = worldPositionningService.GetRegion(RegionIndex);
			// A missing region and a region with no city both fall through to Failure.
			if (region != null && region.City != null)
			{
				return Cyrotor.Unity.AI.BehaviourTree.State.Success;
			}
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
	}

	public override bool Initialize(QuestBehaviour questBehaviour)
	{
		// The lookup runs only while the index is still -1, so an index that is already stored
		// keeps its value.
		if (RegionIndex == -1)
		{
			Region region;
			if (questBehaviour.TryGetQuestVariableValueByName(RegionVarName, out region))
			{
				if (region == null)
				{
					Cyrotor.Diagnostics.LogError("Region is null or empty, quest variable (varname: '{0}')", new object[] { RegionVarName });
					return false;
				}

				// Region.Index is narrowed to short, so only indices up to short.MaxValue are
				// stored as they are.
				RegionIndex = (short)region.Index;
			}
			else
			{
				Cyrotor.Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", new object[] { RegionVarName });
				return false;
			}
		}
		return base.Initialize(questBehaviour);
	}
}
