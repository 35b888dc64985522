using Cyrotor;
using UnityEngine;

/// <summary>
/// Rates a commercial agreement: the attitude toward the other empire, plus a bonus for the trade
/// technologies both empires hold, since the agreement pays through their trade routes. The
/// commercial embargo agent reads its unclamped value.
/// </summary>
[PersonalityRegistryPath("AI/AgentDefinition/CommercialAgreementTermAgent/")]
public class CommercialAgreementTermAgent : DiplomaticTermAgent
{
	private DepartmentOfScience myEmpireDepartmentOfScience;

	private DepartmentOfScience theirEmpireDepartmentOfScience;

	[InfluencedByPersonality]
	private float tradeTechnologyBonus = 40f;

	[InfluencedByPersonality]
	private float multiplier = 1f;

	public CommercialAgreementTermAgent()
	{
	}

	/// <summary>
	/// Unclamped score, read by the embargo agent so it can see how far below zero it goes.
	/// </summary>
	public float GetValueBeforeClamp()
	{
		return this.ComputeHeuristicBaseValue();
	}

	public override void Release()
	{
		this.myEmpireDepartmentOfScience = null;
		this.theirEmpireDepartmentOfScience = null;
		base.Release();
	}

	public override void Reset()
	{
		this.myEmpireDepartmentOfScience = base.Empire.GetAgency<DepartmentOfScience>();
		this.theirEmpireDepartmentOfScience = base.EmpireWhichReceives.GetAgency<DepartmentOfScience>();
		Diagnostics.Assert(this.myEmpireDepartmentOfScience != null);
		Diagnostics.Assert(this.theirEmpireDepartmentOfScience != null);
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
		float value = this.ComputeHeuristicBaseValue();
		// Until an agreement is active, past commercial disruptions lower the score by 0.2 per
		// chaos point.
		if (!base.DiplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.CommercialAgreement))
		{
			value -= 0.2f * base.DiplomaticRelation.CommercialChaosScore;
		}
		this.Value = Mathf.Clamp01(value);
	}

	/// <summary>
	/// (attitude + tradeTechnologyBonus × share of the four trade technologies held by both
	/// empires) × multiplier / 100. Unknown and war relations score 0. Example: attitude 20 with
	/// three of four technologies gives (20 + 30) / 100 = 0.5.
	/// </summary>
	private float ComputeHeuristicBaseValue()
	{
		Diagnostics.Assert(base.AttitudeScore != null);
		Diagnostics.Assert(base.DiplomaticRelation != null && base.DiplomaticRelation.State != null);
		if (base.DiplomaticRelation.State.Name == DiplomaticRelationState.Names.Unknown || base.DiplomaticRelation.State.Name == DiplomaticRelationState.Names.War)
		{
			return 0f;
		}
		float value = this.GetValueFromAttitude();
		float technologies = CommercialAgreementTermAgent.CountTradeTechnologies(this.myEmpireDepartmentOfScience) + CommercialAgreementTermAgent.CountTradeTechnologies(this.theirEmpireDepartmentOfScience);
		value += technologies / 4f * this.tradeTechnologyBonus;
		value *= this.multiplier;
		return value / 100f;
	}

	private static float CountTradeTechnologies(DepartmentOfScience departmentOfScience)
	{
		float count = 0f;
		count += (departmentOfScience.GetTechnologyState(TechnologyDefinition.Names.LandTrade) != DepartmentOfScience.ConstructibleElement.State.Researched) ? 0f : 1f;
		count += (departmentOfScience.GetTechnologyState(TechnologyDefinition.Names.SeaTrade) != DepartmentOfScience.ConstructibleElement.State.Researched) ? 0f : 1f;
		return count;
	}
}
