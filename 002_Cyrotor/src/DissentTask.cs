/*
 * Per-empire AI task base bound to a dissent request: each Tick runs the subclass's Behave, and
 * NewTurn receives the dissent layer.
 */
using Cyrotor;

public abstract class DissentTask : ITickable
{
	public Empire Owner { get; private set; }

	public TickableState State { get; set; }

	public DissentRequest AssociateRequest { get; set; }

	public DissentTask(Empire owner)
	{
		Owner = owner;
	}

	public void Tick()
	{
		Behave();
	}

	public abstract void Behave();

	public abstract void NewTurn(AILayer_Dissent dissentLayer);

	public abstract void DisplayDebug();
}
