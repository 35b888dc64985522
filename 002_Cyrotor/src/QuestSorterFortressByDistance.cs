/*
 * Orders fortresses by their distance from a reference position, nearest first by default or
 * farthest first. Distances are measured by the world positioning service passed in by the caller.
 * The direction comes from an XML attribute.
 */
using Cyrotor;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

public class QuestSorterFortressByDistance
{
    public QuestSorterFortressByDistance()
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

    public IEnumerable<Fortress> Sort(IEnumerable<Fortress> fortresses, WorldPosition referencePosition, IWorldPositionningService worldPositionningService)
    {
        Diagnostics.Assert(!(worldPositionningService == null));
        // With no non-null fortress the result is null, returned without a log entry.
        if (fortresses.Count(match => match != null) == 0)
        {
            return null;
        }

        var sorted = new List<Fortress>(fortresses);
        if (SortBy == SortingType.Farest)
        {
            // Farthest first: negating the comparison flips the order, so distances 3, 7, 5 sort
            // as 7, 5, 3. Both distances are recomputed on every comparison, which costs two
            // service calls each time.
            sorted.Sort((left, right) =>
            {
                return -1 * worldPositionningService.GetDistance(left.WorldPosition, referencePosition).CompareTo(worldPositionningService.GetDistance(right.WorldPosition, referencePosition));
            });
        }
        else
        {
            sorted.Sort((left, right) =>
            {
                // Nearest first: distances 3, 7, 5 sort as 3, 5, 7. Equal distances may come out
                // in any order, since List.Sort is not stable.
                return worldPositionningService.GetDistance(left.WorldPosition, referencePosition).CompareTo(worldPositionningService.GetDistance(right.WorldPosition, referencePosition));
            });
        }

        return sorted;
    }
}
