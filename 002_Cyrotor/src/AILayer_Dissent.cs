/// <summary>
/// The dissent of a major empire's AI: the dissent requests it posts on its blackboard (paid from
/// the diplomacy account) are carried out by dissent tasks, which the layer tells of each new
/// turn (DissentTask.NewTurn).
/// </summary>
public class AILayer_Dissent : AILayer
{
	public AILayer_Dissent()
	{
	}
}
