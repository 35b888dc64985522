/*
 * Holds a fixed construction cost made of a resource name, a float amount and two flags, read from
 * XML attributes and text or from a binary stream. Every GetValue overload returns the stored
 * Value and ignores its context argument, so the amount never depends on the simulation. The
 * resource name is kept as a StaticString and goes through a string property for both XML and
 * binary I/O.
 */
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Simulation;
public class ConstructionCost : IConstructionCost, IBinarySerializable
{
	[XmlIgnore]
	public StaticString ResourceName { get; private set; }

	/// <summary>
	/// XML reads and writes the resource name through this string property, relying on the implicit
	/// conversions between StaticString and string seen in the getter and setter.
	/// </summary>
	[XmlAttribute(AttributeName = "ResourceName")]
	public string XmlSerializableResourceName
	{
		get
		{
			return this.ResourceName;
		}
		set
		{
			this.ResourceName = value;
		}
	}

	[XmlText]
	public float Value { get; set; }

	[XmlAttribute]
	public bool Instant { get; set; }

	[XmlAttribute]
	public bool InstantOnCompletion { get; set; }

	public ConstructionCost()
	{
		this.Instant = false;
		this.InstantOnCompletion = false;
	}

	public ConstructionCost(StaticString resourceName, float value, bool instant, bool instantOnCompletion)
	{
		this.ResourceName = resourceName;
		this.Value = value;
		this.Instant = instant;
		this.InstantOnCompletion = instantOnCompletion;
	}

	public IConstructionCost Clone()
	{
		return new ConstructionCost(this.ResourceName, this.Value, this.Instant, this.InstantOnCompletion);
	}

	public float GetValue()
	{
		return this.Value;
	}

	public float GetValue(SimulationObject context)
	{
		return this.Value;
	}

	public float GetValue(Cyrotor.Unity.Simulation.Advanced.InterpreterContext context)
	{
		return this.Value;
	}

	/// <summary>
	/// Read order must match Serialize: Instant, InstantOnCompletion, resource name, then Value.
	/// </summary>
	public void Deserialize(BinaryReader reader)
	{
		this.Instant = reader.ReadBoolean();
		this.InstantOnCompletion = reader.ReadBoolean();
		this.XmlSerializableResourceName = reader.ReadString();
		this.Value = reader.ReadSingle();
	}

	public void Serialize(BinaryWriter writer)
	{
		writer.Write(this.Instant);
		writer.Write(this.InstantOnCompletion);
		writer.Write(this.XmlSerializableResourceName);
		writer.Write(this.Value);
	}
}
