/*
 * Names an ability at a level with its parameters, held as StaticString in code; the serializer
 * ignores Name and Parameters and reads and writes them as plain strings through the
 * XmlSerializable properties.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// Names a unit ability at a level, with the parameters the ability takes (read from the
/// databases' xml as a UnitAbilityReference element).
/// </summary>
public struct UnitAbilityReference
{
	public UnitAbilityReference(StaticString name, int level)
	{
		// A struct constructor must assign every field before it can call the property setters;
		// this also leaves Parameters null.
		this = default(UnitAbilityReference);
		this.Name = name;
		this.Level = level;
	}

	public UnitAbilityReference(string name, int level) : this(new StaticString(name), level)
	{
	}

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return (string)this.Name;
		}
		set
		{
			this.Name = value;
		}
	}

	[XmlIgnore]
	public StaticString Name { get; set; }

	[XmlAttribute("Level")]
	public int Level { get; set; }

	[XmlElement(ElementName = "Parameter")]
	public string[] XmlSerializableParameters
	{
		get
		{
			// Null stays null both ways, so a reference without parameters writes no Parameter
			// element.
			if (this.Parameters == null)
			{
				return null;
			}
			return Array.ConvertAll<StaticString, string>(this.Parameters, (StaticString parameter) => (string)parameter);
		}
		set
		{
			this.Parameters = (value == null) ? null : Array.ConvertAll<string, StaticString>(value, (string parameter) => new StaticString(parameter));
		}
	}

	[XmlIgnore]
	public StaticString[] Parameters { get; set; }

	public override string ToString()
	{
		// Name 2 at level 2 gives "Name 2 (2)".
		return string.Format("{0} ({1})", this.Name, this.Level);
	}
}
