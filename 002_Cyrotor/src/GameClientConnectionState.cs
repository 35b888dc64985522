/// <summary>
/// States of a client's connection to the server, covering connecting, authenticating, failure,
/// timeout, disconnection and retry.
/// </summary>
public enum GameClientConnectionState
{
	ConnectedToServer,
	ConnectingToServer,
	ConnectionToServerHasFailed,
	ConnectionToServerHasTimedOut,
	AuthenticatingToServer,
	AuthenticatedToServer,
	AuthenticationHasFailed,
	DisconnectedFromServer,
	ConnectingToServerRetry
}
