/*
 * Game event reporting an aspiration for one empire: the resource name, the amount, the point of
 * interest and a Silent flag that only the constructor can set.
 */
using Cyrotor;
using Cyrotor.Unity.Event;

public class EventAspirate : GameEvent
{
	/// <summary>
	/// Passes an empty argument array to the base.
	/// </summary>
	public EventAspirate(Cyrotor.Unity.Game.Empire empire, string resourceName, float amountAspirated, PointOfInterest poi, bool silent) : base(empire, EventAspirate.Name, new object[0])
	{
		this.ResourceName = resourceName;
		this.AmountAspirated = amountAspirated;
		this.PointOfInterest = poi;
		this.Silent = silent;
	}
	public static StaticString Name = "EventAspirate";
	public string ResourceName { get; set; }
	public float AmountAspirated { get; set; }
	public PointOfInterest PointOfInterest { get; set; }
	public bool Silent { get; private set; }
}
