using System;

/// <summary>
/// Event sent when a unit changes of target.
/// Mainly to update the UI, as the selection of target is the result of an engine evaluation.
/// </summary>
public class WorldBattleUnitTargetChangedEventArgs : EventArgs
{
    /// <summary>
	/// The unit that changed of target.
    /// </summary>
    public WorldBattleUnit BattleUnit
    {
        get;
        private set;
    }

    /// <summary>
	/// The old target.
    /// </summary>
    public WorldBattleUnit OldTarget
    {
        get;
        private set;
    }

    /// <summary>
	/// The new target.
    /// </summary>
    public WorldBattleUnit NewTarget
    {
        get;
        private set;
    }

    /// <summary>
    /// Either target may be null; nothing here checks them.
    /// </summary>
    public WorldBattleUnitTargetChangedEventArgs(WorldBattleUnit unit, WorldBattleUnit oldTarget, WorldBattleUnit newTarget)
    {
        BattleUnit = unit;
        OldTarget = oldTarget;
        NewTarget = newTarget;
    }
}
