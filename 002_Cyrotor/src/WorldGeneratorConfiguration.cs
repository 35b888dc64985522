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

	public void ReadXml(XmlReader reader)
	{
		throw new NotSupportedException();
	}

	public virtual void WriteOuterXml(XmlWriter writer, string elementName = null)
	{
		XmlWriter xmlWriter = writer;
		string localName;
		if (!string.IsNullOrEmpty(elementName))
		{
			string text = elementName;
			localName = text;
		}
		else
		{
			string text = "WorldGeneratorConfiguration";
			localName = text;
		}
		xmlWriter.WriteStartElement(localName);
		WriteXml(writer);
		writer.WriteEndElement();
	}

	public void WriteXml(XmlWriter writer)
	{
		writer.WriteElementString("OutputDirectory", OutputDirectory);
		writer.WriteElementString("OutputPath", OutputPath);
		writer.WriteElementString("SettingsPath", SettingsPath);
		writer.WriteStartElement("Properties");
		using (Dictionary<StaticString, string>.Enumerator enumerator = Properties.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<StaticString, string> current = enumerator.Current;
				writer.WriteElementString((string)current.Key, current.Value);
			}
		}
		writer.WriteEndElement();
		List<string> list = new List<string>();
		ISessionService service = Services.GetService<ISessionService>();
		if (service != null && service.Session != null)
		{
			int num = 0;
			string name;
			while (true)
			{
				name = string.Format("Faction{0}", num);
				string lobbyData = service.Session.GetLobbyData<string>(name);
				if (string.IsNullOrEmpty(lobbyData))
				{
					break;
				}
				Faction faction = Faction.Decode(lobbyData);
				if (faction != null)
				{
					list.Add((string)faction.Affinity.Name);
				}
				else
				{
					Diagnostics.LogError("Unable to decode the faction from the given descriptor (empire: {0}, faction descriptor: '{1}').", num, lobbyData);
					list.Add("Undefined");
				}
				num++;
			}
		}
		writer.WriteStartElement("Empires");
		using (List<string>.Enumerator enumerator2 = list.GetEnumerator())
		{
			while (enumerator2.MoveNext())
			{
				string current2 = enumerator2.Current;
				writer.WriteStartElement("Empire");
				writer.WriteAttributeString("Name", current2);
				writer.WriteEndElement();
			}
		}
		writer.WriteEndElement();
		StaticString item = new StaticString("Affinity");
		writer.WriteStartElement("PointOfInterestTemplates");
		IDatabase<PointOfInterestTemplate> database = Databases.GetDatabase<PointOfInterestTemplate>(false);
		if (database != null)
		{
			ISerializationService service2 = Services.GetService<ISerializationService>();
			if (service2 != null)
			{
				XmlSerializer xmlSerializer = service2.GetXmlSerializer<PointOfInterestTemplate>();
				if (xmlSerializer != null)
				{
					XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
					namespaces.Add(string.Empty, string.Empty);
					IDownloadableContentService service3 = Services.GetService<IDownloadableContentService>();
					foreach (PointOfInterestTemplate item2 in database)
					{
						if (item2.Properties != null)
						{
							string value;
							bool flag;
							if (item2.Properties.TryGetValue(item, out value) && service3 != null && service3.TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory.FactionAffinity, value, out flag) && !flag)
							{
								continue;
							}
						}
						xmlSerializer.Serialize(writer, item2, namespaces);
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
