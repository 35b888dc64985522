/*
 * Manages luxury-resource boosters for an AI empire in two stages: CreateLocals scores every
 * luxury booster and publishes trade resource needs, and Execute buys out and activates boosters.
 * Initialize must run first: it builds the booster list from the luxury resources and creates the
 * decision maker, which calls back into this class for AI parameters, converters and
 * prerequisites. Activation runs as a synchronous job that walks boosterDefinitions through
 * currentIndex, posting one buyout order at a time. Each order's ticket callback then resumes the
 * walk, so currentIndex is the state shared between Execute, the job and the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Game;

public class AIBoosterManager_Luxuries : AIBoosterManager, ISimulationAIEvaluationHelper<BoosterDefinition>, IAIEvaluationHelper<BoosterDefinition, InterpreterContext>
{
	/// <summary>
	/// Filled in Initialize; GetAIParameterConverters asserts it is set, so converters are only
	/// asked for after initialization.
	/// </summary>
	private IDatabase<AIParameterConverter> aiParameterConverterDatabase;

	/// <summary>
	/// Position in boosterDefinitions of the booster being tried; Execute resets it and the ticket
	/// callback moves it forward.
	/// </summary>
	private int currentIndex;

	private SimulationDecisionMaker<BoosterDefinition> decisionMaker;

	private List<BoosterDefinition> boosterDefinitions = new List<BoosterDefinition>();

	private List<DecisionResult> decisionResults = new List<DecisionResult>();

	/// <summary>
	/// Cache of instantiated AI parameters keyed by booster name, created on first use so each
	/// booster's datatable entry is instantiated at most once.
	/// </summary>
	private Dictionary<StaticString, IAIParameter<InterpreterContext>[]> luxuryBoosterAiParameters;

	private AILayer_Strategy strategyLayer;

	private ISynchronousJobRepositoryAIHelper synchronousJobRepository;

	/// <summary>
	/// Yields the converters registered under the parameter name, or an empty sequence when the
	/// name is unknown or has no converter array.
	/// </summary>
	public IEnumerable<IAIParameterConverter<InterpreterContext>> GetAIParameterConverters(StaticString aiParameterName)
	{
		Diagnostics.Assert(this.aiParameterConverterDatabase != null);
		AIParameterConverter aiParameterConverter;
		if (!this.aiParameterConverterDatabase.TryGetValue(aiParameterName, out aiParameterConverter))
		{
			yield break;
		}
		Diagnostics.Assert(aiParameterConverter != null);
		if (aiParameterConverter.ToAIParameters == null)
		{
			yield break;
		}
		for (int i = 0; i < aiParameterConverter.ToAIParameters.Length; i++)
		{
			yield return aiParameterConverter.ToAIParameters[i];
		}
	}

	/// <summary>
	/// As an iterator, the cache lookup and instantiation happen only when the sequence is
	/// enumerated. A missing datatable entry or a null parameter array logs a warning and yields
	/// nothing, and nothing is cached, so the lookup and warning repeat on later calls.
	/// </summary>
	public IEnumerable<IAIParameter<InterpreterContext>> GetAIParameters(BoosterDefinition boosterDefinition)
	{
		if (this.luxuryBoosterAiParameters == null)
		{
			this.luxuryBoosterAiParameters = new Dictionary<StaticString, IAIParameter<InterpreterContext>[]>();
		}
		IAIParameter<InterpreterContext>[] parameters;
		if (!this.luxuryBoosterAiParameters.TryGetValue(boosterDefinition.Name, out parameters))
		{
			IDatabase<AIParameterDatatableElement> aiParameterDatabase = Databases.GetDatabase<AIParameterDatatableElement>(false);
			Diagnostics.Assert(aiParameterDatabase != null);
			AIParameterDatatableElement aiParameterDatatableElement;
			if (!aiParameterDatabase.TryGetValue(boosterDefinition.Name, out aiParameterDatatableElement))
			{
				Diagnostics.LogWarning("No AI Parameters could be found for boosterDefinition {0}", new object[]
				{
					boosterDefinition.Name
				});
				yield break;
			}
			if (aiParameterDatatableElement.AIParameters == null)
			{
				Diagnostics.LogWarning("No AI Parameters could be found for boosterDefinition {0}", new object[]
				{
					boosterDefinition.Name
				});
				yield break;
			}
			parameters = new IAIParameter<InterpreterContext>[aiParameterDatatableElement.AIParameters.Length];
			for (int i = 0; i < aiParameterDatatableElement.AIParameters.Length; i++)
			{
				AIParameterDatatableElement.AIParameter parameterDefinition = aiParameterDatatableElement.AIParameters[i];
				Diagnostics.Assert(parameterDefinition != null);
				parameters[i] = parameterDefinition.Instantiate();
			}
			// Stored only after every parameter is instantiated, so the cache never holds a partly
			// filled array.
			this.luxuryBoosterAiParameters.Add(boosterDefinition.Name, parameters);
		}
		for (int i = 0; i < parameters.Length; i++)
		{
			yield return parameters[i];
		}
		yield break;
	}

	/// <summary>
	/// Luxury boosters have no prerequisites, so the sequence is always empty; being an iterator,
	/// the null check only runs once the result is enumerated.
	/// </summary>
	public IEnumerable<IAIPrerequisite<InterpreterContext>> GetAIPrerequisites(BoosterDefinition boosterDefinition)
	{
		if (boosterDefinition == null)
		{
			throw new ArgumentNullException("regionElement");
		}
		yield break;
	}

	protected internal override void CreateLocals()
	{
		this.InitializeAIModifiers();
		this.decisionResults.Clear();
		// Results reuse the cleared list; they are walked in the order the decision maker returns
		// them, and each one's Score is passed on as the priority of its resource need.
		this.decisionMaker.EvaluateDecisions(this.boosterDefinitions, ref this.decisionResults);
		if (this.decisionResults != null)
		{
			if (this.decisionResults.Count != 0)
			{
				// Once one booster has registered a need in this pass, every later booster's need
				// is cancelled, so at most one luxury need is open at a time.
				bool resourceNeedRegistered = false;
				for (int i = 0; i < this.decisionResults.Count; i++)
				{
					DecisionResult decisionResult = this.decisionResults[i];
					BoosterDefinition boosterDefinition = decisionResult.Element as BoosterDefinition;
					if (Booster.CanActivate(boosterDefinition, this.Empire))
					{
						ConstructionResourceStock[] constructionResourceCosts;
						bool instantConstructionResourceCostForBuyout = this.DepartmentOfTheTreasury.GetInstantConstructionResourceCostForBuyout(this.Empire, boosterDefinition, out constructionResourceCosts);
						// A booster that can be bought right now needs no trade, so any need it
						// had is withdrawn.
						if (instantConstructionResourceCostForBuyout || resourceNeedRegistered)
						{
							AILayer_Trade.CancelResourceNeed(boosterDefinition.Name, base.AIEntity.AIPlayer.Blackboard);
						}
						else
						{
							Booster activeBooster = this.DepartmentOfPlanificationAndDevelopment.GetActiveBooster(boosterDefinition.Name);
							// Without an active booster the factor below is zero and only current
							// stock counts; with one, income is counted for every turn but the
							// last before it expires.
							int remainingTime = (activeBooster == null) ? 1 : activeBooster.RemainingTime;
							List<MissingResource> missingResources = null;
							for (int j = 0; j < constructionResourceCosts.Length; j++)
							{
								ConstructionResourceStock constructionResourceStock = constructionResourceCosts[j];
								float stockValue;
								this.DepartmentOfTheTreasury.TryGetResourceStockValue(this.Empire.SimulationObject, constructionResourceStock.PropertyName, out stockValue, false);
								float netValue;
								this.DepartmentOfTheTreasury.TryGetNetResourceValue(this.Empire.SimulationObject, constructionResourceStock.PropertyName, out netValue, false);
								// Projects stock to when the booster would be renewed, e.g. stock
								// 10, net income 3, remaining time 4 gives 10 + 3 × 3 = 19; a cost
								// of 25 leaves 6 missing.
								stockValue += netValue * (remainingTime - 1);
								if (stockValue < constructionResourceStock.Stock)
								{
									if (missingResources == null)
									{
										missingResources = new List<MissingResource>();
									}
									missingResources.Add(new MissingResource
									{
										ResourceName = constructionResourceStock.PropertyName,
										MissingResourceValue = constructionResourceStock.Stock - stockValue,
										AskedResourceValue = constructionResourceStock.Stock
									});
								}
							}
							if (missingResources != null && missingResources.Count > 0)
							{
								resourceNeedRegistered = true;
								AILayer_Trade.UpdateResourceNeed(1f, decisionResult.Score, missingResources, boosterDefinition.Name, base.AIEntity.AIPlayer.Blackboard);
							}
							else
							{
								AILayer_Trade.CancelResourceNeed(boosterDefinition.Name, base.AIEntity.AIPlayer.Blackboard);
							}
						}
					}
				}
				return;
			}
		}
	}

	/// <summary>
	/// Rewinds to the first booster and queues the activation walk as a synchronous job rather than
	/// posting orders directly.
	/// </summary>
	protected internal override void Execute()
	{
		base.Execute();
		this.currentIndex = 0;
		this.synchronousJobRepository.RegisterSynchronousJob(new SynchronousJob(this.SynchronousJob_StartBooster));
	}

	protected internal override void Initialize(AIEntity aiEntity)
	{
		base.Initialize(aiEntity);
		IDatabase<ResourceDefinition> resourceDatabase = Databases.GetDatabase<ResourceDefinition>(false);
		IDatabase<BoosterDefinition> boosterDatabase = Databases.GetDatabase<BoosterDefinition>(false);
		this.aiParameterConverterDatabase = Databases.GetDatabase<AIParameterConverter>(false);
		foreach (ResourceDefinition resourceDefinition in resourceDatabase)
		{
			if (resourceDefinition.ResourceType == ResourceDefinition.Type.Luxury)
			{
				// Each luxury resource is expected to have a booster named "Booster" followed by
				// the resource name.
				this.boosterDefinitions.Add(boosterDatabase.GetValue("Booster" + resourceDefinition.Name));
			}
		}
		this.strategyLayer = this.AIEntity.GetLayer<AILayer_Strategy>();
		Diagnostics.Assert(this.strategyLayer != null);
		// This instance is the evaluation helper, so the decision maker pulls parameters through
		// GetAIParameters and GetAIParameterConverters.
		this.decisionMaker = new SimulationDecisionMaker<BoosterDefinition>(this, this.AIEntity.Empire);
		this.decisionMaker.ParameterContextModifierDelegate = new Func<BoosterDefinition, StaticString, float>(this.DecisionParameterContextModifierDelegate);
		this.decisionMaker.ParameterContextNormalizationDelegate = new DecisionMaker<BoosterDefinition, InterpreterContext>.GetNormalizationRangeDelegate(this.DecisionParameterContextNormalization);
		this.synchronousJobRepository = AIScheduler.Services.GetService<ISynchronousJobRepositoryAIHelper>();
	}

	/// <summary>
	/// Clears the booster list so a later Initialize rebuilds it without duplicates.
	/// </summary>
	protected internal override void Release()
	{
		base.Release();
		this.strategyLayer = null;
		this.decisionMaker = null;
		this.boosterDefinitions.Clear();
		this.synchronousJobRepository = null;
	}

	/// <summary>
	/// After a failure the walk skips to the next booster. After success currentIndex stays, so the
	/// same booster is checked again and is passed over by StartNextBooster if it is now active
	/// with a duration of 2 or more.
	/// </summary>
	private void BuyoutAndActivateBooster_TicketRaised(object sender, TicketRaisedEventArgs e)
	{
		if (e.Result != PostOrderResponse.Processed)
		{
			this.currentIndex++;
		}
		this.StartNextBooster();
	}

	/// <summary>
	/// Scales each parameter by the entity context's production modifier for that parameter name.
	/// </summary>
	private float DecisionParameterContextModifierDelegate(BoosterDefinition boosterDefinition, StaticString aiParameterName)
	{
		return base.AIEntity.Context.GetModifierValue(AICityState.ProductionParameterModifier, aiParameterName);
	}

	/// <summary>
	/// The range always starts at 0 and reaches at least 1, e.g. a context maximum of 0.4 becomes
	/// 1, so the range is never narrower than [0, 1].
	/// </summary>
	private void DecisionParameterContextNormalization(StaticString aiParameterName, out float minimumValue, out float maximumValue)
	{
		minimumValue = 0f;
		maximumValue = base.AIEntity.Context.GetMaximalValue(aiParameterName);
		if (maximumValue < 1f)
		{
			maximumValue = 1f;
		}
	}

	/// <summary>
	/// Output and overrides are cleared before the context re-applies the resource booster
	/// modifier, so settings from the previous turn do not carry over.
	/// </summary>
	private void InitializeAIModifiers()
	{
		Diagnostics.Assert(this.decisionMaker != null);
		this.decisionMaker.UnregisterAllOutput();
		this.decisionMaker.ClearAIParametersOverrides();
		base.AIEntity.Context.InitializeDecisionMaker<BoosterDefinition>(AILayer_Strategy.ResourceBoosterParameterModifier, this.decisionMaker);
	}

	/// <summary>
	/// Advances past boosters that cannot be activated, cannot be bought out now, or are already
	/// active with a duration of 2 or more. It stops at the first one it orders, leaving the
	/// callback to continue, and stops for good when the index reaches the end of the list.
	/// </summary>
	private void StartNextBooster()
	{
		bool forceActivation = false;
		while (this.currentIndex < this.boosterDefinitions.Count)
		{
			BoosterDefinition boosterDefinition = this.boosterDefinitions[this.currentIndex];
			if (Booster.CanActivate(boosterDefinition, this.Empire))
			{
				ConstructionResourceStock[] costs;
				if (this.DepartmentOfTheTreasury.GetInstantConstructionResourceCostForBuyout(this.Empire, boosterDefinition, out costs))
				{
					Booster activeBooster = this.DepartmentOfPlanificationAndDevelopment.GetActiveBooster(boosterDefinition.Name);
					if (activeBooster == null || activeBooster.Duration < 2 || forceActivation)
					{
						Ticket ticket;
						OrderBuyoutAndActivateBooster order = new OrderBuyoutAndActivateBooster(this.Empire.Index, this.boosterDefinitions[this.currentIndex].Name, 0UL, false);
						this.Empire.PlayerControllers.AI.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.BuyoutAndActivateBooster_TicketRaised));
						break;
					}
				}
			}
			this.currentIndex++;
		}
	}

	/// <summary>
	/// Always reports success; failed orders are handled by moving on in the ticket callback.
	/// </summary>
	private SynchronousJobState SynchronousJob_StartBooster()
	{
		this.StartNextBooster();
		return SynchronousJobState.Success;
	}
}
