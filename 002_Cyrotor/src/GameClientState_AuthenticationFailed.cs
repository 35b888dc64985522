/*
 * Client state after failed authentication; it logs on entry and posts no state change of its own.
 */
using Cyrotor;

public class GameClientState_AuthenticationFailed : GameClientState
{
	public GameClientState_AuthenticationFailed(GameClient gameClient)
		: base(gameClient)
	{
	}

	// Methods

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Diagnostics.Log("GameClientState_AuthenticationFailed");
	}
}
