using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The encounters of an AI empire, registered on its entity: the AI plays the battles of its
/// contenders itself. The layer is ticked with the AI's tickables while battles run; for each
/// contender of its empire that takes part in an encounter, it answers each state the contender
/// is put in, once in each round (the rounds of a phase follow each other without a targeting
/// phase between them): it takes part simulated, is ready for battle and done with its
/// deployment once the deployment ends, and in each round chooses its strategy
/// (AIEncounterStrategyDefinition) and is ready for the next phase and the next round. A lesser empire's rounds are made ready by the
/// clients, which show them. In an empire the user plays, it plays in the same way the contenders
/// that the user left to the simulation (the automatic participation, a retreat), from their
/// deployment on, keeping the strategy the user chose.
/// </summary>
public class AILayer_Encounter : AILayer, ITickable
{
	/// <summary>
	/// The modifier of an encounter strategy that tells the least ratio of the forces (the
	/// contender's group against the others) from which the strategy is chosen.
	/// </summary>
	public static readonly StaticString ForceRatioModifier = "ForceRatio";

	/// <summary>
	/// The archetype whose behavior gives a strategy's targeting for the whole contender.
	/// </summary>
	public static readonly StaticString DefaultArchetype = "Default";

	private readonly Dictionary<GameEntityGUID, KeyValuePair<ContenderState, int>> answeredStates = new Dictionary<GameEntityGUID, KeyValuePair<ContenderState, int>>();

	private IEncounterRepositoryService encounterRepositoryService;

	private ITickableRepositoryAIHelper tickableRepository;

	public AILayer_Encounter()
	{
		this.State = TickableState.Optional;
	}

	public TickableState State { get; set; }

	/// <summary>
	/// The strategy of the definition whose force ratio is the highest that the ratio given reaches
	/// (the strategy of its default archetype); none without definitions.
	/// </summary>
	public static StaticString ChooseStrategy(IEnumerable<AIEncounterStrategyDefinition> strategyDefinitions, float forceRatio)
	{
		AIEncounterStrategyDefinition chosen = null;
		float chosenRatio = float.MinValue;
		foreach (AIEncounterStrategyDefinition strategyDefinition in strategyDefinitions)
		{
			float ratio = 0f;
			for (int index = 0; strategyDefinition.Modifiers != null && index < strategyDefinition.Modifiers.Length; index++)
			{
				if (strategyDefinition.Modifiers[index].Name == AILayer_Encounter.ForceRatioModifier)
				{
					ratio = strategyDefinition.Modifiers[index].Value;
				}
			}

			if (ratio <= forceRatio && ratio > chosenRatio)
			{
				chosen = strategyDefinition;
				chosenRatio = ratio;
			}
		}

		if (chosen == null || chosen.Behaviors == null)
		{
			return StaticString.Empty;
		}

		AIEncounterStrategyDefinition.ArchetypeBehavior behavior = Array.Find(chosen.Behaviors, (AIEncounterStrategyDefinition.ArchetypeBehavior match) => match.Archetype == AILayer_Encounter.DefaultArchetype) ?? ((chosen.Behaviors.Length > 0) ? chosen.Behaviors[0] : null);
		return (behavior != null) ? behavior.Strategy : StaticString.Empty;
	}

	/// <summary>
	/// The military power of the contender's group over that of the others in the encounter; a
	/// large ratio when the others have none.
	/// </summary>
	public static float ComputeForceRatio(Encounter encounter, Contender contender)
	{
		float allied = 0f;
		float enemy = 0f;
		foreach (Contender other in encounter.Contenders)
		{
			SimulationObjectWrapper garrison = other.Garrison as SimulationObjectWrapper;
			if (!other.IsTakingPartInBattle || garrison == null)
			{
				continue;
			}

			if (other.Group == contender.Group)
			{
				allied += garrison.GetPropertyValue(SimulationProperties.MilitaryPower);
			}
			else
			{
				enemy += garrison.GetPropertyValue(SimulationProperties.MilitaryPower);
			}
		}

		return (enemy > 0f) ? allied / enemy : float.MaxValue;
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		this.encounterRepositoryService = Services.GetService<IGameService>().Game.Services.GetService<IEncounterRepositoryService>();
		this.tickableRepository = AIScheduler.Services.GetService<ITickableRepositoryAIHelper>();
		this.tickableRepository.Register(this);
	}

