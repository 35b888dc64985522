/// <summary>
/// Which empires a quest initiator filter accepts; AllEmpires is 0 and therefore the default.
/// </summary>
public enum QuestInitiatorFilter
{
	AllEmpires,
	Allies,
	Empire,
	Enemies,
	OtherEmpires
}
