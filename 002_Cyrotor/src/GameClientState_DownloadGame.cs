/// <summary>
/// Asks the server for the game data and waits until it arrives, then hands over to
/// GameClientState_LaunchGame. Begin subscribes to networking messages and sends the first request.
/// Run resends that request once a second until the message handler records the server's
/// acknowledgement, and it moves on as soon as the serialization service holds a
/// GameSaveDescriptor. End detaches the handler and removes the Loading cursor key that Begin
/// added.
/// </summary>
public class GameClientState_DownloadGame : GameClientState
{
	public GameClientState_DownloadGame(GameClient gameClient) : base(gameClient)
	{
	}

	/// <summary>
	/// Set only by the message handler; while it is false, Run keeps resending the request.
	/// </summary>
	public bool DownloadGameMessageAcknowledgedByServer { get; private set; }

	/// <summary>
	/// Session.Time of the most recent request, which Run uses to space out retries.
	/// </summary>
	public double TimeWhenLastMessageWasSentToServer { get; private set; }

	[Cyrotor.Unity.Framework.Service]
	private IGameSerializationService GameSerializationService { get; set; }

	[Cyrotor.Unity.Framework.Service]
	private Cyrotor.Unity.Steam.ISteamNetworkingService SteamNetworkingService { get; set; }

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		IMouseCursorService service = Cyrotor.Unity.Framework.Services.GetService<IMouseCursorService>();
		if (service != null)
		{
			service.AddKey("Loading");
		}

		Cyrotor.Diagnostics.Log("GameClientState_DownloadGame.");

		this.GameSerializationService = Cyrotor.Unity.Framework.Services.GetService<IGameSerializationService>();
		Cyrotor.Diagnostics.Assert(this.GameSerializationService != null);

		this.SteamNetworkingService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Steam.ISteamNetworkingService>();
		Cyrotor.Diagnostics.Assert(this.SteamNetworkingService != null);

		// Subscribed before the first request is sent; End removes this subscription.
		this.SteamNetworkingService.MessageReceived += this.SteamNetworkingService_MessageReceived;

		this.DownloadGameMessageAcknowledgedByServer = false;
		this.SendDownloadGameMessageToServer();

		// Only the progress text differs: a game already in progress waits on the other players'
		// end of turn, while a new game waits for the game data.
		if (this.GameClient.Session.GetLobbyData<bool>("_GameInProgress", false))
		{
			Cyrotor.Diagnostics.Progress.SetProgress(0.4f, "%GameClientStateWaitingForPlayersEndTurn", "NETWORKING");
		}
		else
		{
			Cyrotor.Diagnostics.Progress.SetProgress(0.4f, "%GameClientStateWaitingForGameData", "NETWORKING");
		}
	}

	public override void End(bool abort)
	{
		this.GameSerializationService = null;

		if (this.SteamNetworkingService != null)
		{
			this.SteamNetworkingService.MessageReceived -= this.SteamNetworkingService_MessageReceived;
			this.SteamNetworkingService = null;
		}

		IMouseCursorService service = Cyrotor.Unity.Framework.Services.GetService<IMouseCursorService>();
		if (service != null)
		{
			service.RemoveKey("Loading");
		}

		base.End(abort);
	}

	public override void Run()
	{
		base.Run();

		if (this.DownloadGameMessageAcknowledgedByServer == false)
		{
			// Example: a request sent at 10.0 is not repeated at 10.6, but it is repeated at 11.0,
			// when the gap reaches 1.0.
			var timeSinceLastMessageWasSentToServer = Session.Time - this.TimeWhenLastMessageWasSentToServer;
			if (timeSinceLastMessageWasSentToServer >= 1.0)
			{
				this.SendDownloadGameMessageToServer();
			}
		}

		// The arrival of the save descriptor ends this state, not the acknowledgement, which only
		// stops the retries.
		if (this.GameSerializationService != null && this.GameSerializationService.GameSaveDescriptor != null)
		{
			this.GameClient.PostStateChange(typeof(GameClientState_LaunchGame));
		}
	}

	void SendDownloadGameMessageToServer()
	{
		Cyrotor.Unity.Messaging.Message message = new GameClientDownloadGameMessage();
		this.GameClient.SendMessageToServer(ref message);
		// Stamped after sending, so the one-second retry interval counts from this request.
		this.TimeWhenLastMessageWasSentToServer = Session.Time;
	}

	void SteamNetworkingService_MessageReceived(object sender, Cyrotor.Unity.Steam.SteamNetworkingMessageReceivedEventArgs e)
	{
		// Every other message ID is ignored here.
		switch (e.Message.ID)
		{
			case (short)GameServerClientProtocol.ServerNetworkingInfosCreationThenDownloadGame:
				{
					Cyrotor.Diagnostics.Log("Download game message has been acknowledged by server.");
					this.DownloadGameMessageAcknowledgedByServer = true;
					break;
				}
		}
	}
}
