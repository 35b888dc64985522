using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.Decision;

/// <summary>
/// The boosters of a city's AI, registered on each AIEntity_City. A city booster comes from a
/// booster generator, a constructible that activates its booster when its construction completes.
/// Each turn the layer scores the generators the empire may build (one a booster,
/// IConstructibleElementAIHelper.FillWithValidBoosterGenerator) through the Production modifiers
/// of the city's context, and asks for the best one in its city (EvaluableMessage_CityBooster on
/// the empire's blackboard, paid from the economy account); the production layers offer their
/// cities to the request and the economy layer chooses where it is built. A city asks for one
/// booster at a time, and for none while its request is being obtained.
/// </summary>
public class AILayer_Booster : AILayer
{
	public const string RegistryPath = "AI/MajorEmpire/AIEntity_City/AILayer_Booster";

	private readonly List<DecisionResult> decisionResults = new List<DecisionResult>();

	private AIEntity_City aiEntityCity;

	private IConstructibleElementAIHelper constructibleElementAIHelper;

	private SimulationDecisionMaker<ConstructibleElement> decisionMaker;

	private float globalPriority = 0.5f;

	public AILayer_Booster()
	{
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		this.aiEntityCity = (AIEntity_City)aiEntity;
		this.constructibleElementAIHelper = AIScheduler.Services.GetService<IConstructibleElementAIHelper>();
		this.decisionMaker = new SimulationDecisionMaker<ConstructibleElement>(AIScheduler.Services.GetService<IConstructibleElementEvaluationAIHelper>(), this.aiEntityCity.City);
		this.decisionMaker.ParameterContextModifierDelegate = (ConstructibleElement element, StaticString aiParameterName) => base.AIEntity.Context.GetModifierValue(AICityState.ProductionParameterModifier, aiParameterName);
		this.globalPriority = AIScheduler.Services.GetService<IPersonalityAIHelper>().GetRegistryValue<float>(aiEntity.Empire, string.Format("{0}/{1}", AILayer_Booster.RegistryPath, "GlobalPriority"), this.globalPriority);
		base.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_Booster_CreateLocalNeeds", new AIEntity.AIAction(this.CreateLocalNeeds), this, new StaticString[0]);
	}

	public override bool IsActive()
	{
		return base.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
	}

	public override void Release()
	{
		this.decisionResults.Clear();
		this.decisionMaker = null;
		this.constructibleElementAIHelper = null;
		this.aiEntityCity = null;
		base.Release();
	}

	/// <summary>
	/// The booster generators the empire may build, the best for the city first.
	/// </summary>
	public List<DecisionResult> EvaluateBoosterGenerators()
	{
		List<BoosterGeneratorDefinition> generators = new List<BoosterGeneratorDefinition>();
		this.constructibleElementAIHelper.FillWithValidBoosterGenerator(base.AIEntity.Empire, ref generators);
		base.AIEntity.Context.InitializeDecisionMaker<ConstructibleElement>(AICityState.ProductionParameterModifier, this.decisionMaker);
		this.decisionResults.Clear();
		List<DecisionResult> results = this.decisionResults;
		this.decisionMaker.EvaluateDecisions(generators.ConvertAll<ConstructibleElement>((BoosterGeneratorDefinition generator) => generator), ref results);
		return results;
	}

	/// <summary>
	/// Asks for the best booster of the city, unless one is being obtained.
	/// </summary>
	protected override void CreateLocalNeeds(StaticString context, StaticString pass)
	{
		base.CreateLocalNeeds(context, pass);
		GameEntityGUID cityGUID = this.aiEntityCity.City.GUID;
		Blackboard blackboard = base.AIEntity.AIPlayer.Blackboard;
		EvaluableMessage_CityBooster message = blackboard.FindFirst<EvaluableMessage_CityBooster>(BlackboardLayerID.Empire, (EvaluableMessage_CityBooster match) => match.CityGuid == cityGUID && match.State == BlackboardMessage.StateValue.Message_InProgress);
		if (message != null && message.EvaluationState != EvaluableMessage.EvaluableMessageState.Pending)
		{
			return;
		}

		List<DecisionResult> results = this.EvaluateBoosterGenerators();
		if (results.Count == 0 || results[0].Score <= 0f)
		{
			if (message != null)
			{
				message.Cancel();
			}

			return;
		}

		BoosterGeneratorDefinition best = (BoosterGeneratorDefinition)results[0].Element;
		if (message != null && message.BoosterDefinitionGeneratorName != best.Name)
		{
			message.Cancel();
			message = null;
		}

		if (message == null)
		{
			message = new EvaluableMessage_CityBooster(cityGUID, best.BoosterDefinitionName, best.Name, 1, AILayer_AccountManager.EconomyAccountName);
			blackboard.AddMessage(message);
		}

		message.ProductionScore = results[0].Score;
		message.Refresh(this.globalPriority, Math.Min(results[0].Score, 1f), cityGUID);
	}
}
