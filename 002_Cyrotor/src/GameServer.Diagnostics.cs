using System.Linq;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;

/// <summary>
/// The server's check of the diagnostics the clients send at the end of each turn: a client whose
/// turn, dumping method or checksum differs from the server's game no longer plays the same game.
/// The game's synchronization is its human players' worst state, told through the synchronization
/// service when it changes.
/// </summary>
public partial class GameServer
{
	private SynchronizationState synchronizationState = SynchronizationState.Unset;

	private void CheckGameDiagnosticsInfo(GameClientDiagnosticsInfoMessage message, SteamID steamIDRemote)
	{
		IPlayerRepositoryService playerRepositoryService = (this.Game != null) ? this.Game.GetService<IPlayerRepositoryService>() : null;
		Player player = (playerRepositoryService != null) ? playerRepositoryService.GetPlayerBySteamID(steamIDRemote) : null;
		if (player == null)
		{
			Diagnostics.LogWarning("[Dump] The diagnostics of {0} match no player.", steamIDRemote);
			return;
		}

		player.GameDiagnosticsInfo = new GameDiagnosticsInfo(message.Turn, message.Checksum, message.DumpingMethod);
		IGameDiagnosticsService gameDiagnosticsService = Services.GetService<IGameDiagnosticsService>();
		if (message.Turn != (short)this.Game.Turn)
		{
			player.SynchronizationState = SynchronizationState.TurnMismatch;
		}
		else if (message.DumpingMethod != GameManager.DumpingMethod)
		{
			player.SynchronizationState = SynchronizationState.MethodMismatch;
		}
		else
		{
			string serverDiagnostics = (message.DumpingMethod == Cyrotor.Unity.Game.DumpingMethod.Checksum) ? gameDiagnosticsService.ComputeChecksum() : gameDiagnosticsService.Dump("TurnEnded");
			player.SynchronizationState = (serverDiagnostics == message.Checksum) ? SynchronizationState.Synchronized : SynchronizationState.ChecksumMismatch;
		}

		Diagnostics.Log("[Dump] Turn {0}: {1} is {2}.", message.Turn, player.LocalizedName, player.SynchronizationState);
		SynchronizationState state = playerRepositoryService.Where(item => item.Type == PlayerType.Human).Max(item => item.SynchronizationState);
		if (state != this.synchronizationState)
		{
			this.synchronizationState = state;
			Services.GetService<ISynchronizationService>().NotifySynchronizationStateChanged(this, new SynchronizationStateChangedArgs(state, 0));
		}
	}
}
