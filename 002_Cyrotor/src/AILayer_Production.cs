using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The construction queue of a city's AI, registered on each AIEntity_City. Each turn it asks for
/// the city's best building (an EvaluableMessage_BuildingProduction of the city, the city
/// improvements the city can build scored through the Production modifiers of the city's context)
/// and offers the city to the empire's requests of a constructible (units, settlers, wonders, booster generators...):
/// each gets a production evaluation of the city (layer tag Production) that the economy layer
/// validates in the city that suits it best. Then it queues what was validated in its city, and
/// its own building when its queue is empty and the empire can pay for it; a queued request is
/// being obtained under the construction's GUID.
/// </summary>
public class AILayer_Production : AILayer
{
	/// <summary>
	/// The tag of the production evaluations of the layer, which the economy layer validates.
	/// </summary>
	public static readonly StaticString ProductionLayerTag = "Production";

	private readonly List<DecisionResult> decisionResults = new List<DecisionResult>();

	private readonly List<EvaluableMessage> messagesToQueue = new List<EvaluableMessage>();

	private AIEntity_City aiEntityCity;

	private DepartmentOfIndustry departmentOfIndustry;

	private SimulationDecisionMaker<ConstructibleElement> decisionMaker;

	private ISynchronousJobRepositoryAIHelper synchronousJobRepository;

	public AILayer_Production()
	{
	}

	/// <summary>
	/// The constructible an evaluable message asks for, when it asks for one the empire may build.
	/// </summary>
	public static ConstructibleElement GetRequestedConstructibleElement(DepartmentOfIndustry departmentOfIndustry, EvaluableMessage evaluableMessage)
	{
		StaticString constructibleElementName = StaticString.Empty;
		if (evaluableMessage is EvaluableMessage_BuildingProduction)
		{
			constructibleElementName = ((EvaluableMessage_BuildingProduction)evaluableMessage).ConstructibleElementName;
		}
		else if (evaluableMessage is EvaluableMessageWithUnitDesign)
		{
			return ((EvaluableMessageWithUnitDesign)evaluableMessage).UnitDesign;
		}
		else if (evaluableMessage is EvaluableMessage_Wonder)
		{
			constructibleElementName = ((EvaluableMessage_Wonder)evaluableMessage).ConstructibleElementName;
		}
		else if (evaluableMessage is EvaluableMessage_GolemCamp)
		{
			constructibleElementName = ((EvaluableMessage_GolemCamp)evaluableMessage).ConstructibleElementName;
		}
		else if (evaluableMessage is EvaluableMessage_CityBooster)
		{
			constructibleElementName = ((EvaluableMessage_CityBooster)evaluableMessage).BoosterDefinitionGeneratorName;
		}

		ConstructibleElement constructibleElement;
		if (StaticString.IsNullOrEmpty(constructibleElementName) || !departmentOfIndustry.ConstructibleElementDatabase.TryGetValue(constructibleElementName, out constructibleElement))
		{
			return null;
		}

		return constructibleElement;
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		this.aiEntityCity = (AIEntity_City)aiEntity;
		this.departmentOfIndustry = aiEntity.Empire.GetAgency<DepartmentOfIndustry>();
		this.synchronousJobRepository = AIScheduler.Services.GetService<ISynchronousJobRepositoryAIHelper>();
		this.decisionMaker = new SimulationDecisionMaker<ConstructibleElement>(AIScheduler.Services.GetService<IConstructibleElementEvaluationAIHelper>(), this.aiEntityCity.City);
		this.decisionMaker.ParameterContextModifierDelegate = (ConstructibleElement element, StaticString aiParameterName) => base.AIEntity.Context.GetModifierValue(AICityState.ProductionParameterModifier, aiParameterName);
		base.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_Production_CreateLocalNeeds", new AIEntity.AIAction(this.CreateLocalNeeds), this, new StaticString[0]);
		base.AIEntity.RegisterPass(AIEntity.Passes.EvaluateNeeds.ToString(), "AILayer_Production_EvaluateNeeds", new AIEntity.AIAction(this.EvaluateNeeds), this, new StaticString[0]);
		base.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_Production_ExecuteNeeds", new AIEntity.AIAction(this.ExecuteNeeds), this, new StaticString[0]);
	}

	public override bool IsActive()
	{
		return base.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
	}

	public override void Release()
	{
		this.messagesToQueue.Clear();
		this.decisionResults.Clear();
		this.decisionMaker = null;
		this.departmentOfIndustry = null;
		this.synchronousJobRepository = null;
		this.aiEntityCity = null;
		base.Release();
	}

