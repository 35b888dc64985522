using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;

/// <summary>
/// The host's side of a game: it runs the server states (turns, AI, autosaves), keeps one
/// connection per client, checks each posted order with its preprocessor and sends the accepted
/// ones to every client, in the order it accepted them. A session played on one computer talks to
/// its client through local message boxes; the others through Steam's, once the Steam game server
/// exists. The server also holds the battle encounters of the game.
/// </summary>
[OrderProcessor(typeof(OrderActivateWeatherControl), "ActivateWeatherControl")]
[OrderProcessor(typeof(OrderChangeDiplomaticContractState), "ChangeDiplomaticContractState")]
[OrderProcessor(typeof(OrderChangeDiplomaticContractTermsCollection), "ChangeDiplomaticContractTermsCollection")]
[OrderProcessor(typeof(OrderCreateDiplomaticContract), "CreateDiplomaticContract")]
[OrderProcessor(typeof(OrderGetAIAttitude), "GetAIAttitude")]
[OrderProcessor(typeof(OrderRazePointOfInterest), "RazePointOfInterest")]
public partial class GameServer : GameInterface, IGameServer, IBattleEncounterRepositoryService
{
	private readonly Dictionary<GameEntityGUID, BattleEncounter> battleEncounters = new Dictionary<GameEntityGUID, BattleEncounter>();

	private readonly Queue<KeyValuePair<Cyrotor.Unity.Game.Orders.Order, SteamID>> pendingOrders = new Queue<KeyValuePair<Cyrotor.Unity.Game.Orders.Order, SteamID>>();

	public GameServer(Session session) : base(session)
	{
		this.GameClientConnections = new Dictionary<ulong, GameClientConnection>();
		this.AIScheduler = new AIScheduler();
		GameServer.RegisterStates<GameServerState>(this.FiniteStateMachine, this);
		this.PostStateChange(typeof(GameServerState_InitializeServer), new object[0]);
	}

	public AIScheduler AIScheduler { get; private set; }

	/// <summary>
	/// One connection per client, by the client's Steam id; the host's own client is one of them.
	/// </summary>
	public Dictionary<ulong, GameClientConnection> GameClientConnections { get; private set; }

	/// <summary>
	/// Orders received and not yet checked and sent to the clients.
	/// </summary>
	public bool HasPendingOrders
	{
		get
		{
			return this.pendingOrders.Count > 0;
		}
	}

	/// <summary>
	/// Whether the game is advertised on the Steam master server list.
	/// </summary>
	public bool IsPublic
	{
		get
		{
			return this.Session != null && this.Session.SessionMode == SessionMode.Public;
		}
	}

	public GameSaveDescriptor LastAutoGameSaveDescriptor { get; set; }

	/// <summary>
	/// The serial of the last order sent to the clients; each client acknowledges it once it has
	/// processed the order.
	/// </summary>
	public ulong LastOrderSerial { get; private set; }

	/// <summary>
	/// The Steam id the clients send their messages to.
	/// </summary>
	public SteamID SteamID
	{
		get
		{
			return (this.MessageBox != null) ? this.MessageBox.SteamID : SteamID.Zero;
		}
	}

