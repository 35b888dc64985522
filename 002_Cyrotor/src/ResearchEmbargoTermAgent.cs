/*
 * Scores a research embargo as the reverse of the sibling research-agreement term. Reset fetches
 * that agent from the parent group before the base reset. ComputeValue negates its unclamped value
 * and subtracts 0.2 times ResearchChaosScore while a research agreement is active, then clamps to
 * 0 to 1. For example, an agreement value of -0.5 with chaos score 1 and an active agreement gives
 * 0.3. The initial value is always 0.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas.Simulation;
using UnityEngine;
using Cyrotor.Unity.Simulation;

[PersonalityRegistryPath("AI/AgentDefinition/ResearchEmbargoTermAgent/")]
public class ResearchEmbargoTermAgent : DiplomaticTermAgent
{
	public ResearchEmbargoTermAgent()
	{
	}

	public override void Release()
	{
		this.researchAgreementTermAgent = null;
		base.Release();
	}

	public override void Reset()
	{
		this.researchAgreementTermAgent = (base.ParentGroup.GetAgent(AILayer_DiplomacyAmas.AgentNames.ResearchAgreementTermAgent) as ResearchAgreementTermAgent);
		Diagnostics.Assert(this.researchAgreementTermAgent != null);
		base.Reset();
	}

	protected override void ComputeInitValue()
	{
		this.ValueInit = 0f;
	}

	protected override void ComputeValue()
	{
		base.ComputeValue();
		float heuristicValue = -this.researchAgreementTermAgent.GetValueBeforeClamp();
		if (base.DiplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.ResearchAgreement))
		{
			heuristicValue -= 0.2f * base.DiplomaticRelation.ResearchChaosScore;
		}
		this.Value = Mathf.Clamp01(heuristicValue);
	}

	private ResearchAgreementTermAgent researchAgreementTermAgent;
}
