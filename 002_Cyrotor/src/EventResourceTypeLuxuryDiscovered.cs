/// <summary>
/// Resource-discovered event that passes its own static Name to the base, which stores the
/// ResourceDefinition.
/// </summary>
public class EventResourceTypeLuxuryDiscovered : EventResourceDiscovered
{
	public static Cyrotor.StaticString Name = "EventResourceTypeLuxuryDiscovered";

	public EventResourceTypeLuxuryDiscovered(Empire empire, ResourceDefinition resourceDefinition)
		: base(empire, resourceDefinition, EventResourceTypeLuxuryDiscovered.Name)
	{
	}
}
