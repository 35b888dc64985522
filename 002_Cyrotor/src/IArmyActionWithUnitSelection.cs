/// <summary>
/// Marks an action that works on the units the player selected in the army: it is given them (an
/// IEnumerable of Unit) among its parameters.
/// </summary>
public interface IArmyActionWithUnitSelection
{
}
