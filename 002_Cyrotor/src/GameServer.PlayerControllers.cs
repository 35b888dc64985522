using Cyrotor;

/// <summary>
/// The server's player controllers: the one of the game itself ("server"), that posts the orders
/// of the turns, seasons and quests, and the one each empire's AI posts its orders through.
/// </summary>
public partial class GameServer
{
	/// <summary>
	/// Registers the "server" controller with the game and gives every empire it and an AI
	/// controller of its own.
	/// </summary>
	internal void BindPlayerControllers()
	{
		PlayerController serverPlayerController = new PlayerController(this);
		serverPlayerController.PlayerID = "server";
		this.Game.Services.GetService<IPlayerControllerRepositoryService>().Register(serverPlayerController);
		foreach (global::Empire empire in this.Game.Empires)
		{
			empire.PlayerControllers.Server = serverPlayerController;
			empire.PlayerControllers.AI = new PlayerController(this);
			empire.PlayerControllers.AI.Empire = empire;
			empire.PlayerControllers.AI.PlayerID = string.Format("ai#{0}", empire.Index);
		}
	}
}
