/*
 * Quest condition node that succeeds while the army with a given GUID is still in the game entity
 * repository and has health above zero. Initialize caches the repository service for
 * CheckCondition, so it must run first. When ArmyGUID is still zero and a variable name is given,
 * Initialize also takes the GUID from that quest variable.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class QuestBehaviourTreeNode_ConditionCheck_IsArmyAlive : QuestBehaviourTreeNode_ConditionCheck
{
	protected IGameEntityRepositoryService gameEntityRepositoryService;

	public QuestBehaviourTreeNode_ConditionCheck_IsArmyAlive()
	{
		this.ArmyGUIDVarName = string.Empty;
		// Zero means no army has been chosen yet.
		this.ArmyGUID = 0uL;
	}

	[XmlAttribute("ArmyGUIDVarName")]
	public string ArmyGUIDVarName { get; set; }

	[XmlElement]
	public ulong ArmyGUID { get; set; }

	public override Cyrotor.Unity.AI.BehaviourTree.State CheckCondition(QuestBehaviour questBehaviour, GameEvent gameEvent, params object[] parameters)
	{
		IGameEntity gameEntity;
		// A zero GUID, an entity missing from the repository, or an entity that is not an Army all
		// give Failure, so a removed army counts as not alive.
		if (this.ArmyGUID != 0uL && this.gameEntityRepositoryService.TryGetValue(this.ArmyGUID, out gameEntity) && gameEntity is Army)
		{
			Army army = gameEntity as Army;
			// Health exactly 0 fails; only a positive value counts as alive.
			if (army.GetPropertyValue(SimulationProperties.Health) > 0f)
			{
				return Cyrotor.Unity.AI.BehaviourTree.State.Success;
			}
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
	}

	public override bool Initialize(QuestBehaviour questBehaviour)
	{
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null);
		Game game = gameService.Game as Game;
		if (game == null)
		{
			Diagnostics.LogError("Failed to retrieve the game.");
			return false;
		}
		this.gameEntityRepositoryService = game.Services.GetService<IGameEntityRepositoryService>();
		if (this.gameEntityRepositoryService == null)
		{
			Diagnostics.LogError("Failed to retrieve the game entity repository service.");
			return false;
		}
		// A GUID set directly wins. With no GUID and no variable name, Initialize still succeeds,
		// but every check then fails.
		if (this.ArmyGUID == 0uL && !string.IsNullOrEmpty(this.ArmyGUIDVarName))
		{
			ulong armyGuid;
			if (questBehaviour.TryGetQuestVariableValueByName(this.ArmyGUIDVarName, out armyGuid))
			{
				// A variable that exists but holds zero is treated as an error, not as "no army".
				if (armyGuid == 0uL)
				{
					Diagnostics.LogError("QuestBehaviourTreeNode_ConditionCheck_IsArmyAlive : Army guid is invalid");
					return false;
				}
				this.ArmyGUID = armyGuid;
			}
			else
			{
				Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", new object[]
				{
					this.ArmyGUIDVarName
				});
				return false;
			}
		}
		return base.Initialize(questBehaviour);
	}
}
