/*
 * Serializes a world generator configuration to XML so it can be handed to the generator. It
 * writes three paths, free-form properties, and one empire per faction found in session lobby
 * data. It then writes the point-of-interest templates from the database, skipping those whose
 * affinity fails a downloadable content restriction, and finally the selected scenario. Reading is
 * not supported, so the output is one-way. The scenario part comes from
 * WorldGeneratorScenarioDefinition.Current, so a scenario must be selected before writing for it
 * to appear.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Serialization;
using Cyrotor.Unity.Session;

public class WorldGeneratorConfiguration : IXmlSerializable
{
	/// <summary>
	/// Each key becomes an element name under Properties in WriteXml, with the value as its text.
	/// </summary>
	private Dictionary<StaticString, string> properties = new Dictionary<StaticString, string>();

	public string OutputDirectory
	{
		get;
		set;
	}

	public string OutputPath
	{
		get;
		set;
	}

	/// <summary>
	/// Excluded from automatic serialization because WriteXml writes the dictionary by hand.
	/// </summary>
	[XmlIgnore]
	public Dictionary<StaticString, string> Properties
	{
		get
		{
			return properties;
		}
	}

	public string SettingsPath
	{
		get;
		set;
	}

	/// <summary>
	/// The output paths default to the application's temp directory; the settings file is resolved
	/// through the framework's Path.GetFullPath.
	/// </summary>
	public WorldGeneratorConfiguration()
	{
		OutputDirectory = Application.TempDirectory;
		OutputPath = System.IO.Path.Combine(Application.TempDirectory, "WorldGeneratorOutput.map");
		SettingsPath = Cyrotor.Unity.Framework.Path.GetFullPath("Public/WorldGenerator/WorldGeneratorSettings.xml");
	}

	public XmlSchema GetSchema()
	{
		return null;
	}

	/// <summary>
	/// Configurations can only be written, so any attempt to deserialize one throws.
	/// </summary>
	public void ReadXml(XmlReader reader)
	{
		throw new NotSupportedException();
	}

	/// <summary>
	/// A null or empty elementName falls back to "WorldGeneratorConfiguration" as the wrapper
	/// element.
	/// </summary>
	public virtual void WriteOuterXml(XmlWriter writer, string elementName = null)
	{
		string localName;
		if (!string.IsNullOrEmpty(elementName))
		{
			localName = elementName;
		}
		else
		{
			localName = "WorldGeneratorConfiguration";
		}
		writer.WriteStartElement(localName);
		WriteXml(writer);
		writer.WriteEndElement();
	}

	/// <summary>
	/// The elements are written in a fixed order: the three paths, Properties, Empires,
	/// PointOfInterestTemplates, then an optional Scenario.
	/// </summary>
	public void WriteXml(XmlWriter writer)
	{
		writer.WriteElementString("OutputDirectory", OutputDirectory);
		writer.WriteElementString("OutputPath", OutputPath);
		writer.WriteElementString("SettingsPath", SettingsPath);
		writer.WriteStartElement("Properties");
		using (Dictionary<StaticString, string>.Enumerator propertyEnumerator = Properties.GetEnumerator())
		{
			while (propertyEnumerator.MoveNext())
			{
				KeyValuePair<StaticString, string> property = propertyEnumerator.Current;
				writer.WriteElementString((string)property.Key, property.Value);
			}
		}
		writer.WriteEndElement();
		// Lobby keys Faction0, Faction1, and so on are read until the first missing or empty one.
		// For example, if Faction0 and Faction1 are set but Faction2 is empty, two empires are
		// written; if Faction1 is empty, only one is written.
		List<string> affinityNames = new List<string>();
		ISessionService sessionService = Services.GetService<ISessionService>();
		if (sessionService != null && sessionService.Session != null)
		{
			int empireIndex = 0;
			string name;
			while (true)
			{
				name = string.Format("Faction{0}", empireIndex);
				string lobbyData = sessionService.Session.GetLobbyData<string>(name);
				if (string.IsNullOrEmpty(lobbyData))
				{
					break;
				}
				Faction faction = Faction.Decode(lobbyData);
				if (faction != null)
				{
					affinityNames.Add((string)faction.Affinity.Name);
				}
				else
				{
					// An undecodable descriptor still adds an "Undefined" entry, so later empires
					// keep their positions in the list.
					Diagnostics.LogError("Unable to decode the faction from the given descriptor (empire: {0}, faction descriptor: '{1}').", empireIndex, lobbyData);
					affinityNames.Add("Undefined");
				}
				empireIndex++;
			}
		}
		// Empires is written even without a session, in which case it is empty.
		writer.WriteStartElement("Empires");
		using (List<string>.Enumerator affinityNameEnumerator = affinityNames.GetEnumerator())
		{
			while (affinityNameEnumerator.MoveNext())
			{
				string affinityName = affinityNameEnumerator.Current;
				writer.WriteStartElement("Empire");
				writer.WriteAttributeString("Name", affinityName);
				writer.WriteEndElement();
			}
		}
		writer.WriteEndElement();
		StaticString affinityKey = new StaticString("Affinity");
		// This element is always written, but it stays empty if the database, the serialization
		// service or the serializer is unavailable.
		writer.WriteStartElement("PointOfInterestTemplates");
		IDatabase<PointOfInterestTemplate> database = Databases.GetDatabase<PointOfInterestTemplate>(false);
		if (database != null)
		{
			ISerializationService serializationService = Services.GetService<ISerializationService>();
			if (serializationService != null)
			{
				XmlSerializer xmlSerializer = serializationService.GetXmlSerializer<PointOfInterestTemplate>();
				if (xmlSerializer != null)
				{
					XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
					// Mapping the empty prefix to the empty namespace stops namespace declarations
					// from being added to each serialized template.
					namespaces.Add(string.Empty, string.Empty);
					IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
					foreach (PointOfInterestTemplate pointOfInterestTemplate in database)
					{
						if (pointOfInterestTemplate.Properties != null)
						{
							string affinity;
							bool meetsRestrictions;
							// A template is skipped only when it has an Affinity property, the
							// content service exists, the check succeeds and the restriction is
							// not met. If the check cannot be made, the template is kept.
							if (pointOfInterestTemplate.Properties.TryGetValue(affinityKey, out affinity) && downloadableContentService != null && downloadableContentService.TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory.FactionAffinity, affinity, out meetsRestrictions) && !meetsRestrictions)
							{
								continue;
							}
						}
						xmlSerializer.Serialize(writer, pointOfInterestTemplate, namespaces);
					}
				}
			}
		}
		writer.WriteEndElement();
		if (WorldGeneratorScenarioDefinition.Current != null)
		{
			writer.WriteStartElement("Scenario");
			writer.WriteAttributeString("Name", (string)WorldGeneratorScenarioDefinition.Current.Name);
			if (WorldGeneratorScenarioDefinition.Current.Attributes != null)
			{
				for (int i = 0; i < WorldGeneratorScenarioDefinition.Current.Attributes.Length; i++)
				{
					// Attributes captured by XmlAnyAttribute are copied as they are onto the
					// Scenario element.
					writer.WriteAttributeString(WorldGeneratorScenarioDefinition.Current.Attributes[i].Name, WorldGeneratorScenarioDefinition.Current.Attributes[i].InnerText);
				}
			}
			IDatatableElementWithRuntimeModuleOrigin datatableElementWithRuntimeModuleOrigin = WorldGeneratorScenarioDefinition.Current;
			if (datatableElementWithRuntimeModuleOrigin != null && !string.IsNullOrEmpty(datatableElementWithRuntimeModuleOrigin.RuntimeModuleDirectoryName))
			{
				writer.WriteElementString("DirectoryName", datatableElementWithRuntimeModuleOrigin.RuntimeModuleDirectoryName);
			}
			if (WorldGeneratorScenarioDefinition.Current.Subs != null)
			{
				for (int j = 0; j < WorldGeneratorScenarioDefinition.Current.Subs.Length; j++)
				{
					// Each captured unknown child element is parsed again from its OuterXml as an
					// element fragment and copied verbatim; false means default attributes are not
					// added.
					using (XmlTextReader reader = new XmlTextReader(WorldGeneratorScenarioDefinition.Current.Subs[j].OuterXml, XmlNodeType.Element, null))
					{
						writer.WriteNode(reader, false);
					}
				}
			}
			writer.WriteEndElement();
		}
	}
}
