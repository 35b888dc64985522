/*
 * Holds one XML-loaded exception to a PathfindingRule: the cost, stoppability and terrain-cost
 * flag it imposes, the capacities it covers, and an optional tile-height condition.
 */
using System.Xml.Serialization;

public class PathfindingRuleOverride
{
    public enum TileHeighComparison
    {
        Any,
        Lower,
        Higher,
        Equals,
        LowerOrEqual,
        HigherOrEqual
    }

    [XmlAttribute("Cost")]
    public float Cost { get; set; }
    [XmlAttribute("IsTileUnstopable")]
    public bool IsTileUnstopable { get; set; }

    [XmlAttribute("TileHeigh")]
    public int TileHeigh { get; set; }
    [XmlAttribute("HeightComparison")]
    public TileHeighComparison HeightComparison { get; set; }
    [XmlAttribute("MovementCapacity")]
    public PathfindingMovementCapacity MovementCapacities { get; set; }
    [XmlAttribute("OverrideTerrainCost")]
    public bool OverrideTerrainCost { get; set; }

    public PathfindingRuleOverride()
    {
        // Attributes missing from the XML keep the constructor's values, so an override without
        // HeightComparison applies at any height.
        this.HeightComparison = TileHeighComparison.Any;
    }

    /// <summary>
    /// The tile's height is compared with TileHeigh. With Lower and TileHeigh 2, height 1 passes
    /// and height 2 fails. Any passes, as does any value outside the enum.
    /// </summary>
    public bool CompareHeight(int tileHeight)
    {
        switch (this.HeightComparison)
        {
            case TileHeighComparison.Any:
                break;
            case TileHeighComparison.Lower:
                return tileHeight < this.TileHeigh;
            case TileHeighComparison.Higher:
                return tileHeight > this.TileHeigh;
            case TileHeighComparison.Equals:
                return tileHeight == this.TileHeigh;
            case TileHeighComparison.LowerOrEqual:
                return tileHeight <= this.TileHeigh;
            case TileHeighComparison.HigherOrEqual:
                return tileHeight >= this.TileHeigh;
            default:
                break;
        }
        return true;
    }
}
