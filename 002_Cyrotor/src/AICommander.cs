using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// Leads missions toward one goal of an empire's AI (defend a region, explore, patrol...). The
/// commander populates its missions from the mission definitions of its category
/// (PopulationFirstMissionFromCategory), refreshes them each turn, ticks the one it promotes and
/// drops those that are over. A commander with a forced army gives it to its missions.
/// </summary>
public abstract class AICommander : IXmlSerializable
{
	protected AICommander(AICommanderMissionDefinition.AICommanderCategory category)
	{
		this.Category = category;
		this.Missions = new List<AICommanderMission>();
		this.ForceArmyGUID = GameEntityGUID.Zero;
	}

	public AIPlayer AIPlayer { get; set; }

	public AICommanderMissionDefinition.AICommanderCategory Category { get; private set; }

	public Empire Empire { get; set; }

	/// <summary>
	/// The army the commander's missions must use; Zero when they may use any.
	/// </summary>
	public GameEntityGUID ForceArmyGUID { get; set; }

	public List<AICommanderMission> Missions { get; private set; }

	/// <summary>
	/// Stops a mission and drops it.
	/// </summary>
	public void CancelMission(AICommanderMission mission)
	{
		if (mission == null || !this.Missions.Remove(mission))
		{
			return;
		}

		mission.Completion = AICommanderMission.AICommanderMissionCompletion.Cancelled;
		mission.Release();
	}

	/// <summary>
	/// Checks the commander's objective after a mission changed it: the missions that are over are
	/// dropped (every mission when forced), so that PopulateMission can give new ones.
	/// </summary>
	public virtual void CheckObjectiveInProgress(bool forceStop)
	{
		if (!forceStop)
		{
			this.EvaluateMission();
			return;
		}

		for (int index = this.Missions.Count - 1; index >= 0; index--)
		{
			this.CancelMission(this.Missions[index]);
		}
	}

	/// <summary>
	/// Drops the missions that are over (succeeded, failed, interrupted or cancelled).
	/// </summary>
	public virtual void EvaluateMission()
	{
		for (int index = this.Missions.Count - 1; index >= 0; index--)
		{
			switch (this.Missions[index].Completion)
			{
			case AICommanderMission.AICommanderMissionCompletion.Fail:
			case AICommanderMission.AICommanderMissionCompletion.Interrupted:
			case AICommanderMission.AICommanderMissionCompletion.Cancelled:
			case AICommanderMission.AICommanderMissionCompletion.Success:
			{
				AICommanderMission mission = this.Missions[index];
				this.Missions.RemoveAt(index);
				mission.Release();
				break;
			}
			}
		}
	}

	/// <summary>
	/// How much the AI wants to pillage while on this mission, between 0 and 1.
	/// </summary>
	public virtual float GetPillageModifier(AICommanderMission mission)
	{
		return (mission != null) ? AILayer.Boost(0f, mission.PillageBoost) : 0f;
	}

	/// <summary>
	/// The priority of the mission's needs (armies, units), between 0 and 1.
	/// </summary>
	public virtual float GetPriority(AICommanderMission mission)
	{
		return 0f;
	}

	public virtual void Initialize()
	{
	}

	/// <summary>
	/// A commander is done when it has no mission left, or when it is forced to stop.
	/// </summary>
	public virtual bool IsMissionFinished(bool forceStop)
	{
		if (forceStop)
		{
			return true;
		}

		return this.Missions.Count == 0;
	}

	public virtual void Load()
	{
		for (int index = 0; index < this.Missions.Count; index++)
		{
			this.Missions[index].Load();
		}
	}

	/// <summary>
	/// Creates the missions the commander needs.
	/// </summary>
	public abstract void PopulateMission();

	/// <summary>
	/// Creates a mission of the first definition whose category holds the commander's category and
	/// the given one, e.g. "Defense" and "Garrison"; null when there is none.
	/// </summary>
	public AICommanderMission PopulationFirstMissionFromCategory(string category, params object[] parameters)
	{
		Tags tags = new Tags();
		tags.AddTag(this.Category.ToString());
		if (!string.IsNullOrEmpty(category))
		{
			tags.AddTag(category);
		}

		return this.PopulationFirstMissionFromCategory(tags, parameters);
	}

