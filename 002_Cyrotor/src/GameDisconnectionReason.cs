/// <summary>
/// Reason a game session was disconnected; _Debug is set apart at 255.
/// </summary>
public enum GameDisconnectionReason
{
	Default,
	ClientLeft,
	HostLeft,
	SteamFailure,
	P2PFailure,
	SteamServerFailure,
	AuthFailure,
	TimedOut,
	Desync,
	GameHasEnded,
	_Debug = 255
}
