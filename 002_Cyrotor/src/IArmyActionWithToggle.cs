/// <summary>
/// Army action whose toggled state can be queried per army.
/// </summary>
public interface IArmyActionWithToggle
{
	bool IsToggled(Army army);
}
