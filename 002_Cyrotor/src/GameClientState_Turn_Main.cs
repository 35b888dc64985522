using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The player's active turn: orders can be sent and processed.
/// </summary>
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
		// The saved master volume is restored once; clearing the flag makes later Main states skip
		// it.
		if (SessionState_OpenedAndLaunching.MasterVolumeRestorationNeeded)
		{
			SessionState_OpenedAndLaunching.MasterVolumeRestorationNeeded = false;
			IAudioService service = Services.GetService<IAudioService>();
			service.SetCategoryVolume("master", SessionState_OpenedAndLaunching.MasterVolumeBeforeManualMute, 0.5f);
		}
		IGameService service2 = Services.GetService<IGameService>();
		Diagnostics.Assert(service2 != null);
		Game game = service2.Game as Game;
		// New-game music starts only on turn 0, and only when the game service holds a Game.
		if (game != null && game.Turn == 0)
		{
			IAudioLayeredMusicService service3 = Services.GetService<IAudioLayeredMusicService>();
			if (service3 != null)
			{
				service3.StartNewGameMusic();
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
