/// <summary>
/// The empire plans of a major empire's AI: the plans it wants are posted on the empire's
/// blackboard (EvaluableMessage_EmpirePlan, a plan class and level each), paid from the empire
/// plan account; the empire plan need of the AMAS weighs their prestige cost against it.
/// </summary>
public class AILayer_EmpirePlan : AILayer
{
	public AILayer_EmpirePlan()
	{
	}
}
