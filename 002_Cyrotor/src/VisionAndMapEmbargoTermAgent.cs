/*
 * Scores a vision-and-map embargo as the reverse of the sibling VisionAndMapExchangeTermAgent's
 * unclamped value, which Reset fetches from the parent group. ComputeValue negates that value and,
 * while map or vision exchange is active, subtracts 0.2 times VisionChaosScore before clamping to
 * 0 to 1. For example, an exchange value of -0.4 with no active exchange gives 0.4. The initial
 * value is always 0.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas.Simulation;
using UnityEngine;
using Cyrotor.Unity.Simulation;

[PersonalityRegistryPath("AI/AgentDefinition/VisionAndMapEmbargoTermAgent/")]
public class VisionAndMapEmbargoTermAgent : DiplomaticTermAgent
{
	public VisionAndMapEmbargoTermAgent()
	{
	}

	public override void Release()
	{
		this.visionAndMapExchangeTermAgent = null;
		base.Release();
	}

	public override void Reset()
	{
		this.visionAndMapExchangeTermAgent = (base.ParentGroup.GetAgent(AILayer_DiplomacyAmas.AgentNames.VisionAndMapExchangeTermAgent) as VisionAndMapExchangeTermAgent);
		Diagnostics.Assert(this.visionAndMapExchangeTermAgent != null);
		base.Reset();
	}

	protected override void ComputeInitValue()
	{
		this.ValueInit = 0f;
	}

	protected override void ComputeValue()
	{
		base.ComputeValue();
		float heuristicValue = -this.visionAndMapExchangeTermAgent.GetValueBeforeClamp();
		if (base.DiplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.MapExchange) || base.DiplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.VisionExchange))
		{
			heuristicValue -= 0.2f * base.DiplomaticRelation.VisionChaosScore;
		}
		this.Value = Mathf.Clamp01(heuristicValue);
	}

	private VisionAndMapExchangeTermAgent visionAndMapExchangeTermAgent;
}
