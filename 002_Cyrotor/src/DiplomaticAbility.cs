/*
 * Records one use of a diplomatic ability: its definition, the turn it was activated and an active
 * flag. WriteXml stores the definition by its name, and ReadXml looks that name up in the
 * definition database, so reloading depends on the name still being a key there.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Xml.Serialization;
using System.Linq.Expressions;
using System.Xml;

public class DiplomaticAbility : IXmlSerializable
{
	public DiplomaticAbility()
	{
		Definition = null;
		ActivationTurn = -1;
	}
	public DiplomaticAbility(DiplomaticAbilityDefinition definition, int activationTurn)
	{
		Definition = definition;
		ActivationTurn = activationTurn;
	}
	public void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		IDatabase<DiplomaticAbilityDefinition> database = Databases.GetDatabase<DiplomaticAbilityDefinition>(false);
		string attribute = reader.GetAttribute<string>("Name");
		DiplomaticAbilityDefinition value;
		// A failed lookup is only logged; reading goes on, and Definition gets whatever the lookup
		// left in value.
		if (!database.TryGetValue(attribute, out value))
		{
			Cyrotor.Diagnostics.LogError("Can't retrieve the diplomatic ability {0}.", new object[]
			{
				attribute
			});
		}
		Definition = value;
		ActivationTurn = reader.GetAttribute<int>("ActivationTurn");
		IsActive = reader.GetAttribute<bool>("IsActive");
		// Attributes are read first because ReadStartElement moves the reader past the element's
		// start tag.
		reader.ReadStartElement();
	}
	public void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		writer.WriteAttributeString<string>("Name", Name);
		writer.WriteAttributeString<int>("ActivationTurn", ActivationTurn);
		writer.WriteAttributeString<bool>("IsActive", IsActive);
	}
	public DiplomaticAbilityDefinition Definition { get; private set; }
	public int ActivationTurn { get; private set; }
	public bool IsActive { get; set; }
	public Cyrotor.StaticString Name
	{
		get
		{
			if (Definition == null)
			{
				return Cyrotor.StaticString.Empty;
			}
			return Definition.Name;
		}
	}
}
