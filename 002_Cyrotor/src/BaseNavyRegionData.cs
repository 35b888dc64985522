/*
 * Holds navy data for one water region: the region, its fortresses, its neighbouring water and
 * land regions and its commander. The constructor starts all three lists empty. WriteXml writes
 * version 3 and the region index, while ReadXml only consumes the start element.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class BaseNavyRegionData : IXmlSerializable
{
	public BaseNavyCommander RegionCommander { get; set; }

	public bool Foldout { get; set; }

	public int WaterRegionIndex
	{
		get
		{
			// Reads through WaterRegion, so it throws if that region is null.
			return this.WaterRegion.Index;
		}
	}

	public Region WaterRegion { get; set; }

	public List<Fortress> RegionFortress { get; set; }

	public List<Region> NeighbouringWaterRegions { get; set; }

	public List<Region> NeighbouringLandRegions { get; set; }

	public BaseNavyRegionData(Region region)
	{
		this.WaterRegion = region;
		this.NeighbouringLandRegions = new List<Region>();
		this.NeighbouringWaterRegions = new List<Region>();
		this.RegionFortress = new List<Fortress>();
	}

	public virtual void ReadXml(XmlReader reader)
	{
		reader.ReadStartElement();
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteVersionAttribute(3);
		writer.WriteAttributeString<int>("RegionIndex", this.WaterRegionIndex);
	}

	public virtual void DisplayDebug()
	{
	}
}
