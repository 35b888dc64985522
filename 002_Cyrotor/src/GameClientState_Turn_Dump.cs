/*
 * Gathers per-turn diagnostics in sessions that are not single-player, then moves straight on to
 * the dump-finished state. Begin computes either a checksum or a full dump, depending on the game
 * manager's dumping method, and sends it to the server tagged with the current turn. Single-player
 * sessions skip the diagnostics but still make the transition.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;

public class GameClientState_Turn_Dump : GameClientState
{
	public GameClientState_Turn_Dump(GameClient gameClient)
		: base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Dump();
		GameClient.PostStateChange(typeof(GameClientState_Turn_Dump_Finished), new object[0]);
	}

	private void Dump()
	{
		if (GameClient.Session.SessionMode != SessionMode.Single)
		{
			IGameDiagnosticsService service = Services.GetService<IGameDiagnosticsService>();
			Diagnostics.Assert(service != null);
			string text = string.Empty;
			switch (GameManager.DumpingMethod)
			{
			case DumpingMethod.None:
				text = null;
				break;
			case DumpingMethod.Checksum:
				text = service.ComputeChecksum();
				break;
			case DumpingMethod.DumpFile:
				text = service.Dump("TurnEnded");
				break;
			default:
				throw new InvalidOperationException();
			}
			// The None method yields null and a service may return an empty string; in both cases
			// no message is sent.
			if (!string.IsNullOrEmpty(text))
			{
				Message message = new GameClientDiagnosticsInfoMessage(GameClient.Game.Turn, GameManager.DumpingMethod, text);
				GameClient.SendMessageToServer(ref message);
			}
		}
	}
}
