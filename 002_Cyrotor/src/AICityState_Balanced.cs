/*
 * Child state that keeps a city on the balanced definition from the city-state database. When the
 * city's AI data names a specialized state, it swaps in that definition and re-runs Begin so the
 * entity receives it.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public class AICityState_Balanced : AIStateMachine_State<AICityState>
{
	private AICityState balanceState;
	private AIEntity_City entityCity;
	private IDatabase<AICityState> cityStateDatabase;

	public override StaticString Name
	{
		get
		{
			return AIEntity_City.Balanced;
		}
	}

	public override bool NeedToChangeTheCurrentState(out StaticString nextStateName)
	{
		// Name stays Balanced even while a specialized definition is active, so transitions are
		// always computed from the balanced state.
		nextStateName = entityCity.ComputeNextCityState(Name);
		if (!StaticString.IsNullOrEmpty(nextStateName) && nextStateName != Name)
		{
			return true;
		}

		return base.NeedToChangeTheCurrentState(out nextStateName);
	}

	public override void Initialize(AIEntity entity)
	{
		base.Initialize(entity);
		cityStateDatabase = Databases.GetDatabase<AICityState>(false);
		balanceState = cityStateDatabase.GetValue(Name);
		entityCity = entity as AIEntity_City;
	}

	public override void Begin()
	{
		if (StateDefinition == null)
		{
			StateDefinition = balanceState;
		}

		base.Begin();
		entityCity.ChangeAICityState(StateDefinition);
	}

	public override void Update()
	{
		base.Update();

		if (StaticString.IsNullOrEmpty(entityCity.AIDataCity.SpecializedState))
		{
			if (!ReferenceEquals(StateDefinition, balanceState))
			{
				StateDefinition = balanceState;
				// Begin pushes the restored definition to the city entity; the ReferenceEquals
				// check stops it being re-sent on every update.
				Begin();
			}
		}
		else if (StateDefinition.Name != entityCity.AIDataCity.SpecializedState)
		{
			StateDefinition = cityStateDatabase.GetValue(entityCity.AIDataCity.SpecializedState);
			Begin();
		}
	}
}
