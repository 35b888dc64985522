/// <summary>
/// Shared base for resource events: it stores a ResourceDefinition, declares no static Name of its
/// own, and takes the event name from its caller.
/// </summary>
public class EventResourceDiscovered : Cyrotor.Unity.Event.GameEvent
{
	public ResourceDefinition ResourceDefinition { get; private set; }

	public EventResourceDiscovered(Empire empire, ResourceDefinition resourceDefinition, Cyrotor.StaticString name)
		: base(empire, name, new object[0])
	{
		this.ResourceDefinition = resourceDefinition;
	}
}
