/*
 * Orders cities by one named simulation property, ascending by default or reversed for descending.
 * Both the property name and the direction come from XML attributes.
 */
using Cyrotor;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

public class QuestSorterCitiesBySimulationProperty
{
    public QuestSorterCitiesBySimulationProperty()
    {
        SortBy = SortingOrderType.Ascending;
    }

    public enum SortingOrderType
    {
        Ascending,
        Descending
    }

    [XmlAttribute("PropertyName")]
    public string PropertyName { get; set; }

    [XmlAttribute("SortBy")]
    public SortingOrderType SortBy { get; set; }

    public IEnumerable<City> Sort(IEnumerable<City> objects)
    {
        if (string.IsNullOrEmpty(PropertyName))
        {
            Diagnostics.LogError("QuestSorterCitiesBySimulationProperty: property name is null or empty.");
            // A missing property name logs an error and yields null rather than an unsorted list,
            // so callers must handle null.
            return null;
        }

        // Counts only non-null cities, so a sequence holding nothing but nulls also returns null
        // with a warning.
        if (objects.Count(match => match != null) == 0)
        {
            Diagnostics.LogWarning("QuestSorterCitiesBySimulationProperty: city enumerable is null or empty.");
            return null;
        }

        var sorted = new List<City>(objects);
        sorted.Sort((left, right) =>
        {
            return left.GetPropertyValue(PropertyName).CompareTo(right.GetPropertyValue(PropertyName));
        });

        // Descending reverses the ascending result. List.Sort is not stable, so cities with equal
        // values have no fixed order in either direction.
        if (SortBy == SortingOrderType.Descending)
        {
            sorted.Reverse();
        }

        return sorted;
    }
}
