using System;
using Cyrotor.Interop.Steamworks;

/// <summary>
/// Represents the state of an empire in a multiplayer context.
/// </summary>
public class Player
{
    /// <summary>
    /// Initializes a new instance of the <see cref="Player"/> class.
    /// </summary>
    /// <param name="empire">The empire.</param>
    public Player(Empire empire)
    {
        // Empire is set only here, since its setter is protected.
        this.Empire = empire;
    }

    /// <summary>
    /// Gets the empire this instance belongns to.
    /// </summary>
    public Empire Empire { get; protected set; }

    /// <summary>
    /// Gets or sets the SteamID for this instance.
    /// </summary>
    public SteamID SteamID { get; set; }

    /// <summary>
    /// Gets or sets the type of the player.
    /// </summary>
    /// <value>The type of the player.</value>
    public PlayerType Type { get; set; }

    /// <summary>
    /// Gets or sets the location of the player.
    /// </summary>
    /// <value>The location of the player.</value>
    public PlayerLocation Location { get; set; }

    /// <summary>
    /// Gets or sets the state of the player in the multiplayer game.
    /// </summary>
    /// <value>The state.</value>
    public PlayerState State { get; set; }

    /// <summary>
    /// Gets or sets the name of the localized.
    /// </summary>
    /// <value>The name of the localized.</value>
    public string LocalizedName { get; set; }

    /// <summary>
    /// Gets or sets the state of the game client.
    /// </summary>
    /// <value>The state of the game client.</value>
    public string GameClientState { get; set; }

    /// <summary>
    /// Gets or sets the game diagnostics info.
    /// </summary>
    /// <value>The game diagnostics info.</value>
    public GameDiagnosticsInfo GameDiagnosticsInfo { get; set; }
    
    /// <summary>
    /// Gets or sets the state of the synchronization.
    /// </summary>
    /// <value>The state of the synchronization.</value>
    public SynchronizationState SynchronizationState { get; set; }

    /// <summary>
    /// Gets or sets the latency.
    /// </summary>
    /// <value>The latency.</value>
    public double Latency { get; set; }

    /// <summary>
    /// Converts this instance to its string representation
    /// </summary>
    /// <returns>A System.String that represents the current object.</returns>
    public override string ToString()
    {
        // Empire must not be null, because its Index is always read. Argument 7, the player state,
        // prints right after the type and location pair. An empty client state or
        // SynchronizationState.Unset prints placeholder text, and a null SteamID prints nothing.
        return string.Format("[Empire#{0}] #00D0FF#{1}#REVERT# ({2},{3}) {7} {4} {5} {6}", this.Empire.Index, this.LocalizedName, this.Type, this.Location, string.IsNullOrEmpty(this.GameClientState) ? "#FFA000#NoStateInfo#REVERT#" : this.GameClientState, this.SynchronizationState == SynchronizationState.Unset ? "#FFA000#NoSyncInfo#REVERT#" : this.SynchronizationState.ToString(), this.SteamID == null ? string.Empty : this.SteamID.ToString(), this.State);
    }
}
