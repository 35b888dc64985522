/// <summary>
/// Action reported by a construction change event: cancelled, completed or started.
/// </summary>
public enum ConstructionChangeEventAction
{
	Cancelled,
	Completed,
	Started
}
