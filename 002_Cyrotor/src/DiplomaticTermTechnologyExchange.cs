/*
 * A term that hands one technology from the providing empire to the receiving one. The constructor
 * requires a technology. Pack and the XML writer store only its name, which Unpack and ReadXml
 * look up again in the ConstructibleElement database. Applying the term unlocks the technology for
 * the receiver only if the provider has researched it at that moment; otherwise it logs an error.
 * Two exchange terms are equal when their technologies share a name.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Xml;

public class DiplomaticTermTechnologyExchange : DiplomaticTerm, IDiplomaticTermManagement
{
	public TechnologyDefinition TechnologyDefinition { get; private set; }

	public DiplomaticTermTechnologyExchange(DiplomaticTermTechnologyExchangeDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, TechnologyDefinition technologyDefinition)
		: base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{
		if (technologyDefinition == null)
		{
			// Every constructed term holds a technology. Only a failed lookup during reading can
			// leave it unset.
			throw new ArgumentNullException("technologyDefinition");
		}
		TechnologyDefinition = technologyDefinition;
	}

	void IDiplomaticTermManagement.ApplyEffects()
	{
		DiplomaticTermTechnologyExchangeDefinition diplomaticTermTechnologyExchangeDefinition = base.Definition as DiplomaticTermTechnologyExchangeDefinition;
		Diagnostics.Assert(diplomaticTermTechnologyExchangeDefinition != null);
		Diagnostics.Assert(base.EmpireWhichProvides != null && base.EmpireWhichReceives != null);
		DepartmentOfScience providerScience = base.EmpireWhichProvides.GetAgency<DepartmentOfScience>();
		DepartmentOfScience receiverScience = base.EmpireWhichReceives.GetAgency<DepartmentOfScience>();
		Diagnostics.Assert(providerScience != null && receiverScience != null);
		if (TechnologyDefinition == null)
		{
			Diagnostics.LogError("DiplomaticTermTechnologyExchange.ApplyEffect failed, the technology definition is null.");
		}
		else if (providerScience.GetTechnologyState(TechnologyDefinition) != DepartmentOfScience.ConstructibleElement.State.Researched)
		{
			Diagnostics.LogError("DiplomaticTermTechnologyExchange.ApplyEffect failed, the technology {0} has not been researched by the empire which provides ({1}).", TechnologyDefinition.Name, base.EmpireWhichProvides);
		}
		else
		{
			receiverScience.UnlockTechnology(TechnologyDefinition, true);
		}
	}

	public override bool CanApply(IDiplomaticContract diplomaticContract, params string[] flags)
	{
		if (!base.CanApply(diplomaticContract))
		{
			return false;
		}
		return true;
	}

	public override bool CheckTermDataValidity()
	{
		if (!base.CheckTermDataValidity())
		{
			return false;
		}
		// A term without a technology is never valid, whatever the base check says.
		if (TechnologyDefinition == null)
		{
			return false;
		}
		return true;
	}

	public override bool Equals(DiplomaticTerm other)
	{
		DiplomaticTermTechnologyExchange diplomaticTermTechnologyExchange = other as DiplomaticTermTechnologyExchange;
		if (diplomaticTermTechnologyExchange == null)
		{
			return false;
		}
		// Only the technology names are compared; the empires are not.
		return this.TechnologyDefinition.Name == diplomaticTermTechnologyExchange.TechnologyDefinition.Name;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		Diagnostics.Assert(this.TechnologyDefinition != null && !StaticString.IsNullOrEmpty(this.TechnologyDefinition.Name));
		// Only the name follows the base data. Unpack reads it back in the same order.
		writer.Write(this.TechnologyDefinition.Name);
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		// The element name matches the one WriteXml writes.
		string name = reader.ReadElementString<string>("TechnologyDefinitionReference");
		IDatabase<ConstructibleElement> database = Databases.GetDatabase<ConstructibleElement>();
		Diagnostics.Assert(database != null);
		ConstructibleElement constructibleElement = null;
		if (!database.TryGetValue(name, out constructibleElement))
		{
			Diagnostics.LogWarning("Can't retrieve constructible element {0}.", name);
			// On a missing name the method returns early, so TechnologyDefinition keeps its
			// earlier value.
			return;
		}
		// An element that is found but is not a TechnologyDefinition leaves the property null,
		// which is logged below.
		this.TechnologyDefinition = (constructibleElement as TechnologyDefinition);
		if (this.TechnologyDefinition == null)
		{
			Diagnostics.LogError("Can't retrieve technology definition {0}.", name);
		}
	}

	public override string ToString()
	{
		// Shows "unknown" in place of the name when no technology is set.
		return string.Format("{0} Technology: {1}", base.ToString(), (this.TechnologyDefinition == null) ? "unknown" : ((string)this.TechnologyDefinition.Name));
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		string name = reader.ReadString();
		IDatabase<ConstructibleElement> database = Databases.GetDatabase<ConstructibleElement>();
		Diagnostics.Assert(database != null);
		if (!database.TryGetValue(name, out ConstructibleElement constructibleElement))
		{
			Diagnostics.LogError("Can't retrieve constructible element {0}.", name);
			// As in ReadXml, TechnologyDefinition is left as it was, but here the failure is
			// logged as an error.
			return;
		}
		this.TechnologyDefinition = (constructibleElement as TechnologyDefinition);
		if (this.TechnologyDefinition == null)
		{
			Diagnostics.LogError("Can't retrieve technology definition {0}.", name);
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		Diagnostics.Assert(this.TechnologyDefinition != null && !StaticString.IsNullOrEmpty(this.TechnologyDefinition.Name));
		writer.WriteElementString<string>("TechnologyDefinitionReference", this.TechnologyDefinition.Name);
	}
}
