/*
 * Describes where an AI may travel safely, using lists of safe and unsafe region indexes and a
 * pathfinding context that blacklists the unsafe regions.
 */
using System.Collections.Generic;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AISafetyData : IXmlSerializable
{
    public AISafetyData()
    {
        this.SafeRegionIndexes = new List<int>();
        this.UnsafeRegionIndexes = new List<int>();

        //For now, only pathfinding around the unsafe regions
        this.SafePathfindingContext = new PathfindingWorldContext(null, null);
        // The context holds this same list instance, so adding to UnsafeRegionIndexes changes what
        // it avoids. Assigning a new list through the setter does not update the context.
        this.SafePathfindingContext.RegionIndexList = this.UnsafeRegionIndexes;
        this.SafePathfindingContext.RegionIndexListType = PathfindingWorldContext.RegionListType.RegionBlackList;
    }

    public bool CanGoOnWater { get; set; }
    public PathfindingWorldContext SafePathfindingContext { get; set; }
    public List<int> SafeRegionIndexes { get; set; }

    public List<int> UnsafeRegionIndexes { get; set; }

    public virtual void ReadXml(XmlReader reader)
    {
    }

    public virtual void WriteXml(XmlWriter writer)
    {
    }
}
