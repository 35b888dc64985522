/// <summary>
/// Pairs a navy task with its heuristic fitness and a foldout flag.
/// </summary>
public class NavyTaskEvaluation
{
	public bool IsFoldout { get; set; }

	public BaseNavyTask Task { get; set; }

	public HeuristicValue Fitness { get; set; }
}
