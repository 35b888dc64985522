/*
 * Base for a game-side interface that ties a Session, the game service and a finite state machine
 * together, and routes network messages and order tickets. The constructor subscribes to session
 * and game-service events and builds one OrderProcessorInfo per OrderProcessorAttribute found on
 * the concrete type. GameService_GameChange then sets or clears Game, which the player-controller
 * lookup and TakeSnapshot need. Each Update advances the state machine, drains the MessageBox into
 * ProcessMessage and then calls ProcessOrders; subclasses override both. Tickets registered by
 * Trace are raised and discarded by OnTicketRaised when their ticket number comes back.
 */
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

public abstract class GameInterface : IDisposable, IPlayerControllerRepositoryControl, IGameInterface
{
    private bool disposed;

    private bool disposing;

    /// <summary>
    /// One entry per order type; filled in the constructor from the class attributes and emptied on
    /// dispose.
    /// </summary>
    protected Dictionary<Type, OrderProcessorInfo> orderProcessorInfoByType = new Dictionary<Type, OrderProcessorInfo>();

    /// <summary>
    /// Tickets waiting for a response, grouped by the ticket number of the order they trace;
    /// several tickets may share one number.
    /// </summary>
    private Dictionary<ulong, List<Ticket>> ticketsByOrderID = new Dictionary<ulong, List<Ticket>>();

    public GameInterface(Session session)
    {
        Diagnostics.Assert(session != null);

        this.Session = session;
        this.Session.SessionChange += new EventHandler<SessionChangeEventArgs>(this.Session_SessionChange);

        // Stays SteamID.Zero when Steam is not running, so callers must not assume a real user ID.
        this.SteamIDUser = SteamID.Zero;
        if (SteamAPI.IsSteamRunning)
            this.SteamIDUser = SteamAPI.SteamUser.SteamID;

        this.FiniteStateMachine = new FiniteStateMachine();
        this.FiniteStateMachine.StateChange += new EventHandler<FiniteStateChangeEventArgs>(this.FiniteStateMachine_StateChange);

        this.GameService = Services.GetService<IGameService>();

        if (this.GameService != null)
        {
            this.GameService.GameChange += new EventHandler<GameChangeEventArgs>(this.GameService_GameChange);
            this.GameService.CreateGameComplete += new EventHandler<CreateGameCompleteEventArgs>(this.GameService_CreateGameComplete);
        }
        else
        {
            Diagnostics.LogError("The game service is missing.");
        }

        // The attributes are read from the runtime subclass, including inherited ones;
        // Dictionary.Add throws if two attributes name the same OrderType.
        var customAttributes = this.GetType().GetCustomAttributes(typeof(OrderProcessorAttribute), true) as OrderProcessorAttribute[];
        for (int i = 0; i < customAttributes.Length; i++)
        {
            OrderProcessorInfo orderProcessorInfo = new OrderProcessorInfo();
            orderProcessorInfo.Initialize(this, customAttributes[i]);
            this.orderProcessorInfoByType.Add(customAttributes[i].OrderType, orderProcessorInfo);
        }
    }

    #region Events

    /// <summary>
    /// Occurs when a finite state of the game scheduler has changed.
    /// </summary>

    public event EventHandler<FiniteStateChangeEventArgs> StateChange;

    #endregion

    ~GameInterface()
    {
        // The finalizer passes false, so Dispose skips unsubscribing and disposing the MessageBox
        // and only clears collections and references.
        this.Dispose(false);
        this.Session = null;
    }

    public FiniteState CurrentState
    {
        get
        {
            return this.FiniteStateMachine.CurrentState;
        }
    }

    public Game Game { get; private set; }

    public MessageBox MessageBox { get; protected set; }

    public SteamID SteamIDUser { get; private set; }

    internal Session Session { get; private set; }

    protected IGameService GameService { get; private set; }

    protected FiniteStateMachine FiniteStateMachine { get; private set; }

    #region IDisposable Members

    /// <summary>
    /// Releases the unmanaged resources used by this class and optionally releases the managed resources.
    /// </summary>

    public void Dispose()
    {
        this.Dispose(true);

        // NOTE: do not do gc here; better to let the framework decide when to do so
    }

    #endregion

    #region IPlayerControllerRepositoryControl Members

    /// <summary>
    /// Throws InvalidOperationException while no game exists; returns null when the game has no
    /// repository service that also implements the control interface.
    /// </summary>
    public PlayerController GetPlayerControllerById(StaticString id)
    {
        if (this.Game == null)
            throw new InvalidOperationException();

        IPlayerControllerRepositoryControl iPlayerControllerRepositoryControl = this.Game.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
        if (iPlayerControllerRepositoryControl != null)
            return iPlayerControllerRepositoryControl.GetPlayerControllerById(id);

        return null;
    }