	public override bool IsActive()
	{
		return base.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
	}

	public override void Release()
	{
		if (this.tickableRepository != null)
		{
			this.tickableRepository.Unregister(this);
			this.tickableRepository = null;
		}

		this.encounterRepositoryService = null;
		this.answeredStates.Clear();
		base.Release();
	}

	/// <summary>
	/// Answers the state of each contender of the empire that takes part in an encounter (while the
	/// user plays the empire, of those the user left to the simulation once set up).
	/// </summary>
	public void Tick()
	{
		if (base.AIEntity == null || this.encounterRepositoryService == null)
		{
			return;
		}

		foreach (Encounter encounter in this.encounterRepositoryService)
		{
			for (int index = 0; index < encounter.Contenders.Count; index++)
			{
				Contender contender = encounter.Contenders[index];
				if (contender.Empire != base.AIEntity.Empire || !contender.IsTakingPartInBattle || (!this.IsActive() && (contender.ContenderEncounterOptionChoice != EncounterOptionChoice.Simulated || contender.ContenderState == ContenderState.Setup)))
				{
					continue;
				}

				KeyValuePair<ContenderState, int> answered;
				if (this.answeredStates.TryGetValue(contender.GUID, out answered) && answered.Key == contender.ContenderState && answered.Value == encounter.BattleRoundIndex)
				{
					continue;
				}

				if (this.AnswerContenderState(encounter, contender))
				{
					this.answeredStates[contender.GUID] = new KeyValuePair<ContenderState, int>(contender.ContenderState, encounter.BattleRoundIndex);
				}
			}
		}
	}

	/// <summary>
	/// Posts the orders that answer the contender's state; false for a state that waits on others.
	/// </summary>
	private bool AnswerContenderState(Encounter encounter, Contender contender)
	{
		PlayerController playerController = base.AIEntity.Empire.PlayerControllers.AI;
		bool isLesserEmpire = base.AIEntity.Empire is LesserEmpire;
		switch (contender.ContenderState)
		{
		case ContenderState.Setup:
			playerController.PostOrder(new OrderReadyForDeployment(encounter.GUID, contender.GUID, EncounterOptionChoice.Simulated, false));
			return true;
		case ContenderState.Deployment:
			playerController.PostOrder(new OrderReadyForBattle(encounter.GUID, contender.GUID));
			return true;
		case ContenderState.ReadyForBattle:
			// The deployment is done once every contender is ready for the battle (the encounter is
			// then pending), as the world encounter tells it for the clients' players.
			if (encounter.EncounterState != EncounterState.BattleIsPending)
			{
				return false;
			}

			playerController.PostOrder(new OrderSetDeploymentFinished(encounter.GUID, contender.GUID));
			return true;
		case ContenderState.TargetingPhaseInProgress:
		{
			IDatabase<AIEncounterStrategyDefinition> strategyDatabase = Databases.GetDatabase<AIEncounterStrategyDefinition>(false);
			StaticString strategy = (strategyDatabase != null && this.IsActive()) ? AILayer_Encounter.ChooseStrategy(strategyDatabase, AILayer_Encounter.ComputeForceRatio(encounter, contender)) : StaticString.Empty;
			if (!StaticString.IsNullOrEmpty(strategy))
			{
				playerController.PostOrder(new OrderChangeStrategy(encounter.GUID, contender.GUID, strategy));
			}

			if (!isLesserEmpire)
			{
				playerController.PostOrder(new OrderReadyForNextPhase(encounter.GUID, contender.GUID));
			}

			return true;
		}
		case ContenderState.RoundInProgress:
			if (!isLesserEmpire)
			{
				playerController.PostOrder(new OrderReadyForNextRound(encounter.GUID, contender.GUID));
			}

			return true;
		default:
			return false;
		}
	}
}
