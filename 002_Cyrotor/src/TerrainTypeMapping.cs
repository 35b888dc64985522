/*
 * XML datatable entry describing a terrain type: its colour, simulation layers, priority, and a
 * tile atlas cell given by X and Y attributes. The orb and weather mappings derive from it.
 */
#pragma warning disable 1591

using System;
using System.CodeDom;
using System.Xml;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Xml;

public class TerrainTypeMapping : DatatableElement
{
	public TerrainTypeMapping()
	{
		// The default colour is opaque magenta (255, 0, 255), used when the XML gives none.
		this.Color = new XmlColor() { Red = 255, Green = 0, Blue = 255, Alpha = Byte.MaxValue };
		this.Priority = 100;
		this.Layers = new SimulationLayer[0];
	}

	[XmlElement("Color")]
	public XmlColor Color { get; set; }

	[XmlElement("Layer")]
	public SimulationLayer[] Layers { get; set; }

	[XmlElement("Priority")]
	public int Priority { get; set; }

	[XmlElement("TileAtlasIndex")]
	public TerrainTypeMapping.XmlTileAtlasIndex TileAtlasIndex { get; set; }

	public class XmlTileAtlasIndex
	{
		[XmlAttribute("X")]
		public short X { get; set; }

		[XmlAttribute("Y")]
		public short Y { get; set; }
	}
}
