/*
 * XML datatable entry holding a priority and simulation layers, like the biome mapping but without
 * prerequisites.
 */
#pragma warning disable 1591

using System;
using System.CodeDom;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using Cyrotor;

using CompilerString = System.String;

public class RiverTypeMapping : DatatableElement
{
	public RiverTypeMapping()
	{
		// Priority defaults to 100 and Layers to an empty array.
		this.Priority = 100;
		this.Layers = new SimulationLayer[0];
	}

	[XmlElement("Layer")]
	public SimulationLayer[] Layers { get; set; }

	[XmlElement("Priority")]
	public int Priority { get; set; }
}
