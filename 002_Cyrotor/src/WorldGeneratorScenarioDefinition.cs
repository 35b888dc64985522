/*
 * A scenario definition loaded from a datatable, whose static Current tracks the selected
 * scenario. The Select overloads rebuild the WorldGeneratorOptionDefinition database. They fill it
 * either with the selected scenario's own option definitions or, when resetting, with the entries
 * of that type taken from the general OptionDefinition database. WorldGeneratorConfiguration reads
 * Current when writing its Scenario element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class WorldGeneratorScenarioDefinition : DatatableElement, IDatatableElementWithRuntimeModuleOrigin
{
	/// <summary>
	/// XmlAnyAttribute collects the attributes that no other member maps. Subs does the same for
	/// unknown child elements, and both are copied back out when the configuration is written.
	/// </summary>
	[XmlAnyAttribute]
	public XmlAttribute[] Attributes
	{
		get;
		set;
	}

	[XmlIgnore]
	public static WorldGeneratorScenarioDefinition Current
	{
		get;
		private set;
	}

	[XmlAnyElement]
	public XmlNode[] Subs
	{
		get;
		set;
	}

	[XmlElement("WorldGeneratorOptionDefinition")]
	public WorldGeneratorOptionDefinition[] WorldGeneratorOptionDefinitions
	{
		get;
		set;
	}

	string IDatatableElementWithRuntimeModuleOrigin.RuntimeModuleDirectoryName
	{
		get;
		set;
	}

	/// <summary>
	/// Resets to no scenario. A missing option database is created and filled. An existing one is
	/// left untouched when no scenario is current, unless force is set. Otherwise it is cleared and
	/// refilled with general option entries of the world generator type. This overload always
	/// returns true.
	/// </summary>
	public static bool Select(bool force = false)
	{
		IDatabase<WorldGeneratorOptionDefinition> database = Databases.GetDatabase<WorldGeneratorOptionDefinition>(false);
		if (database == null)
		{
			database = Databases.GetDatabase<WorldGeneratorOptionDefinition>(true);
		}
		else if (Current == null && !force)
		{
			return true;
		}
		database.Clear();
		IDatabase<OptionDefinition> optionDatabase = Databases.GetDatabase<OptionDefinition>(false);
		if (optionDatabase != null)
		{
			List<WorldGeneratorOptionDefinition> list = optionDatabase.Where((OptionDefinition option) => option is WorldGeneratorOptionDefinition).Cast<WorldGeneratorOptionDefinition>().ToList();
			for (int i = 0; i < list.Count; i++)
			{
				WorldGeneratorOptionDefinition optionDefinition = list[i];
				database.Add(optionDefinition);
			}
		}
		Current = null;
		return true;
	}

	/// <summary>
	/// Returns false for a null or empty name, a missing scenario database or an unknown name.
	/// </summary>
	public static bool Select(StaticString name)
	{
		if (!StaticString.IsNullOrEmpty(name))
		{
			IDatabase<WorldGeneratorScenarioDefinition> database = Databases.GetDatabase<WorldGeneratorScenarioDefinition>(false);
			WorldGeneratorScenarioDefinition scenario;
			if (database != null && database.TryGetValue(name, out scenario))
			{
				return Select(scenario);
			}
		}
		return false;
	}

	/// <summary>
	/// Null returns false. Selecting the current scenario returns true without rebuilding anything.
	/// Otherwise the option database is created if needed, cleared, and filled only with this
	/// scenario's options.
	/// </summary>
	public static bool Select(WorldGeneratorScenarioDefinition scenario)
	{
		if (scenario == null)
		{
			return false;
		}
		if (scenario == Current)
		{
			return true;
		}
		IDatabase<WorldGeneratorOptionDefinition> database = Databases.GetDatabase<WorldGeneratorOptionDefinition>(true);
		database.Clear();
		if (scenario.WorldGeneratorOptionDefinitions != null)
		{
			for (int i = 0; i < scenario.WorldGeneratorOptionDefinitions.Length; i++)
			{
				WorldGeneratorOptionDefinition optionDefinition = scenario.WorldGeneratorOptionDefinitions[i];
				database.Add(optionDefinition);
			}
		}
		Current = scenario;
		return true;
	}
}
