/*
 * Compound city state used while the empire is AI-controlled and AI city data exists. It runs four
 * child states: first step, balanced, besieged and war border. It hands control to PlayerBased as
 * soon as either condition fails.
 */
using Cyrotor;

public class AICityState_AIBased : AIStateMachine_StateCompound<AICityState>
{
	public const string PlanName = "AIBased";

	private AIEntity_City entityCity;

	public override StaticString Name
	{
		get
		{
			return new StaticString("AIBased");
		}
	}

	public AICityState_AIBased()
	{
	}

	public override bool NeedToChangeTheCurrentState(out StaticString nextStateName)
	{
		// This test is the exact negation of the one in PlayerBased, so at any moment only one of
		// the two compound states accepts the city.
		if (entityCity.AIDataCity == null || entityCity.AIPlayer.AIState != AIPlayer.PlayerState.EmpireControlledByAI)
		{
			nextStateName = new StaticString("PlayerBased");
			return true;
		}

		return base.NeedToChangeTheCurrentState(out nextStateName);
	}

	public override void Initialize(AIEntity entity)
	{
		base.Initialize(entity);
		entityCity = entity as AIEntity_City;
	}

	protected override void FillStateList()
	{
		RegisterState(new AICityState_State(AIEntity_City.FirstStep));
		RegisterState(new AICityState_Balanced());
		RegisterState(new AICityState_State(AIEntity_City.Besieged));
		RegisterState(new AICityState_State(AIEntity_City.WarBorder));
	}
}
