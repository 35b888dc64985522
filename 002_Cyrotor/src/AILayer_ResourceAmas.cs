/*
 * Hosts the resource-evaluation AMAS for one AI empire. Initialize builds a ResourceEvaluationAmas
 * for the entity's major-empire player and initializes it. It then registers AmasUpdate on the
 * AmasUpdate pass, so each run of that pass runs the AMAS once. Load and Release forward to the
 * wrapped AMAS after the base layer has done its part, and Release drops the reference.
 * GetCityAgentGroup finds a city's child group by GUID, and ApplyAgentModifier loads curves onto
 * agents picked by modifier paths. AgentNames holds lookup keys, such as the one
 * ConversionNeedPrestigeRatioAgent passes to its parent group's GetAgent.
 */
using System;
using System.Collections;
using Cyrotor.Unity.AI.Amas;

public class AILayer_ResourceAmas : AILayer
{
	public AILayer_ResourceAmas()
	{
	}

	public static class AgentNames
	{
		public static Cyrotor.StaticString DiplomacyNeedPrestigeRatio = "DiplomacyNeedPrestigeRatio";
		public static Cyrotor.StaticString EconomyAccountNeedMoneyRatio = "EconomyAccountNeedMoneyRatio";
		public static Cyrotor.StaticString EmpirePlanNeedPrestigeRatio = "EmpirePlanNeedPrestigeRatio";
		public static Cyrotor.StaticString IndustryReferenceTurnCount = "IndustryReferenceTurnCount";
		public static Cyrotor.StaticString MoneyReferenceRatio = "MoneyReferenceRatio";
		public static Cyrotor.StaticString NetCityEmpirePoint = "NetCityEmpirePoint";
		public static Cyrotor.StaticString NetCityMoney = "NetCityMoney";
		public static Cyrotor.StaticString NetCityResearch = "NetCityResearch";
		public static Cyrotor.StaticString NetEmpireMoney = "NetEmpireMoney";
		public static Cyrotor.StaticString NetEmpirePrestige = "NetEmpirePrestige";
		public static Cyrotor.StaticString PopulationReferenceTurnCount = "PopulationReferenceTurnCount";
		public static Cyrotor.StaticString TechnologyReferenceTurnCount = "TechnologyReferenceTurnCount";
	}

	/// <summary>
	/// Null before Initialize has created the wrapper and again after Release has cleared it.
	/// </summary>
	public Amas Amas
	{
		get
		{
			if (this.ResourceEvaluationAmas == null)
			{
				return null;
			}
			return this.ResourceEvaluationAmas.AMAS;
		}
	}

	public ResourceEvaluationAmas ResourceEvaluationAmas { get; private set; }

	protected Empire Empire
	{
		get
		{
			if (this.AIEntity == null)
			{
				return null;
			}
			return this.AIEntity.Empire;
		}
	}

	/// <summary>
	/// Each modifier can name several paths, and each path resolves its own agent set against
	/// agentGroup and its AgentReference. The modifier's curve is loaded onto every agent found,
	/// and a path that resolves to null is skipped.
	/// </summary>
	public void ApplyAgentModifier(AgentGroup agentGroup, AgentModifier[] agentModifierList)
	{
		for (int i = 0; i < agentModifierList.Length; i++)
		{
			AgentGroupPathDefinition[] agentGroupPathDefinition = agentModifierList[i].AgentGroupPathDefinition;
			for (int j = 0; j < agentGroupPathDefinition.Length; j++)
			{
				Agent[] validatedAgents = agentGroupPathDefinition[j].Path.GetValidatedAgents(agentGroup, agentGroupPathDefinition[j].AgentReference);
				if (validatedAgents != null)
				{
					for (int k = 0; k < validatedAgents.Length; k++)
					{
						Agent agent = validatedAgents[k];
						Cyrotor.Diagnostics.Assert(agent != null);
						agent.LoadCurve(agentModifierList[i].CurveReference);
					}
				}
			}
		}
	}

	public AgentGroup GetCityAgentGroup(City city)
	{
		Amas amas = this.Amas;
		if (amas == null)
		{
			return null;
		}
		Cyrotor.Diagnostics.Assert(amas.Children != null);
		// Only groups whose context object is an IGameEntity are compared, and the match is on
		// GUID.
		return amas.Children.Find((AgentGroup agentGroup) => agentGroup.ContextObject is IGameEntity && (agentGroup.ContextObject as IGameEntity).GUID == city.GUID);
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		if (aiEntity == null)
		{
			throw new ArgumentNullException("aiEntity");
		}
		// The as cast gives null when the player is not an AIPlayer_MajorEmpire.
		this.ResourceEvaluationAmas = new ResourceEvaluationAmas(aiEntity.AIPlayer as AIPlayer_MajorEmpire);
		yield return this.ResourceEvaluationAmas.Initialize();
		// The pass is registered only after the AMAS Initialize coroutine has been yielded, so
		// AmasUpdate never runs before that step.
		this.AIEntity.RegisterPass(AIEntity.Passes.AmasUpdate.ToString(), "AILayer_ResourceAmas_AmasUpdate", new AIEntity.AIAction(this.AmasUpdate), this, new Cyrotor.StaticString[0]);
		yield break;
	}

	public override bool IsActive()
	{
		// The layer counts as active in every player state except Deactivated and Dead.
		return this.AIEntity.AIPlayer.AIState != AIPlayer.PlayerState.Deactivated && this.AIEntity.AIPlayer.AIState != AIPlayer.PlayerState.Dead;
	}

	public override IEnumerator Load()
	{
		yield return base.Load();
		yield return this.ResourceEvaluationAmas.Load();
		yield break;
	}

	public override void Release()
	{
		base.Release();
		Cyrotor.Diagnostics.Assert(this.ResourceEvaluationAmas != null);
		this.ResourceEvaluationAmas.Release();
		// Cleared so that Amas reports null, and a second Release trips the assert above.
		this.ResourceEvaluationAmas = null;
	}

	/// <summary>
	/// Context and pass are not used; every call runs the whole AMAS.
	/// </summary>
	protected void AmasUpdate(Cyrotor.StaticString context, Cyrotor.StaticString pass)
	{
		Cyrotor.Diagnostics.Assert(this.ResourceEvaluationAmas != null);
		this.ResourceEvaluationAmas.Run();
	}
}
