/*
 * Compound state for cities whose empire is not AI-controlled or that lack AI city data. Its
 * children are one state per GUI-compliant database definition, and the active child follows the
 * city's administration speciality. Update re-syncs the child with that speciality before updating
 * it. It also requests a new speciality when the entity computes a different next state.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public class AICityState_PlayerBased : AIStateMachine_StateCompound<AICityState>
{
	public const string PlanName = "PlayerBased";

	private AIEntity_City entityCity;

	public override StaticString Name
	{
		get
		{
			return new StaticString("PlayerBased");
		}
	}

	public AICityState_PlayerBased()
	{
	}

	public override bool NeedToChangeTheCurrentState(out StaticString nextStateName)
	{
		if (entityCity.AIDataCity != null && entityCity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI)
		{
			nextStateName = new StaticString("AIBased");
			return true;
		}

		return base.NeedToChangeTheCurrentState(out nextStateName);
	}

	public override void Initialize(AIEntity entity)
	{
		base.Initialize(entity);
		entityCity = entity as AIEntity_City;
	}

	public override void Begin()
	{
		// Starts from the speciality already set on the city; with none, no child runs.
		if (CurrentState == null && !StaticString.IsNullOrEmpty(entityCity.City.AdministrationSpeciality))
		{
			CurrentState = FindStateByName(entityCity.City.AdministrationSpeciality);
		}

		base.Begin();
	}

	public override void Update()
	{
		// Replaces the base update: the child is chosen from the city's speciality rather than by
		// the child's own transition check.
		VerifyCurrentStateValidity();
		if (CurrentState != null)
		{
			CurrentState.Update();
		}
	}

	protected override void FillStateList()
	{
		IDatabase<AICityState> database = Databases.GetDatabase<AICityState>(false);
		foreach (AICityState cityState in database)
		{
			if (cityState.IsGuiCompliant)
			{
				RegisterState(new AICityState_PlayerState(cityState));
			}
		}
	}

	protected override void VerifyCurrentStateValidity()
	{
		if (CurrentState != null)
		{
			if (StaticString.IsNullOrEmpty(entityCity.City.AdministrationSpeciality))
			{
				CurrentState = null;
			}
			else if (entityCity.City.AdministrationSpeciality != CurrentState.Name)
			{
				CurrentState = FindStateByName(entityCity.City.AdministrationSpeciality);
			}
			else
			{
				StaticString nextState = entityCity.ComputeNextCityState(CurrentState.Name);
				if (!StaticString.IsNullOrEmpty(nextState) && CurrentState.Name != nextState)
				{
					// This only requests the speciality change; the child switches on a later
					// update, once the city's speciality actually differs.
					entityCity.TryToChangeAdministrationSpeciality(nextState);
				}
			}
		}
		else if (!StaticString.IsNullOrEmpty(entityCity.City.AdministrationSpeciality))
		{
			CurrentState = FindStateByName(entityCity.City.AdministrationSpeciality);
		}
	}
}
