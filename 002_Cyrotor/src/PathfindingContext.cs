/*
 * Holds the movement settings one pathfinding request runs with: the owner, the empire, a set of
 * movement capacity flags, movement point figures and a few state flags. The capacity flags come
 * from the "MovementCapacity" descriptors found on one or more simulation objects. Within each
 * object the descriptors add their flags together, and across several objects only the flags that
 * every object has are kept. Both RefreshMovementCapacity overloads reuse the one private
 * descriptors list and clear it before each fill. GenerateContext hands this same instance to the
 * pathfinder as its context.
 */
#region Using Directives

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

using System;
using System.Collections.Generic;
using System.Xml.Serialization;

#endregion

[Diagnostics.Tag("Pathfinding")]
public class PathfindingContext : IPathfindingContextProvider
{
    #region Fields

    /// <summary>
    /// Descriptor type that RefreshMovementCapacity asks each simulation object for; the names
    /// matched in GetPathfindingMovementCapacityFromDescriptor are descriptors of this type.
    /// </summary>
    public static readonly StaticString MovementCapacityDescriptorType = "MovementCapacity";
    public static readonly StaticString MovementCapacityFlyDescriptor = "MovementCapacityFly";
    public static readonly StaticString MovementCapacitySailDescriptor = "MovementCapacitySail";
    public static readonly StaticString MovementCapacityWalkDescriptor = "MovementCapacityWalk";
    public static readonly StaticString HeroSkillPathfinderDescriptor = "HeroSkillLeaderMap18Level1";
    public static readonly StaticString HeroSkillLordOfTheSeaDescriptor = "HeroSkillLeaderMap22Level1";

    /// <summary>
    ///     We will use that list, filled using one of the overloaded RefreshMovementCapacity, for its great capacity and
    ///     our pretty
    ///     poor needs.
    /// </summary>
    private List<SimulationDescriptor> descriptors = new List<SimulationDescriptor>();

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Capacities are computed from the single wrapper, which must not be null. When empire is
    /// null, CanFreeEmbark keeps its default of false.
    /// </summary>
    public PathfindingContext(GameEntityGUID ownerGUID, Empire empire, SimulationObjectWrapper simulationObjectWrapper)
    {
        if (simulationObjectWrapper == null)
        {
            throw new ArgumentNullException("simulationObjectWrapper");
        }

        this.Empire = empire;
        this.OwnerGUID = ownerGUID;
        this.RequestMode = PathfindingManager.RequestMode.Default;

        this.RefreshMovementCapacity(simulationObjectWrapper);

        if (empire != null)
        {
            this.CanFreeEmbark = PathfindingManager.CanFreeEmbark(empire);
        }
    }

    /// <summary>
    /// Takes the capacity flags as given and reads no descriptors. The movement point properties
    /// are not set here, so they stay at the float default of 0, unlike the 1.0 the serialization
    /// constructor uses.
    /// </summary>
    public PathfindingContext(GameEntityGUID ownerGUID, Empire empire, PathfindingMovementCapacity movementCapacities)
    {
        this.Empire = empire;
        this.OwnerGUID = ownerGUID;
        this.MovementCapacities = movementCapacities;
        this.RequestMode = PathfindingManager.RequestMode.Default;

        if (empire != null)
        {
            this.CanFreeEmbark = PathfindingManager.CanFreeEmbark(empire);
        }
    }

    /// <summary>
    /// Capacities are the flags shared by every wrapper in the collection; see the collection
    /// overload of RefreshMovementCapacity.
    /// </summary>
    public PathfindingContext(GameEntityGUID ownerGUID, Empire empire, System.Collections.IEnumerable simulationWrappers)
    {
        if (simulationWrappers == null)
        {
            throw new ArgumentNullException("simulationWrappers");
        }

        this.Empire = empire;
        this.OwnerGUID = ownerGUID;
        this.RequestMode = PathfindingManager.RequestMode.Default;

        this.RefreshMovementCapacity(simulationWrappers);

        if (empire != null)
        {
            this.CanFreeEmbark = PathfindingManager.CanFreeEmbark(empire);
        }
    }

    /// <summary>
    /// Copies every stored value except Greedy and Goal, which start at their defaults. The copy
    /// gets its own empty descriptors list from the field initializer. The argument must not be
    /// null, because its members are read with no check.
    /// </summary>
    public PathfindingContext(PathfindingContext pathfindingContext)
    {
        this.Empire = pathfindingContext.Empire;
        this.OwnerGUID = pathfindingContext.OwnerGUID;
        this.MovementCapacities = pathfindingContext.MovementCapacities;
        this.CurrentMovementRatio = pathfindingContext.CurrentMovementRatio;
        this.CurrentMaximumMovementPoints = pathfindingContext.CurrentMaximumMovementPoints;
        this.MaximumMovementPointsOnLand = pathfindingContext.MaximumMovementPointsOnLand;
        this.MaximumMovementPointsOnWater = pathfindingContext.MaximumMovementPointsOnWater;
        this.RequestMode = pathfindingContext.RequestMode;
        this.IsPrivateers = pathfindingContext.IsPrivateers;
        this.IsCamouflaged = pathfindingContext.IsCamouflaged;
        this.CanFreeEmbark = pathfindingContext.CanFreeEmbark;
    }

