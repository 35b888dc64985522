/*
 * Wraps a game entity taking part in a battle encounter, resolved from its GUID through the game
 * entity repository, with its garrison, positionable and simulation wrapper views. Subclasses
 * override Initialize to swap in an encounter-specific garrison. Position and orientation come
 * from the entity unless an override has been set. Action and reinforcement points are read from
 * the simulation wrapper. Dispose clears the held references and marks the contender state
 * invalid.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;

public class BattleContender : IDisposable
{
    #region Constructors and Destructor

    /// <summary>
    /// Group 0 marks the attacking side, as IsAttacking shows.
    /// </summary>
    public BattleContender(GameEntityGUID guid, byte group, bool isMainContender)
    {
        Diagnostics.Assert(guid.IsValid);

        this.GUID = guid;
        this.Group = group;

        IGarrison garrison;
        IWorldPositionable worldPositionnable;
        SimulationObjectWrapper wrapper;
        // Initialize is virtual and runs inside the base constructor, so subclass overrides
        // execute before the subclass constructor body.
        this.Initialize(guid, out garrison, out worldPositionnable, out wrapper);
        this.Garrison = garrison;
        this.WorldPositionable = worldPositionnable;
        this.wrapper = wrapper;

        Diagnostics.Assert(this.Garrison != null);
        Diagnostics.Assert(this.WorldPositionable != null);
        Diagnostics.Assert(this.wrapper != null);
        this.TargetingIntentions = new ContenderTargetingIntentions();

        // A garrison with no units starts the battle already dead.
        if (this.Garrison.UnitsCount == 0)
            this.IsDead = true;
        this.ContenderJoinAcknowledges = null;
        this.DefaultTargetingStrategy = BattleEncounter.GetDefaultStrategy();
        this.IsMainContender = isMainContender;
        this.IsTakingPartInBattle = true;
        // Ranking starts at -1 until assigned elsewhere.
        this.ReinforcementRanking = -1;
    }

    /// <summary>
    /// The finalizer uses the same cleanup path as Dispose, since Dispose(bool) does not branch on
    /// its argument.
    /// </summary>
    ~BattleContender()
    {
        this.Dispose(false);
    }

    #endregion

    #region Public Properties

    public List<SteamID> ContenderJoinAcknowledges { get; set; }

    public ContenderState ContenderState { get; set; }

    public EncounterOptionChoice ContenderEncounterOptionChoice { get; set; }

    public StaticString DefaultTargetingStrategy { get; set; }

    public Deployment Deployment { get; set; }

    public IGarrison Garrison { get; private set; }

    public GameEntityGUID GUID { get; private set; }

    /// <summary>
    /// False when the garrison is not an Army; the same holds for IsPrivateers.
    /// </summary>
    public bool HasCatspaw
    {
        get
        {
            if(this.Garrison != null && this.Garrison is Army)
            {
                Army a = this.Garrison as Army;
                return a.HasCatspaw;
            }
            return false;
        }
    }

    public bool IsPrivateers
    {
        get
        {
            if (this.Garrison != null && this.Garrison is Army)
            {
                Army a = this.Garrison as Army;
                return a.IsPrivateers;
            }
            return false;
        }
    }

    public byte Group { get; private set; }

    public bool IsAttacking { get { return this.Group == 0; } }

    public bool IsDead { get; set; }

    public bool IsMainContender { get; set; }

    public bool IsRetreating { get; set; }

    public bool IsTakingPartInBattle { get; set; }

    public int ReinforcementRanking { get; set; }

    public int DeadParasitesCount { get; set; }

    public int UndeadUnitsToCreateCount { get; set; }

    public ContenderTargetingIntentions TargetingIntentions { get; private set; }

    public WorldOrientation WorldOrientation
    {
        get
        {
            // WorldOrientation.Undefined means no override, so the army's own orientation is
            // returned; a non-army garrison with no override yields Undefined.
            if (this.overridedWorldOrientation == global::WorldOrientation.Undefined && this.Garrison is Army)
                return ((Army)this.Garrison).WorldOrientation;

            return this.overridedWorldOrientation;
        }
        set
        {
            this.overridedWorldOrientation = value;
        }
    }

    public virtual WorldPosition WorldPosition
    {
        get
        {
            // WorldPosition.Invalid means no override; the positionable entity's live position is
            // used instead.
            if (!this.overridedWorldPosition.IsValid && this.WorldPositionable != null)
                return this.WorldPositionable.WorldPosition;

            return this.overridedWorldPosition;
        }
        set
        {
            this.overridedWorldPosition = value;
        }
    }

    #endregion

    #region Private Properties

    private IWorldPositionable WorldPositionable { get; set; }

    #endregion

    public void Dispose()
    {
        this.Dispose(true);
    }

    public void SetTargetingIntentionForUnit(GameEntityGUID unitGUID, UnitTargetingIntention intention)
    {
        this.TargetingIntentions.SetTargetingIntentionForUnit(unitGUID, intention);
    }

    public UnitTargetingIntention GetTargetingIntentionByUnit(GameEntityGUID unitGUID)
    {
        return this.TargetingIntentions.GetTargetingIntentionByUnit(unitGUID);
    }

    /// <summary>
    /// Throws when no simulation wrapper was resolved for the entity.
    /// </summary>
    public float GetNumberOfReinforcementPoints()
    {
        if(this.wrapper==null)
        {
            throw new InvalidOperationException();
        }

        return this.wrapper.GetPropertyValue(SimulationProperties.ReinforcementPointCount);
    }

    public bool HasEnoughActionPoint(float actionCost)
    {
        if(this.wrapper==null)
        {
            throw new InvalidOperationException();
        }

        float maximumNumberOfActionPoints = this.wrapper.GetPropertyValue(SimulationProperties.MaximumNumberOfActionPoints);
        float actionPointsSpent = this.wrapper.GetPropertyValue(SimulationProperties.ActionPointsSpent);
        // Remaining points are maximum minus spent; with maximum 6 and spent 4, a cost of 2 passes
        // and a cost of 3 fails.
        return actionCost <= (maximumNumberOfActionPoints - actionPointsSpent);
    }

    #region Protected Methods

    protected virtual void Dispose(bool disposing)
    {
        this.ContenderState = ContenderState.Invalid;
        this.Deployment = null;
        this.Garrison = null;
        this.WorldPositionable = null;
    }

    /// <summary>
    /// Throws InvalidOperationException when the GUID is not in the repository. The outputs use
    /// as-casts, so each is null when the entity does not implement that type.
    /// </summary>
    protected virtual void Initialize(GameEntityGUID guid, out IGarrison garrison, out IWorldPositionable worldPositionnable, out SimulationObjectWrapper wrapper)
    {
        IGameService gameService = Services.GetService<IGameService>();
        IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
        IGameEntity gameEntity = null;
        if (!gameEntityRepositoryService.TryGetValue(guid, out gameEntity))
        {
            throw new InvalidOperationException("Invalid game guid.");
        }
        garrison = gameEntity as IGarrison;
        worldPositionnable = gameEntity as IWorldPositionable;
        wrapper = gameEntity as SimulationObjectWrapper;
    }

    #endregion

    #region Private Fields

    private SimulationObjectWrapper wrapper;
    private WorldOrientation overridedWorldOrientation = WorldOrientation.Undefined;
    private WorldPosition overridedWorldPosition = WorldPosition.Invalid;

    #endregion
}
