/*
 * Orders villages by their distance from a reference position, nearest first by default or
 * farthest first. The world positioning service supplied by the caller measures the distances. The
 * direction comes from an XML attribute.
 */
using Cyrotor;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

public class QuestSorterVillageByDistance
{
    public QuestSorterVillageByDistance()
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

    public IEnumerable<Village> Sort(IEnumerable<Village> villages, WorldPosition referencePosition, IWorldPositionningService worldPositionningService)
    {
        Diagnostics.Assert(!(worldPositionningService == null));
        // An empty sequence, or one with only null entries, logs a warning and returns null, so
        // callers must handle null.
        if (villages.Count(match => match != null) == 0)
        {
            Diagnostics.LogWarning("QuestSorterVillageByDistance: village enumerable is null or empty.");
            return null;
        }

        var sorted = new List<Village>(villages);
        if (SortBy == SortingType.Farest)
        {
            sorted.Sort((left, right) =>
            {
                // Farthest first: the negated comparison sorts distances 3, 7, 5 as 7, 5, 3. Every
                // comparison makes two fresh distance calls.
                return -1 * worldPositionningService.GetDistance(left.WorldPosition, referencePosition).CompareTo(worldPositionningService.GetDistance(right.WorldPosition, referencePosition));
            });
        }
        else
        {
            sorted.Sort((left, right) =>
            {
                // Nearest first sorts the same distances as 3, 5, 7. Equal distances keep no fixed
                // order, since List.Sort is not stable.
                return worldPositionningService.GetDistance(left.WorldPosition, referencePosition).CompareTo(worldPositionningService.GetDistance(right.WorldPosition, referencePosition));
            });
        }

        return sorted;
    }
}
