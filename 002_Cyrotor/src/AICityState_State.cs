/*
 * Generic child state identified by a name given at construction. It loads the matching database
 * definition during Initialize and applies it to the city on Begin. It leaves when the entity
 * computes a different, non-empty next state.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public class AICityState_State : AIStateMachine_State<AICityState>
{
	private StaticString name;

	private AIEntity_City entityCity;

	public override StaticString Name
	{
		get
		{
			return name;
		}
	}

	public AICityState_State(StaticString name)
	{
		this.name = name;
	}

	public override void Initialize(AIEntity entity)
	{
		base.Initialize(entity);
		IDatabase<AICityState> database = Databases.GetDatabase<AICityState>(false);
		StateDefinition = database.GetValue(Name);
		entityCity = entity as AIEntity_City;
	}

	public override bool NeedToChangeTheCurrentState(out StaticString nextStateName)
	{
		nextStateName = entityCity.ComputeNextCityState(Name);
		// An empty result keeps the current state.
		if (!StaticString.IsNullOrEmpty(nextStateName) && nextStateName != Name)
		{
			return true;
		}

		return base.NeedToChangeTheCurrentState(out nextStateName);
	}

	public override void Begin()
	{
		base.Begin();
		entityCity.ChangeAICityState(StateDefinition);
	}
}
