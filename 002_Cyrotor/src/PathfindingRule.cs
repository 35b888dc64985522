/*
 * Describes an XML-loaded movement rule that has a default cost and stoppability. Overrides can
 * replace these per movement capacity. An override applies when every capacity bit it lists is
 * present in the mover's capacity. With no overrides array, or none applying, the rule's own
 * values answer.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

public class PathfindingRule : IDatatableElement
{
    [XmlElement(typeof(PathfindingRuleOverride), ElementName = "RuleOverride")]
	public PathfindingRuleOverride[] RuleOverrides { get; set; }
    /// <summary>
    /// The serializer ignores this property; XmlSerializableName carries it as the Name attribute
    /// and wraps the text on load.
    /// </summary>
    [XmlIgnore]
    public Cyrotor.StaticString Name { get; private set; }

    [XmlAttribute("DefaultCost")]
    public float DefaultCost { get; set; }
    [XmlAttribute("IsTileUnstopable")]
    public bool IsTileUnstopable { get; set; }
    [XmlAttribute("OverrideTerrainCost")]
    public bool OverrideTerrainCost { get; set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get
        {
            return this.Name.ToString();
        }
        set
        {
            this.Name = new Cyrotor.StaticString(value);
        }
    }

    public PathfindingRule()
    {
    }

    /// <summary>
    /// Any applying override with OverrideTerrainCost set returns true. Otherwise the rule's own
    /// flag decides.
    /// </summary>
    public bool IsTerrainCostOverrided(PathfindingMovementCapacity movementCapacity)
    {
        if (this.RuleOverrides == null)
        {
            return OverrideTerrainCost;
        }

        for (int i = 0; i < this.RuleOverrides.Length; i++)
        {
            var ruleOverride = this.RuleOverrides[i];

            // This is a subset test. An override for A|B matches a mover with A|B|C but not one
            // with only A. An override listing no capacities matches every mover.
            if ((ruleOverride.MovementCapacities & movementCapacity) == ruleOverride.MovementCapacities &&
                ruleOverride.OverrideTerrainCost)
            {
                return true;
            }
        }
        return OverrideTerrainCost;
    }

    public bool IsStopable(PathfindingMovementCapacity movementCapacity)
    {
        if (this.RuleOverrides == null)
        {
            return !this.IsTileUnstopable;
        }

        bool isStopable = true;
        bool capacitiesFound = false;
        for (int i = 0; i < this.RuleOverrides.Length; i++)
        {
            var ruleOverride = this.RuleOverrides[i];

            if ((ruleOverride.MovementCapacities & movementCapacity) == ruleOverride.MovementCapacities)
            {
                // Results are ANDed, so a single applying override marked unstopable makes the
                // tile unstopable.
                isStopable &= !ruleOverride.IsTileUnstopable;
                capacitiesFound = true;
            }
        }
        if (!capacitiesFound)
        {
            return !IsTileUnstopable;
        }
        return isStopable;
    }

    /// <summary>
    /// Takes the cheapest cost among overrides that pass the height test and match the capacity.
    /// Example: matches costing 3 and 1 give 1. If the only matching override fails its height
    /// test, DefaultCost is returned.
    /// </summary>
    public float GetCost(PathfindingMovementCapacity movementCapacity, int currentTileHeigh)
    {
        if (this.RuleOverrides == null)
        {
            return this.DefaultCost;
        }

        var cost = float.PositiveInfinity;
        bool capacityFound = false;
        for (int i = 0; i < this.RuleOverrides.Length; i++)
        {
            var ruleOverride = this.RuleOverrides[i];
            if (!ruleOverride.CompareHeight(currentTileHeigh))
            {
                continue;
            }

            if ((ruleOverride.MovementCapacities & movementCapacity) == ruleOverride.MovementCapacities)
            {
                cost = System.Math.Min(cost, ruleOverride.Cost);
                capacityFound = true;
            }
        }
        if (!capacityFound)
        {
            return this.DefaultCost;
        }
        return cost;
    }
}
