/// <summary>
/// Resource-discovered event that passes its own static Name to the base, which then stores the
/// given ResourceDefinition.
/// </summary>
public class EventResourceTypeStrategicDiscovered : EventResourceDiscovered
{
	public static Cyrotor.StaticString Name = "EventResourceTypeStrategicDiscovered";

	public EventResourceTypeStrategicDiscovered(Empire empire, ResourceDefinition resourceDefinition)
		: base(empire, resourceDefinition, EventResourceTypeStrategicDiscovered.Name)
	{
	}
}
