using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The server's checks of the quest orders and of the interactions with points of interest: the
/// quest manager's begun, updated and ended quests, its world effects and interaction locks, and an
/// army's interaction with a point of interest, which begins the quest the point of interest gives.
/// </summary>
[OrderProcessor(typeof(OrderBeginQuest), "BeginQuest")]
[OrderProcessor(typeof(OrderUpdateQuest), "UpdateQuest")]
[OrderProcessor(typeof(OrderCompleteQuest), "CompleteQuest")]
[OrderProcessor(typeof(OrderQuestWorldEffect), "QuestWorldEffect")]
[OrderProcessor(typeof(OrderLockInteraction), "LockInteraction")]
[OrderProcessor(typeof(OrderInteractWith), "InteractWith")]
public partial class GameServer
{
	private bool BeginQuestPreprocessor(OrderBeginQuest order)
	{
		if (this.GetOrderEmpire(order.EmpireIndex) == null || this.GetQuestManager() == null || this.GetQuestManager().FindQuest(order.QuestGUID) == null)
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the quest or its empire is not valid.");
			return false;
		}
		return true;
	}

	private bool UpdateQuestPreprocessor(OrderUpdateQuest order)
	{
		QuestManager questManager = this.GetQuestManager();
		return questManager != null && questManager.FindQuest(order.QuestGUID) != null && order.QuestInstructions != null;
	}

	/// <summary>
	/// Only a quest that has ended (completed or failed) is closed.
	/// </summary>
	private bool CompleteQuestPreprocessor(OrderCompleteQuest order)
	{
		QuestManager questManager = this.GetQuestManager();
		return questManager != null && questManager.FindQuest(order.QuestGUID) != null && (order.QuestState == QuestState.Completed || order.QuestState == QuestState.Failed);
	}

	/// <summary>
	/// The effect must be a simulation descriptor of the data; an effect that lasts some turns is
	/// removed by the quest manager once they are over.
	/// </summary>
	private bool QuestWorldEffectPreprocessor(OrderQuestWorldEffect order)
	{
		SimulationDescriptor descriptor;
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		if (string.IsNullOrEmpty(order.WorldEffectName) || database == null || !database.TryGetValue(order.WorldEffectName, out descriptor) || (order.EmpireIndex >= 0 && this.GetOrderEmpire(order.EmpireIndex) == null))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the world effect '{0}' is not valid.", order.WorldEffectName);
			return false;
		}
		if (order.AddEffect && this.GetQuestManager() != null)
		{
			this.GetQuestManager().OnWorldEffectApplied(order.WorldEffectName, order.EmpireIndex, order.Duration);
		}
		return true;
	}

	private bool LockInteractionPreprocessor(OrderLockInteraction order)
	{
		return this.GetOrderEmpire(order.EmpireIndex) != null && order.TargetsGUID != null && !string.IsNullOrEmpty(order.InteractionName) && order.TargetsGUID.All((ulong guid) => this.GetPointOfInterest((GameEntityGUID)guid) != null);
	}

	/// <summary>
	/// The army of the empire, out of battle, stands on the point of interest or next to it, has
	/// the action points the interaction costs, and the interaction is not locked for its empire;
	/// the quest the interaction gives (if any) begins.
	/// </summary>
	private bool InteractWithPreprocessor(OrderInteractWith order)
	{
		global::Empire empire = this.GetOrderEmpire(order.EmpireIndex);
		Army army = this.GetInteractingArmy(order);
		PointOfInterest pointOfInterest = this.GetPointOfInterest(order.TargetGUID);
		IWorldPositionningService worldPositionningService = (this.Game != null) ? this.Game.GetService<IWorldPositionningService>() : null;
		if (army == null || pointOfInterest == null || army.IsInEncounter || (worldPositionningService != null && worldPositionningService.GetDistance(army.WorldPosition, pointOfInterest.WorldPosition) > 1))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the army is not next to the point of interest.");
			return false;
		}
		if (order.NumberOfActionPointsToSpend > 0f && army.GetPropertyValue(SimulationProperties.MaximumNumberOfActionPoints) - army.GetPropertyValue(SimulationProperties.ActionPointsSpent) < order.NumberOfActionPointsToSpend)
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the army has not enough action points left.");
			return false;
		}
		if (pointOfInterest.Interaction.IsLocked(empire.Index, order.InteractionName))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the interaction is locked.");
			return false;
		}
		QuestManager questManager = this.GetQuestManager();
		if (questManager != null)
		{
			questManager.TriggerInteractionQuest(empire, pointOfInterest, order.Tags);
		}
		return true;
	}

	/// <summary>
	/// The army that interacts: one of the order's empire.
	/// </summary>
	internal Army GetInteractingArmy(OrderInteractWith order)
	{
		global::Empire empire = this.GetOrderEmpire(order.EmpireIndex);
		DepartmentOfDefense departmentOfDefense = (empire != null) ? empire.GetAgency<DepartmentOfDefense>() : null;
		return (departmentOfDefense != null) ? departmentOfDefense.GetArmy(order.InstigatorGUID) : null;
	}

	private PointOfInterest GetPointOfInterest(GameEntityGUID guid)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = (this.Game != null) ? this.Game.GetService<IGameEntityRepositoryService>() : null;
		IGameEntity gameEntity;
		return (gameEntityRepositoryService != null && gameEntityRepositoryService.TryGetValue(guid, out gameEntity)) ? gameEntity as PointOfInterest : null;
	}

	private QuestManager GetQuestManager()
	{
		return (this.Game != null) ? this.Game.GetService<IQuestManagementService>() as QuestManager : null;
	}
}