    #endregion

    #region IGameProxy Members
    public void PostStateChange(Type type, params object[] parameters)
    {
        this.FiniteStateMachine.PostStateChange(type, parameters);
    }

    public abstract void SendMessageToServer(ref Message message);

    #endregion

    /// <summary>
    /// Silently does nothing while no MessageBox has been assigned.
    /// </summary>
    public void SendMessage(ref Message message, params SteamID[] steamIDRemotes)
    {
        if (this.MessageBox != null)
            this.MessageBox.SendMessage(ref message, steamIDRemotes);
    }

    /// <summary>
    /// Writes a "Turn #N" snapshot through the statistics service; it does nothing without a game,
    /// a statistics service or a statistic database. Per-empire values are written first because
    /// the score pass reads them back from each empire snapshot.
    /// </summary>
    public void TakeSnapshot()
    {
        if (this.Game == null)
            return;

        IGameStatisticsManagementService service = Services.GetService<IGameStatisticsManagementService>();
        if (service == null)
        {
            Diagnostics.LogWarning("Unable to retrieve the game statistics management service; no statistics will be logged for turn (number: {0})...", new object[] { this.Game.Turn });
            return;
        }

        // Collect all global statistics
        IDatabase<GameStatisticDefinition> statisticsDatabase = Databases.GetDatabase<GameStatisticDefinition>(false);
        IDatabase<GameScoreDefinition> scoreDatabase = Databases.GetDatabase<GameScoreDefinition>(false);

        if (statisticsDatabase != null)
        {
            string name = string.Format("Turn #{0}", this.Game.Turn);
            Snapshot snapshot = service.TakeSnapshot(name);
            if (snapshot != null)
            {
                snapshot.Write("Turn", this.Game.Turn, Snapshot.WriteMode.Overwrite);

                // Collect per-empire statistics, if any
                StaticString tagEmpire = new StaticString("Empire");
                // Only definitions tagged "Empire" are evaluated per empire; with none, the
                // per-empire pass is skipped.
                List<GameStatisticDefinition> perEmpireStatistics = statisticsDatabase.Where(iterator => iterator.Tags.Contains(tagEmpire)).ToList();
                if (perEmpireStatistics.Count > 0)
                {
                    foreach (Empire empire in this.Game.Empires)
                    {
                        MajorEmpire majorEmpire = empire as MajorEmpire;
                        // Iteration stops at the first empire that is not a MajorEmpire, so only
                        // the leading run of major empires is recorded; the score pass below does
                        // the same.
                        if (majorEmpire == null)
                            break;

                        // Refreshed before the statistic values are read from it.
                        majorEmpire.Refresh(true);
                        name = majorEmpire.Name;
                        Snapshot empireSnapshot = snapshot.TakeSnapshot(name);
                        if (empireSnapshot != null)
                        {
                            for (int i = 0; i < perEmpireStatistics.Count; i++)
                            {
                                GameStatisticDefinition definition = perEmpireStatistics[i];
                                float value;
                                // Definitions that yield no value leave nothing written for that
                                // name.
                                if (definition.TryGetValue(this.Game, majorEmpire, out value))
                                {
                                    Snapshot.WriteMode mode = Snapshot.WriteMode.Overwrite;
                                    empireSnapshot.Write(definition.Name, value, mode);
                                }
                            }
                        }
                    }
                }

                if (scoreDatabase != null)
                {
                    // Compute the game scores of each major empire
                    StaticString scoreTag = new StaticString("Ranked");
                    List<GameScoreComparer> comparers = new List<GameScoreComparer>();
                    foreach (Empire empire in this.Game.Empires)
                    {
                        MajorEmpire majorEmpire = empire as MajorEmpire;
                        if (majorEmpire == null)
                            break;

                        name = majorEmpire.Name;
                        Snapshot empireSnapshot = snapshot.TakeSnapshot(name);
                        if (empireSnapshot != null)
                        {
                            // One comparer per recorded major empire, bound to its snapshot, is
                            // later used to rank every "Ranked" score.
                            comparers.Add(new GameScoreComparer(majorEmpire, empireSnapshot));
                            foreach (GameScoreDefinition scoreDefinition in scoreDatabase)
                            {
                                float score = 0.0f;

                                // A score is the weighted sum of the empire's statistics, for
                                // example statistics 10 and 4 with weights 2 and 0.5 give 22;
                                // references that cannot be read add nothing, and a definition
                                // without references scores 0.
                                if (scoreDefinition.WeighedGameStatisticReferences != null)
                                {
                                    for (int j = 0; j < scoreDefinition.WeighedGameStatisticReferences.Length; j++)
                                    {
                                        name = scoreDefinition.WeighedGameStatisticReferences[j];
                                        float statistic;
                                        if (empireSnapshot.TryRead(name, out statistic))
                                        {
                                            score += (statistic * scoreDefinition.WeighedGameStatisticReferences[j].Weight);
                                        }
                                    }
                                }

                                Snapshot.WriteMode mode = Snapshot.WriteMode.Overwrite;
                                empireSnapshot.Write(scoreDefinition.Name, score, mode);

                                float highest = 0;
                                // The turn snapshot keeps a "Highest<score name>" entry that is
                                // overwritten whenever an empire's score exceeds the stored one.
                                name = "Highest" + scoreDefinition.Name;
                                snapshot.TryRead(name, out highest);
                                if (score > highest)
                                {
                                    highest = score;
                                    snapshot.Write(name, highest, Snapshot.WriteMode.Overwrite);
                                }
                            }
                        }
                    }

                    if (comparers.Count > 0)
                    {
                        foreach (GameScoreDefinition scoreDefinition in scoreDatabase)
                        {
                            // Only score definitions tagged "Ranked" get ranks; the others are
                            // only written to the snapshots.
                            if (!scoreDefinition.Tags.Contains(scoreTag))
                                continue;

                            // Discard old scoring
                            for (int index = 0; index < comparers.Count; index++)
                                comparers[index].Reset(scoreDefinition.Name);

                            // Sort ranked empires in increasing order
                            comparers.Sort((GameScoreComparer left, GameScoreComparer right) => { return left.Score.CompareTo(right.Score); });

                            // Ranks follow ascending order, so rank 0 is the lowest score, and
                            // tied empires share the lowest index of their tie, for example scores
                            // 3, 5, 5 get ranks 0, 1, 1.
                            for (int index = 0; index < comparers.Count; index++)
                            {
                                // Compute the ranking
                                int rank = index;
                                while (rank > 0 && comparers[index].Score == comparers[rank - 1].Score) rank--;
                                comparers[index].MajorEmpire.GameScores.Set(scoreDefinition.Name, comparers[index].Score, rank);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates a ticket for the order and files it under the order's ticket number, so
    /// OnTicketRaised can later hand it the response; a null order throws ArgumentNullException.
    /// </summary>
    public void Trace(Cyrotor.Unity.Game.Orders.Order order, out Ticket ticket, EventHandler<TicketRaisedEventArgs> eventHandler)
    {
        if (order == null)
            throw new ArgumentNullException("order");

        ticket = new Ticket(order, eventHandler);

        List<Ticket> tickets = null;
        if (!this.ticketsByOrderID.TryGetValue(order.TicketNumber, out tickets))
        {
            tickets = new List<Ticket>();
            this.ticketsByOrderID.Add(order.TicketNumber, tickets);
        }

        tickets.Add(ticket);
    }

    /// <summary>
    /// The state machine runs before incoming messages and orders are handled within the same
    /// frame.
    /// </summary>
    public virtual void Update()
    {
        string typeName = this.CurrentState == null ? string.Empty : this.CurrentState.GetType().ToString();
        this.FiniteStateMachine.Update();

        this.UpdateMessageBoxAndProcessOrders();
    }

    /// <summary>
    /// Reads messages until the box is empty, then processes orders once, after every queued
    /// message has been dispatched.
    /// </summary>
    public virtual void UpdateMessageBoxAndProcessOrders()
    {
        IMessage message = default(IMessage);
        SteamID id = default(SteamID);
        if (this.MessageBox != null)
        {
            while (this.MessageBox.TryReceiveMessage(ref message, ref id))
            {
                this.ProcessMessage(ref message, ref id);
            }
        }
        this.ProcessOrders();
    }

    /// <summary>
    /// Same message drain as UpdateMessageBoxAndProcessOrders but without the state machine or
    /// order processing.
    /// </summary>
    public virtual void UpdateSession()
    {
        IMessage message = default(IMessage);
        SteamID id = default(SteamID);

        if (this.MessageBox != null)
        {
            while (this.MessageBox.TryReceiveMessage(ref message, ref id))
            {
                ProcessMessage(ref message, ref id);
            }
        }
    }

    #region Miscellaneous

    /// <summary>
    /// The disposed flag makes repeat calls no-ops, and the disposing field guards against re-entry
    /// during managed cleanup. Unsubscribing and disposing the MessageBox happen only when the
    /// parameter is true, while clearing collections and nulling references happen on every first
    /// call.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!this.disposed)
        {
            if (!this.disposing)
            {
                if (disposing)
                {
                    this.disposing = disposing;

                    // Abort then Clear stop the current state before its states are dropped.
                    this.FiniteStateMachine.Abort();
                    this.FiniteStateMachine.Clear();

                    if (this.GameService != null)
                    {
                        this.GameService.GameChange -= new EventHandler<GameChangeEventArgs>(this.GameService_GameChange);
                        this.GameService.CreateGameComplete -= new EventHandler<CreateGameCompleteEventArgs>(this.GameService_CreateGameComplete);
                    }

                    if (this.Session != null)
                    {
                        this.Session.SessionChange -= new EventHandler<SessionChangeEventArgs>(this.Session_SessionChange);
                        this.Session = null;
                    }

                    if (this.MessageBox != null)
                    {
                        this.MessageBox.Dispose();
                        this.MessageBox = null;
                    }
                }
            }

            this.ticketsByOrderID.Clear();
            this.orderProcessorInfoByType.Clear();

            // Setting references to null in any case or fall-back
            this.FiniteStateMachine = null;
            this.GameService = null;
            this.MessageBox = null;
            this.Session = null;
            this.Game = null;

            this.disposed = true;
        }
    }

    /// <summary>
    /// Forwards state changes from the machine to StateChange subscribers with the machine as
    /// sender.
    /// </summary>
    protected virtual void FiniteStateMachine_StateChange(object sender, FiniteStateChangeEventArgs e)
    {
        if (this.StateChange != null)
        {
            this.StateChange(sender, e);
        }
    }

    protected virtual void GameService_GameChange(object sender, GameChangeEventArgs e)
    {
        Diagnostics.Log("The game interface ({0}) has recieved the game change notification: '{1}'.", new object[] { this.GetType().ToString(), e.Action.ToString() });

        // Create stores the new game; Load and Destroy both drop it, so Game is null until the
        // next Create.
        switch (e.Action)
        {
            case GameChangeAction.Create:

                Diagnostics.Assert(this.Game == null, "The interface should not have a non-null game at this stage.");

                // Set the initial game and the game change
                this.Game = e.Game as Game;
                Diagnostics.Assert(this.Game != null, "The game that was just created is null.");

                break;

            case GameChangeAction.Load:
            case GameChangeAction.Destroy:

                Diagnostics.Assert(this.Game == null || this.Game == e.Game);
                this.Game = null;

                break;
        }
    }

    protected virtual void ProcessMessage(ref IMessage message, ref SteamID steamIDRemote)
    {
    }

    protected virtual void ProcessOrders()
    {
    }

    /// <summary>
    /// On session destruction this only unsubscribes; the Session reference is kept until Dispose
    /// clears it.
    /// </summary>
    protected virtual void Session_SessionChange(object sender, SessionChangeEventArgs e)
    {
        switch (e.Action)
        {
            case SessionChangeAction.Destroy:

                Diagnostics.Assert(e.Session == this.Session);
                this.Session.SessionChange -= new EventHandler<SessionChangeEventArgs>(this.Session_SessionChange);

                break;
        }
    }

    /// <summary>
    /// Every ticket filed under the number receives the order and is raised with the response; an
    /// exception from one ticket is logged so the remaining tickets still fire. The list is then
    /// removed, so each ticket is raised at most once and unknown numbers are ignored.
    /// </summary>
    protected void OnTicketRaised(ulong ticketNumber, PostOrderResponse action, Cyrotor.Unity.Game.Orders.Order order)
    {
        List<Ticket> tickets = null;
        if (this.ticketsByOrderID.TryGetValue(ticketNumber, out tickets))
        {
            for (int i = 0; i < tickets.Count; i++)
            {
                tickets[i].Order = order;

                try
                {
                    tickets[i].Raise(action);
                }
                catch (Exception exception)
                {
                    Diagnostics.LogError("Exception caught: {0}", new object[] { exception.ToString() });
                }
            }
            this.ticketsByOrderID.Remove(ticketNumber);
        }
    }

    #endregion

    #region Events Handlers

    private void GameService_CreateGameComplete(object sender, CreateGameCompleteEventArgs e)
    {
    }

    #endregion

}
