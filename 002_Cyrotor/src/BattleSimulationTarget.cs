using System;
using System.Collections.Generic;

/// <summary>
/// A target is either a fixed tile or a unit. While Unit is set, targeters are forwarded to that
/// unit, and equality matches on either the tile or the unit.
/// </summary>
public class BattleSimulationTarget : IEquatable<BattleSimulationTarget>
{
    /// <summary>
    /// The tile stays WorldPosition.Invalid for this object's whole life, because position is only
    /// set by constructors. DynamicPosition can still follow a unit assigned to Unit later.
    /// </summary>
    public BattleSimulationTarget()
    {
        this.position = WorldPosition.Invalid;
        this.Unit = null;
        this.Neighbours = null;
        this.Targeters = null;
        this.Ignore = false;
    }

    public BattleSimulationTarget(WorldPosition position)
    {
        this.position = position;
        this.Unit = null;
        this.Neighbours = null;
        this.Targeters = null;
        this.Ignore = false;
    }

    /// <summary>
    /// Captures the unit's tile at construction, so StaticPosition keeps that tile while
    /// DynamicPosition follows the unit as it moves.
    /// </summary>
    public BattleSimulationTarget(BattleSimulationUnit target)
    {
        this.position = target.Position;
        this.Unit = target;
        this.Neighbours = null;
        this.Targeters = null;
        this.Ignore = false;
    }

    public BattleSimulationTarget(WorldPosition position, BattleSimulationUnit target)
    {
        this.position = position;
        this.Unit = target;
        this.Neighbours = null;
        this.Targeters = null;
        this.Ignore = false;
    }

    public BattleSimulationTarget(WorldPosition position, BattleSimulationUnit target, bool ignore)
    {
        this.position = position;
        this.Unit = target;
        this.Neighbours = null;
        this.Targeters = null;
        this.Ignore = ignore;
    }

    public List<BattleSimulationTarget> Neighbours { get; set; }
    /// <summary>
    /// Created on the first AddTargeter made while Unit is null, and otherwise left null, so every
    /// reader checks for null first.
    /// </summary>
    public List<BattleSimulationUnit> Targeters { get; private set; }

    public BattleSimulationUnit Unit { get; set; }

    /// <summary>
    /// Example: a target built from a unit on tile A that then moves to tile B reports B here,
    /// while StaticPosition still reports A.
    /// </summary>
    public WorldPosition DynamicPosition { get { return this.Unit == null ? this.StaticPosition : this.Unit.Position; } }
    public WorldPosition StaticPosition { get { return this.position; } }
    public bool Ignore { get; set; }

    public void AddTargeter(BattleSimulationUnit targeter)
    {
        if (this.Unit == null)
        {
            if (Targeters == null)
            {
                Targeters = new List<BattleSimulationUnit>();
            }
            // The Contains check keeps duplicates out, so a unit that targets the same tile twice
            // is counted once.
            if (!Targeters.Contains(targeter))
            {
                Targeters.Add(targeter);
            }
        }
        else
        {
            this.Unit.AddTargeter(targeter);
        }
    }

    public void ClearTargeters()
    {
        if (this.Targeters != null)
        {
            this.Targeters.Clear();
        }
    }
    /// <summary>
    /// The copy shares the Unit reference, tile and Ignore flag, but its Neighbours and Targeters
    /// start null.
    /// </summary>
    public BattleSimulationTarget Duplicate()
    {
        BattleSimulationTarget newTarget = new BattleSimulationTarget(position, Unit, Ignore);
        return newTarget;
    }
    public void Dispose()
    {
        // ClearTargeters only empties this object's own list, so targeters forwarded to the unit
        // stay on the unit. The Neighbours list is cleared in place, which also empties it for
        // anyone holding the same list.
        this.Unit = null;
        if (this.Neighbours != null)
        {
            this.Neighbours.Clear();
        }
        this.ClearTargeters();
    }

    public bool Equals(BattleSimulationTarget other)
    {

        // A tile target and a unit target standing on that tile compare equal, and so do two
        // targets bound to the same unit from different tiles.
        return this.StaticPosition == other.StaticPosition
            || (this.Unit != null && other.Unit == this.Unit);
    }
    public int GetTargetersCountByGroup(byte group)
    {
        int result = 0;

        // A target bound to a unit counts the targeters AddTargeter forwarded to that unit.
        List<BattleSimulationUnit> targeters = (this.Unit != null) ? this.Unit.Targeters : this.Targeters;
        if (targeters != null)
        {
            // Example: targeters in groups 0, 1 and 0 give 2 for group 0.
            for (int i = 0; i < targeters.Count; i++)
            {
                if (targeters[i].Contender.Group == group)
                {
                    ++result;
                }
            }
        }

        return result;
    }

    public void RemoveTargeter(BattleSimulationUnit targeter)
    {
        // A target bound to a unit takes the targeter back from the unit AddTargeter gave it to.
        if (this.Unit != null)
        {
            this.Unit.Targeters.Remove(targeter);
        }
        else if (this.Targeters != null)
        {
            this.Targeters.Remove(targeter);
        }
    }

    public override int GetHashCode()
    {
        // Equals matches on either the tile or the unit, so neither field alone gives a hash
        // that agrees with it for every pair of equal targets.
        return 0;
    }
    WorldPosition position;
}