	/// <summary>
	/// Creates a mission of the first definition whose category holds every tag, gives it the
	/// parameters and adds it to the commander's missions; null when there is none.
	/// </summary>
	public AICommanderMission PopulationFirstMissionFromCategory(Tags tags, params object[] parameters)
	{
		IDatabase<AICommanderMissionDefinition> database = Databases.GetDatabase<AICommanderMissionDefinition>(false);
		if (database == null)
		{
			Diagnostics.LogError("The commander missions' database is missing.");
			return null;
		}

		foreach (AICommanderMissionDefinition definition in database)
		{
			if (!definition.Category.Contains(tags))
			{
				continue;
			}

			AICommanderMission mission = definition.CreateMission();
			if (mission == null)
			{
				continue;
			}

			mission.Initialize(this);
			mission.SetParameters(definition, parameters ?? new object[0]);
			this.Missions.Add(mission);
			return mission;
		}

		Diagnostics.LogWarning("No commander mission of category '{0}'.", tags);
		return null;
	}

	/// <summary>
	/// Makes the missions that are not active yet active, in order: from then on the tickable
	/// repository ticks them.
	/// </summary>
	public virtual void PromoteMission()
	{
		for (int index = 0; index < this.Missions.Count; index++)
		{
			AICommanderMission mission = this.Missions[index];
			if (!mission.IsActive && mission.Completion != AICommanderMission.AICommanderMissionCompletion.Cancelled)
			{
				mission.Promote();
			}
		}
	}

	/// <summary>
	/// Reads the commander's attributes, then its missions: each mission is created from its
	/// element's name and initialized with this commander before it reads itself.
	/// </summary>
	public virtual void ReadXml(XmlReader reader)
	{
		this.ForceArmyGUID = (GameEntityGUID)reader.GetAttribute<ulong>("ForceArmyGUID");
		reader.ReadStartElement();
		if (!reader.IsStartElement("Missions"))
		{
			return;
		}

		int count = reader.GetAttribute<int>("Count");
		if (count == 0 || reader.IsEmptyElement())
		{
			reader.Skip();
			return;
		}

		reader.ReadStartElement("Missions");
		for (int index = 0; index < count; index++)
		{
			string typeName = System.Xml.XmlConvert.DecodeName(reader.LocalName);
			System.Type type = typeof(AICommanderMission).Assembly.GetType(typeName, false);
			if (type == null || type.IsAbstract || !typeof(AICommanderMission).IsAssignableFrom(type))
			{
				Diagnostics.LogWarning("No commander mission of type '{0}', the xml node has been skipped.", typeName);
				reader.Skip();
				continue;
			}

			AICommanderMission mission = (AICommanderMission)System.Activator.CreateInstance(type, true);
			mission.Initialize(this);
			reader.ReadElementSerializable<AICommanderMission>(ref mission);
			this.Missions.Add(mission);
		}

		reader.ReadEndElement();
	}

	/// <summary>
	/// Each turn, the missions waiting for the next turn wake up and the finished ones go.
	/// </summary>
	public virtual void RefreshMission()
	{
		for (int index = 0; index < this.Missions.Count; index++)
		{
			if (this.Missions[index].State == TickableState.NoTick && this.Missions[index].Completion != AICommanderMission.AICommanderMissionCompletion.Success)
			{
				this.Missions[index].State = TickableState.NeedTick;
			}
		}

		this.EvaluateMission();
	}

	/// <summary>
	/// Brings the commander's goal up to date before its missions are refreshed.
	/// </summary>
	public virtual void RefreshObjective()
	{
	}

	public virtual void Release()
	{
		for (int index = 0; index < this.Missions.Count; index++)
		{
			this.Missions[index].Release();
		}

		this.Missions.Clear();
		this.AIPlayer = null;
		this.Empire = null;
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("ForceArmyGUID", (ulong)this.ForceArmyGUID);
		writer.WriteStartElement("Missions");
		writer.WriteAttributeString<int>("Count", this.Missions.Count);
		for (int index = 0; index < this.Missions.Count; index++)
		{
			IXmlSerializable mission = this.Missions[index];
			writer.WriteElementSerializable<IXmlSerializable>(ref mission);
		}

		writer.WriteEndElement();
	}
}
