/*
 * Picks at most one strategic-resource booster for an AI empire to buy out, publishes it as a
 * blackboard need message, and later turns pending messages into buyout orders. Initialize loads
 * personality values and builds the booster list from the strategic resources. CreateLocals
 * evaluates the boosters only when none of them is active with a duration above 2, then creates or
 * refreshes a single message for the first one whose buyout is affordable. Execute queues a
 * synchronous job for pending messages. The job posts the order and the ticket callback marks the
 * message obtained or failed, with chosenBoosterMessage linking the three.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

[PersonalityRegistryPath("AI/MajorEmpire/AIEntity_Empire/AILayer_ResourceManager/AffinityBooster", new object[]
{
})]
public class AIBoosterManager_VaulterStrategic : AIBoosterManager
{
	private BoosterDefinition[] boosterDefinitions;

	private List<DecisionResult> decisionResults = new List<DecisionResult>();

	// Message the queued job and the ticket callback act on; Execute clears it and then sets it
	// from the pending messages.
	private EvaluableMessage_AffinityStrategicBoosterNeed chosenBoosterMessage;

	private SimulationDecisionMaker<ConstructibleElement> decisionMaker;

	// Default weight of the cost term in the score transfer, overwritten by personality data in
	// Initialize.
	[InfluencedByPersonality]
	private float costFactorFromRegistry = 0.5f;

	protected internal override void CreateLocals()
	{
		base.CreateLocals();
		for (int i = 0; i < this.boosterDefinitions.Length; i++)
		{
			BoosterDefinition definition = this.boosterDefinitions[i];
			Booster activeBooster = this.DepartmentOfPlanificationAndDevelopment.GetActiveBooster(definition.Name);
			// A strategic booster with more than 2 turns of duration left stops this pass, so no
			// new need is evaluated or published while one is running.
			if (activeBooster != null && activeBooster.Duration > 2)
			{
				return;
			}
		}
		this.decisionResults.Clear();
		this.decisionMaker.EvaluateDecisions(this.boosterDefinitions, ref this.decisionResults);
		ConstructionResourceStock[] costs;
		// The first evaluated booster that can be bought out now wins; if none can, no message is
		// created or refreshed.
		for (int j = 0; j < this.decisionResults.Count; j++)
		{
			BoosterDefinition boosterDefinition = this.decisionResults[j].Element as BoosterDefinition;
			if (this.DepartmentOfTheTreasury.GetInstantConstructionResourceCostForBuyout(this.Empire, boosterDefinition, out costs))
			{
				this.CreateChosenBoosterNeedMessage(boosterDefinition);
				break;
			}
		}
	}

	protected internal override void Execute()
	{
		base.Execute();
		this.chosenBoosterMessage = null;
		var pendingMessages = this.AIEntity.AIPlayer.Blackboard.GetMessages<EvaluableMessage_AffinityStrategicBoosterNeed>(BlackboardLayerID.Empire, (EvaluableMessage_AffinityStrategicBoosterNeed match) => match.EvaluationState == EvaluableMessage.EvaluableMessageState.Pending);
		// The job reads chosenBoosterMessage when it runs instead of capturing the message, so it
		// acts on whatever the field holds at that time.
		foreach (var message in pendingMessages)
		{
			this.chosenBoosterMessage = message;
			ISynchronousJobRepositoryAIHelper synchronousJobRepository = AIScheduler.Services.GetService<ISynchronousJobRepositoryAIHelper>();
			synchronousJobRepository.RegisterSynchronousJob(new SynchronousJob(this.SynchronousJob_StartBooster));
		}
	}

	protected internal override void Initialize(AIEntity aiEntity)
	{
		base.Initialize(aiEntity);
		// Must run before the decision maker is built so costFactorFromRegistry holds the
		// personality value.
		InfluencedByPersonalityAttribute.LoadFieldAndPropertyValues(base.Empire, this);
		IDatabase<ResourceDefinition> resourceDatabase = Databases.GetDatabase<ResourceDefinition>(false);
		IDatabase<BoosterDefinition> boosterDatabase = Databases.GetDatabase<BoosterDefinition>(false);
		List<BoosterDefinition> strategicBoosters = new List<BoosterDefinition>();
		foreach (ResourceDefinition resourceDefinition in resourceDatabase)
		{
			if (resourceDefinition.ResourceType == ResourceDefinition.Type.Strategic)
			{
				strategicBoosters.Add(boosterDatabase.GetValue("Booster" + resourceDefinition.Name));
			}
		}
		this.boosterDefinitions = strategicBoosters.ToArray();
		IConstructibleElementEvaluationAIHelper evaluationHelper = AIScheduler.Services.GetService<IConstructibleElementEvaluationAIHelper>();
		// Uses the shared constructible-element evaluation helper, with this class only reshaping
		// the final score.
		this.decisionMaker = new SimulationDecisionMaker<ConstructibleElement>(evaluationHelper, this.Empire);
		this.decisionMaker.ScoreTransferFunctionDelegate = new Func<ConstructibleElement, float, float>(this.DecisionScoreTransferFunctionDelegate);
	}

	// Keeps the first in-progress need message and cancels any other in-progress ones, then reuses
	// it or adds a new one, so one in-progress message carries the chosen booster.
	private void CreateChosenBoosterNeedMessage(BoosterDefinition boosterDefinition)
	{
		EvaluableMessage_AffinityStrategicBoosterNeed boosterNeedMessage = null;
		IEnumerable<EvaluableMessage_AffinityStrategicBoosterNeed> messages = this.AIEntity.AIPlayer.Blackboard.GetMessages<EvaluableMessage_AffinityStrategicBoosterNeed>(BlackboardLayerID.Empire);
		using (IEnumerator<EvaluableMessage_AffinityStrategicBoosterNeed> enumerator = messages.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				EvaluableMessage_AffinityStrategicBoosterNeed current = enumerator.Current;
				if (current.State == BlackboardMessage.StateValue.Message_InProgress)
				{
					if (boosterNeedMessage == null)
					{
						boosterNeedMessage = current;
					}
					else
					{
						current.Cancel();
					}
				}
			}
		}
		if (boosterNeedMessage == null)
		{
			boosterNeedMessage = new EvaluableMessage_AffinityStrategicBoosterNeed(1f, 1f, boosterDefinition, AILayer_AccountManager.NoAccountName);
			this.AIEntity.AIPlayer.Blackboard.AddMessage(boosterNeedMessage);
		}
		else
		{
			boosterNeedMessage.Refresh(1f, 1f, boosterDefinition);
		}
	}

	private void OrderBuyoutAndActivateOrder_TicketRaised(object sender, TicketRaisedEventArgs e)
	{
		OrderBuyoutAndActivateBooster order = e.Order as OrderBuyoutAndActivateBooster;
		// Results for other boosters' orders are ignored; only the order for the chosen message
		// updates that message's state.
		if (this.chosenBoosterMessage != null && order.BoosterDefinitionName == this.chosenBoosterMessage.BoosterDefinition.Name)
		{
			if (e.Result != PostOrderResponse.Processed)
			{
				this.chosenBoosterMessage.SetFailedToObtain();
			}
			else
			{
				this.chosenBoosterMessage.SetObtained();
			}
		}
	}

	// Fails when there is no chosen message, otherwise posts a buyout order for it and reports
	// success without waiting for the ticket.
	private SynchronousJobState SynchronousJob_StartBooster()
	{
		if (this.chosenBoosterMessage == null)
		{
			return SynchronousJobState.Failure;
		}
		OrderBuyoutAndActivateBooster order = new OrderBuyoutAndActivateBooster(this.Empire.Index, this.chosenBoosterMessage.BoosterDefinition.Name, 0UL, false);
		Ticket ticket;
		this.Empire.PlayerControllers.AI.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OrderBuyoutAndActivateOrder_TicketRaised));
		return SynchronousJobState.Success;
	}

	// The largest cost-to-stock ratio across the buyout costs decides the boost; a missing or zero
	// stock sets the ratio to 1, which makes the boost amount 0. E.g. costs 20 of 80 and 30 of 60
	// give ratios 0.25 and 0.5, so with factor 0.5 the amount is 0.5 × (1 − 0.5) = 0.25. Ratios
	// above 1 give a negative amount.
	private float DecisionScoreTransferFunctionDelegate(ConstructibleElement aiEvaluableElement, float score)
	{
		BoosterDefinition boosterDefinition = aiEvaluableElement as BoosterDefinition;
		ConstructionResourceStock[] costs;
		this.DepartmentOfTheTreasury.GetInstantConstructionResourceCostForBuyout(this.Empire, boosterDefinition, out costs);
		float maximumCostRatio = 0f;
		for (int i = 0; i < costs.Length; i++)
		{
			float stockValue = 0f;
			if (!this.DepartmentOfTheTreasury.TryGetResourceStockValue(this.Empire, costs[i].PropertyName, out stockValue, false) || stockValue == 0f)
			{
				maximumCostRatio = 1f;
				break;
			}
			float costRatio = costs[i].Stock / stockValue;
			if (costRatio > maximumCostRatio)
			{
				maximumCostRatio = costRatio;
			}
		}
		score = AILayer.Boost(score, this.costFactorFromRegistry * (1f - maximumCostRatio));
		return score;
	}

	private void InitializeAIModifiers()
	{
		Diagnostics.Assert(this.decisionMaker != null);
		this.decisionMaker.UnregisterAllOutput();
		this.decisionMaker.ClearAIParametersOverrides();
		base.AIEntity.Context.InitializeDecisionMaker<ConstructibleElement>(AILayer_Strategy.AffinityBoosterParameterModifier, this.decisionMaker);
	}
}
