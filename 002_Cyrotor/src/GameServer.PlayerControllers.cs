using System;
using Cyrotor;
using Cyrotor.Interop.Steamworks;

/// <summary>
/// The server's player controllers: the one of the game itself ("server"), that posts the orders
/// of the turns, seasons and quests, and the one each empire's AI posts its orders through; and the
/// players of each major empire, as its lobby slot ("Empire{0}") names them.
/// </summary>
public partial class GameServer
{
	/// <summary>
	/// Registers the "server" controller with the game and gives every empire it and an AI
	/// controller of its own; registers every major empire's players: one AI player if its slot
	/// starts with "AI" (the empire is then controlled by the AI), else a human one for each Steam id
	/// of the slot.
	/// </summary>
	internal void BindPlayerControllers()
	{
		PlayerController serverPlayerController = new PlayerController(this);
		serverPlayerController.PlayerID = "server";
		this.Game.Services.GetService<IPlayerControllerRepositoryService>().Register(serverPlayerController);
		IPlayerRepositoryService playerRepositoryService = this.Game.Services.GetService<IPlayerRepositoryService>();
		foreach (global::Empire empire in this.Game.Empires)
		{
			empire.PlayerControllers.Server = serverPlayerController;
			empire.PlayerControllers.AI = new PlayerController(this);
			empire.PlayerControllers.AI.Empire = empire;
			empire.PlayerControllers.AI.PlayerID = string.Format("ai#{0}", empire.Index);
			MajorEmpire majorEmpire = empire as MajorEmpire;
			string players = (majorEmpire != null) ? this.Session.GetLobbyData<string>(string.Format("Empire{0}", empire.Index), null) : null;
			if (string.IsNullOrEmpty(players))
			{
				continue;
			}

			if (players.StartsWith("AI"))
			{
				majorEmpire.IsControlledByAI = true;
			}

			foreach (string steamID in players.StartsWith("AI") ? new string[] { null } : players.Split(Cyrotor.String.Separators, StringSplitOptions.RemoveEmptyEntries))
			{
				Player player = new Player(majorEmpire);
				player.Type = (steamID == null) ? PlayerType.AI : PlayerType.Human;
				player.Location = (steamID == null || steamID == this.SteamIDUser.ToString()) ? PlayerLocation.Local : PlayerLocation.Remote;
				player.SteamID = (steamID == null) ? null : new SteamID(ulong.Parse(steamID));
				player.LocalizedName = (steamID != null && SteamAPI.IsSteamRunning) ? SteamAPI.SteamFriends.GetFriendPersonaName(player.SteamID) : empire.LocalizedName;
				majorEmpire.AddPlayer(player);
				playerRepositoryService.Register(player);
			}
		}
	}
}
