/*
 * Quest condition node that succeeds when an army stands on a tile whose weather definition name
 * equals WeatherName. With a nonzero ArmyGUID only that army is tested; with a zero GUID every
 * army in the quest initiator's defense department is scanned. Initialize caches the entity
 * repository and weather services that CheckCondition relies on, and resolves the GUID from a
 * quest variable. When the game or either service is missing, Initialize returns false without
 * logging.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class QuestBehaviourTreeNode_ConditionCheck_IsArmyOnWeatherTile : QuestBehaviourTreeNode_ConditionCheck
{
	protected IGameEntityRepositoryService gameEntityRepositoryService;

	/// <summary>
	/// Gives the weather definition at an army's world position.
	/// </summary>
	protected IWeatherService weatherService;

	public QuestBehaviourTreeNode_ConditionCheck_IsArmyOnWeatherTile()
	{
		this.ArmyGUID = GameEntityGUID.Zero;
	}

	[XmlAttribute("ArmyGUIDVarName")]
	public string ArmyGUIDVarName { get; set; }

	[XmlAttribute]
	public string WeatherName { get; set; }

	[XmlElement]
	public ulong ArmyGUID { get; set; }

	public override Cyrotor.Unity.AI.BehaviourTree.State CheckCondition(QuestBehaviour questBehaviour, GameEvent gameEvent, params object[] parameters)
	{
		// A set GUID restricts the test to that one army. If it is not found or is not an Army,
		// the result is Failure, with no fallback to the other armies.
		if (this.ArmyGUID != (ulong)GameEntityGUID.Zero)
		{
			IGameEntity gameEntity;
			if (this.gameEntityRepositoryService.TryGetValue(this.ArmyGUID, out gameEntity) && gameEntity is Army)
			{
				Army army = gameEntity as Army;
				WeatherDefinition weatherDefinitionAtPosition = this.weatherService.GetWeatherDefinitionAtPosition(army.WorldPosition);
				// Name matching is exact string equality, and a tile with no weather definition
				// never matches.
				if (weatherDefinitionAtPosition != null && weatherDefinitionAtPosition.Name == this.WeatherName)
				{
					return Cyrotor.Unity.AI.BehaviourTree.State.Success;
				}
			}
		}
		else
		{
			// The first army found on matching weather ends the scan with Success; an empire with
			// no armies fails.
			DepartmentOfDefense agency = questBehaviour.Initiator.GetAgency<DepartmentOfDefense>();
			for (int i = 0; i < agency.Armies.Count; i++)
			{
				Army army = agency.Armies[i];
				WeatherDefinition weatherDefinitionAtPosition = this.weatherService.GetWeatherDefinitionAtPosition(army.WorldPosition);
				if (weatherDefinitionAtPosition != null && weatherDefinitionAtPosition.Name == this.WeatherName)
				{
					return Cyrotor.Unity.AI.BehaviourTree.State.Success;
				}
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
			return false;
		}
		this.gameEntityRepositoryService = game.Services.GetService<IGameEntityRepositoryService>();
		if (this.gameEntityRepositoryService == null)
		{
			return false;
		}
		this.weatherService = game.Services.GetService<IWeatherService>();
		if (this.weatherService == null)
		{
			return false;
		}
		// The GUID is resolved as in the army-alive condition: a variable holding zero is an
		// error, and an unreadable variable fails Initialize.
		if (this.ArmyGUID == GameEntityGUID.Zero && !string.IsNullOrEmpty(this.ArmyGUIDVarName))
		{
			ulong armyGuid;
			if (questBehaviour.TryGetQuestVariableValueByName(this.ArmyGUIDVarName, out armyGuid))
			{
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
