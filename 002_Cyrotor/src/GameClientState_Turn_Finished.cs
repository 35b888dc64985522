/*
 * Client state in which orders can be both sent and processed. Begin starts pinging the server and
 * plays the end-turn interface sound if an audio service exists. End stops the ping and clears the
 * reference.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;

public class GameClientState_Turn_Finished : GameClientState
{
	private IPingService pingService;

	public GameClientState_Turn_Finished(GameClient gameClient)
		: base(gameClient)
	{
		base.CanSendOrder = true;
		base.CanProcessOrder = true;
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		pingService = GameClient.Game.GetService<IPingService>();
		Diagnostics.Assert(pingService != null);
		pingService.StartPingServer(GameClient, 1f);
		IAudioEventService service = Services.GetService<IAudioEventService>();
		if (service != null)
		{
			service.Play2DEvent("Gui/Interface/EndTurn");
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
