/*
 * Rates how far the conversion account is short of the prestige (empire points) that conversion
 * requests ask for, clamped to the agent's range. Initialize caches the empire, its AI entity and
 * the sibling NetEmpirePrestige agent, then loads the personality-driven fields. Reset must run
 * before the compute methods. It disables the agent unless the empire has the conversion trait, an
 * account manager and account info, and it reads the conversion account's credit and ratio. It
 * also takes the largest priority-weighted need from ConversionNeedPrestigeMessage blackboard
 * messages. ComputeInitValue reads net empire points from the simulation, while ComputeValue uses
 * the sibling agent's unnormalized value.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using UnityEngine;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;

[PersonalityRegistryPath("AI/AgentDefinition/ConversionNeedPrestigeRatioAgent/")]
public class ConversionNeedPrestigeRatioAgent : SimulationAgent
{
	public ConversionNeedPrestigeRatioAgent()
	{
	}

	public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
	{
		base.Initialize(agentDefinition, parentGroup);
		AIPlayer_MajorEmpire aiplayer_MajorEmpire = base.ContextObject as AIPlayer_MajorEmpire;
		if (aiplayer_MajorEmpire == null)
		{
			Cyrotor.Diagnostics.LogError("The agent context object is not an ai player.");
			return;
		}
		this.empire = aiplayer_MajorEmpire.MajorEmpire;
		if (this.empire == null)
		{
			Cyrotor.Diagnostics.LogError("Can't retrieve the empire.");
			return;
		}
		this.aiEntityEmpire = aiplayer_MajorEmpire.GetEntity<AIEntity_Empire>();
		Cyrotor.Diagnostics.Assert(this.aiEntityEmpire != null);
		Cyrotor.Diagnostics.Assert(base.ParentGroup != null);
		this.netEmpirePrestigeAgent = (base.ParentGroup.GetAgent(AILayer_ResourceAmas.AgentNames.NetEmpirePrestige) as SimulationNormalizedAgent);
		Cyrotor.Diagnostics.Assert(this.netEmpirePrestigeAgent != null);
		// Overwrites the InfluencedByPersonality fields below from the empire's personality, so
		// those field values are only defaults.
		InfluencedByPersonalityAttribute.LoadFieldAndPropertyValues(this.aiEntityEmpire.Empire, this);
	}

	public override void Release()
	{
		this.empire = null;
		this.aiEntityEmpire = null;
		this.netEmpirePrestigeAgent = null;
		this.blackboard = null;
		base.Release();
	}

	public override void Reset()
	{
		// Without the conversion trait the agent is switched off and none of the account or
		// message state is refreshed.
		bool hasConversionTrait = this.empire.SimulationObject.Tags.Contains(AILayer_Village.TagConversionTrait);
		if (!hasConversionTrait)
		{
			base.Enable = false;
			return;
		}
		AIPlayer_MajorEmpire aiplayer_MajorEmpire = base.ContextObject as AIPlayer_MajorEmpire;
		if (aiplayer_MajorEmpire == null)
		{
			Cyrotor.Diagnostics.LogError("The agent context object is not an ai player.");
			return;
		}
		this.blackboard = aiplayer_MajorEmpire.Blackboard;
		if (this.blackboard == null)
		{
			Cyrotor.Diagnostics.LogError("Can't retrieve the empire blackboard.");
			base.Enable = false;
			return;
		}
		AILayer_AccountManager accountManager = this.aiEntityEmpire.GetLayer<AILayer_AccountManager>();
		if (accountManager == null)
		{
			base.Enable = false;
			return;
		}
		// Fills conversionAccountCredit and conversionAccountRatio, which both compute methods
		// use.
		if (!accountManager.TryGetAccountInfos(AILayer_AccountManager.ConversionAccountName, DepartmentOfTheTreasury.Resources.EmpirePoint, out this.conversionAccountCredit, out this.conversionAccountRatio))
		{
			Cyrotor.Diagnostics.LogError("Can't get resource account credit.");
			base.Enable = false;
			return;
		}
		// Reset on every Reset so an old request does not persist. With no messages it stays 0, so
		// missing prestige is never positive and both values come out 0.
		this.wantedPrestige = 0f;
		IEnumerable<ConversionNeedPrestigeMessage> messages = this.blackboard.GetMessages<ConversionNeedPrestigeMessage>(BlackboardLayerID.Empire);
		if (messages != null)
		{
			foreach (ConversionNeedPrestigeMessage conversionNeedPrestigeMessage in messages)
			{
				// A low priority is raised to the floor. For example, priority 0.2 with floor 0.5
				// and 400 needed points counts as 200 wanted.
				float priority = Mathf.Max(conversionNeedPrestigeMessage.Priority, this.minimumPriorityValue);
				this.wantedPrestige = Mathf.Max(this.wantedPrestige, conversionNeedPrestigeMessage.NeededPrestigePoints * priority);
			}
		}
		// Only the fully successful path reaches the base reset.
		base.Reset();
	}

	protected override void ComputeInitValue()
	{
		base.ComputeInitValue();
		float missingPrestige = this.wantedPrestige - this.conversionAccountCredit;
		if (missingPrestige <= 0f)
		{
			this.ValueInit = 0f;
			return;
		}
		float prestigeIncome = (float)this.empire.GetPropertyValue(SimulationProperties.NetEmpirePoint) * this.conversionAccountRatio;
		// If the account receives no income, the raw value is 1. Otherwise it is the missing
		// prestige over the income across the target turns. Example: wanted 300, credit 100,
		// NetEmpirePoint 20, ratio 0.5 gives income 10, so 200 / (10 * 10) = 2 before clamping.
		float rawValue = !(prestigeIncome > float.Epsilon) ? 1f : (missingPrestige / (this.numberOfTurnToReachObjective * prestigeIncome));
		this.ValueInit = Mathf.Clamp(rawValue, base.ValueMin, base.ValueMax);
	}

	protected override void ComputeValue()
	{
		base.ComputeValue();
		float missingPrestige = this.wantedPrestige - this.conversionAccountCredit;
		if (missingPrestige <= 0f)
		{
			this.Value = 0f;
			return;
		}
		// Same formula as ComputeInitValue, but the income comes from the sibling agent rather
		// than the simulation property.
		float prestigeIncome = this.netEmpirePrestigeAgent.UnnormalizedValue * this.conversionAccountRatio;
		float rawValue = !(prestigeIncome > float.Epsilon) ? 1f : (missingPrestige / (this.numberOfTurnToReachObjective * prestigeIncome));
		this.Value = Mathf.Clamp(rawValue, base.ValueMin, base.ValueMax);
	}

	private AIEntity aiEntityEmpire;

	private Empire empire;

	private SimulationNormalizedAgent netEmpirePrestigeAgent;

	private Blackboard blackboard;

	[InfluencedByPersonality]
	private float minimumPriorityValue = 0.5f;

	[InfluencedByPersonality]
	private float numberOfTurnToReachObjective = 10f;

	private float conversionAccountCredit;

	private float conversionAccountRatio;

	private float wantedPrestige;
}
