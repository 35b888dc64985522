/*
 * Keeps an estimated strength for each unit body definition name, defaulting to 0.5 for names not
 * yet seen. ApplyBoost reads the current value through GetStrength and stores the AILayer.Boost
 * result, and WriteXml and ReadXml round-trip the whole map.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Xml;

public class AIBelief_UnitBodyStrength : AIBelief
{
	private const float DefaultStrength = 0.5f;

	private Dictionary<StaticString, float> strengthPerBody;

	public AIBelief_UnitBodyStrength()
	{
		strengthPerBody = new Dictionary<StaticString, float>();
	}

	public AIBelief_UnitBodyStrength(int empireOwner, int empireIndex)
		: base(30, empireOwner, empireIndex)
	{
		strengthPerBody = new Dictionary<StaticString, float>();
	}

	public void ApplyBoost(StaticString unitBodyDefinitionName, float boost)
	{
		strengthPerBody[unitBodyDefinitionName] = AILayer.Boost(GetStrength(unitBodyDefinitionName), boost);
	}

	public override bool Equals(object obj)
	{
		return obj is AIBelief;
	}

	public override int GetHashCode()
	{
		return "AIBelief_UnitBodyStrength".GetHashCode();
	}

	public float GetStrength(StaticString unitBodyDefinitionName)
	{
		// Reading changes state: an unknown name is stored with the default, so WriteXml will also
		// write it out.
		if (!strengthPerBody.ContainsKey(unitBodyDefinitionName))
		{
			strengthPerBody.Add(unitBodyDefinitionName, 0.5f);
			return 0.5f;
		}
		return strengthPerBody[unitBodyDefinitionName];
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		// Count is an attribute of the Strengths element, so it must be read before
		// ReadStartElement moves past that element.
		int attribute = reader.GetAttribute<int>("Count");
		// Clearing first keeps earlier entries out of the restored map; a name repeated inside the
		// XML still makes Add throw.
		strengthPerBody.Clear();
		reader.ReadStartElement("Strengths");
		for (int i = 0; i < attribute; i++)
		{
			StaticString key = (StaticString)reader.ReadElementString<string>("UnitBodyDefinitionName");
			float value = reader.ReadElementString<float>("Value");
			strengthPerBody.Add(key, value);
		}
		reader.ReadEndElement("Strengths");
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("Strengths");
		writer.WriteAttributeString("Count", strengthPerBody.Count);
		foreach (KeyValuePair<StaticString, float> strengthEntry in strengthPerBody)
		{
			writer.WriteElementString("UnitBodyDefinitionName", strengthEntry.Key);
			writer.WriteElementString("Value", strengthEntry.Value);
		}
		writer.WriteEndElement();
	}
}
