/*
 * Initialize must succeed before checks are meaningful, since both indices start at -1.
 */
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_ConditionCheck_RegionIsOwnedByEmpire : QuestBehaviourTreeNode_ConditionCheck
{
	public QuestBehaviourTreeNode_ConditionCheck_RegionIsOwnedByEmpire()
	{
		EmpireIndex = -1;  // Reset to 'unknown'
		RegionIndex = -1;
	}

	[XmlAttribute("RegionVarName")]
	public string RegionVarName { get; set; }

	[XmlAttribute("EmpireVarName")]
	public string EmpireVarName { get; set; }

	[XmlElement]
	public short RegionIndex { get; set; } // Index of Region


	[XmlElement]
	public int EmpireIndex { get; set; } // Index of Empire

	public override Cyrotor.Unity.AI.BehaviourTree.State CheckCondition(QuestBehaviour questBehaviour, Cyrotor.Unity.Event.GameEvent gameEvent, params object[] parameters)
	{
		// Only RegionIndex guards the check; EmpireIndex is passed to BelongToEmpire as it stands.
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
			// Ownership is decided by the region itself from the empire index, so no Empire object
			// is looked up at check time.
			bool belongs = region.BelongToEmpire(EmpireIndex);
			if (belongs)
			{
				return Cyrotor.Unity.AI.BehaviourTree.State.Success;
			}
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
	}

	public override bool Initialize(QuestBehaviour questBehaviour)
	{
		// The region is resolved first. A failure here returns false before the empire variable is
		// read.
		if (RegionIndex == -1)
		{
			Region region;
			if (questBehaviour.TryGetQuestVariableValueByName(RegionVarName, out region))
			{
				if (region == null)
				{
					Cyrotor.Diagnostics.LogError("Region is null, quest variable (varname: '{0}')", new object[]{ RegionVarName });
					return false;
				}

				RegionIndex = (short)region.Index;
			}
			else
			{
				Cyrotor.Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", new object[]{ RegionVarName });
				return false;
			}
		}
		// The empire is resolved independently, so a stored region index does not stop a -1 empire
		// index from being looked up.
		if (EmpireIndex == -1)
		{
			Empire empire;
			if (questBehaviour.TryGetQuestVariableValueByName(EmpireVarName, out empire))
			{
				if (empire == null)
				{
					Cyrotor.Diagnostics.LogError("Empire is null, quest variable (varname: '{0}')", new object[] { EmpireVarName });
					return false;
				}

				// Empire.Index is kept as an int, with no narrowing like the region index.
				EmpireIndex = empire.Index;
			}
			else
			{
				Cyrotor.Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", new object[] { EmpireVarName });
				return false;
			}
		}
		return base.Initialize(questBehaviour);
	}
}
