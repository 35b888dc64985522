/*
 * Models a pillar placed on the map by an empire. It acts as a line-of-sight entity and projects
 * world effects around its position for a limited number of turns. The constructor fixes its
 * vision values, taking for each the larger of a registry value and its PillarDefinition's value.
 * Activate registers each resolved WorldEffectDefinition with the pillar manager's world effect
 * service under the pillar's GUID, and Deactivate removes everything owned by that GUID, so the
 * two calls form a pair. OnBeginTurn counts RemainingTime down and deactivates the pillar once the
 * time is used up.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using System;

public class Pillar : ILineOfSightEntity, IGameEntity, IGameEntityWithLineOfSight, IGameEntityWithWorldPosition, IWorldPositionable, IWorldEntityMappingOverride
{
    /// <summary>
    /// Cached owner, filled in by the Empire property from EmpireIndex on the first successful
    /// lookup.
    /// </summary>
    protected Empire empire;
    protected PillarManager pillarManager;

    /// <summary>
    /// Built from PillarDefinition's references on the first read of WorldEffectDefinitions; null
    /// means not yet built.
    /// </summary>
    protected WorldEffectDefinition[] worldEffectDefinitions;

    public Pillar(int empireIndex, GameEntityGUID guid, WorldPosition position, PillarDefinition pillarDefinition, PillarManager pillarManager)
    {
        this.empire = null;
        this.EmpireIndex = empireIndex;
        this.GUID = guid;
        this.WorldPosition = position;
        this.PillarDefinition = pillarDefinition;
        this.LineOfSightActive = true;
        // The registry values, with 1 passed as the default argument, act only as floors that the
        // definition's values may raise below.
        this.LineOfSightVisionHeight = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue("Gameplay/Ancillaries/Pillar/LineOfSightVisionHeight", 1);
        this.LineOfSightVisionRange = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue("Gameplay/Ancillaries/Pillar/LineOfSightVisionRange", 1);
        this.LineOfSightDetectionRange = 0;
        this.LineOfSightDirty = true;
        // Each final value is the larger of the two sources. For example, a registry range of 1
        // and a definition range of 3 give 3, while a definition range of 0 leaves 1. Detection
        // range starts at 0, so it ends up as the definition's value, or 0 if that value is
        // negative.
        this.LineOfSightVisionHeight = Math.Max(this.LineOfSightVisionHeight, pillarDefinition.LineOfSightVisionHeight);
        this.LineOfSightVisionRange = Math.Max(this.LineOfSightVisionRange, pillarDefinition.LineOfSightVisionRange);
        this.LineOfSightDetectionRange = Math.Max(this.LineOfSightDetectionRange, pillarDefinition.LineOfSightDetectionRange);
        this.pillarManager = pillarManager;
        // Left null so the first read of WorldEffectDefinitions resolves the definitions from the
        // database.
        this.worldEffectDefinitions = null;
    }

    #region IGameEntity, IGameEntityWithWorldPosition and IGameEntityWithLineOfSight

    /// <summary>
    /// Gets the empire index owner of this game entity.
    /// </summary>
    public int EmpireIndex
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets a value indicating whether the ILineOfSightEntity is active.
    /// </summary>
    public bool LineOfSightActive
    {
        get;
        set;
    }

    /// <summary>
    /// Gets a reference to the LineOfSightData set for this entity.
    /// </summary>
    public LineOfSightData LineOfSightData
    {
        get;
        set;
    }

    /// <summary>
    /// Gets a value indicating whether this instance is dirty.
    /// </summary>
    public bool LineOfSightDirty
    {
        get;
        set;
    }

    /// <summary>
    /// Gets the line of sight vision height.
    /// </summary>
    public int LineOfSightVisionHeight
    {
        get;
        set;
    }

    /// <summary>
    /// Gets the line of sight detection range.
    /// </summary>
    public int LineOfSightDetectionRange
    {
        get;
        set;
    }

    /// <summary>
    /// Gets the line of sight vision range.
    /// </summary>
    public int LineOfSightVisionRange
    {
        get;
        set;
    }

    /// <summary>
    /// Fixed at Public for every pillar.
    /// </summary>
    public VisibilityController.VisibilityAccessibility VisibilityAccessibilityLevel
    {
        get { return VisibilityController.VisibilityAccessibility.Public; }
    }

    /// <summary>
    /// Always 0 for pillars.
    /// </summary>
    int ILineOfSightEntity.EmpireInfiltrationBits
    {
        get { return 0; }
    }

    /// <summary>
    /// Gets a value indicating whether this entity ignores the LineOfSight layer of fog.
    /// </summary>
    bool ILineOfSightEntity.IgnoreFog
    {
        get { return false; }
    }

    /// <summary>
    /// Gets the empire owner of this game entity.
    /// </summary>
    public Empire Empire
    {
        get
        {
            // The lookup runs only while nothing is cached. Each failure logs and returns null
            // without caching, so a later read tries again.
            if (this.empire == null)
            {
                IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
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

                // Any exception from indexing the empires, such as one from an out-of-range
                // EmpireIndex, becomes a logged error and a null result.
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
    } // Empire

    /// <summary>
    /// Turns left before the pillar expires. The constructor does not set it, so it starts at 0
    /// until the owner assigns a value.
    /// </summary>
    public float RemainingTime
    {
        get;
        set;
    }
    #endregion

    #region IGameEntity

    /// <summary>
    /// Gets the unique global identifier for this game entity.
    /// </summary>
    public GameEntityGUID GUID
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the position of the game entity in the game world.
    /// </summary>
    public WorldPosition WorldPosition
    {
        get;
        private set;
    }

    #endregion

    #region Pillar

    public PillarDefinition PillarDefinition
    {
        get;
        private set;
    }

    public WorldEffectDefinition[] WorldEffectDefinitions
    {
        get
        {
            // Built once, and later reads return the same array, so changes to the definition's
            // references after the first read are not picked up.
            if (worldEffectDefinitions == null)
            {
                if (this.PillarDefinition.WorldEffectDefinitionReferences != null)
                {
                    // There is one slot per reference, in reference order. A name not found in the
                    // database is logged, and the loop moves on to the next reference.
                    this.worldEffectDefinitions = new WorldEffectDefinition[this.PillarDefinition.WorldEffectDefinitionReferences.Length];

                    IDatabase<WorldEffectDefinition> database = Databases.GetDatabase<WorldEffectDefinition>(false);
                    Diagnostics.Assert(database != null);

                    for (int i = 0; i < this.PillarDefinition.WorldEffectDefinitionReferences.Length; i++)
                    {
                        if (!database.TryGetValue(this.PillarDefinition.WorldEffectDefinitionReferences[i].Name, out this.worldEffectDefinitions[i]))
                        {
                            Diagnostics.LogError("Wasn't able to find worldEffectDefinition '{0}'", this.PillarDefinition.WorldEffectDefinitionReferences[i].Name);
                        }
                    }
                }
                else
                {
                    // No references gives an empty array, so Activate and HasAnEffectOnPosition
                    // loop zero times.
                    this.worldEffectDefinitions = new WorldEffectDefinition[0];
                }
            }

            return this.worldEffectDefinitions;
        }
    }

    #endregion

    #region PillarEffect - IWorldEntityMappingOverride Members

    /// <summary>
    /// Always succeeds, mapping every pillar to the fixed name "Pillar".
    /// </summary>
    public bool TryResolve(out string mappingName)
    {
        mappingName = "Pillar";
        return true;
    }

    /// <summary>
    /// Reports success with no interpreter context.
    /// </summary>
    public bool TryResolve(out Cyrotor.Unity.Simulation.Advanced.InterpreterContext context)
    {
        context = null;
        return true;
    }

    #endregion

    /// <summary>
    /// Called once per turn. For example, RemainingTime 2 becomes 1 on the first call and 0 on the
    /// second, which counts as expired and triggers Deactivate.
    /// </summary>
    public void OnBeginTurn()
    {
        this.RemainingTime -= 1;
        if (this.IsExpired())
            this.Deactivate();
    }

    public void Activate()
    {
        for (int index = 0; index < this.WorldEffectDefinitions.Length; index++)
        {
            WorldEffectDefinition pillarEffect = this.WorldEffectDefinitions[index];
            // The pillar's GUID is passed as owner so that Deactivate can remove all of these
            // effects in one call.
            this.pillarManager.WorldEffectService.AddWorldEffect(pillarEffect, this.WorldPosition, this.EmpireIndex, this.GUID, null);
        }
    }

    public void Deactivate()
    {
        this.pillarManager.WorldEffectService.RemoveWorldEffectFromOwnerGUID(this.GUID);
    }

    public bool IsExpired()
    {
        // Zero or a negative value counts as expired, and that includes a pillar whose
        // RemainingTime was never set.
        return this.RemainingTime <= 0;
    }

    public bool HasAnEffectOnPosition(WorldPosition position)
    {
        // The distance is computed once and compared against every effect's Range.
        int distance = this.pillarManager.WorldPositionningService.GetDistance(this.WorldPosition, position);
        for (int index = 0; index < this.WorldEffectDefinitions.Length; index++)
        {
            WorldEffectDefinition worldEffectDefinition = this.WorldEffectDefinitions[index];
            // An effect counts only if its prerequisites pass for the owning empire and the
            // position lies within its range. For example, distance 2 against range 2 is inside,
            // and against range 1 it is not. The first match returns true.
            if (worldEffectDefinition.CheckPrerequisites(this.Empire) && worldEffectDefinition.Range >= distance)
                return true;
        }
        return false;
    }
}
