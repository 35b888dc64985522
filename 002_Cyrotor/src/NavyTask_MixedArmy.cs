/// <summary>
/// Ties one fleet whose garrison mixes seafaring and other units to the mixed-army behavior,
/// targeting that fleet's own garrison. The task stays valid while the garrison exists and has at
/// least one seafaring unit but not only seafaring ones. Fitness is a constant 1 for that same
/// fleet and 0 for every other candidate.
/// </summary>
public class NavyTask_MixedArmy : NavyTask
{
	public NavyTask_MixedArmy(AILayer_Navy navyLayer, BaseNavyArmy navyArmy)
		: base(navyLayer)
	{
		Behavior = new NavyBehavior_MixedArmy();
		Behavior.Initialize();
		NavyArmy = navyArmy;
		TargetGuid = NavyArmy.Garrison.GUID;
	}

	public BaseNavyArmy NavyArmy { get; set; }

	public override bool CheckValidity()
	{
		if (NavyArmy == null || NavyArmy.Garrison == null)
		{
			return false;
		}
		// The task becomes invalid once it is assigned to a fleet other than the one it targets.
		if (AssignedArmy != null && AssignedArmy.Garrison.GUID != NavyArmy.Garrison.GUID)
		{
			return false;
		}
		return NavyArmy.Garrison.HasSeafaringUnits() && !NavyArmy.Garrison.HasOnlySeafaringUnits(false);
	}

	public override NavyTaskEvaluation ComputeFitness(BaseNavyArmy navyGarrison)
	{
		HeuristicValue heuristicValue = new HeuristicValue(0f);
		if (navyGarrison.Garrison.GUID == NavyArmy.Garrison.GUID)
		{
			heuristicValue.Add(1f, "Constant");
		}
		return new NavyTaskEvaluation
		{
			Fitness = heuristicValue,
			Task = this
		};
	}
}