    // Serialization constructor
    protected PathfindingContext()
    {
        // Gives a parameterless path for XML serialization. Movement points start at 1.0 here, not
        // 0.
        this.Empire = null;
        this.OwnerGUID = GameEntityGUID.Zero;
        this.MovementCapacities = PathfindingMovementCapacity.None;
        this.CurrentMovementRatio = 0.0f;
        this.CurrentMaximumMovementPoints = 1.0f;
        this.MaximumMovementPointsOnLand = 1.0f;
        this.MaximumMovementPointsOnWater = 1.0f;
        this.RequestMode = PathfindingManager.RequestMode.Default;
        this.IsPrivateers = false;
        this.IsCamouflaged = false;
        this.CanFreeEmbark = false;
    }

    #endregion Constructors

    #region Properties

    #region IPathfindingContextProvider Members

    public bool Greedy { get; set; }

    #endregion IPathfindingContextProvider Members

    public float CurrentMovementRatio { get; set; }

    /// <summary>
    /// Excluded from XML, so a deserialized context has a null Empire until a caller assigns one.
    /// </summary>
    [XmlIgnore]
    public Empire Empire { get; set; }

    public float CurrentMaximumMovementPoints { get; private set; }
    public WorldPosition Goal { get; set; }
    public bool IsPrivateers { get; private set; }
    public float MaximumMovementPointsOnLand { get; private set; }
    public float MaximumMovementPointsOnWater { get; private set; }
    public PathfindingMovementCapacity MovementCapacities { get; private set; }

    public GameEntityGUID OwnerGUID { get; private set; }

    public PathfindingManager.RequestMode RequestMode { get; set; }

    public bool IsCamouflaged { get; set; }

    public bool CanFreeEmbark { get; private set; }

    #endregion Properties

    #region Methods

    public void AddMovementCapacity(PathfindingMovementCapacity pathfindingMovementCapacity)
    {
        // Bitwise OR, so flags already present stay set. For example, Ground plus Water gives
        // Ground|Water.
        this.MovementCapacities |= pathfindingMovementCapacity;
    }

    public void RemoveMovementCapacity(PathfindingMovementCapacity pathfindingMovementCapacity)
    {
        // Clears only the given bits. For example, removing Water from Ground|Water leaves Ground.
        this.MovementCapacities &= ~pathfindingMovementCapacity;
    }

    /// <summary>
    /// Returns this same instance, not a copy, so any change the caller makes also changes this
    /// context.
    /// </summary>
    public PathfindingContext GenerateContext()
    {
        return this;
    }

    #region Refresh

    /// <summary>
    /// Fills the descriptors list with any <see cref="MovementCapacityDescriptorType"/>
    /// on the given simulation object.
    /// </summary>
    /// <param name="simulationObjectWrapper">A simulation object to look for descriptors.</param>
    public void RefreshMovementCapacity(SimulationObjectWrapper simulationObjectWrapper)
    {
        if (simulationObjectWrapper == null)
        {
            throw new ArgumentNullException("simulationObjectWrapper");
        }

        // Starting from All lets the final AND keep exactly the flags gathered below.
        this.MovementCapacities = PathfindingMovementCapacity.All;
        PathfindingMovementCapacity pathfindingMovementCapacity = PathfindingMovementCapacity.None;

        // The list is shared between calls, so it is emptied first to keep descriptors from an
        // earlier object out of this one.
        this.descriptors.Clear();
        // Passed by ref, so the callee may replace the list. That is why it is checked for null
        // before the loop.
        simulationObjectWrapper.FillDescriptorListFromType(MovementCapacityDescriptorType, ref this.descriptors);
        if (this.descriptors != null)
        {
            for (int i = 0; i < this.descriptors.Count; i++)
            {
                pathfindingMovementCapacity |= GetPathfindingMovementCapacityFromDescriptor(this.descriptors[i]);
            }
        }

        // When the FrozenTile global tag is set, an object without the seafaring tag also gets
        // FrozenWater.
        if (SimulationGlobal.GlobalTagsContains(DownloadableContent13.FrozenTile) && !simulationObjectWrapper.SimulationObject.Tags.Contains(DownloadableContent16.TagSeafaring))
        {
            pathfindingMovementCapacity |= PathfindingMovementCapacity.FrozenWater;
        }

        // Because MovementCapacities was All, this leaves exactly the gathered flags. An object
        // with no matching descriptors and no FrozenWater ends with None.
        this.MovementCapacities &= pathfindingMovementCapacity;
    }

