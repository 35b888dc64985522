/// <summary>
/// Keeps one fleet that is set to auto-explore tied to the auto-explore behavior, targeting that
/// fleet's own garrison. The task stays valid only while the garrison is an Army with seafaring
/// units and AutoExplore still selected, and it is not assigned to another fleet. Fitness is 1 for
/// that same fleet only while the navy layer is inactive, and 0 otherwise.
/// </summary>
public class NavyTask_AutoAction : NavyTask
{
	public NavyTask_AutoAction(AILayer_Navy navyLayer, BaseNavyArmy navyArmy)
		: base(navyLayer)
	{
		Behavior = new NavyBehavior_AutoExplore();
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
		if (AssignedArmy != null && AssignedArmy.Garrison.GUID != NavyArmy.Garrison.GUID)
		{
			return false;
		}
		Army army = NavyArmy.Garrison as Army;
		if (army == null)
		{
			return false;
		}
		return NavyArmy.Garrison.HasSeafaringUnits() && army.CurrentAutoAction == Army.AutoActionsEnum.AutoExplore;
	}

	public override NavyTaskEvaluation ComputeFitness(BaseNavyArmy navyGarrison)
	{
		HeuristicValue heuristicValue = new HeuristicValue(0f);
		if (!NavyLayer.IsActive() && navyGarrison.Garrison.GUID == NavyArmy.Garrison.GUID)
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
