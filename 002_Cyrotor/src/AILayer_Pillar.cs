using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The pillars of a city's AI, registered on each AIEntity_City. A pillar is bought and raised on a
/// tile of the empire. Each turn the layer scores the pillars the empire may buy through the
/// Production modifiers of the city's context and, for the best one, the first tile of the city
/// where a pillar may stand; it asks for it (EvaluableMessage_PillarNeed, bought from the economy
/// account: a buy evaluation of the pillar's cost). When the account holds the cost, the pillar is
/// bought (OrderBuyoutAndActivatePillar) and the need obtained.
/// </summary>
public class AILayer_Pillar : AILayer
{
	public const string RegistryPath = "AI/MajorEmpire/AIEntity_City/AILayer_Pillar";

	private readonly List<DecisionResult> decisionResults = new List<DecisionResult>();

	private AIEntity_City aiEntityCity;

	private DepartmentOfIndustry departmentOfIndustry;

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	private IPillarService pillarService;

	private SimulationDecisionMaker<ConstructibleElement> decisionMaker;

	private ISynchronousJobRepositoryAIHelper synchronousJobRepository;

	private EvaluableMessage_PillarNeed messageToBuy;

	private float globalPriority = 0.5f;

	public AILayer_Pillar()
	{
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		this.aiEntityCity = (AIEntity_City)aiEntity;
		this.departmentOfIndustry = aiEntity.Empire.GetAgency<DepartmentOfIndustry>();
		this.departmentOfTheTreasury = aiEntity.Empire.GetAgency<DepartmentOfTheTreasury>();
		this.pillarService = Services.GetService<IGameService>().Game.Services.GetService<IPillarService>();
		this.synchronousJobRepository = AIScheduler.Services.GetService<ISynchronousJobRepositoryAIHelper>();
		this.decisionMaker = new SimulationDecisionMaker<ConstructibleElement>(AIScheduler.Services.GetService<IConstructibleElementEvaluationAIHelper>(), this.aiEntityCity.City);
		this.decisionMaker.ParameterContextModifierDelegate = (ConstructibleElement element, StaticString aiParameterName) => base.AIEntity.Context.GetModifierValue(AICityState.ProductionParameterModifier, aiParameterName);
		this.globalPriority = AIScheduler.Services.GetService<IPersonalityAIHelper>().GetRegistryValue<float>(aiEntity.Empire, string.Format("{0}/{1}", AILayer_Pillar.RegistryPath, "GlobalPriority"), this.globalPriority);
		base.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_Pillar_CreateLocalNeeds", new AIEntity.AIAction(this.CreateLocalNeeds), this, new StaticString[0]);
		base.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_Pillar_ExecuteNeeds", new AIEntity.AIAction(this.ExecuteNeeds), this, new StaticString[0]);
	}

	public override bool IsActive()
	{
		return base.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI && this.pillarService != null;
	}

	public override void Release()
	{
		this.decisionResults.Clear();
		this.decisionMaker = null;
		this.messageToBuy = null;
		this.pillarService = null;
		this.departmentOfIndustry = null;
		this.departmentOfTheTreasury = null;
		this.synchronousJobRepository = null;
		this.aiEntityCity = null;
		base.Release();
	}

	/// <summary>
	/// The pillars the empire may buy, the best for the city first.
	/// </summary>
	public List<DecisionResult> EvaluatePillars()
	{
		base.AIEntity.Context.InitializeDecisionMaker<ConstructibleElement>(AICityState.ProductionParameterModifier, this.decisionMaker);
		this.decisionResults.Clear();
		List<DecisionResult> results = this.decisionResults;
		this.decisionMaker.EvaluateDecisions(this.departmentOfIndustry.ConstructibleElementDatabase.GetAvailableConstructibleElements(PillarDefinition.ReadOnlyCategory), ref results);
		return results;
	}

	/// <summary>
	/// The first tile of the city's districts where a pillar of the empire may stand; Invalid when
	/// there is none.
	/// </summary>
	public WorldPosition GetPillarPosition()
	{
		foreach (District district in this.aiEntityCity.City.Districts)
		{
			if (this.pillarService.IsPositionValidForPillar(base.AIEntity.Empire, district.WorldPosition))
			{
				return district.WorldPosition;
			}
		}

		return WorldPosition.Invalid;
	}

