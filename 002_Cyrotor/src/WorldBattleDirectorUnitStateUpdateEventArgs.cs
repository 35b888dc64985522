/*
 * Carries a unit-state notification from a director: the sender, a state ID and whether that state
 * begins or ends. The constructor sets all three values, and only subclasses can change them
 * afterwards.
 */
using System;

public class WorldBattleDirectorUnitStateUpdateEventArgs : EventArgs
{
    public enum StateUpdateType
    {
        Begin,
        End
    }

    public WorldBattleDirector Sender { get; protected set; }
    public int StateID { get; protected set; }
    public StateUpdateType UpdateType { get; protected set; }

    public WorldBattleDirectorUnitStateUpdateEventArgs(WorldBattleDirector sender, int stateID, StateUpdateType updateType)
    {
        this.Sender = sender;
        this.StateID = stateID;
        this.UpdateType = updateType;
    }
}
