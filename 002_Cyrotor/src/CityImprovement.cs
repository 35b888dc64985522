/*
 * Represents a city improvement as a simulation object: its default class and descriptors, offered
 * as effects, come from its definition. It saves to XML as a GUID attribute, then the base
 * simulation content, then the definition name. On load, that name is looked up among the
 * constructible elements. The definition is set only when a match is found; an unknown name logs a
 * warning and leaves CityImprovementDefinition unset.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Path;
using Cyrotor.Path.Generic;

public class CityImprovement : SimulationObjectWrapper, IXmlSerializable, IGameEntity, IDescriptorEffectProvider
{
	Cyrotor.StaticString IDescriptorEffectProvider.DefaultClass
	{
		get
		{
			return this.CityImprovementDefinition.DefaultClass;
		}
	}

	IEnumerable<SimulationDescriptor> IDescriptorEffectProvider.GetDescriptors()
	{
		return this.CityImprovementDefinition.Descriptors;
	}

	/// <summary>
	/// The simulation object is named "CityImprovement#" followed by the GUID, so the name differs
	/// for each GUID.
	/// </summary>
	public CityImprovement(GameEntityGUID guid) : base("CityImprovement#" + guid)
	{
		this.GUID = guid;
	}

	public CityImprovementDefinition CityImprovementDefinition
	{
		get;
		internal set;
	}

	public GameEntityGUID GUID
	{
		get;
		private set;
	}

	public City City
	{
		get;
		set;
	}

	public override void ReadXml(XmlReader reader)
	{
		// The GUID attribute is read before base.ReadXml, mirroring the order WriteXml uses.
		this.GUID = new GameEntityGUID(reader.GetAttribute<ulong>("Guid"));
		base.ReadXml(reader);
		string text = reader.ReadElementString("Definition");
		IDatabase<DepartmentOfIndustry.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfIndustry.ConstructibleElement>(true);
		DepartmentOfIndustry.ConstructibleElement constructibleElement;
		if (database.TryGetValue(text, out constructibleElement))
		{
			// If the entry exists but is not a CityImprovementDefinition, the as cast yields null.
			this.CityImprovementDefinition = (constructibleElement as CityImprovementDefinition);
		}
		else
		{
			Diagnostics.LogWarning("[Database] The city improvement definition '{0}' does not exist. The improvement will be ignored.", new object[]
			{
				text
			});
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("Guid", this.GUID);
		base.WriteXml(writer);
		writer.WriteElementString<Cyrotor.StaticString>("Definition", this.CityImprovementDefinition.Name);
	}
}
