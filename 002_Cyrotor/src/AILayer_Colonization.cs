using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The expansion of a major empire's AI: how many new cities it wants, from the regions worth
/// colonizing that the intelligence helper finds, within what its personality allows at once. An
/// empire that can't colonize (a cultist empire holds one city only) wants none.
/// </summary>
[PersonalityRegistryPath("AI/MajorEmpire/AIEntity_Empire/AILayer_Colonization")]
public class AILayer_Colonization : AILayer, IXmlSerializable
{
	/// <summary>
	/// The most new cities the empire wants at once.
	/// </summary>
	[InfluencedByPersonality]
	public int MaximumWantedNewCity = 2;

	/// <summary>
	/// The share of the world the empire wants explored before it rates the regions to colonize.
	/// </summary>
	[InfluencedByPersonality]
	public float ExplorationRatioToReach = 0f;

	private readonly List<Region> regionsToColonize = new List<Region>();

	public AILayer_Colonization()
	{
	}

	/// <summary>
	/// How many new cities the empire wants, refreshed each turn.
	/// </summary>
	public int WantedNewCity { get; private set; }

	/// <summary>
	/// An empire tagged as cultist may found only one city; any other empire may colonize.
	/// </summary>
	public static bool IsAbleToColonize(Empire empire)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}

		if (empire.SimulationObject != null && empire.SimulationObject.Tags.Contains("AffinityCultists"))
		{
			DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
			if (departmentOfTheInterior != null && departmentOfTheInterior.Cities.Count > 0)
			{
				return false;
			}
		}

		return true;
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		InfluencedByPersonalityAttribute.LoadFieldAndPropertyValues(base.AIEntity.Empire, this);
		base.AIEntity.RegisterPass(AIEntity.Passes.RefreshObjectives.ToString(), "AILayer_Colonization_RefreshObjectives", new AIEntity.AIAction(this.RefreshObjectives), this, new StaticString[0]);
		yield break;
	}

	public override bool IsActive()
	{
		return base.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
	}

	public override void ReadXml(XmlReader reader)
	{
		int wantedNewCity = reader.GetAttribute<int>("WantedNewCity");
		base.ReadXml(reader);
		this.WantedNewCity = wantedNewCity;
	}

	public override void Release()
	{
		base.Release();
		this.regionsToColonize.Clear();
		this.WantedNewCity = 0;
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<int>("WantedNewCity", this.WantedNewCity);
		base.WriteXml(writer);
	}

	protected override void RefreshObjectives(StaticString context, StaticString pass)
	{
		base.RefreshObjectives(context, pass);
		this.WantedNewCity = 0;
		this.regionsToColonize.Clear();
		if (!AILayer_Colonization.IsAbleToColonize(base.AIEntity.Empire))
		{
			return;
		}

		IIntelligenceAIHelper intelligenceAIHelper = AIScheduler.Services.GetService<IIntelligenceAIHelper>();
		if (intelligenceAIHelper == null)
		{
			return;
		}

		List<Region> regions = this.regionsToColonize;
		if (intelligenceAIHelper.TryGetListOfRegionToColonize(base.AIEntity.Empire, this.ExplorationRatioToReach, ref regions))
		{
			this.WantedNewCity = Math.Min(regions.Count, Math.Max(0, this.MaximumWantedNewCity));
		}
	}
}
