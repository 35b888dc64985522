using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The research of a major empire's AI. Its choices are weighed by the modifiers of the research
/// group of the empire's context, which the other layers boost: one modifier for each research
/// weight of the empire's AMAS (the population classes' growth, industry, science, money and
/// prestige), plus the layers' own. Each turn the layer boosts the research group by the AMAS's
/// weights and scores the technologies the empire may research; when the research queue is empty,
/// it queues the best one.
/// </summary>
public class AILayer_Research : AILayer
{
	/// <summary>
	/// The modifiers of the research weights, named after the AMAS agents that give them, in the
	/// order of the population classes (AILayer_Population.PopulationResource).
	/// </summary>
	public static readonly StaticString[] AmasResearchWeightsModifierNames = AILayer_AmasEmpire.ResearchAgentNames;

	private readonly List<DecisionResult> decisionResults = new List<DecisionResult>();

	private DepartmentOfScience departmentOfScience;

	private SimulationDecisionMaker<ConstructibleElement> decisionMaker;

	private ISynchronousJobRepositoryAIHelper synchronousJobRepository;

	private TechnologyDefinition technologyToQueue;

	public AILayer_Research()
	{
	}

	/// <summary>
	/// The group of the empire's context that holds the research modifiers.
	/// </summary>
	public StaticString GetResearchContextGroupName()
	{
		return AILayer_Strategy.ResearchParameterModifier;
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		this.departmentOfScience = aiEntity.Empire.GetAgency<DepartmentOfScience>();
		this.synchronousJobRepository = AIScheduler.Services.GetService<ISynchronousJobRepositoryAIHelper>();
		this.decisionMaker = new SimulationDecisionMaker<ConstructibleElement>(AIScheduler.Services.GetService<IConstructibleElementEvaluationAIHelper>(), aiEntity.Empire);
		this.decisionMaker.ParameterContextModifierDelegate = (ConstructibleElement element, StaticString aiParameterName) => base.AIEntity.Context.GetModifierValue(this.GetResearchContextGroupName(), aiParameterName);
		base.AIEntity.RegisterPass(AIEntity.Passes.EvaluateNeeds.ToString(), "AILayer_Research_EvaluateNeeds", new AIEntity.AIAction(this.EvaluateNeeds), this, new StaticString[0]);
		base.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_Research_ExecuteNeeds", new AIEntity.AIAction(this.ExecuteNeeds), this, new StaticString[0]);
	}

	public override bool IsActive()
	{
		return base.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
	}

	public override void Release()
	{
		this.decisionResults.Clear();
		this.decisionMaker = null;
		this.departmentOfScience = null;
		this.synchronousJobRepository = null;
		this.technologyToQueue = null;
		base.Release();
	}

	/// <summary>
	/// The technologies the empire may research now, the best first.
	/// </summary>
	public List<DecisionResult> EvaluateTechnologies()
	{
		List<ConstructibleElement> technologies = new List<ConstructibleElement>();
		foreach (DepartmentOfScience.ConstructibleElement technology in this.departmentOfScience.TechnologyDatabase)
		{
			if (technology is TechnologyDefinition && (technology.TechnologyFlags & DepartmentOfScience.ConstructibleElement.TechnologyFlag.OrbUnlock) == DepartmentOfScience.ConstructibleElement.TechnologyFlag.None && this.departmentOfScience.GetTechnologyState(technology) == DepartmentOfScience.ConstructibleElement.State.Available)
			{
				technologies.Add(technology);
			}
		}

		base.AIEntity.Context.InitializeDecisionMaker<ConstructibleElement>(this.GetResearchContextGroupName(), this.decisionMaker);
		this.decisionResults.Clear();
		List<DecisionResult> results = this.decisionResults;
		this.decisionMaker.EvaluateDecisions(technologies, ref results);
		return results;
	}

	/// <summary>
	/// Boosts the research group by the AMAS's research weights, then scores the technologies.
	/// </summary>
	protected override void EvaluateNeeds(StaticString context, StaticString pass)
	{
		base.EvaluateNeeds(context, pass);
		AmasEmpireDataMessage amasEmpireDataMessage = base.AIEntity.AIPlayer.Blackboard.GetMessage(base.AIEntity.GetLayer<AILayer_AmasEmpire>().AmasEmpireDataMessageID) as AmasEmpireDataMessage;
		if (amasEmpireDataMessage != null && amasEmpireDataMessage.ResearchWeights != null)
		{
			for (int index = 0; index < AILayer_Research.AmasResearchWeightsModifierNames.Length && index < amasEmpireDataMessage.ResearchWeights.Length; index++)
			{
				base.AIEntity.Context.RegisterBoost(this.GetResearchContextGroupName(), "AmasEmpire", AILayer_Research.AmasResearchWeightsModifierNames[index], amasEmpireDataMessage.ResearchWeights[index], 1);
			}
		}

		List<DecisionResult> results = this.EvaluateTechnologies();
		this.technologyToQueue = (results.Count > 0) ? (TechnologyDefinition)results[0].Element : null;
	}

	/// <summary>
	/// Queues the best technology when nothing is being researched.
	/// </summary>
	protected override void ExecuteNeeds(StaticString context, StaticString pass)
	{
		base.ExecuteNeeds(context, pass);
		if (this.technologyToQueue != null && this.departmentOfScience.ResearchQueue.Length == 0)
		{
			this.synchronousJobRepository.RegisterSynchronousJob(new SynchronousJob(this.SynchronousJob_QueueResearch));
		}
	}

	private SynchronousJobState SynchronousJob_QueueResearch()
	{
		TechnologyDefinition technology = this.technologyToQueue;
		this.technologyToQueue = null;
		if (technology == null || base.AIEntity == null || this.departmentOfScience.GetTechnologyState(technology) != DepartmentOfScience.ConstructibleElement.State.Available)
		{
			return SynchronousJobState.Failure;
		}

		base.AIEntity.Empire.PlayerControllers.AI.PostOrder(new OrderQueueResearch(base.AIEntity.Empire.Index, technology.Name));
		return SynchronousJobState.Success;
	}
}
