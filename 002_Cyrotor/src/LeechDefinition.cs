/*
 * Data-table element that describes a kind of leech, laid out for XmlSerializer. Values held as
 * StaticString or SimulationPath are marked XmlIgnore and mirrored by string properties that carry
 * the XML attribute names and convert in both directions. The two LeechObjectDefinition properties
 * have no attribute, so they are serialized as child elements.
 */
using System.ComponentModel.Design;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class LeechDefinition : IDatatableElement
{
	public class LeechObjectDefinition
	{
		[XmlIgnore]
		public StaticString PropertyName
		{
			get;
			set;
		}

		[XmlIgnore]
		public StaticString DescriptorName
		{
			get;
			set;
		}

		/// <summary>
		/// Uses the same string-mirror pattern as the outer class: the attribute is read and
		/// written as a string and converted to StaticString.
		/// </summary>
		[XmlAttribute("DescriptorName")]
		public string XmlSerializableDescriptorName
		{
			get
			{
				return DescriptorName;
			}
			set
			{
				DescriptorName = value;
			}
		}

		[XmlAttribute("PropertyName")]
		public string XmlSerializablePropertyName
		{
			get
			{
				return PropertyName;
			}
			set
			{
				PropertyName = value;
			}
		}
	}

	[XmlIgnore]
	public StaticString Name
	{
		get;
		set;
	}

	public LeechObjectDefinition LeechedObjectDefinition
	{
		get;
		set;
	}

	public LeechObjectDefinition LeecherObjectDefinition
	{
		get;
		set;
	}

	[XmlIgnore]
	public StaticString LeechedPropertyName
	{
		get;
		set;
	}

	[XmlAttribute]
	public float LeechPercentage
	{
		get;
		set;
	}

	[XmlIgnore]
	public SimulationPath ValidationPath
	{
		get;
		set;
	}

	[XmlAttribute]
	public int Duration
	{
		get;
		set;
	}

	[XmlAttribute("LeechedPropertyName")]
	public string XmlSerializableLeechedPropertyName
	{
		get
		{
			return LeechedPropertyName;
		}
		set
		{
			LeechedPropertyName = value;
		}
	}

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return Name;
		}
		set
		{
			Name = value;
		}
	}

	[XmlAttribute("ValidationPath")]
	public string XmlSerializableValidationPath
	{
		get
		{
			// Serializing requires ValidationPath to be set, because the getter calls ToString on
			// it directly.
			return ValidationPath.ToString();
		}
		set
		{
			ValidationPath = new SimulationPath(value);
		}
	}
}
