using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The empire plans of a major empire's AI: the plans it wants are posted on the empire's
/// blackboard (EvaluableMessage_EmpirePlan, a plan class and level each), paid from the empire
/// plan account; the empire plan need of the AMAS weighs their prestige cost against it.
/// Each turn the plans the empire may choose are scored through the EmpirePlan modifiers of the
/// empire's context, and the budget (what the account holds, and earns until the turn of choice)
/// goes to the classes in the order of their scores: a class wants the best level of it that the
/// budget left covers, none when it covers no level above the current one. On the turn of choice,
/// the plans wanted are ordered.
/// </summary>
public class AILayer_EmpirePlan : AILayer
{
	private readonly List<DecisionResult> decisionResults = new List<DecisionResult>();

	private readonly List<EvaluableMessage_EmpirePlan> messagesToOrder = new List<EvaluableMessage_EmpirePlan>();

	private DepartmentOfPlanificationAndDevelopment departmentOfPlanificationAndDevelopment;

	private SimulationDecisionMaker<ConstructibleElement> decisionMaker;

	private ISynchronousJobRepositoryAIHelper synchronousJobRepository;

	public AILayer_EmpirePlan()
	{
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		this.departmentOfPlanificationAndDevelopment = aiEntity.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
		this.synchronousJobRepository = AIScheduler.Services.GetService<ISynchronousJobRepositoryAIHelper>();
		this.decisionMaker = new SimulationDecisionMaker<ConstructibleElement>(AIScheduler.Services.GetService<IConstructibleElementEvaluationAIHelper>(), aiEntity.Empire);
		this.decisionMaker.ParameterContextModifierDelegate = (ConstructibleElement element, StaticString aiParameterName) => base.AIEntity.Context.GetModifierValue(AILayer_Strategy.EmpirePlanParameterModifier, aiParameterName);
		base.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_EmpirePlan_CreateLocalNeeds", new AIEntity.AIAction(this.CreateLocalNeeds), this, new StaticString[0]);
		base.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_EmpirePlan_ExecuteNeeds", new AIEntity.AIAction(this.ExecuteNeeds), this, new StaticString[0]);
	}

	public override bool IsActive()
	{
		return base.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
	}

	public override void Release()
	{
		this.decisionResults.Clear();
		this.messagesToOrder.Clear();
		this.decisionMaker = null;
		this.departmentOfPlanificationAndDevelopment = null;
		this.synchronousJobRepository = null;
		base.Release();
	}

	/// <summary>
	/// The prestige the empire plan account can spend on the turn of choice: what it holds now and
	/// its part of the income of the turns left.
	/// </summary>
	public float GetEmpirePlanBudget()
	{
		float credit;
		float ratio;
		if (!base.AIEntity.GetLayer<AILayer_AccountManager>().TryGetAccountInfos(AILayer_AccountManager.EmpirePlanAccountName, DepartmentOfTheTreasury.Resources.EmpirePoint, out credit, out ratio))
		{
			return 0f;
		}

		float net;
		base.AIEntity.Empire.GetAgency<DepartmentOfTheTreasury>().TryGetNetResourceValue(base.AIEntity.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpirePoint, out net, false);
		return credit + this.departmentOfPlanificationAndDevelopment.EmpirePlanChoiceRemainingTurn * Math.Max(0f, net) * ratio;
	}

	/// <summary>
	/// The level wanted for each class, from the budget given: the classes in the order of the
	/// score of their best level available, each taking the highest level above its current one
	/// that the budget left covers.
	/// </summary>
	public Dictionary<StaticString, int> ComputeWantedEmpirePlans(float budget)
	{
		Dictionary<StaticString, int> wantedLevels = new Dictionary<StaticString, int>();
		List<ConstructibleElement> bestLevels = new List<ConstructibleElement>();
		foreach (StaticString empirePlanClass in this.departmentOfPlanificationAndDevelopment.GetEmpirePlanClasses())
		{
			EmpirePlanDefinition definition = this.departmentOfPlanificationAndDevelopment.GetEmpirePlanDefinition(empirePlanClass, this.departmentOfPlanificationAndDevelopment.GetEmpirePlanAvailableLevel(empirePlanClass));
			if (definition != null)
			{
				bestLevels.Add(definition);
			}
		}

		base.AIEntity.Context.InitializeDecisionMaker<ConstructibleElement>(AILayer_Strategy.EmpirePlanParameterModifier, this.decisionMaker);
		this.decisionResults.Clear();
		List<DecisionResult> results = this.decisionResults;
		this.decisionMaker.EvaluateDecisions(bestLevels, ref results);
		for (int index = 0; index < results.Count; index++)
		{
			EmpirePlanDefinition bestLevel = (EmpirePlanDefinition)results[index].Element;
			int currentLevel = this.departmentOfPlanificationAndDevelopment.GetCurrentEmpirePlanDefinition(bestLevel.EmpirePlanClass).EmpirePlanLevel;
			for (int level = bestLevel.EmpirePlanLevel; level > currentLevel; level--)
			{
				EmpirePlanDefinition definition = this.departmentOfPlanificationAndDevelopment.GetEmpirePlanDefinition(bestLevel.EmpirePlanClass, level);
				float cost = DepartmentOfTheTreasury.GetProductionCostWithBonus(base.AIEntity.Empire.SimulationObject, definition, DepartmentOfTheTreasury.Resources.EmpirePoint);
				if (cost <= budget)
				{
					budget -= cost;
					wantedLevels.Add(bestLevel.EmpirePlanClass, level);
					break;
				}
			}
		}

		return wantedLevels;
	}

