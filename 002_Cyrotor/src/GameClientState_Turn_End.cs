/*
 * Runs the client side of ending a turn. Begin sets a cursor key and starts a coroutine. The
 * coroutine notifies listeners, lets the leech, world positioning, season and weather managers
 * react, runs each empire's passes in order, and finally snapshots the client. Run advances the
 * coroutine once per call and posts the turn-ended state when it finishes. End removes the cursor
 * key and drops the event service.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class GameClientState_Turn_End : GameClientState
{
	/// <summary>
	/// Created in Begin and dereferenced unconditionally in Run, so Begin must come first.
	/// </summary>
	private Coroutine coroutine;

	[Ancillary]
	private IEventService EventService { get; set; }

	public GameClientState_Turn_End(GameClient gameClient)
		: base(gameClient)
	{
		base.CanProcessOrder = true;
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		EventService = Services.GetService<IEventService>();
		IMouseCursorService mouseCursorService = Services.GetService<IMouseCursorService>();
		if (mouseCursorService != null)
		{
			mouseCursorService.AddKey("Turn_End");
		}
		coroutine = Coroutine.StartCoroutine(RunAsync());
	}

	public override void End(bool abort)
	{
		IMouseCursorService mouseCursorService = Services.GetService<IMouseCursorService>();
		if (mouseCursorService != null)
		{
			mouseCursorService.RemoveKey("Turn_End");
		}
		base.End(abort);
		EventService = null;
	}

	public override void Run()
	{
		base.Run();
		coroutine.Run();
		if (coroutine.IsFinished)
		{
			GameClient.PostStateChange(typeof(GameClientState_Turn_Ended), new object[0]);
		}
	}

	private IEnumerator RunAsync()
	{
		if (null != EventService)
		{
			EventService.Notify(new EventEndTurn(GameClient.Game.Turn));
		}
		ILeechService leechService = GameClient.Game.GetService<ILeechService>();
		// Each manager hook runs only when the service is that concrete type; any other
		// implementation is skipped without notice.
		LeechManager leechManager = leechService as LeechManager;
		if (leechManager != null)
		{
			leechManager.OnEndTurn();
		}
		IWorldPositionningService worldPositionningService = GameClient.Game.GetService<IWorldPositionningService>();
		WorldPositionning worldPositionning = worldPositionningService as WorldPositionning;
		if (worldPositionning != null)
		{
			worldPositionning.OnClientEndTurn();
		}
		ISeasonService seasonService = GameClient.Game.GetService<ISeasonService>();
		SeasonManager seasonManager = seasonService as SeasonManager;
		if (seasonManager != null)
		{
			seasonManager.GameClient_Turn_End();
		}
		IWeatherService weatherService = GameClient.Game.GetService<IWeatherService>();
		WeatherManager weatherManager = weatherService as WeatherManager;
		if (weatherManager != null)
		{
			weatherManager.GameClient_Turn_End();
		}
		for (int i = 0; i < GameClient.Game.Empires.Length; i++)
		{
			// Yields what each empire's passes return, so the next empire starts only after the
			// coroutine is resumed by a later Run call.
			yield return GameClient.Game.Empires[i].DoPasses("GameClientState_Turn_End");
		}
		GameClient.TakeSnapshot();
	}
}
