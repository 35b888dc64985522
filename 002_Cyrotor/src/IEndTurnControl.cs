/*
 * Exposes the last GameClientState, takes state-change notifications and offers a bool EndTurn
 * attempt.
 */
using Cyrotor.Unity.Game;

public interface IEndTurnControl
{
    // Properties
    GameClientState LastGameClientState { get; }

    // Methods
    void NotifyOnGameClientStateChange(GameClientState gameClientState);
    bool EndTurn();
}
