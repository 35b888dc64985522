/*
 * Carries the add or remove action and the Player object itself to PlayerRepository OnChange
 * subscribers.
 */
using System;

public class PlayerRepositoryChangeEventArgs : EventArgs
{
    public PlayerRepositoryChangeEventArgs(PlayerRepositoryChangeAction action, Player player)
    {
        this.Action = action;
        this.Player = player;
    }

    public PlayerRepositoryChangeAction Action { get; private set; }

    public Player Player { get; private set; }
}
