/*
 * Scores a vision-and-map exchange term from attitude and relative exploration. It exposes its
 * unclamped heuristic through GetValueBeforeClamp for the embargo agents that reverse it. The
 * heuristic is 0 while the relation state is Unknown. Otherwise it adds explorationLeadBonus,
 * weighted by how far the receiving empire has explored relative to this one, to the attitude
 * value, then applies multiplier and divides by 100.
 */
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
	/// Unclamped, so it can be negative or above 1. Callers negate it to score embargoes.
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
		// The chaos penalty applies only when neither map nor vision exchange is active, which is
		// the reverse of the condition in VisionAndMapEmbargoTermAgent.
		if (!base.DiplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.MapExchange) && !base.DiplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.VisionExchange))
		{
			heuristicValue -= 0.2f * base.DiplomaticRelation.VisionChaosScore;
		}
		this.Value = Mathf.Clamp01(heuristicValue);
	}

	private float ComputeHeuristicBaseValue()
	{
		Diagnostics.Assert(base.AttitudeScore != null);
		Diagnostics.Assert(base.DiplomaticRelation != null && base.DiplomaticRelation.State != null);
		if (base.DiplomaticRelation.State.Name == DiplomaticRelationState.Names.Unknown)
		{
			return 0f;
		}
		float baseValue = 0f;
		float valueFromAttitude = this.GetValueFromAttitude();
		baseValue += valueFromAttitude;
		IWorldAtlasAIHelper worldAtlasHelper = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
		float ownExplorationRatio = worldAtlasHelper.GetWorldExplorationRatio(base.Empire);
		float receiverExplorationRatio = worldAtlasHelper.GetWorldExplorationRatio(base.EmpireWhichReceives);
		// Each ratio is floored at 0.1, which keeps the divisor above zero. For example, receiver
		// 0.4 and own 0.2 give a lead of 1, so +35 with the default bonus. Receiver 0.2 and own
		// 0.4 give -0.5, so -17.5. The lead is clamped to -1..1 on the next line.
		float explorationLead = Mathf.Max(0.1f, receiverExplorationRatio) / Mathf.Max(0.1f, ownExplorationRatio) - 1f;
		baseValue += this.explorationLeadBonus * Mathf.Clamp(explorationLead, -1f, 1f);
		baseValue *= this.multiplier;
		return baseValue /= 100f;
	}

	[InfluencedByPersonality]
	private float explorationLeadBonus = 35f;

	[InfluencedByPersonality]
	private float multiplier = 1f;
}
