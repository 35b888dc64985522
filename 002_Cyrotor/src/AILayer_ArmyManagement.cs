using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The armies of a major empire's AI, shared between the layers that lead commanders toward
/// objectives: each such layer tells, for its objective type, how many commanders it may lead at
/// once. The layer gives each global objective of the blackboard its commander (AICommander_ and
/// the objective type: AICommander_Colonization for a Colonization objective...), within that
/// limit; and it answers the commanders' missions' army requests with the empire's free armies,
/// the most pressing request first: a settler for a colonization, another army for the rest, the
/// nearest to where the request wants it; a settler still in a city's garrison is first brought
/// out into an army.
/// </summary>
public class AILayer_ArmyManagement : AILayerCommanderController
{
	private readonly Dictionary<StaticString, Func<int>> commanderLimitDelegates = new Dictionary<StaticString, Func<int>>();

	private IAIDataRepositoryAIHelper aiDataRepositoryHelper;

	private IWorldPositionningService worldPositionningService;

	public AILayer_ArmyManagement() : base("AILayer_ArmyManagement")
	{
	}

	/// <summary>
	/// The commanders the layer of that objective type may lead at once; 0 for a type no layer
	/// registered.
	/// </summary>
	public int GetCommanderLimit(StaticString objectiveType)
	{
		Func<int> commanderLimit;
		if (objectiveType == null || !this.commanderLimitDelegates.TryGetValue(objectiveType, out commanderLimit))
		{
			return 0;
		}
		return commanderLimit();
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		this.aiDataRepositoryHelper = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
		this.worldPositionningService = Services.GetService<IGameService>().Game.Services.GetService<IWorldPositionningService>();
		base.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_ArmyManagement_ExecuteNeeds", new AIEntity.AIAction(this.ExecuteNeeds), this, new StaticString[0]);
	}

	public override bool IsActive()
	{
		return base.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
	}

	/// <summary>
	/// The delegate that tells the commander limit of the objective type (a later one replaces
	/// it).
	/// </summary>
	public void RegisterCommanderLimitDelegate(StaticString objectiveType, Func<int> commanderLimit)
	{
		if (objectiveType == null)
		{
			throw new ArgumentNullException("objectiveType");
		}
		this.commanderLimitDelegates[objectiveType] = commanderLimit;
	}

	public override void Release()
	{
		this.commanderLimitDelegates.Clear();
		this.aiDataRepositoryHelper = null;
		this.worldPositionningService = null;
		base.Release();
	}

	/// <summary>
	/// The free army that suits the request best: one that no commander mission holds, out of any
	/// encounter, a settler for a colonization and no settler for the rest, the nearest to where
	/// the request wants it; null when there is none.
	/// </summary>
	public Army FindArmyForRequest(RequestArmyMessage request, ICollection<GameEntityGUID> takenArmies)
	{
		Army bestArmy = null;
		int bestDistance = int.MaxValue;
		bool wantsSettler = request.CommanderCategory == AICommanderMissionDefinition.AICommanderCategory.Colonization;
		foreach (Army army in base.AIEntity.Empire.GetAgency<DepartmentOfDefense>().Armies)
		{
			AIData_Army aiDataArmy;
			if (takenArmies.Contains(army.GUID) || army.IsInEncounter || army.IsLocked || army.StandardUnits.Count == 0 || army.IsSettler != wantsSettler || !this.aiDataRepositoryHelper.TryGetAIData<AIData_Army>(army.GUID, out aiDataArmy) || aiDataArmy.CommanderMission != null)
			{
				continue;
			}

			int distance = request.FinalPosition.IsValid ? this.worldPositionningService.GetDistance(army.WorldPosition, request.FinalPosition) : 0;
			if (distance < bestDistance)
			{
				bestDistance = distance;
				bestArmy = army;
			}
		}

		return bestArmy;
	}

