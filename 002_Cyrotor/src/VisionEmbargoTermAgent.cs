/*
 * Scores a vision embargo from two sibling exchange terms, which Reset fetches from the parent
 * group after the base reset. ComputeValue takes the map-exchange value capped at 0.1 and
 * subtracts the vision-and-map exchange value, both unclamped. While vision exchange is active it
 * also subtracts 0.2 times VisionChaosScore, then clamps to 0 to 1. For example, a map value of
 * 0.5 (capped to 0.1) and a vision-and-map value of -0.3 give 0.4. The initial value is always 0.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas.Simulation;
using UnityEngine;
using Cyrotor.Unity.Simulation;

[PersonalityRegistryPath("AI/AgentDefinition/VisionEmbargoTermAgent/")]
public class VisionEmbargoTermAgent : DiplomaticTermAgent
{
	public VisionEmbargoTermAgent()
	{
	}

	public override void Release()
	{
		this.mapExchangeTermAgent = null;
		this.visionAndMapExchangeTermAgent = null;
		base.Release();
	}

	public override void Reset()
	{
		base.Reset();
		this.mapExchangeTermAgent = (base.ParentGroup.GetAgent(AILayer_DiplomacyAmas.AgentNames.MapExchangeTermAgent) as MapExchangeTermAgent);
		this.visionAndMapExchangeTermAgent = (base.ParentGroup.GetAgent(AILayer_DiplomacyAmas.AgentNames.VisionAndMapExchangeTermAgent) as VisionAndMapExchangeTermAgent);
		Diagnostics.Assert(this.mapExchangeTermAgent != null);
		Diagnostics.Assert(this.visionAndMapExchangeTermAgent != null);
	}

	protected override void ComputeInitValue()
	{
		this.ValueInit = 0f;
	}

	protected override void ComputeValue()
	{
		base.ComputeValue();
		float termValue = Mathf.Min(0.1f, this.mapExchangeTermAgent.GetValueBeforeClamp()) - this.visionAndMapExchangeTermAgent.GetValueBeforeClamp();
		if (base.DiplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.VisionExchange))
		{
			termValue -= 0.2f * base.DiplomaticRelation.VisionChaosScore;
		}
		this.Value = Mathf.Clamp01(termValue);
	}

	private MapExchangeTermAgent mapExchangeTermAgent;

	private VisionAndMapExchangeTermAgent visionAndMapExchangeTermAgent;
}
