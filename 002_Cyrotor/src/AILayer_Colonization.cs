using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The expansion of a major empire's AI: how many new cities it wants, from the regions worth
/// colonizing that the intelligence helper finds, within what its personality allows at once. An
/// empire that can't colonize (a cultist empire holds one city only) wants none. Each region it
/// wants becomes a Colonization objective on the blackboard (led by a colonization commander, as
/// many at once as it wants cities); an objective whose region someone colonized is cancelled.
/// When the empire has cities and fewer free settlers (in its armies or waiting in its cities'
/// garrisons) than objectives, it asks its cities for a settler (EvaluableMessage_SettlerProduction).
/// </summary>
[PersonalityRegistryPath("AI/MajorEmpire/AIEntity_Empire/AILayer_Colonization")]
public class AILayer_Colonization : AILayerWithObjective, IXmlSerializable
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

	public AILayer_Colonization() : base(AICommanderMissionDefinition.AICommanderCategory.Colonization.ToString())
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

		this.GatherObjectives(base.ObjectiveType, ref this.globalObjectiveMessages);
		this.ValidateMessages(ref this.globalObjectiveMessages);
		for (int index = 0; index < this.regionsToColonize.Count && this.globalObjectiveMessages.Count < this.WantedNewCity; index++)
		{
			int regionIndex = this.regionsToColonize[index].Index;
			if (!this.globalObjectiveMessages.Exists((GlobalObjectiveMessage match) => match.RegionIndex == regionIndex))
			{
				this.globalObjectiveMessages.Add(base.GenerateObjective(regionIndex));
			}
		}

		for (int index = 0; index < this.globalObjectiveMessages.Count; index++)
		{
			this.globalObjectiveMessages[index].TimeOut = 1;
		}

		this.RequestSettler();
	}

	protected override int GetCommanderLimit()
	{
		return this.WantedNewCity;
	}

	/// <summary>
	/// A region is worth its objective while it is land nobody colonized.
	/// </summary>
	protected override bool IsObjectiveValid(StaticString objectiveType, int regionIndex, bool checkLocalPriority = false)
	{
		IWorldAtlasAIHelper worldAtlasAIHelper = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
		Region region = (regionIndex >= 0 && regionIndex < worldAtlasAIHelper.Regions.Length) ? worldAtlasAIHelper.Regions[regionIndex] : null;
		return objectiveType == base.ObjectiveType && region != null && region.IsLand && !region.IsWasteland && !worldAtlasAIHelper.IsRegionColonizedBySomeone(region);
	}

	/// <summary>
	/// Asks the cities for a settler (of the first design the empire may build whose units
	/// colonize) while the objectives outnumber the free settlers, those of its armies and those
	/// waiting in its cities; cancels the request when they don't.
	/// </summary>
	private void RequestSettler()
	{
		Blackboard blackboard = base.AIEntity.AIPlayer.Blackboard;
		EvaluableMessage_SettlerProduction message = blackboard.FindFirst<EvaluableMessage_SettlerProduction>(BlackboardLayerID.Empire, (EvaluableMessage_SettlerProduction match) => match.State == BlackboardMessage.StateValue.Message_InProgress);
		if (message != null && message.EvaluationState != EvaluableMessage.EvaluableMessageState.Pending)
		{
			return;
		}

		DepartmentOfDefense departmentOfDefense = base.AIEntity.Empire.GetAgency<DepartmentOfDefense>();
		int settlers = 0;
		foreach (Army army in departmentOfDefense.Armies)
		{
			settlers += army.IsSettler ? 1 : 0;
		}

		foreach (City city in base.AIEntity.Empire.GetAgency<DepartmentOfTheInterior>().Cities)
		{
			settlers += city.StandardUnits.Count((Unit unit) => unit.CheckUnitAbility(UnitAbility.ReadonlyColonize, -1));
		}

		UnitDesign settlerDesign = null;
		foreach (UnitDesign unitDesign in departmentOfDefense.UnitDesignDatabase.GetAvailableUnitDesignsAsEnumerable())
		{
			if (unitDesign.CheckUnitAbility(UnitAbility.ReadonlyColonize, -1))
			{
				settlerDesign = unitDesign;
				break;
			}
		}

		bool wantsSettler = settlerDesign != null && base.AIEntity.Empire.GetAgency<DepartmentOfTheInterior>().Cities.Count > 0 && this.globalObjectiveMessages.Count > settlers;
		if (!wantsSettler)
		{
			if (message != null)
			{
				message.Cancel();
			}

			return;
		}

		if (message == null)
		{
			message = new EvaluableMessage_SettlerProduction(new HeuristicValue(1f), new HeuristicValue(1f), settlerDesign, -1, 1, AILayer_AccountManager.EconomyAccountName);
			blackboard.AddMessage(message);
		}

		message.Refresh(1f, 1f);
		message.TimeOut = 1;
	}
}