	/// <summary>
	/// A colonization request that no free army answers: a settler waiting in one of the empire's
	/// cities, that no regroup commander brings out yet, is brought out of the city's garrison into
	/// an army beside it by a regroup commander of the request (AICommander_RegroupArmies); once
	/// free, that army answers the request.
	/// </summary>
	private void RegroupSettlerFor(RequestArmyMessage request)
	{
		List<AICommander> regroupCommanders = this.aiCommanders.FindAll((AICommander match) => match is AICommander_RegroupArmies);
		if (request.CommanderCategory != AICommanderMissionDefinition.AICommanderCategory.Colonization || regroupCommanders.Exists((AICommander match) => ((AICommander_RegroupArmies)match).RequestUnitListMessageID == request.ID))
		{
			return;
		}

		foreach (City city in base.AIEntity.Empire.GetAgency<DepartmentOfTheInterior>().Cities)
		{
			Unit settler = city.StandardUnits.FirstOrDefault((Unit unit) => unit.CheckUnitAbility(UnitAbility.ReadonlyColonize, -1) && !regroupCommanders.Exists((AICommander match) => Array.IndexOf(((AICommander_RegroupArmies)match).Units, unit.GUID) >= 0));
			if (settler != null)
			{
				AICommander_RegroupArmies commander = new AICommander_RegroupArmies(new GameEntityGUID[] { settler.GUID }, request.ID);
				commander.AIPlayer = base.AIEntity.AIPlayer;
				commander.Empire = base.AIEntity.Empire;
				commander.Initialize();
				commander.Load();
				base.AddCommander(commander);
				return;
			}
		}
	}

	/// <summary>
	/// A message still stands until it succeeds, fails or is cancelled.
	/// </summary>
	private static bool IsAlive(BlackboardMessage message)
	{
		return message.State == BlackboardMessage.StateValue.Message_None || message.State == BlackboardMessage.StateValue.Message_InProgress;
	}

	/// <summary>
	/// Gives each global objective without a commander its commander, while the objective type's
	/// limit allows.
	/// </summary>
	protected override void GenerateNewCommander()
	{
		base.GenerateNewCommander();
		foreach (GlobalObjectiveMessage objective in base.AIEntity.AIPlayer.Blackboard.GetMessages<GlobalObjectiveMessage>(BlackboardLayerID.Empire, (GlobalObjectiveMessage match) => AILayer_ArmyManagement.IsAlive(match)))
		{
			if (base.AIEntity.GetCommanderProcessingTheNeededGlobalObjective(objective.ID) != null)
			{
				continue;
			}

			Type commanderType = typeof(AICommander).Assembly.GetType("AICommander_" + objective.ObjectiveType, false);
			if (commanderType == null || !typeof(AICommanderWithObjective).IsAssignableFrom(commanderType))
			{
				continue;
			}

			int commanders = this.aiCommanders.FindAll((AICommander match) => match.GetType() == commanderType).Count;
			if (commanders >= this.GetCommanderLimit(objective.ObjectiveType))
			{
				continue;
			}

			AICommanderWithObjective commander = (AICommanderWithObjective)Activator.CreateInstance(commanderType, new object[] { objective.ID, objective.RegionIndex });
			commander.AIPlayer = base.AIEntity.AIPlayer;
			commander.Empire = base.AIEntity.Empire;
			base.AddCommander(commander);
		}
	}

	/// <summary>
	/// Answers the army requests still waiting for an army, the most pressing first.
	/// </summary>
	protected override void ExecuteNeeds(StaticString context, StaticString pass)
	{
		base.ExecuteNeeds(context, pass);
		List<RequestArmyMessage> requests = new List<RequestArmyMessage>(base.AIEntity.AIPlayer.Blackboard.GetMessages<RequestArmyMessage>(BlackboardLayerID.Empire, (RequestArmyMessage match) => AILayer_ArmyManagement.IsAlive(match) && !match.ArmyGUID.IsValid));
		requests.Sort((RequestArmyMessage left, RequestArmyMessage right) => right.Priority.CompareTo(left.Priority));
		List<GameEntityGUID> takenArmies = new List<GameEntityGUID>();
		foreach (RequestArmyMessage answered in base.AIEntity.AIPlayer.Blackboard.GetMessages<RequestArmyMessage>(BlackboardLayerID.Empire, (RequestArmyMessage match) => AILayer_ArmyManagement.IsAlive(match) && match.ArmyGUID.IsValid))
		{
			takenArmies.Add(answered.ArmyGUID);
		}

		for (int index = 0; index < requests.Count; index++)
		{
			Army army = this.FindArmyForRequest(requests[index], takenArmies);
			if (army == null)
			{
				this.RegroupSettlerFor(requests[index]);
				continue;
			}

			requests[index].ArmyGUID = army.GUID;
			takenArmies.Add(army.GUID);
			AICommanderMissionWithRequestArmy mission = base.AIEntity.GetCommanderMissionBasedOnItsArmyRequestArmy(requests[index].ID);
			if (mission != null)
			{
				// The mission takes its army at its next tick, this turn.
				mission.State = TickableState.NeedTick;
			}
		}
	}
}
