/// <summary>
/// An army action that acts on the units the player selected in the army (given to CanExecute and
/// Execute as a unit or a collection of units) rather than on the whole army.
/// </summary>
public interface IArmyActionWithUnitSelection
{
}
