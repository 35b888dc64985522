/*
 * Tests whether an army held in TargetVarName is besieging, optionally against a specific city
 * held in TargetCityVarName. Besieging status comes from the besieger descriptor among the army's
 * simulation tags, not from the city. When a city is named, it must be a City that is still
 * present in the entity repository. Inverted completes only for a non-besieging army and does not
 * use the city beyond that validation.
 */
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class AIBehaviorTreeNode_Decorator_IsTargetBesieging : AIBehaviorTreeNode_Decorator
{
	[XmlAttribute]
	public bool Inverted { get; set; }

	[XmlAttribute]
	public string TargetCityVarName { get; set; }

	[XmlAttribute]
	public string TargetVarName { get; set; }

	public AIBehaviorTreeNode_Decorator_IsTargetBesieging()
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
		City city = null;
		if (!string.IsNullOrEmpty(this.TargetCityVarName))
		{
			IGameEntity gameEntity = aiBehaviorTree.Variables[this.TargetCityVarName] as IGameEntity;
			if (!(gameEntity is City))
			{
				aiBehaviorTree.LogError("${0} is not a city", new object[]
				{
					this.TargetCityVarName
				});
				return State.Failed;
			}
			city = (gameEntity as City);
			IGameService gameService = Services.GetService<IGameService>();
			Diagnostics.Assert(gameService != null);
			IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
			if (!gameEntityRepositoryService.Contains(city.GUID))
			{
				aiBehaviorTree.LogError("${0} doesn't exists", new object[]
				{
					this.TargetCityVarName
				});
				aiBehaviorTree.ErrorCode = 10;
				return State.Failed;
			}
		}
		bool isBesieging = army.SimulationObject.Tags.Contains(DepartmentOfTheInterior.ArmyStatusBesiegerDescriptorName);
		if (this.Inverted)
		{
			if (!isBesieging)
			{
				return State.Completed;
			}
			aiBehaviorTree.ErrorCode = 19;
			return State.Failed;
		}
		else if (isBesieging)
		{
			if (city != null)
			{
				// Both the empire index and a district on the army's exact tile must match. An
				// army of the besieging empire standing beside the districts, rather than on one,
				// still fails with ErrorCode 18.
				if (city.BesiegingEmpire != null && city.BesiegingEmpireIndex == army.Empire.Index && city.Districts.Any((District district) => district.WorldPosition == army.WorldPosition))
				{
					return State.Completed;
				}
				aiBehaviorTree.ErrorCode = 18;
				return State.Failed;
			}
			else
			{
				// With no city named, any besieging army passes.
				return State.Completed;
			}
		}
		else
		{
			aiBehaviorTree.ErrorCode = 18;
			return State.Failed;
		}
	}
}
