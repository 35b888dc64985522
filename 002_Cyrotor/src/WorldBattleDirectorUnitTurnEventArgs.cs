/*
 * Carries a battle unit together with its HasInititative flag. The constructor sets both values,
 * and only subclasses can change them afterwards.
 */
using System;

public class WorldBattleDirectorUnitTurnEventArgs : EventArgs
{
    public WorldBattleUnit BattleUnit { get; protected set; }
    public bool HasInititative { get; protected set; }

    public WorldBattleDirectorUnitTurnEventArgs(WorldBattleUnit unit, bool initiative)
    {
        this.BattleUnit = unit;
        this.HasInititative = initiative;
    }
}
