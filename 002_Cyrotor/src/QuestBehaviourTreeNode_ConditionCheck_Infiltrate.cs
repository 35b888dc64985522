/*
 * Quest condition node that succeeds when an empire's infiltration level reaches RequiredLevel.
 * The level is read for the city held in a quest variable when one is resolved, and otherwise for
 * every garrison the empire spies on. The empire comes from the game event when there is one, else
 * from the quest initiator. Initialize clears and re-resolves the cached city, and CheckCondition
 * retries the lookup while it is still null.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class QuestBehaviourTreeNode_ConditionCheck_Infiltrate : QuestBehaviourTreeNode_ConditionCheck
{
	[XmlIgnore]
	protected City city;

	public QuestBehaviourTreeNode_ConditionCheck_Infiltrate()
	{
		this.city = null;
		// Without an attribute, any infiltration at level 1 or higher satisfies the check.
		this.RequiredLevel = 1;
	}

	[XmlAttribute("CityVarName")]
	public string CityVarName { get; set; }

	[XmlAttribute("RequiredLevel")]
	public int RequiredLevel { get; set; }

	public override Cyrotor.Unity.AI.BehaviourTree.State CheckCondition(QuestBehaviour questBehaviour, GameEvent gameEvent, params object[] parameters)
	{
		// Once a city is cached it is kept until the next Initialize; until then each check
		// retries the variable.
		this.RetrieveCity(questBehaviour);
		DepartmentOfIntelligence departmentOfIntelligence;
		if (gameEvent != null)
		{
			departmentOfIntelligence = gameEvent.Empire.GetAgency<DepartmentOfIntelligence>();
		}
		else
		{
			departmentOfIntelligence = questBehaviour.Initiator.GetAgency<DepartmentOfIntelligence>();
		}
		Diagnostics.Assert(departmentOfIntelligence != null);
		int infiltrationLevel;
		int infiltrationIncrement;
		if (this.city != null)
		{
			departmentOfIntelligence.ComputeCurrentInfiltrationLevel(this.city.GUID, out infiltrationLevel, out infiltrationIncrement);
			// The test is inclusive: a RequiredLevel of 2 is met by level 2 or above.
			if (this.RequiredLevel <= infiltrationLevel)
			{
				return Cyrotor.Unity.AI.BehaviourTree.State.Success;
			}
		}
		else
		{
			// Without a city, one spied garrison at the required level is enough; an empty list
			// gives Failure.
			for (int i = 0; i < departmentOfIntelligence.SpiedGarrisons.Count; i++)
			{
				departmentOfIntelligence.ComputeCurrentInfiltrationLevel(departmentOfIntelligence.SpiedGarrisons[i].GUID, out infiltrationLevel, out infiltrationIncrement);
				if (this.RequiredLevel <= infiltrationLevel)
				{
					return Cyrotor.Unity.AI.BehaviourTree.State.Success;
				}
			}
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
	}

	public override bool Initialize(QuestBehaviour questBehaviour)
	{
		// Clearing first makes a reinitialized node read the variable's current city instead of
		// keeping the one from an earlier run.
		this.city = null;
		this.RetrieveCity(questBehaviour);
		return base.Initialize(questBehaviour);
	}

	protected void RetrieveCity(QuestBehaviour questBehaviour)
	{
		if (this.city != null)
		{
			return;
		}
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null)
		{
			Diagnostics.LogError("Failed to retrieve the game service.");
		}
		IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogError("Failed to retrieve the game entity repository service.");
		}
		// If the variable is missing, city stays null and CheckCondition falls back to scanning
		// the spied garrisons.
		questBehaviour.TryGetQuestVariableValueByName<City>(this.CityVarName, out this.city);
	}
}
