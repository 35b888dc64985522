/*
 * Client state that authenticates to the server. Begin starts authentication if the client is
 * already connected, and Run polls the connection state on each call to pick the next state. Hosts
 * move on to launching the game, other clients move on to downloading it, and a failure leads to
 * the failed-authentication state.
 */
using System;
using System.Text;
using Cyrotor;

public class GameClientState_Authentication : GameClientState
{
	public GameClientState_Authentication(GameClient gameClient)
		: base(gameClient)
	{
	}

	// Fields - Methods

	public static string TicketToString(byte[] ticket, uint length)
	{
		// Formats the first length bytes as lowercase hex with a dash after every fourth byte; the
		// five bytes 01 02 03 04 05 give "01020304-05".
		StringBuilder ticketStringBuilder = new StringBuilder();
		for (int i = 0; i < length; i++)
		{
			ticketStringBuilder.Append(string.Format("{0}{1}", ticket[i].ToString("x2"), ((i + 1) % 4 != 0) ? string.Empty : "-"));
		}

		return ticketStringBuilder.ToString();
	}

	// Methods

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		Diagnostics.Log("GameClientState_Authentication.");

		Diagnostics.Progress.SetProgress(0.3f, "%GameClientStateAuthenticating", "NETWORKING");

		// If the client is not connected yet, Authentify is not called here, and Run only keeps
		// polling.
		if (this.GameClient.GameClientConnectionState == GameClientConnectionState.ConnectedToServer)
		{
			this.GameClient.Authentify();
		}
	}

	public override void End(bool abort)
	{
		base.End(abort);
	}

	public override void Run()
	{
		base.Run();
		switch (this.GameClient.GameClientConnectionState)
		{
			case GameClientConnectionState.ConnectedToServer:
				break;
			case GameClientConnectionState.AuthenticatingToServer:
				break;
			case GameClientConnectionState.AuthenticatedToServer:
				if (this.GameClient.Session.IsHosting)
				{
					this.GameClient.PostStateChange(typeof(GameClientState_LaunchGame));
				}
				else
				{
					this.GameClient.PostStateChange(typeof(GameClientState_DownloadGame));
				}
				break;
			case GameClientConnectionState.AuthenticationHasFailed:
				this.GameClient.PostStateChange(typeof(GameClientState_AuthenticationFailed));
				break;
			default:
				Diagnostics.LogWarning("[GameClient,Auth] Unhandled client connection state '{0}'", this.GameClient.GameClientConnectionState);
				break;
		}
	}
}