	/// <summary>
	/// Posts the plans wanted (refreshing those posted already) and cancels the others.
	/// </summary>
	protected override void CreateLocalNeeds(StaticString context, StaticString pass)
	{
		base.CreateLocalNeeds(context, pass);
		Dictionary<StaticString, int> wantedLevels = this.ComputeWantedEmpirePlans(this.GetEmpirePlanBudget());
		Blackboard blackboard = base.AIEntity.AIPlayer.Blackboard;
		foreach (EvaluableMessage_EmpirePlan message in blackboard.GetMessages<EvaluableMessage_EmpirePlan>(BlackboardLayerID.Empire, (EvaluableMessage_EmpirePlan match) => match.EvaluationState == EvaluableMessage.EvaluableMessageState.Pending))
		{
			int level;
			if (!wantedLevels.TryGetValue(message.EmpirePlanClass, out level) || level != message.EmpirePlanLevel)
			{
				message.Cancel();
			}
		}

		for (int index = 0; index < this.decisionResults.Count; index++)
		{
			StaticString empirePlanClass = ((EmpirePlanDefinition)this.decisionResults[index].Element).EmpirePlanClass;
			int level;
			if (!wantedLevels.TryGetValue(empirePlanClass, out level))
			{
				continue;
			}

			EvaluableMessage_EmpirePlan message = blackboard.FindFirst<EvaluableMessage_EmpirePlan>(BlackboardLayerID.Empire, (EvaluableMessage_EmpirePlan match) => match.EmpirePlanClass == empirePlanClass && match.EmpirePlanLevel == level && match.EvaluationState == EvaluableMessage.EvaluableMessageState.Pending);
			if (message == null)
			{
				message = new EvaluableMessage_EmpirePlan(empirePlanClass, level, 1, AILayer_AccountManager.EmpirePlanAccountName);
				blackboard.AddMessage(message);
			}

			message.SetInterest(1f, Math.Min(Math.Max(this.decisionResults[index].Score, 0f), 1f));
			message.Refresh();
		}
	}

	/// <summary>
	/// On the turn of choice, orders the plans wanted, once.
	/// </summary>
	protected override void ExecuteNeeds(StaticString context, StaticString pass)
	{
		base.ExecuteNeeds(context, pass);
		if (!this.departmentOfPlanificationAndDevelopment.IsEmpirePlanChoiceTurn || this.departmentOfPlanificationAndDevelopment.IsEmpirePlanChoiced)
		{
			return;
		}

		this.messagesToOrder.Clear();
		this.messagesToOrder.AddRange(base.AIEntity.AIPlayer.Blackboard.GetMessages<EvaluableMessage_EmpirePlan>(BlackboardLayerID.Empire, (EvaluableMessage_EmpirePlan match) => match.EvaluationState == EvaluableMessage.EvaluableMessageState.Pending));
		if (this.messagesToOrder.Count > 0)
		{
			this.synchronousJobRepository.RegisterSynchronousJob(new SynchronousJob(this.SynchronousJob_OrderEmpirePlans));
		}
	}

	private SynchronousJobState SynchronousJob_OrderEmpirePlans()
	{
		if (base.AIEntity == null)
		{
			return SynchronousJobState.Failure;
		}

		for (int index = 0; index < this.messagesToOrder.Count; index++)
		{
			EvaluableMessage_EmpirePlan message = this.messagesToOrder[index];
			Ticket ticket;
			base.AIEntity.Empire.PlayerControllers.AI.PostOrder(new OrderChangeEmpirePlan(base.AIEntity.Empire.Index, message.EmpirePlanClass, message.EmpirePlanLevel), out ticket, delegate(object sender, TicketRaisedEventArgs e)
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
		}

		this.messagesToOrder.Clear();
		this.departmentOfPlanificationAndDevelopment.IsEmpirePlanChoiced = true;
		return SynchronousJobState.Success;
	}
}
