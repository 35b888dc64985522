using System;
using System.Xml.Serialization;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor;

/// <summary>
/// XML data entry for one alteration, keyed by Name, which must equal the alteration class name
/// that AddAlteration resolves.
/// </summary>
[Serializable]
[XmlType("Alteration")]
public class AlterationData : IDatatableElement
{
	[Serializable]
	[XmlType("IncompatibleAlteration")]
	public class IncompatibleAlteration
	{
		/// <summary>
		/// StaticString is not serialized directly; the string wrapper below carries it through the
		/// XML attribute.
		/// </summary>
		[XmlIgnore]
		public StaticString Name { get; set; }

		/// <summary>
		/// Gets or sets the 'Name' for serialization compliance.
		/// </summary>
		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get { return this.Name; }
			set { this.Name = value; }
		}
	}
	
	[Serializable]
	[XmlType("AnnulationAlteration")]
	public class AnnulationAlteration
	{
		[XmlIgnore]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the 'Name' for serialization compliance.
		/// </summary>
		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get { return this.Name; }
			set { this.Name = value; }
		}
	}

	[XmlIgnore]
	public Cyrotor.StaticString Name { get; set; }

	/// <summary>
	/// Gets or sets the 'Name' for serialization compliance.
	/// </summary>
	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get { return this.Name; }
		set { this.Name = value; }
	}
	
	[XmlAttribute("Prefab")]
	public string PrefabPath { get; set; }
	
	/// <summary>
	/// Defaults to 0 (LowestPriority) when the attribute is absent.
	/// </summary>
	[XmlAttribute("Priority")]
	public int Priority { get; set; }
	
	/// <summary>
	/// Names here block this alteration from being added while any of them is present.
	/// </summary>
	[XmlElement("IncompatibleAlteration")]
	public IncompatibleAlteration[] IncompatibleAlterations { get; set; }

	/// <summary>
	/// Names here are removed when this alteration is added.
	/// </summary>
	[XmlElement("AnnulationAlteration")]
	public AnnulationAlteration[] AnnulationAlterations { get; set; }
}
