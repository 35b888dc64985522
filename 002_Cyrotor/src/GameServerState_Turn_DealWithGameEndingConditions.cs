/*
 * When a turn raises game-ending conditions, the server saves the game to the save directory,
 * sends the saved bytes to every client, and tells clients to enter their ending-conditions state.
 * It then waits for the clients to report done, discards the victory conditions raised this turn
 * and moves on to GameServerState_Turn_AI. Begin does the save in one blocking step and starts the
 * coroutine that Run then drives, so Begin must come before Run.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Simulation;
using System.Collections;
using System.IO;

public class GameServerState_Turn_DealWithGameEndingConditions : GameServerState
{
	private Coroutine coroutine;

	public GameServerState_Turn_DealWithGameEndingConditions(GameServer gameServer)
		: base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		if (Cyrotor.Unity.Framework.Application.Version.Accessibility <= Accessibility.Internal)
		{
			Diagnostics.Log("GameServerState_Turn_DealWithGameEndingConditions.");
		}
		IGameSerializationService service = Cyrotor.Unity.Framework.Services.GetService<IGameSerializationService>();
		if (service != null)
		{
			string gameSaveDirectory = Application.GameSaveDirectory;
			string extension = ".sav";
			string title = "%VictorySaveFileName";
			ILocalizationService localizationService = Cyrotor.Unity.Framework.Services.GetService<ILocalizationService>();
			// The "%" prefix marks a localization key. With no localization service, the raw key
			// stays as the title and still gets its $Turn token replaced below.
			if (localizationService != null && title.StartsWith("%"))
			{
				title = localizationService.Localize(title, "Game Finished - Turn $Turn");
			}
			title = title.Replace("$Turn", base.GameServer.Game.Turn.ToString());
			string path = System.IO.Path.Combine(gameSaveDirectory, title) + extension;
			Coroutine saveCoroutine = Coroutine.StartCoroutine(service.SaveGameAsync(title, path, GameSaveOptions.None), null);
			// Blocks until the save coroutine finishes, so the file is complete before it is
			// checked and read back.
			saveCoroutine.RunUntilIsFinished();
			if (saveCoroutine.LastException != null)
			{
				Diagnostics.LogWarning("Exception caught while saving the game for victory conditions: " + saveCoroutine.LastException.ToString());
			}
			else if (System.IO.File.Exists(path))
			{
				// Sent only when no exception occurred and the file exists. The title is the
				// unlocalized key rather than the local file name.
				GameServerDownloadGameResponseMessage downloadMessage = new GameServerDownloadGameResponseMessage();
				downloadMessage.RequestedSaveType = SaveType.Victory;
				downloadMessage.Title = "%VictorySaveFileName";
				downloadMessage.Binary = System.IO.File.ReadAllBytes(path);
				Message message = downloadMessage;
				base.GameServer.SendMessageToClients(ref message, true);
				System.Threading.Thread.Sleep(0);
			}
		}
		// Sent even when the save failed or no serialization service exists, so clients still move
		// on.
		Message stateChangeMessage = new GameServerPostStateChangeMessage(typeof(GameClientState_DealWithGameEndingConditions));
		base.GameServer.SendMessageToClients(ref stateChangeMessage, true);
		coroutine = Coroutine.StartCoroutine(RunAsync(), null);
	}

	public override void End(bool abort)
	{
		coroutine = null;
		base.End(abort);
	}

	public override void Run()
	{
		base.Run();
		coroutine.Run();
		if (coroutine.IsFinished)
		{
			base.GameServer.PostStateChange(typeof(GameServerState_Turn_AI), new object[0]);
		}
	}

	private IEnumerator RunAsync()
	{
		// Polls once per Run until the clients are synchronized on
		// GameClientState_DealtWithGameEndingConditions.
		while (!VerifyGameClientStateSynchronization<GameClientState_DealtWithGameEndingConditions>())
		{
			yield return null;
		}
		IVictoryManagementService victoryManagementService = base.GameServer.Game.Services.GetService<IVictoryManagementService>();
		Diagnostics.Assert(victoryManagementService != null);
		// Runs only after the clients have acknowledged the conditions.
		victoryManagementService.DiscardAllVictoryConditionsRaisedThisTurn();
		yield break;
	}
}
