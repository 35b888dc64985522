using System;
using Cyrotor;

/// <summary>
/// Checks the victory conditions of the turn (when its first parameter is true, or with none):
/// a condition met leads the clients to the end of the game, else the turn goes on with the AI.
/// </summary>
public class GameServerState_Turn_CheckForGameEndingConditions : GameServerState
{
	private bool victoryConditionRaised;

	public GameServerState_Turn_CheckForGameEndingConditions(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		bool check = parameters == null || parameters.Length == 0 || !(parameters[0] is bool) || (bool)parameters[0];
		this.victoryConditionRaised = false;
		IVictoryManagementService victoryManagementService = this.GameServer.Game.Services.GetService<IVictoryManagementService>();
		if (check && victoryManagementService != null)
		{
			victoryManagementService.VictoryConditionRaised += this.VictoryManagementService_VictoryConditionRaised;
			try
			{
				victoryManagementService.CheckForVictoryConditions(this.GameServer.Game.Turn);
				victoryManagementService.CheckForAlerts(this.GameServer.Game.Turn);
			}
			finally
			{
				victoryManagementService.VictoryConditionRaised -= this.VictoryManagementService_VictoryConditionRaised;
			}
		}

		if (this.victoryConditionRaised)
		{
			this.GameServer.PostStateChange(typeof(GameServerState_Turn_DealWithGameEndingConditions), new object[0]);
		}
		else
		{
			// Until a victory is recorded (the clients' state tells it as it begins), the clients check
			// the end of the game too; a client still loading shows its screens first.
			if (string.IsNullOrEmpty(this.GameServer.Session.GetLobbyData<string>(VictoryCondition.ReadOnlyVictory, null)))
			{
				Cyrotor.Unity.Messaging.Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_DealWithGameEndingConditions));
				this.GameServer.SendMessageToClients(ref message, true);
			}

			this.GameServer.PostStateChange(typeof(GameServerState_Turn_AI), new object[0]);
		}
	}

	private void VictoryManagementService_VictoryConditionRaised(object sender, VictoryConditionRaisedEventArgs e)
	{
		this.victoryConditionRaised = true;
	}
}
