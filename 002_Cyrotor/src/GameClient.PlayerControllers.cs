using Cyrotor;

/// <summary>
/// The local player's controller: it plays the empire whose lobby slot ("Empire{0}") names the
/// session's user, and is the game's active controller.
/// </summary>
public partial class GameClient
{
	internal void BindPlayerController()
	{
		for (int index = 0; index < this.Game.Empires.Length; index++)
		{
			string players = this.Session.GetLobbyData<string>(string.Format("Empire{0}", index), null);
			if (string.IsNullOrEmpty(players) || !players.Contains(this.Session.SteamIDUser.ToString()))
			{
				continue;
			}

			global::Empire empire = this.Game.Empires[index];
			PlayerController playerController = new PlayerController(this);
			playerController.Empire = empire;
			playerController.PlayerID = "player#" + this.Session.SteamIDUser.AccountID;
			IPlayerControllerRepositoryService playerControllerRepositoryService = this.Game.Services.GetService<IPlayerControllerRepositoryService>();
			playerControllerRepositoryService.Register(playerController);
			playerControllerRepositoryService.SetActivePlayerController(playerController);
			empire.PlayerControllers.Client = playerController;
			return;
		}

		Diagnostics.LogWarning("No empire of the game is the local player's (steam id: {0}).", this.Session.SteamIDUser);
	}
}
