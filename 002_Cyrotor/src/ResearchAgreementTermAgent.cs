using Cyrotor;
using UnityEngine;

/// <summary>
/// Rates a research agreement: the attitude toward the other empire, plus a bonus as large as the
/// other empire's lead in research output (an agreement with a stronger researcher brings more).
/// The research embargo agent reads its unclamped value.
/// </summary>
[PersonalityRegistryPath("AI/AgentDefinition/ResearchAgreementTermAgent/")]
public class ResearchAgreementTermAgent : DiplomaticTermAgent
{
	[InfluencedByPersonality]
	private float researchLeadBonus = 40f;

	[InfluencedByPersonality]
	private float multiplier = 1f;

	public ResearchAgreementTermAgent()
	{
	}

	/// <summary>
	/// Unclamped score, read by the embargo agent so it can see how far below zero it goes.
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
		float termValue = this.ComputeHeuristicBaseValue();
		// Until an agreement is active, past research disruptions lower the score by 0.2 per chaos
		// point.
		if (!base.DiplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.ResearchAgreement))
		{
			termValue -= 0.2f * base.DiplomaticRelation.ResearchChaosScore;
		}
		this.Value = Mathf.Clamp01(termValue);
	}

	/// <summary>
	/// (attitude + researchLeadBonus × lead) × multiplier / 100, where the lead is the other
	/// empire's net research over ours minus one, each floored at 1, clamped to [-1, 1]. Unknown
	/// and war relations score 0. Example: attitude 10, research 30 against 20 gives
	/// (10 + 40 × 0.5) / 100 = 0.3.
	/// </summary>
	private float ComputeHeuristicBaseValue()
	{
		Diagnostics.Assert(base.AttitudeScore != null);
		Diagnostics.Assert(base.DiplomaticRelation != null && base.DiplomaticRelation.State != null);
		if (base.DiplomaticRelation.State.Name == DiplomaticRelationState.Names.Unknown || base.DiplomaticRelation.State.Name == DiplomaticRelationState.Names.War)
		{
			return 0f;
		}
		float score = this.GetValueFromAttitude();
		float ourResearch = base.Empire.GetPropertyValue(SimulationProperties.NetEmpireResearch);
		float theirResearch = base.EmpireWhichReceives.GetPropertyValue(SimulationProperties.NetEmpireResearch);
		float lead = Mathf.Max(1f, theirResearch) / Mathf.Max(1f, ourResearch) - 1f;
		score += this.researchLeadBonus * Mathf.Clamp(lead, -1f, 1f);
		score *= this.multiplier;
		return score / 100f;
	}
}
