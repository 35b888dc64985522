/*
 * Child state wrapping one database city-state definition and named after it; on Begin it applies
 * the definition to the city entity. While the definition is the growth administration
 * specialization and requires it, an update may approve a pending population buyout. It does so by
 * validating the buyout's first buy evaluation when the empire's stored money covers that
 * evaluation's dust cost.
 */
using System.Collections.Generic;
using Cyrotor;

public class AICityState_PlayerState : AIStateMachine_State<AICityState>
{
	private AIEntity_City entityCity;

	public override StaticString Name
	{
		get
		{
			return StateDefinition.Name;
		}
	}

	public AICityState_PlayerState(AICityState state)
	{
		StateDefinition = state;
	}

	public override void Initialize(AIEntity entity)
	{
		base.Initialize(entity);
		entityCity = entity as AIEntity_City;
	}

	public override bool NeedToChangeTheCurrentState(out StaticString nextStateName)
	{
		return base.NeedToChangeTheCurrentState(out nextStateName);
	}

	public override void Begin()
	{
		base.Begin();
		entityCity.ChangeAICityState(StateDefinition);
	}

	public override void Update()
	{
		base.Update();

		if (DepartmentOfTheInterior.CanBuyoutPopulation(entityCity.City) && StateDefinition != null && StateDefinition.IsAmasRequired && StateDefinition.Name == new StaticString("AdministrationSpecialization_Growth"))
		{
			DepartmentOfTheTreasury agency = entityCity.Empire.GetAgency<DepartmentOfTheTreasury>();
			Diagnostics.Assert(agency != null);
			// Only buyout messages on the city blackboard layer that carry this city's GUID are
			// considered, and the first one is used.
			List<EvaluableMessage_PopulationBuyout> buyoutMessages = new List<EvaluableMessage_PopulationBuyout>(entityCity.Blackboard.GetMessages<EvaluableMessage_PopulationBuyout>(BlackboardLayerID.City, (EvaluableMessage_PopulationBuyout message) => message.CityGuid == entityCity.City.GUID));
			if (buyoutMessages.Count == 0)
			{
				return;
			}

			if (buyoutMessages.Count > 1)
			{
				Diagnostics.LogWarning("There should not be several PopulationBuyout EvaluableMessages for the same city ({0})", entityCity.City);
			}

			EvaluableMessage_PopulationBuyout buyoutMessage = buyoutMessages[0];
			// Only a pending message is acted on.
			if (buyoutMessage.EvaluationState != EvaluableMessage.EvaluableMessageState.Pending)
			{
				return;
			}

			float empireMoney = 0f;
			// Example: with 120 money and a cost of 100 the buyout is validated; with 80, nothing
			// happens until a later update.
			if (agency.TryGetResourceStockValue(entityCity.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, out empireMoney, false) && buyoutMessage.BuyEvaluations[0] != null && empireMoney >= buyoutMessage.BuyEvaluations[0].DustCost)
			{
				BuyEvaluation buyEvaluation = buyoutMessage.BuyEvaluations[0];
				buyoutMessage.ValidateBuyEvaluation(buyEvaluation);
			}
		}
	}
}