	/// <summary>
	/// The city improvements the city can build now (prerequisites filled, not built nor queued),
	/// the best first.
	/// </summary>
	public List<DecisionResult> EvaluateCityImprovements()
	{
		City city = this.aiEntityCity.City;
		ConstructionQueue constructionQueue = this.departmentOfIndustry.GetConstructionQueue(city);
		List<ConstructibleElement> candidates = new List<ConstructibleElement>();
		foreach (ConstructibleElement constructibleElement in this.departmentOfIndustry.ConstructibleElementDatabase.GetAvailableConstructibleElements(CityImprovementDefinition.ReadOnlyCategory))
		{
			if (constructionQueue.Contains(constructibleElement) || AILayer_Production.HasCityImprovement(city, constructibleElement))
			{
				continue;
			}

			if (DepartmentOfTheTreasury.CheckConstructiblePrerequisites(city, constructibleElement, new string[] { ConstructionFlags.Prerequisite }))
			{
				candidates.Add(constructibleElement);
			}
		}

		base.AIEntity.Context.InitializeDecisionMaker<ConstructibleElement>(AICityState.ProductionParameterModifier, this.decisionMaker);
		this.decisionResults.Clear();
		List<DecisionResult> results = this.decisionResults;
		this.decisionMaker.EvaluateDecisions(candidates, ref results);
		return results;
	}

	/// <summary>
	/// Asks for the city's best building, refreshing its request; a request for another building of
	/// the city that is still pending is cancelled.
	/// </summary>
	protected override void CreateLocalNeeds(StaticString context, StaticString pass)
	{
		base.CreateLocalNeeds(context, pass);
		City city = this.aiEntityCity.City;
		List<DecisionResult> results = this.EvaluateCityImprovements();
		StaticString bestName = (results.Count > 0) ? ((ConstructibleElement)results[0].Element).Name : StaticString.Empty;
		Blackboard blackboard = base.AIEntity.AIPlayer.Blackboard;
		foreach (EvaluableMessage_BuildingProduction message in blackboard.GetMessages<EvaluableMessage_BuildingProduction>(BlackboardLayerID.City, (EvaluableMessage_BuildingProduction match) => match.CityGuid == city.GUID && match.EvaluationState == EvaluableMessage.EvaluableMessageState.Pending && match.ConstructibleElementName != bestName))
		{
			message.Cancel();
		}

		if (results.Count == 0)
		{
			return;
		}

		EvaluableMessage_BuildingProduction buildingProduction = blackboard.FindFirst<EvaluableMessage_BuildingProduction>(BlackboardLayerID.City, (EvaluableMessage_BuildingProduction match) => match.CityGuid == city.GUID && match.ConstructibleElementName == bestName && match.State == BlackboardMessage.StateValue.Message_InProgress);
		if (buildingProduction == null)
		{
			buildingProduction = new EvaluableMessage_BuildingProduction(city.GUID, bestName, WorldPosition.Invalid, null, 1, AILayer_AccountManager.EconomyAccountName);
			blackboard.AddMessage(buildingProduction);
		}

		buildingProduction.SetInterest(1f, Math.Min(Math.Max(results[0].Score, 0f), 1f));
		buildingProduction.Refresh();
	}

	/// <summary>
	/// Offers the city to each pending request of the empire for a constructible the city can
	/// build: the score is the request's interest, the cost and duration those of the city.
	/// </summary>
	protected override void EvaluateNeeds(StaticString context, StaticString pass)
	{
		base.EvaluateNeeds(context, pass);
		City city = this.aiEntityCity.City;
		float economicalStress = this.GetCityEconomicalStress();
		foreach (EvaluableMessage message in base.AIEntity.AIPlayer.Blackboard.GetMessages<EvaluableMessage>(BlackboardLayerID.Empire, (EvaluableMessage match) => match.EvaluationState == EvaluableMessage.EvaluableMessageState.Pending))
		{
			ConstructibleElement constructibleElement = AILayer_Production.GetRequestedConstructibleElement(this.departmentOfIndustry, message);
			if (constructibleElement == null || !DepartmentOfTheTreasury.CheckConstructiblePrerequisites(city, constructibleElement, new string[] { ConstructionFlags.Prerequisite }))
			{
				continue;
			}

			float cost;
			int duration;
			this.ComputeProductionCostAndDuration(constructibleElement, out cost, out duration);
			message.UpdateProductionEvaluation(AILayer_Production.ProductionLayerTag, city.GUID, (float)message.Interest, cost, duration, economicalStress);
		}
	}

