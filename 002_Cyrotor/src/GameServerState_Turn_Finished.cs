using Cyrotor;
using Cyrotor.Unity.Messaging;

/// <summary>
/// Every player has finished the turn: the clients are locked, and the turn ends once the orders
/// are all sent and every client has processed them.
/// </summary>
public class GameServerState_Turn_Finished : GameServerState
{
	public GameServerState_Turn_Finished(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Diagnostics.Log("GameServerState_Turn_Finished.");
		Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_FinishedAndLocked));
		this.GameServer.SendMessageToClients(ref message, true);
	}

	public override void Run()
	{
		base.Run();
		if (this.GameServer.HasPendingOrders)
		{
			return;
		}

		if (this.VerifyGameClientStateSynchronization<GameClientState_Turn_FinishedAndLocked>() && this.VerifyGameClientOrderProcessingSynchronization(false))
		{
			this.GameServer.PostStateChange(typeof(GameServerState_Turn_End), new object[0]);
		}
	}
}
