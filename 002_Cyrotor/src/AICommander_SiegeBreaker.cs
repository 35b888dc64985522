/*
 * Commander for siege-breaker missions on a single region. It keeps the target region object in
 * step with the base region index, and it creates its first mission, tagged with its category and
 * "Offense", only while it has none.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.AI.Sandbox;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AICommander_SiegeBreaker : AICommanderWithObjective, IXmlSerializable
{
	private Region region;

	public AICommander_SiegeBreaker(ulong globalObjectiveID, int regionIndex) : base(AICommanderMissionDefinition.AICommanderCategory.SiegeBreaker, globalObjectiveID, regionIndex)
	{
	}

	/// <summary>
	/// Starts with objective ID 0 and region index 0.
	/// </summary>
	public AICommander_SiegeBreaker() : base(AICommanderMissionDefinition.AICommanderCategory.SiegeBreaker, 0UL, 0)
	{
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
	}

	public Region RegionTarget
	{
		get
		{
			return this.region;
		}
		// Assigning null keeps the previous RegionIndex.
		set
		{
			this.region = value;
			if (value != null)
			{
				base.RegionIndex = value.Index;
			}
		}
	}

	/// <summary>
	/// Passes RegionTarget as the mission parameter; it may be null if only the region index was
	/// set.
	/// </summary>
	public override void PopulateMission()
	{
		if (base.Missions.Count > 0)
		{
			return;
		}
		Tags tags = new Tags();
		tags.AddTag(base.Category.ToString());
		tags.AddTag("Offense");
		base.PopulationFirstMissionFromCategory(tags, new object[]
		{
			this.RegionTarget
		});
	}
}
