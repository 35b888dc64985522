/*
 * Describes an approval band as an XML datatable element: integer MinimalApproval and
 * MaximalApproval attributes, a name and target class kept as StaticString but serialized through
 * string surrogate properties, and simulation descriptor references resolved when read.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class ApprovalStatus : IDatatableElement
{
	[XmlAttributeAttribute]
	public int MinimalApproval
	{
		get;
		set;
	}

	[XmlAttributeAttribute]
	public int MaximalApproval
	{
		get;
		set;
	}

	[XmlIgnoreAttribute]
	public StaticString Name
	{
		get;
		set;
	}

	/// <summary>
	/// String surrogate for XML; it converts to and from the StaticString Name, which is what other
	/// code reads.
	/// </summary>
	[XmlAttributeAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = value;
		}
	}

	[XmlIgnoreAttribute]
	public StaticString TargetClass
	{
		get;
		set;
	}

	[XmlAttributeAttribute("TargetClass")]
	public string XmlSerializableTargetClass
	{
		get
		{
			return this.TargetClass;
		}
		set
		{
			this.TargetClass = value;
		}
	}
	
	[XmlElementAttribute(ElementName = "SimulationDescriptorReference", Type = typeof(SimulationDescriptorReference))]
	public SimulationDescriptorReference[] SimulationDescriptorReferences
	{
		get;
		set;
	}
	
	[XmlIgnoreAttribute]
	public SimulationDescriptor[] SimulationDescriptors
	{
		get
		{
			// Resolves the XML references through the shared helper, passing the private backing
			// field by reference.
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.simulationDescriptors);
		}
	}
	
	private SimulationDescriptor[] simulationDescriptors;

	public ApprovalStatus()
	{
	}
}
