/*
 * Maps a constraint element in option XML: its Type and OptionName attributes and any number of
 * child Key elements, each with a Name attribute. Names arrive as strings through the
 * XmlSerializable properties and are held as StaticString for the code that uses them.
 */
using System.Xml.Serialization;
using Cyrotor;

public class OptionDefinitionConstraint
{
	public OptionDefinitionConstraint()
	{
	}

	[XmlElement("Key")]
	public OptionDefinitionConstraint.Key[] Keys { get; set; }

	[XmlIgnore]
	public virtual StaticString OptionName { get; protected set; }

	[XmlAttribute]
	public OptionDefinitionConstraintType Type { get; set; }

	[XmlAttribute("OptionName")]
	public string XmlSerializableName
	{
		get
		{
			return (string)this.OptionName;
		}
		set
		{
			this.OptionName = (StaticString)value;
		}
	}

	public class Key
	{
		public Key()
		{
		}

		[XmlIgnore]
		public virtual StaticString Name { get; protected set; }

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return (string)this.Name;
			}
			set
			{
				this.Name = (StaticString)value;
			}
		}
	}
}
