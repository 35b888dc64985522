/*
 * XML datatable entry giving a priority, simulation layers and prerequisites. The element name of
 * each prerequisite (path, interpreter or downloadable content) chooses which subclass is created.
 */
#pragma warning disable 1591

using System;
using System.CodeDom;
using System.Xml;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation.Advanced;

using CompilerString = System.String;

public class BiomeTypeMapping : DatatableElement
{
	public BiomeTypeMapping()
	{
		// Priority defaults to 100 and Layers to an empty array when the XML omits them.
		this.Priority = 100;
		this.Layers = new SimulationLayer[0];
	}

	[XmlElement("Layer")]
	public SimulationLayer[] Layers { get; set; }

	[XmlElement("Priority")]
	public int Priority { get; set; }

	[XmlElement(typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(typeof(DownloadableContentPrerequisite), ElementName = "DownloadableContentPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }
}
