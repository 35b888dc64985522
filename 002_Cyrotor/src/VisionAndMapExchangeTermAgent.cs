using Cyrotor;
using Cyrotor.Unity.AI.Amas.Simulation;
using UnityEngine;
using Cyrotor.Unity.Simulation;

[PersonalityRegistryPath("AI/AgentDefinition/VisionAndMapExchangeTermAgent/")]
public class VisionAndMapExchangeTermAgent : DiplomaticTermAgent
{
	public VisionAndMapExchangeTermAgent()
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
		float num = this.ComputeHeuristicBaseValue();
		// Without any active map or vision exchange, vision chaos lowers the score.
		if (!base.DiplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.MapExchange) && !base.DiplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.VisionExchange))
		{
			num -= 0.2f * base.DiplomaticRelation.VisionChaosScore;
		}
		this.Value = Mathf.Clamp01(num);
	}

	private float ComputeHeuristicBaseValue()
	{
		Diagnostics.Assert(base.AttitudeScore != null);
		Diagnostics.Assert(base.DiplomaticRelation != null && base.DiplomaticRelation.State != null);
		if (base.DiplomaticRelation.State.Name == DiplomaticRelationState.Names.Unknown)
		{
			return 0f;
		}
		float num = 0f;
		float valueFromAttitude = this.GetValueFromAttitude();
		num += valueFromAttitude;
		IWorldAtlasAIHelper service = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
		float worldExplorationRatio = service.GetWorldExplorationRatio(base.Empire);
		float worldExplorationRatio2 = service.GetWorldExplorationRatio(base.EmpireWhichReceives);
		// Receiver's exploration ratio over this empire's, minus one, each floored at 0.1 so a
		// zero ratio cannot divide by zero. Example: 0.6 against 0.3 gives 1.0, the full
		// explorationLeadBonus of 35.
		float num3 = Mathf.Max(0.1f, worldExplorationRatio2) / Mathf.Max(0.1f, worldExplorationRatio) - 1f;
		num += this.explorationLeadBonus * Mathf.Clamp(num3, -1f, 1f);
		num *= this.multiplier;
		return num /= 100f;
	}

	[InfluencedByPersonality]
	private float explorationLeadBonus = 35f;

	[InfluencedByPersonality]
	private float multiplier = 1f;
}
