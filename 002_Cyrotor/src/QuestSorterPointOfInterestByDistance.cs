/*
 * Orders points of interest by their distance from a reference position, nearest first by default
 * or farthest first. Distances are measured by the world positioning service the caller supplies.
 * The direction is read from an XML attribute.
 */
using Cyrotor;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

public class QuestSorterPointOfInterestByDistance
{
    public QuestSorterPointOfInterestByDistance()
    {
        this.SortBy = QuestSorterPointOfInterestByDistance.SortingType.Nearest;
    }

    public enum SortingType
    {
        Nearest,
        Farest
    }

    [XmlAttribute("PositionToCompareVarName")]
    public string PositionToCompareVarName { get; set; }

    [XmlAttribute("SortBy")]
    public QuestSorterPointOfInterestByDistance.SortingType SortBy { get; set; }

    public IEnumerable<PointOfInterest> Sort(IEnumerable<PointOfInterest> pointOfInterests, WorldPosition referencePosition, IWorldPositionningService worldPositionningService)
    {
        Diagnostics.Assert(worldPositionningService != null);
        // Only non-null entries are counted, so an empty sequence or one holding only nulls logs a
        // warning and returns null.
        if (pointOfInterests.Count((PointOfInterest match) => match != null) == 0)
        {
            Diagnostics.LogWarning("QuestSorterPointOfInterestByDistance: PointOfInterest enumerable is null or empty.");
            return null;
        }
        var list = new List<PointOfInterest>(pointOfInterests);
        if (this.SortBy == QuestSorterPointOfInterestByDistance.SortingType.Farest)
        {
            // Farthest first: multiplying the comparison by -1 reverses it, so distances 3, 7, 5
            // sort as 7, 5, 3. Each comparison asks the service for both distances again.
            list.Sort((PointOfInterest left, PointOfInterest right) => -1 * worldPositionningService.GetDistance(left.WorldPosition, referencePosition).CompareTo(worldPositionningService.GetDistance(right.WorldPosition, referencePosition)));
        }
        else
        {
            // Nearest first gives 3, 5, 7 for the same distances. Ties have no fixed order because
            // List.Sort is not stable.
            list.Sort((PointOfInterest left, PointOfInterest right) => worldPositionningService.GetDistance(left.WorldPosition, referencePosition).CompareTo(worldPositionningService.GetDistance(right.WorldPosition, referencePosition)));
        }
        return list;
    }
}