	/// <summary>
	/// Queues, in a synchronous job, the requests validated in the city and the city's building
	/// when its queue is empty.
	/// </summary>
	protected override void ExecuteNeeds(StaticString context, StaticString pass)
	{
		base.ExecuteNeeds(context, pass);
		City city = this.aiEntityCity.City;
		this.messagesToQueue.Clear();
		this.messagesToQueue.AddRange(base.AIEntity.AIPlayer.Blackboard.GetMessages<EvaluableMessage>(BlackboardLayerID.Empire, (EvaluableMessage match) => match.EvaluationState == EvaluableMessage.EvaluableMessageState.Validate && match.ChosenProductionEvaluation != null && match.ChosenProductionEvaluation.CityGuid == city.GUID && match.ChosenProductionEvaluation.LayerTag == AILayer_Production.ProductionLayerTag));
		if (this.departmentOfIndustry.GetConstructionQueue(city).Length == 0 && this.messagesToQueue.Count == 0)
		{
			EvaluableMessage_BuildingProduction buildingProduction = base.AIEntity.AIPlayer.Blackboard.FindFirst<EvaluableMessage_BuildingProduction>(BlackboardLayerID.City, (EvaluableMessage_BuildingProduction match) => match.CityGuid == city.GUID && match.EvaluationState == EvaluableMessage.EvaluableMessageState.Pending);
			if (buildingProduction != null)
			{
				// The city's own building is produced where it was asked: its evaluation is the
				// city's, validated at once.
				float cost;
				int duration;
				ConstructibleElement constructibleElement = AILayer_Production.GetRequestedConstructibleElement(this.departmentOfIndustry, buildingProduction);
				if (constructibleElement != null)
				{
					this.ComputeProductionCostAndDuration(constructibleElement, out cost, out duration);
					buildingProduction.UpdateProductionEvaluation(AILayer_Production.ProductionLayerTag, city.GUID, (float)buildingProduction.Interest, cost, duration, this.GetCityEconomicalStress());
					buildingProduction.ValidateProductionEvaluation(buildingProduction.ProductionEvaluations.Find((ProductionEvaluation match) => match.CityGuid == city.GUID && match.LayerTag == AILayer_Production.ProductionLayerTag));
					this.messagesToQueue.Add(buildingProduction);
				}
			}
		}

		if (this.messagesToQueue.Count > 0)
		{
			this.synchronousJobRepository.RegisterSynchronousJob(new SynchronousJob(this.SynchronousJob_QueueConstructions));
		}
	}

	private static bool HasCityImprovement(City city, ConstructibleElement constructibleElement)
	{
		foreach (CityImprovement cityImprovement in city.CityImprovements)
		{
			if (cityImprovement.CityImprovementDefinition == constructibleElement)
			{
				return true;
			}
		}

		return false;
	}

	private void ComputeProductionCostAndDuration(ConstructibleElement constructibleElement, out float cost, out int duration)
	{
		City city = this.aiEntityCity.City;
		cost = DepartmentOfTheTreasury.GetProductionCostWithBonus(city.SimulationObject, constructibleElement, DepartmentOfTheTreasury.Resources.Production);
		float production = city.GetPropertyValue(SimulationProperties.NetCityProduction);
		duration = (production > 0f) ? Math.Max(1, (int)Math.Ceiling(cost / production)) : int.MaxValue;
	}

	private float GetCityEconomicalStress()
	{
		AmasCityDataMessage amasCityDataMessage = base.AIEntity.AIPlayer.Blackboard.GetMessage(base.AIEntity.GetLayer<AILayer_AmasCity>().AmasCityDataMessageID) as AmasCityDataMessage;
		return (amasCityDataMessage != null) ? amasCityDataMessage.EconomicStress : 0f;
	}

	private SynchronousJobState SynchronousJob_QueueConstructions()
	{
		if (this.aiEntityCity == null || this.aiEntityCity.City == null)
		{
			return SynchronousJobState.Failure;
		}

		for (int index = 0; index < this.messagesToQueue.Count; index++)
		{
			EvaluableMessage message = this.messagesToQueue[index];
			ConstructibleElement constructibleElement = AILayer_Production.GetRequestedConstructibleElement(this.departmentOfIndustry, message);
			if (constructibleElement == null)
			{
				message.SetFailedToObtain();
				continue;
			}

			OrderQueueConstruction order = new OrderQueueConstruction(base.AIEntity.Empire.Index, this.aiEntityCity.City.GUID, constructibleElement, string.Empty);
			Ticket ticket;
			base.AIEntity.Empire.PlayerControllers.AI.PostOrder(order, out ticket, delegate(object sender, TicketRaisedEventArgs e)
			{
				if (e.Result == PostOrderResponse.Processed)
				{
					message.SetBeingObtained(order.ConstructionGameEntityGUID);
				}
				else
				{
					message.SetFailedToObtain();
				}
			});
		}

		this.messagesToQueue.Clear();
		return SynchronousJobState.Success;
	}
}
