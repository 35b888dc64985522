/*
 * Scores a prisoner-exchange term from 0 to 1 for one diplomatic relation. The score is 0 while
 * the relation state is Unknown or War. Otherwise it is (attitude value + baseValue) * multiplier
 * / 100, clamped by both compute methods. For example, attitude 10, baseValue 75 and multiplier 1
 * give 0.85.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas.Simulation;
using UnityEngine;
using Cyrotor.Unity.Simulation;

[PersonalityRegistryPath("AI/AgentDefinition/PrisonerExchangeTermAgent/")]
public class PrisonerExchangeTermAgent : DiplomaticTermAgent
{
	public PrisonerExchangeTermAgent()
	{
	}

	public override void Reset()
	{
		base.Reset();
	}

	protected override void ComputeInitValue()
	{
		base.ComputeInitValue();
		this.ValueInit = Mathf.Clamp01(this.ComputeHeuristicBaseValue());
	}

	protected override void ComputeValue()
	{
		base.ComputeValue();
		this.Value = Mathf.Clamp01(this.ComputeHeuristicBaseValue());
	}

	private float ComputeHeuristicBaseValue()
	{
		Diagnostics.Assert(base.AttitudeScore != null);
		Diagnostics.Assert(base.DiplomaticRelation != null && base.DiplomaticRelation.State != null);
		if (base.DiplomaticRelation.State.Name == DiplomaticRelationState.Names.Unknown)
		{
			return 0f;
		}
		if (base.DiplomaticRelation.State.Name == DiplomaticRelationState.Names.War)
		{
			return 0f;
		}
		float termValue = 0f;
		float valueFromAttitude = this.GetValueFromAttitude();
		termValue += valueFromAttitude;
		termValue += this.baseValue;
		termValue *= this.multiplier;
		// The division by 100 turns the percent-style sum into the 0 to 1 range used by the clamp.
		return termValue /= 100f;
	}

	[InfluencedByPersonality]
	private float baseValue = 75f;

	[InfluencedByPersonality]
	private float multiplier = 1f;
}
