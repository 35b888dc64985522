using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// The exploration of a major empire's AI: each turn it gives the land regions bordering the
/// empire that it has not explored enough, on a continent it can reach, to exploration commanders
/// (one a region, up to the number the personality allows). A region stays worth exploring until
/// the empire has seen the share of it that the layer aims at.
/// </summary>
[PersonalityRegistryPath("AI/MajorEmpire/AIEntity_Empire/AILayer_Exploration")]
public class AILayer_Exploration : AILayerCommanderController
{
	/// <summary>
	/// The share of a region the empire must have seen for it to count as explored.
	/// </summary>
	public static float ExplorationRatioToReach = 0.8f;

	/// <summary>
	/// The regions explored at once.
	/// </summary>
	[InfluencedByPersonality]
	public int MaximumExplorationCommanders = 1;

	public AILayer_Exploration() : base("AILayer_Exploration")
	{
	}

	/// <summary>
	/// A land region that the empire has not explored enough.
	/// </summary>
	public static bool IsRegionValidForExploration(Empire empire, Region region)
	{
		if (empire == null || region == null || !region.IsLand)
		{
			return false;
		}
		IWorldAtlasAIHelper worldAtlasAIHelper = (AIScheduler.Services != null) ? AIScheduler.Services.GetService<IWorldAtlasAIHelper>() : null;
		if (worldAtlasAIHelper == null)
		{
			return false;
		}
		return !worldAtlasAIHelper.IsRegionExplored(empire, region, AILayer_Exploration.ExplorationRatioToReach);
	}

	public override System.Collections.IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		InfluencedByPersonalityAttribute.LoadFieldAndPropertyValues(base.AIEntity.Empire, this);
	}

	public override bool IsActive()
	{
		return base.IsActive() && base.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
	}

	/// <summary>
	/// One commander more for each region to explore that none targets yet, while the empire
	/// explores fewer regions than it may.
	/// </summary>
	protected override void GenerateNewCommander()
	{
		base.GenerateNewCommander();
		IIntelligenceAIHelper intelligenceAIHelper = (AIScheduler.Services != null) ? AIScheduler.Services.GetService<IIntelligenceAIHelper>() : null;
		if (intelligenceAIHelper == null || this.aiCommanders.Count >= this.MaximumExplorationCommanders)
		{
			return;
		}
		List<Region> regions = new List<Region>();
		if (!intelligenceAIHelper.TryGetListOfRegionToExplore(base.AIEntity.Empire, AILayer_Exploration.ExplorationRatioToReach, ref regions))
		{
			return;
		}
		for (int index = 0; index < regions.Count && this.aiCommanders.Count < this.MaximumExplorationCommanders; index++)
		{
			Region region = regions[index];
			if (this.aiCommanders.Exists((AICommander match) => match is AICommander_Exploration && (match as AICommander_Exploration).RegionTarget == region))
			{
				continue;
			}
			AICommander_Exploration commander = new AICommander_Exploration(0UL, region.Index);
			commander.RegionTarget = region;
			commander.Empire = base.AIEntity.Empire;
			commander.AIPlayer = base.AIEntity.AIPlayer;
			this.AddCommander(commander);
		}
	}
}
