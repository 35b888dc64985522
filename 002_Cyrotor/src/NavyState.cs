/*
 * Base for navy states, giving each one the navy layer it commands.
 */
using Cyrotor.Unity.AI.SimpleStateMachine;

public abstract class NavyState : State
{
	public NavyState(AILayer_Navy navyLayer)
	{
		this.NavyLayer = navyLayer;
	}

	public AILayer_Navy NavyLayer { get; set; }
}
