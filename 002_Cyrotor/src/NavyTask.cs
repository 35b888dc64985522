/// <summary>
/// Binds a navy task to its layer and that layer's empire.
/// </summary>
public abstract class NavyTask : BaseNavyTask
{
	public NavyTask(AILayer_Navy navyLayer)
	{
		NavyLayer = navyLayer;
		Owner = navyLayer.AIEntity.Empire;
	}

	public AILayer_Navy NavyLayer { get; private set; }
}
