/*
 * Main play state of a turn, with order sending and processing enabled. Begin starts the server
 * ping, restores the master volume if the launching session state flagged it, and starts new-game
 * music on turn zero. End stops the ping.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class GameClientState_Turn_Main : GameClientState
{
	private IPingService pingService;

	public GameClientState_Turn_Main(GameClient gameClient)
		: base(gameClient)
	{
		base.CanSendOrder = true;
		base.CanProcessOrder = true;
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Diagnostics.Log("GameClientState_Turn_Main.");
		pingService = GameClient.Game.GetService<IPingService>();
		Diagnostics.Assert(pingService != null);
		pingService.StartPingServer(GameClient, 1f);
		if (SessionState_OpenedAndLaunching.MasterVolumeRestorationNeeded)
		{
			// The flag is cleared before restoring, so the volume is restored only once even if
			// this state is entered again.
			SessionState_OpenedAndLaunching.MasterVolumeRestorationNeeded = false;
			IAudioService audioService = Services.GetService<IAudioService>();
			audioService.SetCategoryVolume("master", SessionState_OpenedAndLaunching.MasterVolumeBeforeManualMute, 0.5f);
		}
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null);
		Game game = gameService.Game as Game;
		// Music starts only on turn 0; entering the state on later turns leaves the music
		// unchanged.
		if (game != null && game.Turn == 0)
		{
			IAudioLayeredMusicService layeredMusicService = Services.GetService<IAudioLayeredMusicService>();
			if (layeredMusicService != null)
			{
				layeredMusicService.StartNewGameMusic();
			}
		}
	}

	public override void End(bool abort)
	{
		base.End(abort);
		if (pingService != null)
		{
			pingService.StopPingServer();
			pingService = null;
		}
	}
}
