/*
 * Client state entered once connected. Begin sends single-player sessions straight to launching
 * the game and sends host, LAN and multiplayer sessions to authentication.
 */
using System;
using Cyrotor.Unity.Session;

public class GameClientState_ConnectedToServer : GameClientState
{
	// Methods

	public GameClientState_ConnectedToServer(GameClient gameClient)
		: base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		
		Cyrotor.Diagnostics.Log("GameClientState_ConnectedToServer.");

		switch (GameClient.Session.SessionMode)
		{
			case SessionMode.Single:
				GameClient.PostStateChange(typeof(GameClientState_LaunchGame));
				break;

			case SessionMode.Host:
			case SessionMode.LAN:
			case SessionMode.Multi:
				GameClient.PostStateChange(typeof(GameClientState_Authentication));
				break;

			default:
				// Any other session mode is unsupported and throws.
				throw new ArgumentOutOfRangeException();
		}
	}
}