    /// <summary>
    /// Fills the descriptors list with any <see cref="MovementCapacityDescriptorType"/> on the
    /// given simulation objects. This one takes a collection of simulation objects.
    /// </summary>
    /// <param name="simulationWrappers">The collection of simulation objects to look for descriptors.</param>
    public void RefreshMovementCapacity(System.Collections.IEnumerable simulationWrappers)
    {
        if (simulationWrappers == null)
        {
            throw new ArgumentNullException("simulationWrappers");
        }

        // An empty collection, or one holding only nulls, leaves the capacities at All.
        this.MovementCapacities = PathfindingMovementCapacity.All;

        // The foreach casts each element to SimulationObjectWrapper, so an element of any other
        // type throws InvalidCastException.
        foreach (SimulationObjectWrapper simulationObjectWrapper in simulationWrappers)
        {
            if (simulationObjectWrapper == null)
            {
                continue;
            }

            // Flags are gathered per object with OR, then ANDed into the running result. Example:
            // an object with Walk and Sail gives Ground|Water, and a second object with only Walk
            // gives Ground, so the result is All & (Ground|Water) & Ground = Ground.
            PathfindingMovementCapacity pathfindingMovementCapacity = PathfindingMovementCapacity.None;

            // Cleared for each object so that one object's descriptors do not carry into the next.
            this.descriptors.Clear();
            simulationObjectWrapper.FillDescriptorListFromType(MovementCapacityDescriptorType, ref this.descriptors);
            if (this.descriptors != null)
            {
                for (int i = 0; i < this.descriptors.Count; i++)
                {
                    pathfindingMovementCapacity |= GetPathfindingMovementCapacityFromDescriptor(this.descriptors[i]);
                }
            }

            if (SimulationGlobal.GlobalTagsContains(DownloadableContent13.FrozenTile) && !simulationObjectWrapper.SimulationObject.Tags.Contains(DownloadableContent16.TagSeafaring))
            {
                pathfindingMovementCapacity |= PathfindingMovementCapacity.FrozenWater;
            }

            // A single object that ends with None makes the whole result None, since AND can only
            // remove flags.
            this.MovementCapacities &= pathfindingMovementCapacity;
        }
    }

    /// <summary>
    /// Overwrites only the movement figures and the two state flags. MovementCapacities,
    /// CanFreeEmbark, Empire and OwnerGUID stay as they were.
    /// </summary>
    public void RefreshProperties(float currentMovementRatio, float maximumMovementPoints, bool isPrivateers, bool isCamouflaged, float maximumMovementPointsOnLand, float maximumMovementPointsOnWater)
    {
        this.CurrentMovementRatio = currentMovementRatio;
        this.CurrentMaximumMovementPoints = maximumMovementPoints;
        this.MaximumMovementPointsOnLand = maximumMovementPointsOnLand;
        this.MaximumMovementPointsOnWater = maximumMovementPointsOnWater;
        this.IsPrivateers = isPrivateers;
        this.IsCamouflaged = isCamouflaged;
    }

    /// <summary>
    /// This gets the <see cref="PathfindingMovementCapacity"/> from the given movement capacity descriptor type.
    /// </summary>
    private static PathfindingMovementCapacity GetPathfindingMovementCapacityFromDescriptor(SimulationDescriptor movementCapacityDescriptor)
    {
        if (movementCapacityDescriptor == null)
        {
            // A null entry in the descriptors list throws here and stops the whole refresh.
            throw new ArgumentNullException("movementCapacityDescriptor");
        }

        // Matches the descriptor's name, cast to string, against fixed names; each known name maps
        // to one capacity flag.
        switch ((string)movementCapacityDescriptor.Name)
        {
            case "MovementCapacityWalk":
                return PathfindingMovementCapacity.Ground;

            case "MovementCapacityFly":
                return PathfindingMovementCapacity.Air;

            case "MovementCapacitySail":
                return PathfindingMovementCapacity.Water;

            case "MovementCapacityRiverSurfer":
                return PathfindingMovementCapacity.RiverSurfer;

            case "MovementCapacityLavaSurfer":
                return PathfindingMovementCapacity.LavaRiverSurfer;

            case "MovementCapacityCrusher":
                return PathfindingMovementCapacity.Crusher;

            case "MovementCapacityAcrobat":
                return PathfindingMovementCapacity.Acrobat;

            case "MovementCapacitySubmersible":
                return PathfindingMovementCapacity.Submersible;

            case "MovementCapacityTidalMastery":
                return PathfindingMovementCapacity.TidalMastery;

            case "MovementCapacityIgnoreFlotsam":
                return PathfindingMovementCapacity.IgnoreFlotsam;

            case "MovementCapacityImprovedRiverSurfer":
                return PathfindingMovementCapacity.ImprovedRiverSurfer;

            case "MovementCapacityForestRunner":
                return PathfindingMovementCapacity.ForestRunner;
        }

        // An unknown name only logs a warning and adds no flag, because the caller combines flags
        // with OR; other descriptors on the same object still count.
        Diagnostics.LogWarning("Unknown movement capacity descriptor {0}.", movementCapacityDescriptor.Name);
        return PathfindingMovementCapacity.None;
    }

    #endregion

    #endregion
}
