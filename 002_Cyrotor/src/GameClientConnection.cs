/*
 * Holds data for one remote peer: its SteamID, flags, connection state, a client state string and
 * the serial of the last acknowledged order.
 */
using Cyrotor.Interop.Steamworks;

public class GameClientConnection
{
	// Fields - Properties

	public SteamID SteamIDRemote
	{
		get;
		set;
	}

    public GameClientConnectionFlags GameClientConnectionFlags
	{
		get;
		set;
	}

	public GameClientConnectionState GameClientConnectionState
	{
		get;
		set;
	}

    public string GameClientState 
	{
		get;
		set;
	}

	public ulong LastAcknowledgedOrderSerial
	{
		get;
		set;
	}

	/// <summary>
	/// Lets a connection be used wherever a SteamID is expected; converting a null connection
	/// throws here.
	/// </summary>
	public static implicit operator SteamID(GameClientConnection x)
	{
		return x.SteamIDRemote;
	}
}
