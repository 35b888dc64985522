/// <summary>
/// Names the two blackboard layers, one for a city and one for an empire.
/// </summary>
public enum BlackboardLayerID
{
	City,
	Empire
}
