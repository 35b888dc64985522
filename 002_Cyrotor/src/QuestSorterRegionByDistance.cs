/*
 * Orders regions by the distance from each region's barycenter to a reference position, nearest
 * first by default or farthest first. The world positioning service passed in measures the
 * distances. The direction is read from an XML attribute.
 */
using Cyrotor;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

public class QuestSorterRegionByDistance
{
    public QuestSorterRegionByDistance()
    {
        SortBy = SortingType.Nearest;
    }

    public enum SortingType
    {
        Nearest,
        Farest
    }

    [XmlAttribute("PositionToCompareVarName")]
    public string PositionToCompareVarName { get; set; }

    [XmlAttribute("SortBy")]
    public SortingType SortBy { get; set; }

    public IEnumerable<Region> Sort(IEnumerable<Region> regions, WorldPosition referencePosition, IWorldPositionningService worldPositionningService)
    {
        Diagnostics.Assert(!(worldPositionningService == null));
        // An empty sequence, or one with only null entries, logs a warning and yields null.
        if (regions.Count(match => match != null) == 0)
        {
            Diagnostics.LogWarning("QuestSorterRegionByDistance: region enumerable is null or empty.");
            return null;
        }

        var sorted = new List<Region>(regions);
        if (SortBy == SortingType.Farest)
        {
            sorted.Sort((left, right) =>
            {
                // Farthest first: the negated comparison sorts barycenter distances 3, 7, 5 as 7,
                // 5, 3. Both distances are recomputed on every comparison.
                return -1 * worldPositionningService.GetDistance(left.Barycenter, referencePosition).CompareTo(worldPositionningService.GetDistance(right.Barycenter, referencePosition));
            });
        }
        else
        {
            sorted.Sort((left, right) =>
            {
                // Nearest first sorts the same distances as 3, 5, 7. Regions at equal distance may
                // come out in any order, since List.Sort is not stable.
                return worldPositionningService.GetDistance(left.Barycenter, referencePosition).CompareTo(worldPositionningService.GetDistance(right.Barycenter, referencePosition));
            });
        }

        return sorted;
    }
}