	/// <summary>
	/// Finds the processor of an order: first one declared by the game interface's own type, then
	/// one declared by a department of the order's empire.
	/// </summary>
	public static OrderProcessorInfo FindOrderProcessorInfo(object gameInterface, Game game, Cyrotor.Unity.Game.Orders.Order order)
	{
		if (order == null)
		{
			return null;
		}

		OrderProcessorInfo info = GameServer.FindOrderProcessorInfo(gameInterface, order.GetType());
		if (info != null)
		{
			return info;
		}

		int empireIndex = GameServer.GetEmpireIndex(order);
		if (game != null && game.Empires != null && empireIndex >= 0 && empireIndex < game.Empires.Length && game.Empires[empireIndex] != null)
		{
			foreach (Agency agency in game.Empires[empireIndex].Agencies)
			{
				info = GameServer.FindOrderProcessorInfo(agency, order.GetType());
				if (info != null)
				{
					return info;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Registers one state of each concrete type derived from T that is built from the owner.
	/// </summary>
	internal static void RegisterStates<T>(FiniteStateMachine finiteStateMachine, object owner) where T : FiniteState
	{
		foreach (Type type in typeof(T).Assembly.GetTypes())
		{
			if (type.IsAbstract || type.ContainsGenericParameters || !typeof(T).IsAssignableFrom(type))
			{
				continue;
			}

			ConstructorInfo constructor = type.GetConstructor(new Type[] { owner.GetType() });
			if (constructor == null)
			{
				continue;
			}

			finiteStateMachine.RegisterState(type, (FiniteState)constructor.Invoke(new object[] { owner }));
		}
	}

	public void Disconnect()
	{
		Message message = new GameServerLeaveMessage();
		this.SendMessageToClients(ref message, false);
		if (SteamAPI.SteamGameServer != null)
		{
			SteamGameServer.Shutdown();
		}
	}

	public void DownloadDumps(SteamID[] steamIDUsers)
	{
		if (steamIDUsers == null)
		{
			return;
		}

		for (int index = 0; index < steamIDUsers.Length; index++)
		{
			Message message = new GameServerDownloadDumpRequestMessage();
			this.SendMessage(ref message, steamIDUsers[index]);
		}
	}

	/// <summary>
	/// Opens the server's message box: a local one in a session played on one computer, Steam's
	/// otherwise; the lobby learns the server's id.
	/// </summary>
	public void OnSteamGameServerCreated()
	{
		if (this.MessageBox != null)
		{
			return;
		}

		if (!Cyrotor.Unity.Session.Session.IsSteamNeeded(this.Session.SessionMode))
		{
			this.Session.SteamIDServer = Session.LocalGameServerSteamID;
			this.MessageBox = new LocalMessageBox(this.Session.SteamIDServer);
			return;
		}

		SteamID steamIDServer = SteamAPI.SteamGameServer.SteamID;
		this.Session.SteamIDServer = steamIDServer;
		this.MessageBox = new SteamMessageBox(steamIDServer, true);
		this.Session.SetLobbyData("__gameserverSteamID", (ulong)steamIDServer, true);
	}

	public void SendMessageToClients(ref Message message)
	{
		this.SendMessageToClients(ref message, false);
	}

	/// <summary>
	/// Sends to every connected client; skipPendingConnections leaves out the clients that are
	/// still joining a game in progress.
	/// </summary>
	public void SendMessageToClients(ref Message message, bool skipPendingConnections)
	{
		foreach (GameClientConnection gameClientConnection in this.GameClientConnections.Values)
		{
			if (gameClientConnection.GameClientConnectionState == GameClientConnectionState.DisconnectedFromServer)
			{
				continue;
			}

			if (skipPendingConnections && (gameClientConnection.GameClientConnectionFlags & GameClientConnectionFlags.PendingConnection) != GameClientConnectionFlags.Zero)
			{
				continue;
			}

			this.SendMessage(ref message, gameClientConnection.SteamIDRemote);
		}
	}

	/// <summary>
	/// The server's own orders (the AI's) come back to it like a client's.
	/// </summary>
	public override void SendMessageToServer(ref Message message)
	{
		if (this.MessageBox != null)
		{
			this.MessageBox.SendMessage(ref message, this.MessageBox.SteamID);
		}
	}

	void IRepositoryService<BattleEncounter>.Register(BattleEncounter battleEncounter)
	{
		if (battleEncounter == null)
		{
			throw new ArgumentNullException("battleEncounter");
		}

		this.battleEncounters[battleEncounter.GUID] = battleEncounter;
	}

	void IRepositoryService<BattleEncounter>.Unregister(BattleEncounter battleEncounter)
	{
		if (battleEncounter != null)
		{
			this.battleEncounters.Remove(battleEncounter.GUID);
		}
	}

	void IBattleEncounterRepositoryService.Clear()
	{
		this.battleEncounters.Clear();
	}

	bool IBattleEncounterRepositoryService.TryGetValue(GameEntityGUID guid, out BattleEncounter battleEncounter)
	{
		return this.battleEncounters.TryGetValue(guid, out battleEncounter);
	}

	IEnumerator<BattleEncounter> IEnumerable<BattleEncounter>.GetEnumerator()
	{
		return this.battleEncounters.Values.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.battleEncounters.Values.GetEnumerator();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.AIScheduler != null)
		{
			this.AIScheduler.Release();
			this.AIScheduler = null;
		}

		this.battleEncounters.Clear();
		this.pendingOrders.Clear();
		base.Dispose(disposing);
	}

	protected override void ProcessMessage(ref IMessage message, ref SteamID steamIDRemote)
	{
		Message gameMessage = message as Message;
		if (gameMessage == null)
		{
			return;
		}

		GameClientConnection gameClientConnection;
		this.GameClientConnections.TryGetValue((ulong)steamIDRemote, out gameClientConnection);
		switch ((GameClientMessageID)gameMessage.ID)
		{
		case GameClientMessageID.InitiateConnection:
		{
			if (gameClientConnection == null)
			{
				gameClientConnection = new GameClientConnection();
				gameClientConnection.SteamIDRemote = steamIDRemote;
				this.GameClientConnections.Add((ulong)steamIDRemote, gameClientConnection);
			}

			// A client that joins once the game runs waits for the next transition to enter it.
			bool pendingConnection = this.Game != null && (ulong)steamIDRemote != (ulong)this.SteamIDUser;
			// A single-player client skips authentication (GameClientState_ConnectedToServer): it is let in at once.
			gameClientConnection.GameClientConnectionState = (this.Session.SessionMode == SessionMode.Single) ? GameClientConnectionState.AuthenticatedToServer : GameClientConnectionState.ConnectedToServer;
			gameClientConnection.GameClientConnectionFlags = pendingConnection ? GameClientConnectionFlags.PendingConnection : GameClientConnectionFlags.Zero;
			gameClientConnection.GameClientState = string.Empty;
			gameClientConnection.LastAcknowledgedOrderSerial = 0UL;
			Message response = new GameServerInitiateConnectionResponseMessage(pendingConnection);
			this.SendMessage(ref response, steamIDRemote);
			break;
		}

		case GameClientMessageID.AuthTicket:
		{
			if (gameClientConnection == null)
			{
				break;
			}

			// Only the host's own client is known without Steam: every other client needs Steam's
			// authentication, which this server can't obtain without a Steam game server.
			bool isLocalUser = (ulong)steamIDRemote == (ulong)this.SteamIDUser;
			EAuthSessionResponse authSessionResponse = isLocalUser ? EAuthSessionResponse.k_EAuthSessionResponseOK : EAuthSessionResponse.k_EAuthSessionResponseUserNotConnectedToSteam;
			gameClientConnection.GameClientConnectionState = (authSessionResponse == EAuthSessionResponse.k_EAuthSessionResponseOK) ? GameClientConnectionState.AuthenticatedToServer : GameClientConnectionState.AuthenticationHasFailed;
			Message response = new GameServerAuthTicketResponseMessage(authSessionResponse);
			this.SendMessage(ref response, steamIDRemote);
			break;
		}

		case GameClientMessageID.State:
		{
			GameClientStateMessage gameClientStateMessage = (GameClientStateMessage)gameMessage;
			if (gameClientConnection != null)
			{
				gameClientConnection.GameClientState = gameClientStateMessage.AssemblyQualifiedName ?? string.Empty;
				Message update = new GameServerPlayerUpdateMessage(steamIDRemote, gameClientStateMessage.AssemblyQualifiedName, GameServerPlayerUpdateMessage.PlayerAction.StateUpdate);
				this.SendMessageToClients(ref update, true);
			}

			break;
		}

		case GameClientMessageID.PostOrder:
		{
			GameClientPostOrderMessage gameClientPostOrderMessage = (GameClientPostOrderMessage)gameMessage;
			if (gameClientPostOrderMessage.Order != null)
			{
				this.pendingOrders.Enqueue(new KeyValuePair<Cyrotor.Unity.Game.Orders.Order, SteamID>(gameClientPostOrderMessage.Order, steamIDRemote));
			}
			else
			{
				Diagnostics.LogWarning("[Net] An order from {0} could not be read.", steamIDRemote);
			}

			break;
		}

		case GameClientMessageID.PostOrderResponse:
			if (gameClientConnection != null)
			{
				gameClientConnection.LastAcknowledgedOrderSerial = ((GameClientPostOrderResponseMessage)gameMessage).OrderSerial;
			}

			break;

		case GameClientMessageID.Chat:
		{
			GameClientChatMessage gameClientChatMessage = (GameClientChatMessage)gameMessage;
			Message chat = new GameServerChatMessage(gameClientChatMessage.Type, Session.Time, steamIDRemote, gameClientChatMessage.Recipent, gameClientChatMessage.Command);
			if (gameClientChatMessage.Recipent != null && gameClientChatMessage.Recipent.IsValid)
			{
				this.SendMessage(ref chat, gameClientChatMessage.Recipent, steamIDRemote);
			}
			else
			{
				this.SendMessageToClients(ref chat, false);
			}

			break;
		}

		case GameClientMessageID.DownloadGame:
			if (gameClientConnection != null)
			{
				gameClientConnection.GameClientConnectionFlags |= GameClientConnectionFlags.DownloadGameRequestReceived;
			}

			break;

		case GameClientMessageID.Ping:
		{
			GameClientPingMessage gameClientPingMessage = (GameClientPingMessage)gameMessage;
			Message pong = new GameServerPingMessage(gameClientPingMessage.SessionTime, (Session.Time - gameClientPingMessage.SessionTime) * 0.5);
			this.SendMessage(ref pong, steamIDRemote);
			break;
		}

		case GameClientMessageID.LeaveGame:
			if (gameClientConnection != null)
			{
				gameClientConnection.GameClientConnectionState = GameClientConnectionState.DisconnectedFromServer;
				Message update = new GameServerPlayerUpdateMessage(steamIDRemote, GameServerPlayerUpdateMessage.PlayerAction.Left);
				this.SendMessageToClients(ref update, false);
			}

			break;

		case GameClientMessageID.GameDiagnosticsInfo:
			this.CheckGameDiagnosticsInfo((GameClientDiagnosticsInfoMessage)gameMessage, steamIDRemote);
			break;

		case GameClientMessageID.DumpDownloadResponse:
			Diagnostics.Log("[Net] Received {0} from {1}.", gameMessage, steamIDRemote);
			break;

		default:
			Diagnostics.LogWarning("[Net] The server received an unknown message ({0}) from {1}.", gameMessage.ID, steamIDRemote);
			break;
		}
	}

	/// <summary>
	/// Checks each pending order with its preprocessor, in the order received: an accepted order
	/// gets the next serial and goes to every client; a refused one goes back to its sender only.
	/// The server's own tickets are raised at once.
	/// </summary>
	protected override void ProcessOrders()
	{
		while (this.pendingOrders.Count > 0)
		{
			KeyValuePair<Cyrotor.Unity.Game.Orders.Order, SteamID> pendingOrder = this.pendingOrders.Dequeue();
			Cyrotor.Unity.Game.Orders.Order order = pendingOrder.Key;
			PostOrderResponse postOrderResponse = PostOrderResponse.Processed;
			OrderProcessorInfo orderProcessorInfo = GameServer.FindOrderProcessorInfo(this, this.Game, order);
			try
			{
				if (orderProcessorInfo != null && !orderProcessorInfo.Preprocess(order))
				{
					postOrderResponse = PostOrderResponse.PreprocessHasFailed;
				}
			}
			catch (Exception exception)
			{
				Diagnostics.LogError("[Net] The preprocessing of {0} has failed: {1}", order, exception);
				postOrderResponse = PostOrderResponse.PreprocessHasFailed;
			}

			if (postOrderResponse == PostOrderResponse.Processed)
			{
				this.LastOrderSerial++;
				Message message = new GameServerPostOrderMessage(order);
				this.SendMessageToClients(ref message, false);
			}
			else
			{
				Message message = new GameServerPostOrderResponseMessage(order, postOrderResponse);
				if (this.MessageBox != null && (ulong)pendingOrder.Value != (ulong)this.MessageBox.SteamID)
				{
					this.SendMessage(ref message, pendingOrder.Value);
				}
			}

			this.OnTicketRaised(order.TicketNumber, postOrderResponse, order);
		}
	}

	/// <summary>
	/// An empire takes the weather control only when the control's cooldown is over.
	/// </summary>
	private bool ActivateWeatherControlPreprocessor(OrderActivateWeatherControl order)
	{
		IWeatherService weatherService = (this.Game != null) ? this.Game.GetService<IWeatherService>() : null;
		if (weatherService == null || order.EmpireIndex < 0 || order.EmpireIndex >= this.Game.Empires.Length || string.IsNullOrEmpty(order.PresetName))
		{
			return false;
		}

		if (weatherService.WeatherControlCooldown > 0)
		{
			Diagnostics.LogWarning("[Net] The weather control is cooling down ({0} turns left).", weatherService.WeatherControlCooldown);
			return false;
		}

		return true;
	}

	/// <summary>
	/// A contract changes state only where its transitions allow it.
	/// </summary>
	private bool ChangeDiplomaticContractStatePreprocessor(OrderChangeDiplomaticContractState order)
	{
		DiplomaticContract diplomaticContract = this.GetDiplomaticContract(order.ContractGUID);
		return diplomaticContract != null && diplomaticContract.IsTransitionPossible(order.DiplomaticContractNewState);
	}

	/// <summary>
	/// The terms of a contract change only while it is in negotiation.
	/// </summary>
	private bool ChangeDiplomaticContractTermsCollectionPreprocessor(OrderChangeDiplomaticContractTermsCollection order)
	{
		DiplomaticContract diplomaticContract = this.GetDiplomaticContract(order.ContractGUID);
		return diplomaticContract != null && diplomaticContract.State == DiplomaticContractState.Negotiation && order.DiplomaticTermChanges != null;
	}

	/// <summary>
	/// Gives the contract between two empires its GUID: the one of the contract already in
	/// negotiation between them, or a new one.
	/// </summary>
	private bool CreateDiplomaticContractPreprocessor(OrderCreateDiplomaticContract order)
	{
		if (this.Game == null || order.EmpireWhichInitiatedIndex == order.EmpireWhichReceivesIndex || order.EmpireWhichInitiatedIndex < 0 || order.EmpireWhichInitiatedIndex >= this.Game.Empires.Length || order.EmpireWhichReceivesIndex < 0 || order.EmpireWhichReceivesIndex >= this.Game.Empires.Length)
		{
			return false;
		}

		IDiplomacyService diplomacyService = this.Game.GetService<IDiplomacyService>();
		IGameEntityRepositoryService gameEntityRepositoryService = this.Game.GetService<IGameEntityRepositoryService>();
		if (diplomacyService == null || gameEntityRepositoryService == null)
		{
			return false;
		}

		DiplomaticContract diplomaticContract;
		order.ContractGUID = diplomacyService.TryGetActiveDiplomaticContract(this.Game.Empires[order.EmpireWhichInitiatedIndex], this.Game.Empires[order.EmpireWhichReceivesIndex], out diplomaticContract) ? diplomaticContract.GUID : gameEntityRepositoryService.GenerateGUID();
		return true;
	}

	/// <summary>
	/// An army may raze the building of a point of interest next to it (or under it).
	/// </summary>
	private bool RazePointOfInterestPreprocessor(OrderRazePointOfInterest order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = (this.Game != null) ? this.Game.GetService<IGameEntityRepositoryService>() : null;
		IWorldPositionningService worldPositionningService = (this.Game != null) ? this.Game.GetService<IWorldPositionningService>() : null;
		Army army;
		PointOfInterest pointOfInterest;
		if (gameEntityRepositoryService == null || worldPositionningService == null || !gameEntityRepositoryService.TryGetValue<Army>(order.InstigatorGUID, out army) || !gameEntityRepositoryService.TryGetValue<PointOfInterest>(order.PointOfInterestGUID, out pointOfInterest))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the army or the point of interest is not valid.");
			return false;
		}

		return pointOfInterest.PointOfInterestImprovement != null && !army.IsInEncounter && worldPositionningService.GetDistance(army.WorldPosition, pointOfInterest.WorldPosition) <= 1;
	}

	/// <summary>
	/// Answers a player who asks how the AI of an empire regards another: the attitude state that
	/// the AI's score in its weightiest category falls in, and the modifiers of that category. An
	/// empire the AI does not play (or an attitude it has not formed) is told as no state.
	/// </summary>
	private bool GetAIAttitudePreprocessor(OrderGetAIAttitude order)
	{
		if (this.Game == null || order.ReferenceEmpireIndex < 0 || order.ReferenceEmpireIndex >= this.Game.Empires.Length || order.TargetedEmpireIndex < 0 || order.TargetedEmpireIndex >= this.Game.Empires.Length)
		{
			return false;
		}

		MajorEmpire referenceEmpire = this.Game.Empires[order.ReferenceEmpireIndex] as MajorEmpire;
		MajorEmpire targetedEmpire = this.Game.Empires[order.TargetedEmpireIndex] as MajorEmpire;
		if (referenceEmpire == null || targetedEmpire == null)
		{
			return false;
		}

		order.AttitudeStateReference = StaticString.Empty;
		order.MainAttitudeCategoryModifiers = null;
		AIPlayer_MajorEmpire aiPlayer;
		if (this.AIScheduler == null || !this.AIScheduler.TryGetMajorEmpireAIPlayer(referenceEmpire, out aiPlayer))
		{
			return true;
		}

		AIEntity_Empire aiEntity = aiPlayer.GetEntity<AIEntity_Empire>();
		AILayer_Attitude attitudeLayer = (aiEntity != null) ? aiEntity.GetLayer<AILayer_Attitude>() : null;
		AILayer_Attitude.Attitude attitude = (attitudeLayer != null) ? attitudeLayer.GetAttitude(targetedEmpire) : null;
		if (attitude == null || attitude.Score == null)
		{
			return true;
		}

		StaticString mainCategory = StaticString.Empty;
		float mainScore = 0f;
		List<DiplomaticRelationScore.ModifiersData> modifiersDatas = new List<DiplomaticRelationScore.ModifiersData>(attitude.Score.MofifiersDatas);
		foreach (DiplomaticRelationScore.ModifiersData modifiersData in modifiersDatas)
		{
			float score = attitude.Score.GetScoreByCategory(modifiersData.Category);
			if (StaticString.IsNullOrEmpty(mainCategory) || Math.Abs(score) > Math.Abs(mainScore))
			{
				mainCategory = modifiersData.Category;
				mainScore = score;
			}
		}

		IDatabase<AttitudeStateDefinition> attitudeStateDatabase = Databases.GetDatabase<AttitudeStateDefinition>(false);
		if (StaticString.IsNullOrEmpty(mainCategory) || attitudeStateDatabase == null)
		{
			return true;
		}

		foreach (AttitudeStateDefinition attitudeStateDefinition in attitudeStateDatabase)
		{
			if (attitudeStateDefinition.MainAttitudeCategory == mainCategory && mainScore >= attitudeStateDefinition.MinimumValue && mainScore <= attitudeStateDefinition.MaximumValue)
			{
				order.AttitudeStateReference = attitudeStateDefinition.Name;
				break;
			}
		}

		order.MainAttitudeCategoryModifiers = modifiersDatas.Where((DiplomaticRelationScore.ModifiersData modifiersData) => modifiersData.Category == mainCategory).Select((DiplomaticRelationScore.ModifiersData modifiersData) => new OrderGetAIAttitude.AttitudeModifierData(modifiersData.Name, modifiersData.TotalValue)).ToArray();
		return true;
	}

	private DiplomaticContract GetDiplomaticContract(GameEntityGUID contractGUID)
	{
		IDiplomaticContractRepositoryService repository = (this.Game != null) ? this.Game.GetService<IDiplomaticContractRepositoryService>() : null;
		DiplomaticContract diplomaticContract;
		return (repository != null && repository.TryGetValue(contractGUID, out diplomaticContract)) ? diplomaticContract : null;
	}

	/// <summary>
	/// The empire that sends an order: the game's orders carry it in their base, the orders that
	/// derive from the framework's type directly declare their own EmpireIndex; -1 for an order of
	/// no empire.
	/// </summary>
	private static int GetEmpireIndex(Cyrotor.Unity.Game.Orders.Order order)
	{
		Order gameOrder = order as Order;
		if (gameOrder != null)
		{
			return gameOrder.EmpireIndex;
		}

		PropertyInfo property = order.GetType().GetProperty("EmpireIndex", BindingFlags.Instance | BindingFlags.Public);
		if (property != null && property.PropertyType == typeof(int))
		{
			return (int)property.GetValue(order, null);
		}

		return -1;
	}

	private static OrderProcessorInfo FindOrderProcessorInfo(object target, Type orderType)
	{
		if (target == null)
		{
			return null;
		}

		object[] attributes = target.GetType().GetCustomAttributes(typeof(OrderProcessorAttribute), true);
		for (int index = 0; index < attributes.Length; index++)
		{
			OrderProcessorAttribute attribute = (OrderProcessorAttribute)attributes[index];
			if (attribute.OrderType == orderType)
			{
				OrderProcessorInfo info = new OrderProcessorInfo();
				info.Initialize(target, attribute);
				return info;
			}
		}

		return null;
	}
}
