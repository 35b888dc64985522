using Cyrotor;
using Cyrotor.Unity.Framework;

public class GameClientState_Turn_Ended : GameClientState
{
	[Ancillary]
	private IEncounterRepositoryService EncounterRepositoryService { get; set; }

	public GameClientState_Turn_Ended(GameClient gameClient)
		: base(gameClient)
	{
		base.CanProcessOrder = true;
	}

	~GameClientState_Turn_Ended()
	{
		EncounterRepositoryService = null;
	}

	public override void Begin(params object[] parameters)
	{
		// The turn is incremented before base.Begin runs.
		GameClient.Game.Turn++;
		base.Begin(parameters);
		EncounterRepositoryService = GameClient.Game.GetService<IEncounterRepositoryService>();
		if (EncounterRepositoryService != null)
		{
			// Each encounter is disposed and reported by GUID before the repository is cleared; it
			// leaves the game's entities (and the world view its world entity).
			IGameEntityRepositoryService gameEntityRepositoryService = GameClient.Game.GetService<IGameEntityRepositoryService>();
			foreach (Encounter encounter in EncounterRepositoryService)
			{
				encounter.Dispose();
				EncounterRepositoryService.OnEncounterDisposed(encounter.GUID);
				gameEntityRepositoryService.Unregister(encounter);
			}
			EncounterRepositoryService.Clear();
		}
	}
}
