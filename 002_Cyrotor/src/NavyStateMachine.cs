/// <summary>
/// State machine for the navy layer: FillStateList registers EarlyWait, BuildUp, Defense, TakeOver
/// and Glory, each built with this same navy layer, so they share its commanders and regions.
/// </summary>
public class NavyStateMachine : Cyrotor.Unity.AI.SimpleStateMachine.StateMachine
{
	public NavyStateMachine(AILayer_Navy navyLayer)
	{
		this.NavyLayer = navyLayer;
	}

	public AILayer_Navy NavyLayer { get; set; }

	protected override void FillStateList()
	{
		base.RegisterState(new NavyState_EarlyWait(this.NavyLayer));
		base.RegisterState(new NavyState_BuildUp(this.NavyLayer));
		base.RegisterState(new NavyState_Defense(this.NavyLayer));
		base.RegisterState(new NavyState_TakeOver(this.NavyLayer));
		base.RegisterState(new NavyState_Glory(this.NavyLayer));
	}
}
