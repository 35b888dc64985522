/*
 * Self-typed client state base: Run updates every empire of the game, passing the client and this
 * state typed as T, so a class declared as X : GameClientState<X> reaches the empires as an X.
 */
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Runtime;

public class GameClientState<T> : GameClientState where T : GameClientState<T>
{
	// Methods

	public GameClientState(GameClient gameClient)
		: base(gameClient)
	{
	}

	public override void Run()
	{
		base.Run();

		GameClient gameClient = this.GameClient;
		for (int i = 0; i < gameClient.Game.Empires.Length; i++)
		{
			gameClient.Game.Empires[i].Update(gameClient, this as T);
		}
	}
}
