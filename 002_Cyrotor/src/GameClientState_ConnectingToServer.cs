/*
 * Client state that opens the connection to the server and retries after peer-to-peer failures.
 * Begin subscribes to the Steam client's P2P failure event and starts connecting when the client
 * is disconnected. Run polls the connection state and posts the next client state, and End removes
 * the subscription. The failure handler counts attempts and, once the limit is reached, gives up
 * by disconnecting with P2PFailure.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Steam;

public class GameClientState_ConnectingToServer : GameClientState
{
	/// <summary>
	/// Connection attempts made during this visit, including the first one from Begin; reset on
	/// every Begin.
	/// </summary>
	private int numberOfConnectionsAttempt;
    private ISteamClientService steamClientService;

	public GameClientState_ConnectingToServer(GameClient gameClient)
		: base(gameClient)
	{
	}

	// Methods

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

        // The service may be absent, and then failures are never retried here.
        steamClientService = Services.GetService<ISteamClientService>();
        if (steamClientService != null)
        {
            steamClientService.ClientP2PSessionConnectFail += ISteamClientService_P2PSessionConnectFail;
        }

		this.numberOfConnectionsAttempt = 0;
		switch (this.GameClient.GameClientConnectionState)
		{
			case GameClientConnectionState.ConnectedToServer:
				break;
			
			case GameClientConnectionState.ConnectionToServerHasFailed:
				throw new NotImplementedException();

			case GameClientConnectionState.ConnectionToServerHasTimedOut:
				throw new NotImplementedException();

			case GameClientConnectionState.DisconnectedFromServer:
				// The Connect call below is attempt 1, so the failure handler allows four more.
				numberOfConnectionsAttempt = 1;
				this.GameClient.Connect();
				Diagnostics.Progress.SetProgress(0.2f, "%GameClientStateConnectingToServer", "NETWORKING");
				break;

			// The following states should not be seen here.

			case GameClientConnectionState.ConnectingToServer:
			case GameClientConnectionState.AuthenticatingToServer:
			case GameClientConnectionState.AuthenticationHasFailed:
			default:
				throw new NotImplementedException();
		}
	}

	public override void End(bool abort)
	{
		base.End(abort);

        if (steamClientService != null)
        {
            // Unsubscribing stops failures raised after this state ends from reaching the handler.
            steamClientService.ClientP2PSessionConnectFail -= ISteamClientService_P2PSessionConnectFail;
            steamClientService = null;
        }
	}

	public override void Run()
	{
		base.Run();

		switch (this.GameClient.GameClientConnectionState)
		{
			case GameClientConnectionState.ConnectedToServer:
				this.GameClient.PostStateChange(typeof(GameClientState_ConnectedToServer));
				break;

			case GameClientConnectionState.ConnectingToServer:
				break;

			case GameClientConnectionState.ConnectingToServerRetry:
				// Connect is called again on every Run for as long as the state stays at
				// ConnectingToServerRetry.
				this.GameClient.Connect();
				break;

			case GameClientConnectionState.ConnectionToServerHasFailed:
			case GameClientConnectionState.ConnectionToServerHasTimedOut:
				this.GameClient.PostStateChange(typeof(GameClientState_DisconnectedFromServer));
				break;

			case GameClientConnectionState.DisconnectedFromServer:
				// We don't know the reason, nor the error code.
				this.GameClient.PostStateChange(typeof(GameClientState_DisconnectedFromServer));
				break;

			default:
				throw new NotImplementedException();
		}
	}

    private void ISteamClientService_P2PSessionConnectFail(object sender, P2PSessionConnectFailEventArgs e)
    {
        // Failures in any other connection state are ignored.
        switch (this.GameClient.GameClientConnectionState)
        {
            case GameClientConnectionState.ConnectingToServer:
            case GameClientConnectionState.DisconnectedFromServer:
                // With the counter starting at 1, successive failures raise it to 2, 3, 4 and 5
                // with a reconnect each, for five attempts in total; the next failure disconnects
                // with the Steam session error code.
                if (this.numberOfConnectionsAttempt < 5)
                {
                    this.numberOfConnectionsAttempt++;
                    Diagnostics.Log("Reattempting to connect ({0}/{1})", this.numberOfConnectionsAttempt, 5);
                    this.GameClient.Connect();
                }
                else
                {
                    this.GameClient.Disconnect(GameDisconnectionReason.P2PFailure, e.Message.m_eP2PSessionError);
                }
                break;
        }
    }
}
