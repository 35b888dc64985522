using Cyrotor;
using UnityEngine;

/// <summary>
/// Rates a map exchange: the attitude toward the other empire, plus a bonus as large as the other
/// empire's exploration lead (a map from an empire that has seen more of the world is worth more).
/// The embargo agents read its unclamped value.
/// </summary>
[PersonalityRegistryPath("AI/AgentDefinition/MapExchangeTermAgent/")]
public class MapExchangeTermAgent : DiplomaticTermAgent
{
	[InfluencedByPersonality]
	private float explorationLeadBonus = 40f;

	[InfluencedByPersonality]
	private float multiplier = 1f;

	public MapExchangeTermAgent()
	{
	}

	/// <summary>
	/// Unclamped score, read by the embargo agents so they can see how far below zero it goes.
	/// </summary>
	public float GetValueBeforeClamp()
	{
		return this.ComputeHeuristicBaseValue();
	}

	protected override void ComputeInitValue()
	{
		base.ComputeInitValue();
		this.ValueInit = Mathf.Clamp01(this.ComputeHeuristicBaseValue());
	}

	protected override void ComputeValue()
	{
		base.ComputeValue();
		float heuristicValue = this.ComputeHeuristicBaseValue();
		// Until maps are exchanged, past vision disruptions lower the score by 0.2 per chaos point.
		if (!base.DiplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.MapExchange))
		{
			heuristicValue -= 0.2f * base.DiplomaticRelation.VisionChaosScore;
		}
		this.Value = Mathf.Clamp01(heuristicValue);
	}

	/// <summary>
	/// (attitude + explorationLeadBonus × lead) × multiplier / 100, where the lead is the other
	/// empire's exploration ratio over ours minus one, each floored at 0.1, clamped to [-1, 1].
	/// An unknown relation scores 0. Example: attitude 10, ratios 0.4 against 0.2 give
	/// (10 + 40) / 100 = 0.5.
	/// </summary>
	private float ComputeHeuristicBaseValue()
	{
		Diagnostics.Assert(base.AttitudeScore != null);
		Diagnostics.Assert(base.DiplomaticRelation != null && base.DiplomaticRelation.State != null);
		if (base.DiplomaticRelation.State.Name == DiplomaticRelationState.Names.Unknown)
		{
			return 0f;
		}
		float score = this.GetValueFromAttitude();
		IWorldAtlasAIHelper worldAtlasAIHelper = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
		float ourRatio = worldAtlasAIHelper.GetWorldExplorationRatio(base.Empire);
		float theirRatio = worldAtlasAIHelper.GetWorldExplorationRatio(base.EmpireWhichReceives);
		float lead = Mathf.Max(0.1f, theirRatio) / Mathf.Max(0.1f, ourRatio) - 1f;
		score += this.explorationLeadBonus * Mathf.Clamp(lead, -1f, 1f);
		score *= this.multiplier;
		return score / 100f;
	}
}
