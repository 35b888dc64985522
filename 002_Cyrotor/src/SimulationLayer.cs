/*
 * Named, typed layer of weighted string samples read from XML. Name and Type are StaticString
 * values carried as string attributes, and the Samples setter keeps a summed Weight.
 */
#pragma warning disable 1591

using System;
using System.CodeDom;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using Cyrotor;

using CompilerString = System.String;

public class SimulationLayer
{
	SimulationLayer.Sample[] samples = new SimulationLayer.Sample[0];

	public SimulationLayer()
	{
		this.Name = StaticString.Empty;
		this.Type = StaticString.Empty;
	}

	[XmlIgnore]
	public StaticString Name { get; set; }

	[XmlElement("Sample")]
	public SimulationLayer.Sample[] Samples
	{
		get { return this.samples; }
		set
		{
			// Weight is summed only when the array is assigned. For example, weights 3 and 5 give
			// 8, but later edits to an element's weight inside the array are not added.
			this.samples = value;
			this.Weight = 0;
			for (int i = 0; i < this.samples.Length; i++)
			{
				this.Weight += this.samples[i].Weight;
			}
		}
	}

	[XmlIgnore]
	public StaticString Type { get; set; }

	[XmlIgnore]
	public int Weight { get; set; }

	/// <summary>
	/// Converts between string and StaticString so the ignored Name can be serialized as an
	/// attribute.
	/// </summary>
	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get { return this.Name; }
		set { this.Name = value; }
	}

	[XmlAttribute("Type")]
	public string XmlSerializableType
	{
		get { return this.Type; }
		set { this.Type = value; }
	}

	public class Sample
	{
		public Sample()
		{
			this.Value = string.Empty;
		}

		[XmlText()]
		public string Value { get; set; }

		[XmlAttribute("Weight")]
		public int Weight { get; set; }
	}
}
