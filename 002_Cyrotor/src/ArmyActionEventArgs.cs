/*
 * Carries the army, the action it performs and its world-positioned target for event handlers, as
 * read-only values set once by the constructor.
 */
using System;

public class ArmyActionEventArgs : EventArgs
{
    public Army Army { get; private set; }
    public ArmyAction ArmyAction { get; private set; }
    public IGameEntityWithWorldPosition Target { get; private set; }

    public ArmyActionEventArgs(Army army, ArmyAction armyAction, IGameEntityWithWorldPosition target)
	{
		this.Army = army;
		this.ArmyAction = armyAction;
		this.Target = target;
	}

}
