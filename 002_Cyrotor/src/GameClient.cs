/*
 * Runs the client side of a session over two paths. Server messages arrive through ProcessMessage,
 * which updates the connection state, posts the client states the server names, queues orders and
 * raises the tickets of this client's own orders. ProcessOrders then drains that queue one order
 * at a time, only while the current state allows it. It runs each processor as a coroutine that
 * may span several frames, and afterwards sends the server a running serial and raises the order's
 * ticket. The serial is shared with the ClearOrderHistory message, which resets it. Each processor
 * looks up a game service and does nothing when that service is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using Coroutine = Cyrotor.Coroutine;

/// <summary>
/// A player's side of a game: it runs the client states, connects and authenticates to the
/// server, follows the state changes the server posts, and processes the orders the server sends,
/// one after the other and only while its state allows it, acknowledging each one. A session
/// played on one computer talks to its server through local message boxes; the others through
/// Steam's.
/// </summary>
[OrderProcessor(typeof(OrderActivateWeatherControl), "ActivateWeatherControl")]
[OrderProcessor(typeof(OrderChangeDiplomaticContractState), "ChangeDiplomaticContractState")]
[OrderProcessor(typeof(OrderChangeDiplomaticContractTermsCollection), "ChangeDiplomaticContractTermsCollection")]
[OrderProcessor(typeof(OrderCreateDiplomaticContract), "CreateDiplomaticContract")]
[OrderProcessor(typeof(OrderGenerateNewWeather), "GenerateNewWeather")]
[OrderProcessor(typeof(OrderRazePointOfInterest), "RazePointOfInterest")]
public partial class GameClient : GameInterface, IGameClient
{
	/// <summary>
	/// Orders posted by the server wait here in the order they arrived; null orders are never
	/// queued, and Dispose empties the queue.
	/// </summary>
	private readonly Queue<Cyrotor.Unity.Game.Orders.Order> pendingOrders = new Queue<Cyrotor.Unity.Game.Orders.Order>();

	/// <summary>
	/// Stays set across frames while its coroutine is unfinished, so the next ProcessOrders call
	/// resumes it instead of taking another order from the queue.
	/// </summary>
	private Cyrotor.Unity.Game.Orders.Order processingOrder;

	/// <summary>
	/// Null when the order has no processor, or its processor gave no enumerator; the order is then
	/// acknowledged at once.
	/// </summary>
	private Coroutine processingCoroutine;

	/// <summary>
	/// Counts the orders acknowledged since the last ClearOrderHistory. It is incremented before
	/// being sent, so the first acknowledgement after a reset to 0 carries 1.
	/// </summary>
	private ulong lastProcessedOrderSerial;

	public GameClient(Session session) : base(session)
	{
		// The session mode decides the transport: Steam's message box when Steam is needed, a
		// local one otherwise.
		if (Cyrotor.Unity.Session.Session.IsSteamNeeded(session.SessionMode))
		{
			this.MessageBox = new SteamMessageBox(this.SteamIDUser, false);
		}
		else
		{
			this.MessageBox = new LocalMessageBox(this.SteamIDUser);
		}

		// The states are registered on the state machine first, and only then is the first one
		// posted: the wait for the server.
		this.GameClientConnectionState = GameClientConnectionState.DisconnectedFromServer;
		GameServer.RegisterStates<GameClientState>(this.FiniteStateMachine, this);
		this.PostStateChange(typeof(GameClientState_WaitingForServer), new object[0]);
	}

	/// <summary>
	/// Raised for each chat line the server sends.
	/// </summary>
	public event EventHandler<ChatMessageDescriptor> OnChatMessageReceived;

	public GameClientConnectionState GameClientConnectionState { get; private set; }

	/// <summary>
	/// Set when the server lets the client in while the game runs: it enters the game at the next
	/// transition.
	/// </summary>
	public bool PendingConnection { get; set; }

	/// <summary>
	/// Sends the authentication ticket; without Steam the ticket is empty, which only the host's
	/// own server accepts.
	/// </summary>
	public void Authentify()
	{
		// The AuthTicketResponse handler in ProcessMessage later replaces this state with
		// authenticated or failed.
		this.GameClientConnectionState = GameClientConnectionState.AuthenticatingToServer;
		Message message = new GameClientAuthTicketMessage(new byte[0], 0u);
		this.SendMessageToServer(ref message);
	}

	/// <summary>
	/// Asks the server for a connection; its response sets the client connected.
	/// </summary>
	public void Connect()
	{
		// The state stays ConnectingToServer until InitiateConnectionResponse sets
		// ConnectedToServer and records PendingConnection.
		this.GameClientConnectionState = GameClientConnectionState.ConnectingToServer;
		Message message = new GameClientInitiateConnectionMessage();
		this.SendMessageToServer(ref message);
	}

	public void Disconnect(GameDisconnectionReason reason = GameDisconnectionReason.Default, int errorCode = 0)
	{
		// The state is read before being overwritten, so the posted disconnected state receives it
		// together with the reason and the error code.
		GameClientConnectionState previousState = this.GameClientConnectionState;
		// The leave message is sent only from a connected state, so a second call to Disconnect
		// sends nothing.
		if (previousState != GameClientConnectionState.DisconnectedFromServer)
		{
			Message message = new GameClientLeaveMessage();
			this.SendMessageToServer(ref message);
		}

		this.GameClientConnectionState = GameClientConnectionState.DisconnectedFromServer;
		// The connection state is reset either way; the state change is posted only when a state
		// machine exists.
		if (this.FiniteStateMachine != null)
		{
			this.PostStateChange(typeof(GameClientState_DisconnectedFromServer), new object[]
			{
				previousState,
				reason,
				errorCode
			});
		}
	}

	/// <summary>
	/// The server exists: the client starts connecting to it.
	/// </summary>
	public void OnSteamGameServerReady()
	{
		this.PostStateChange(typeof(GameClientState_ConnectingToServer), new object[0]);
	}

	public override void SendMessageToServer(ref Message message)
	{
		SteamID steamIDServer = this.Session.SteamIDServer;
		// Without a valid server ID the message is dropped with a warning; it is neither queued
		// nor retried.
		if (steamIDServer == null || !steamIDServer.IsValid)
		{
			Diagnostics.LogWarning("[Net] No server to send {0} to.", message);
			return;
		}

		this.SendMessage(ref message, steamIDServer);
	}

	protected override void Dispose(bool disposing)
	{
		this.pendingOrders.Clear();
		this.processingOrder = null;
		this.processingCoroutine = null;
		base.Dispose(disposing);
	}

	protected override void ProcessMessage(ref IMessage message, ref SteamID steamIDRemote)
	{
		Message gameMessage = message as Message;
		if (gameMessage == null)
		{
			return;
		}

		// Each case casts the message to the type matching its ID.
		switch ((GameServerMessageID)gameMessage.ID)
		{
		case GameServerMessageID.InitiateConnectionResponse:
			this.PendingConnection = ((GameServerInitiateConnectionResponseMessage)gameMessage).PendingConnection;
			this.GameClientConnectionState = GameClientConnectionState.ConnectedToServer;
			break;

		case GameServerMessageID.AuthTicketResponse:
			this.GameClientConnectionState = (((GameServerAuthTicketResponseMessage)gameMessage).Response == EAuthSessionResponse.k_EAuthSessionResponseOK) ? GameClientConnectionState.AuthenticatedToServer : GameClientConnectionState.AuthenticationHasFailed;
			break;

		case GameServerMessageID.PostStateChange:
		{
			string assemblyQualifiedName = ((GameServerPostStateChangeMessage)gameMessage).AssemblyQualifiedName;
			// A null or empty name, an unresolved type, or a type not deriving from
			// GameClientState is logged and ignored, so the server can only move the client
			// between client states.
			Type type = string.IsNullOrEmpty(assemblyQualifiedName) ? null : Type.GetType(assemblyQualifiedName);
			if (type == null || !typeof(GameClientState).IsAssignableFrom(type))
			{
				Diagnostics.LogError("[Net] The server posted an unknown client state '{0}'.", assemblyQualifiedName);
				break;
			}

			this.PostStateChange(type, new object[0]);
			break;
		}

		case GameServerMessageID.PostOrder:
		{
			Cyrotor.Unity.Game.Orders.Order order = ((GameServerPostOrderMessage)gameMessage).Order;
			if (order != null)
			{
				// The order only waits here; ProcessOrders runs it once the current state
				// processes orders.
				this.pendingOrders.Enqueue(order);
			}

			break;
		}

		case GameServerMessageID.PostOrderResponse:
		{
			GameServerPostOrderResponseMessage response = (GameServerPostOrderResponseMessage)gameMessage;
			if (response.Order != null)
			{
				// This is the answer to an order posted from this client: its ticket is raised
				// with the server's response.
				this.OnTicketRaised(response.Order.TicketNumber, response.Response, response.Order);
			}

			break;
		}

		case GameServerMessageID.Chat:
			// The event is raised only when it has subscribers.
			if (this.OnChatMessageReceived != null)
			{
				this.OnChatMessageReceived(this, ((GameServerChatMessage)gameMessage).Message);
			}

			break;

		case GameServerMessageID.DownloadGameResponse:
			this.ReceiveGame((GameServerDownloadGameResponseMessage)gameMessage);
			break;

		case GameServerMessageID.Ping:
		{
			IPingServiceManager pingServiceManager = (this.Game != null) ? this.Game.GetService<IPingServiceManager>() : null;
			if (pingServiceManager != null)
			{
				pingServiceManager.ProcessPingResponse((GameServerPingMessage)gameMessage);
			}

			break;
		}

		case GameServerMessageID.ClearOrderHistory:
			// With the serial at 0, the next acknowledgement sent is 1.
			this.lastProcessedOrderSerial = 0UL;
			break;

		case GameServerMessageID.LeaveGame:
			// The host leaving goes through Disconnect with HostLeft, which still sends the leave
			// message when the client was connected.
			this.Disconnect(GameDisconnectionReason.HostLeft, 0);
			break;

		case GameServerMessageID.PlayerUpdate:
		case GameServerMessageID.EndTurnTimer:
		case GameServerMessageID.DownloadDumpRequest:
			Diagnostics.Log("[Net] Received {0}.", gameMessage);
			break;

		default:
			Diagnostics.LogWarning("[Net] The client received an unknown message ({0}).", gameMessage.ID);
			break;
		}
	}

	/// <summary>
	/// Runs the processor of the current order (over as many frames as it takes), then
	/// acknowledges it and raises its ticket, and starts the next one; nothing runs while the
	/// current state does not process orders.
	/// </summary>
	protected override void ProcessOrders()
	{
		GameClientState gameClientState = this.CurrentState as GameClientState;
		// Orders keep waiting, a half-run one included, until a state that processes orders is
		// current.
		if (gameClientState == null || !gameClientState.CanProcessOrder)
		{
			return;
		}

		// One call handles as many orders as finish within it. It returns when the queue is empty
		// or a processor yields. For example, three queued orders whose processors end at once are
		// acknowledged in this single call, with serials n+1, n+2 and n+3.
		while (true)
		{
			if (this.processingOrder == null)
			{
				if (this.pendingOrders.Count == 0)
				{
					return;
				}

				this.processingOrder = this.pendingOrders.Dequeue();
				OrderProcessorInfo orderProcessorInfo = GameServer.FindOrderProcessorInfo(this, this.Game, this.processingOrder);
				// An order without a processor is still acknowledged and its ticket raised as
				// processed.
				if (orderProcessorInfo == null)
				{
					Diagnostics.LogWarning("[Net] No processor for {0}.", this.processingOrder);
				}

				System.Collections.IEnumerator processor = (orderProcessorInfo != null) ? orderProcessorInfo.Process(this.processingOrder) : null;
				this.processingCoroutine = (processor != null) ? Coroutine.StartCoroutine(processor, null) : null;
			}

			if (this.processingCoroutine != null && !this.processingCoroutine.IsFinished)
			{
				// The coroutine advances by one step per call; when it is still unfinished, the
				// order stays current for the next frame.
				this.processingCoroutine.Run();
				if (!this.processingCoroutine.IsFinished)
				{
					return;
				}
			}

			// Both fields are cleared before acknowledging, so the loop's next pass takes a new
			// order from the queue.
			Cyrotor.Unity.Game.Orders.Order order = this.processingOrder;
			this.processingOrder = null;
			this.processingCoroutine = null;
			this.lastProcessedOrderSerial++;
			Message message = new GameClientPostOrderResponseMessage(this.lastProcessedOrderSerial);
			this.SendMessageToServer(ref message);
			this.OnTicketRaised(order.TicketNumber, PostOrderResponse.Processed, order);
		}
	}

	/// <summary>
	/// The empire takes the weather control: the weather is drawn anew with its preset.
	/// </summary>
	private System.Collections.IEnumerator ActivateWeatherControlProcessor(OrderActivateWeatherControl order)
	{
		IWeatherService weatherService = (this.Game != null) ? this.Game.GetService<IWeatherService>() : null;
		if (weatherService != null)
		{
			weatherService.UpdateWeatherControlValues(order.EmpireIndex, order.PresetName);
		}

		yield break;
	}

	/// <summary>
	/// The contract moves to its new state (a signed one applies its terms).
	/// </summary>
	private System.Collections.IEnumerator ChangeDiplomaticContractStateProcessor(OrderChangeDiplomaticContractState order)
	{
		IDiplomaticContractRepositoryService repository = (this.Game != null) ? this.Game.GetService<IDiplomaticContractRepositoryService>() : null;
		// The repository must also implement IDiplomacyControl; otherwise the order changes
		// nothing.
		IDiplomacyControl diplomacyControl = repository as IDiplomacyControl;
		DiplomaticContract diplomaticContract;
		if (diplomacyControl != null && repository.TryGetValue(order.ContractGUID, out diplomaticContract))
		{
			diplomacyControl.SetDiplomaticContractState(diplomaticContract, order.DiplomaticContractNewState);
		}

		yield break;
	}

	private System.Collections.IEnumerator ChangeDiplomaticContractTermsCollectionProcessor(OrderChangeDiplomaticContractTermsCollection order)
	{
		IDiplomaticContractRepositoryService repository = (this.Game != null) ? this.Game.GetService<IDiplomaticContractRepositoryService>() : null;
		DiplomaticContract diplomaticContract;
		if (repository == null || !repository.TryGetValue(order.ContractGUID, out diplomaticContract))
		{
			yield break;
		}

		// The term changes are applied one by one, in the order the server listed them.
		for (int index = 0; index < order.DiplomaticTermChanges.Length; index++)
		{
			diplomaticContract.ApplyDiplomaticTermChange(order.DiplomaticTermChanges[index]);
		}
	}

	/// <summary>
	/// Registers the contract under the GUID the server gave it, unless it is there already.
	/// </summary>
	private System.Collections.IEnumerator CreateDiplomaticContractProcessor(OrderCreateDiplomaticContract order)
	{
		IDiplomaticContractRepositoryControl diplomaticContractRepositoryControl = (this.Game != null) ? this.Game.GetService<IDiplomaticContractRepositoryService>() as IDiplomaticContractRepositoryControl : null;
		// A zero GUID or a GUID already registered is skipped, so a repeated order does not
		// register the contract twice.
		if (diplomaticContractRepositoryControl == null || order.ContractGUID == GameEntityGUID.Zero || ((IDiplomaticContractRepositoryService)diplomaticContractRepositoryControl).Contains(order.ContractGUID))
		{
			yield break;
		}

		// The initiating and receiving empires are taken by their indices in the game's empire
		// array.
		diplomaticContractRepositoryControl.Register(new DiplomaticContract(order.ContractGUID, this.Game.Empires[order.EmpireWhichInitiatedIndex], this.Game.Empires[order.EmpireWhichReceivesIndex]));
	}

	private System.Collections.IEnumerator GenerateNewWeatherProcessor(OrderGenerateNewWeather order)
	{
		IWeatherService weatherService = (this.Game != null) ? this.Game.GetService<IWeatherService>() : null;
		if (weatherService != null)
		{
			weatherService.GenerateWeatherMap(order.Seed, order.PresetName);
		}

		yield break;
	}

	private System.Collections.IEnumerator RazePointOfInterestProcessor(OrderRazePointOfInterest order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = (this.Game != null) ? this.Game.GetService<IGameEntityRepositoryService>() : null;
		PointOfInterest pointOfInterest;
		// The lookup is typed, so only a point of interest with that GUID is destroyed; any other
		// entity, or none, leaves the world unchanged.
		if (gameEntityRepositoryService != null && gameEntityRepositoryService.TryGetValue<PointOfInterest>(order.PointOfInterestGUID, out pointOfInterest))
		{
			DepartmentOfTheInterior.DestroyPointOfInterest(pointOfInterest);
		}

		yield break;
	}

	/// <summary>
	/// Keeps the downloaded save in the temporary folder and makes it the current save, which the
	/// download state waits for.
	/// </summary>
	private void ReceiveGame(GameServerDownloadGameResponseMessage message)
	{
		// A null payload is logged, and no file is written.
		if (message.Binary == null)
		{
			Diagnostics.LogError("[Net] The server sent an empty game.");
			return;
		}

		IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
		if (gameSerializationService == null)
		{
			Diagnostics.LogError("[Net] No game serialization service to load the downloaded game.");
			return;
		}

		// The file name holds the user's Steam ID as a number, so each user gets one file, which a
		// later download overwrites.
		string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.Format("Download_{0}.sav", (ulong)this.SteamIDUser));
		File.WriteAllBytes(path, message.Binary);
		GameSaveDescriptor gameSaveDescriptor;
		// When the descriptor cannot be extracted, the error is logged and the written file is
		// left in the temporary folder.
		if (!gameSerializationService.TryExtractGameSaveDescriptorFromFile(path, out gameSaveDescriptor, true))
		{
			Diagnostics.LogError("[Net] The downloaded game could not be read.");
		}
	}
}
