/*
 * Base runtime instance of a world effect: one effect definition applied by an owner at a map
 * position on behalf of an empire. Initialize must be called first, since it stores the position,
 * owner GUID, definition and manager that the other members read. Activate, Deactivate,
 * OnBeginTurn and the XML hooks do nothing here, and subclasses such as
 * WorldEffect_MovementCostModifier override them to change game state.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;

public class WorldEffect : IXmlSerializable
{
    /// <summary>
    /// Cached owner, resolved from EmpireIndex by the Empire property.
    /// </summary>
    protected Empire empire;

    public WorldEffect()
    { }

    public virtual void ReadXml(XmlReader reader)
    { }

    public virtual void WriteXml(XmlWriter writer)
    { }

    #region World Effect

    public WorldPosition WorldPosition
    {
        get;
        private set;
    }

    public GameEntityGUID OwnerGUID
    {
        get;
        private set;
    }

    public WorldEffectDefinition WorldEffectDefinition
    {
        get;
        private set;
    }

    public WorldEffectManager WorldEffectManager
    {
        get;
        private set;
    }

    public Empire Empire
    {
        get
        {
            // A failed lookup logs, returns null and leaves the cache empty, so the next read
            // retries.
            if (this.empire == null)
            {
                IGameService gameService = Services.GetService<IGameService>();
                if (gameService == null)
                {
                    Diagnostics.LogError(string.Format("Cannot retreive the game service."));
                    return null;
                }

                Game game = gameService.Game as Game;
                if (game == null)
                {
                    Diagnostics.LogError(string.Format("GameService.Game isn't a Game instance."));
                    return null;
                }

                try
                {
                    this.empire = game.Empires[this.EmpireIndex];
                }
                catch
                {
                    Diagnostics.LogError(string.Format("EmpireIndex is invalid."));
                    return null;
                }
            }

            return this.empire;
        }
    }

    #endregion

    #region Pillar Effect

    /// <summary>
    /// Set only through Initialize, and the Empire property uses it to index the game's empires.
    /// </summary>
    public int EmpireIndex
    {
        get;
        private set;
    }

    public virtual void Activate()
    { }

    public virtual void Deactivate()
    { }

    #endregion

    public virtual void OnBeginTurn()
    { }

    /// <summary>
    /// Needs Initialize to have set WorldEffectManager and WorldEffectDefinition. Returns true when
    /// the owning empire passes the prerequisites and the position is within Range; for example,
    /// distance 3 with Range 3 is within range.
    /// </summary>
    public bool HasAnEffectOnPosition(WorldPosition position)
    {
        int distance = this.WorldEffectManager.WorldPositionningService.GetDistance(this.WorldPosition, position);
        return this.WorldEffectDefinition.CheckPrerequisites(this.Empire) && this.WorldEffectDefinition.Range >= distance;
    }

    /// <summary>
    /// Stores references only and does not activate the effect; it must run before any other member
    /// is used.
    /// </summary>
    public virtual void Initialize(int empireIndex, WorldPosition position, GameEntityGUID ownerGUID, WorldEffectDefinition worldEffectDefinition, WorldEffectManager worldEffectManager)
    {
        this.EmpireIndex = empireIndex;
        this.WorldEffectDefinition = worldEffectDefinition;
        this.WorldPosition = position;
        this.WorldEffectManager = worldEffectManager;
        this.OwnerGUID = ownerGUID;
    }
}