	/// <summary>
	/// Asks for the best pillar on a tile of the city, refreshing the city's request; none when no
	/// pillar scores or no tile is free.
	/// </summary>
	protected override void CreateLocalNeeds(StaticString context, StaticString pass)
	{
		base.CreateLocalNeeds(context, pass);
		GameEntityGUID cityGUID = this.aiEntityCity.City.GUID;
		Blackboard blackboard = base.AIEntity.AIPlayer.Blackboard;
		EvaluableMessage_PillarNeed message = blackboard.FindFirst<EvaluableMessage_PillarNeed>(BlackboardLayerID.Empire, (EvaluableMessage_PillarNeed match) => match.CityGuid == cityGUID && match.EvaluationState == EvaluableMessage.EvaluableMessageState.Pending);
		List<DecisionResult> results = this.EvaluatePillars();
		WorldPosition position = this.GetPillarPosition();
		if (results.Count == 0 || results[0].Score <= 0f || !position.IsValid)
		{
			if (message != null)
			{
				message.Cancel();
			}

			return;
		}

		PillarDefinition best = (PillarDefinition)results[0].Element;
		float cost = this.GetPillarCost(best);
		if (message == null)
		{
			message = new EvaluableMessage_PillarNeed(this.globalPriority, Math.Min(results[0].Score, 1f), best, cityGUID, position, cost, AILayer_AccountManager.EconomyAccountName);
			blackboard.AddMessage(message);
		}
		else
		{
			message.Refresh(this.globalPriority, Math.Min(results[0].Score, 1f), best, cityGUID, position, cost);
		}
	}

	/// <summary>
	/// Buys the city's pillar when the economy account holds its cost.
	/// </summary>
	protected override void ExecuteNeeds(StaticString context, StaticString pass)
	{
		base.ExecuteNeeds(context, pass);
		GameEntityGUID cityGUID = this.aiEntityCity.City.GUID;
		EvaluableMessage_PillarNeed message = base.AIEntity.AIPlayer.Blackboard.FindFirst<EvaluableMessage_PillarNeed>(BlackboardLayerID.Empire, (EvaluableMessage_PillarNeed match) => match.CityGuid == cityGUID && match.EvaluationState == EvaluableMessage.EvaluableMessageState.Pending);
		if (message == null || message.BuyEvaluations.Count == 0)
		{
			return;
		}

		float credit;
		float ratio;
		ConstructionResourceStock[] costs;
		AILayer_AccountManager accountManager = base.AIEntity.AIPlayer.GetEntity<AIEntity_Empire>().GetLayer<AILayer_AccountManager>();
		if (!accountManager.TryGetAccountInfos(message.AccountTag, DepartmentOfTheTreasury.Resources.EmpireMoney, out credit, out ratio) || credit < message.BuyEvaluations[0].DustCost || !this.departmentOfTheTreasury.GetInstantConstructionResourceCostForBuyout(base.AIEntity.Empire, message.PillarDefinition, out costs))
		{
			return;
		}

		message.ValidateBuyEvaluation(message.BuyEvaluations[0]);
		this.messageToBuy = message;
		this.synchronousJobRepository.RegisterSynchronousJob(new SynchronousJob(this.SynchronousJob_BuyPillar));
	}

	private float GetPillarCost(PillarDefinition pillarDefinition)
	{
		ConstructionResourceStock[] costs;
		this.departmentOfTheTreasury.GetInstantConstructionResourceCostForBuyout(base.AIEntity.Empire, pillarDefinition, out costs);
		float cost = 0f;
		for (int index = 0; index < costs.Length; index++)
		{
			cost += costs[index].Stock;
		}

		return cost;
	}

	private SynchronousJobState SynchronousJob_BuyPillar()
	{
		EvaluableMessage_PillarNeed message = this.messageToBuy;
		this.messageToBuy = null;
		if (message == null || base.AIEntity == null)
		{
			return SynchronousJobState.Failure;
		}

		OrderBuyoutAndActivatePillar order = new OrderBuyoutAndActivatePillar(base.AIEntity.Empire.Index, message.PillarDefinition.Name, message.WorldPosition);
		Ticket ticket;
		base.AIEntity.Empire.PlayerControllers.AI.PostOrder(order, out ticket, delegate(object sender, TicketRaisedEventArgs e)
		{
			if (e.Result == PostOrderResponse.Processed)
			{
				message.SetObtained();
			}
			else
			{
				message.SetFailedToObtain();
			}
		});
		return SynchronousJobState.Success;
	}
}
