/*
 * Wraps up a finished turn. It waits for clients to reach GameClientState_Turn_Ended and for order
 * processing to line up, runs each empire's "GameServerState_Turn_Ended" passes and tells world
 * positioning that the turn ended. After pending orders drain, it asks clients to dump and waits
 * for them to report finished. Run then posts GameServerState_Turn_Begin to start the next turn.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using System.Collections;

public class GameServerState_Turn_Ended : GameServerState
{
	private Coroutine coroutine;

	public GameServerState_Turn_Ended(GameServer gameServer)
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
			base.GameServer.PostStateChange(typeof(GameServerState_Turn_Begin), new object[0]);
		}
	}

	private IEnumerator RunAsync()
	{
		while (!this.VerifyGameClientStateSynchronization<GameClientState_Turn_Ended>())
		{
			yield return null;
		}
		while (!VerifyGameClientOrderProcessingSynchronization(false))
		{
			yield return null;
		}
		int index = 0;
		while (index < base.GameServer.Game.Empires.Length)
		{
			Empire empire = base.GameServer.Game.Empires[index];
			yield return empire.DoPasses("GameServerState_Turn_Ended");
			index++;
		}
		IWorldPositionningService service = base.GameServer.Game.GetService<IWorldPositionningService>();
		// Only the concrete WorldPositionning type exposes OnServerTurnEnded, so other
		// implementations of the service are skipped.
		WorldPositionning worldPositionning = service as WorldPositionning;
		if (worldPositionning != null)
		{
			worldPositionning.OnServerTurnEnded();
		}
		yield return Coroutine.WaitForNumberOfFrames(4u);
		while (base.GameServer.HasPendingOrders)
		{
			yield return null;
		}
		// Order sync is checked a second time because the passes and the positioning update above
		// can issue new orders.
		while (!VerifyGameClientOrderProcessingSynchronization(false))
		{
			yield return null;
		}
		Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_Dump));
		base.GameServer.SendMessageToClients(ref message, true);
		while (!this.VerifyGameClientStateSynchronization<GameClientState_Turn_Dump_Finished>())
		{
			yield return null;
		}
		yield break;
	}
}
