using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Datatable entry for a commander mission: its category tags (a commander asks for the first
/// mission whose category holds the tags it wants, e.g. "Defense, Garrison") and the name of the
/// AICommanderMission class that carries it out.
/// </summary>
public class AICommanderMissionDefinition : IDatatableElement
{
	public AICommanderMissionDefinition()
	{
		this.Category = new Tags();
	}

	/// <summary>
	/// The kinds of commanders; a commander's category is also the first tag of the missions it
	/// asks for.
	/// </summary>
	public enum AICommanderCategory
	{
		Undefined,
		Colossus,
		Defense,
		Exploration,
		Forced,
		Patrol,
		Quest,
		Regroup,
		Roaming,
		SettlerBail,
		SiegeBreaker,
		Solitary,
		Colonization
	}

	[XmlIgnore]
	public Tags Category { get; private set; }

	[XmlIgnore]
	public StaticString Name { get; private set; }

	/// <summary>
	/// The class of the mission, an AICommanderMission, by its name.
	/// </summary>
	[XmlAttribute("Type")]
	public string TypeName { get; set; }

	[XmlAttribute("Category")]
	public string XmlSerializableCategory
	{
		get
		{
			return this.Category.ToString();
		}

		set
		{
			this.Category = new Tags();
			this.Category.ParseTags(value);
		}
	}

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}

		set
		{
			this.Name = value;
		}
	}

	/// <summary>
	/// A new mission of the definition's class; null when the name is no AICommanderMission class.
	/// </summary>
	public AICommanderMission CreateMission()
	{
		if (string.IsNullOrEmpty(this.TypeName))
		{
			return null;
		}

		Type type = typeof(AICommanderMission).Assembly.GetType(this.TypeName, false) ?? Type.GetType(this.TypeName, false);
		if (type == null || type.IsAbstract || !typeof(AICommanderMission).IsAssignableFrom(type))
		{
			Diagnostics.LogError("The commander mission '{0}' names no mission class ('{1}').", this.Name, this.TypeName);
			return null;
		}

		return (AICommanderMission)Activator.CreateInstance(type, true);
	}
}
