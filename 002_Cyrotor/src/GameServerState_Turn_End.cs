/*
 * Closes a turn's main work by running every empire through the "GameServerState_Bailiff" passes
 * and then through the "GameServerState_Turn_End" passes, refreshing each empire after its pass.
 * All empires finish the first set before any starts the second. Once the coroutine ends, Run
 * sends clients to their turn-end state and posts GameServerState_Turn_Ended.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using System.Collections;
using System.Collections.Generic;

public class GameServerState_Turn_End : GameServerState
{
	private Coroutine coroutine;

	public GameServerState_Turn_End(GameServer gameServer)
		: base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), null);
	}

	public override void Run()
	{
		base.Run();
		this.coroutine.Run();
		if (this.coroutine.IsFinished)
		{
			Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_End));
			this.GameServer.SendMessageToClients(ref message, true);
			this.GameServer.PostStateChange(typeof(GameServerState_Turn_Ended), new object[0]);
		}
	}

	private IEnumerator RunAsync()
	{
		foreach (Empire empire in base.GameServer.Game.Empires)
		{
			yield return empire.DoPasses("GameServerState_Bailiff");
			empire.Refresh(false);
		}
		foreach (Empire empire in base.GameServer.Game.Empires)
		{
			yield return empire.DoPasses("GameServerState_Turn_End");
			empire.Refresh(false);
		}
		// Waits four frames and then until no orders are pending, so orders the passes produced
		// are processed before the state is left.
		yield return Coroutine.WaitForNumberOfFrames(4u);
		while (base.GameServer.HasPendingOrders)
		{
			yield return null;
		}
	}
}
