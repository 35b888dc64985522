using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The client's processing of the orders that open and close a battle: the encounter that the
/// panels, the world view and the AI read, its contenders' garrisons locked in it while it lasts,
/// their places and the players' choices while it is set up, and the battle's toll on them once it
/// ends.
/// </summary>
[OrderProcessor(typeof(OrderCreateEncounter), "CreateEncounter")]
[OrderProcessor(typeof(OrderCreateCityAssaultEncounter), "CreateEncounter")]
[OrderProcessor(typeof(OrderJoinEncounter), "JoinEncounter")]
[OrderProcessor(typeof(OrderBeginEncounter), "BeginEncounter")]
[OrderProcessor(typeof(OrderChangeContenderEncounterOption), "ChangeContenderEncounterOption")]
[OrderProcessor(typeof(OrderIncludeContenderInEncounter), "IncludeContenderInEncounter")]
[OrderProcessor(typeof(OrderSwitchContendersReinforcementRanking), "SwitchContendersReinforcementRanking")]
[OrderProcessor(typeof(OrderReadyForDeployment), "ReadyForDeployment")]
[OrderProcessor(typeof(OrderLockEncounterExternalArmies), "LockEncounterExternalArmies")]
[OrderProcessor(typeof(OrderEndEncounter), "EndEncounter")]
public partial class GameClient
{
	/// <summary>
	/// The encounter is registered with its contenders (the attacker in group 0, the others in
	/// group 1; a city fights with its militia), whose garrisons join it and whose first snapshots
	/// are taken, as a game entity (the world view makes its world entity) and as an encounter; it
	/// starts with its setup, which the empires are told.
	/// </summary>
	private IEnumerator CreateEncounterProcessor(OrderCreateEncounter order)
	{
		IEncounterRepositoryService encounterRepositoryService = this.Game.GetService<IEncounterRepositoryService>();
		Diagnostics.Assert(encounterRepositoryService != null);
		Encounter encounter = new Encounter(order.EncounterGUID);
		encounter.OrderCreateEncounter = order;
		for (int index = 0; index < order.ContenderGUIDs.Length; index++)
		{
			this.AddContender(encounter, order.ContenderGUIDs[index], (byte)((index == 0) ? 0 : 1), false);
		}

		encounter.SetContendersState(ContenderState.Setup);
		foreach (Contender contender in encounter.Contenders)
		{
			contender.TakeSnapShot(encounter);
		}

		this.Game.GetService<IGameEntityRepositoryService>().Register(encounter);
		encounterRepositoryService.Register(encounter);
		encounter.EncounterState = EncounterState.Setup;
		GameClient.NotifyEncounterStateChange(encounter);
		yield break;
	}

	/// <summary>
	/// The contenders take their place in the encounter (those new to it are added) with the
	/// deployment the server gave them.
	/// </summary>
	private IEnumerator JoinEncounterProcessor(OrderJoinEncounter order)
	{
		Encounter encounter;
		if (!this.TryGetEncounter(order.EncounterGUID, out encounter))
		{
			yield break;
		}

		for (int index = 0; index < order.ContenderInfos.Count; index++)
		{
			OrderJoinEncounter.ContenderInfo contenderInfo = order.ContenderInfos[index];
			if (!contenderInfo.IsValid)
			{
				continue;
			}

			Contender contender = encounter.Contenders.Find((Contender match) => match.GUID == contenderInfo.ContenderGUID);
			if (contender == null)
			{
				contender = this.AddContender(encounter, contenderInfo.ContenderGUID, contenderInfo.Group, contenderInfo.IsReinforcement);
				encounter.SetContenderState(contender, ContenderState.Setup);
				contender.TakeSnapShot(encounter);
			}

			contender.Deployment = contenderInfo.Deployment;
			contender.IsTakingPartInBattle = contenderInfo.IsTakingPartInBattle;
			contender.ReinforcementRanking = contenderInfo.ReinforcementRanking;
		}
	}

	/// <summary>
	/// The encounter begins in the mode its contenders chose (the battle panel shows a watched one
	/// without its deployment and targeting).
	/// </summary>
	private IEnumerator BeginEncounterProcessor(OrderBeginEncounter order)
	{
		Encounter encounter;
		if (this.TryGetEncounter(order.EncounterGUID, out encounter))
		{
			encounter.OrderBeginEncounter = order;
		}

		yield break;
	}

	private IEnumerator ChangeContenderEncounterOptionProcessor(OrderChangeContenderEncounterOption order)
	{
		Encounter encounter;
		Contender contender;
		if (this.TryGetContender(order.EncounterGUID, order.ContenderGUID, out encounter, out contender))
		{
			contender.ContenderEncounterOptionChoice = order.ContenderEncounterOptionChoice;
			encounter.NotifyContenderUpdate(contender);
		}

		yield break;
	}

	private IEnumerator IncludeContenderInEncounterProcessor(OrderIncludeContenderInEncounter order)
	{
		Encounter encounter;
		Contender contender;
		if (this.TryGetContender(order.EncounterGUID, order.ContenderGUID, out encounter, out contender))
		{
			contender.IsTakingPartInBattle = order.Include;
			encounter.NotifyContenderUpdate(contender);
		}

		yield break;
	}

	private IEnumerator SwitchContendersReinforcementRankingProcessor(OrderSwitchContendersReinforcementRanking order)
	{
		Encounter encounter;
		Contender first;
		Contender second;
		if (this.TryGetContender(order.EncounterGUID, order.FirstContenderGUID, out encounter, out first) && this.TryGetContender(order.EncounterGUID, order.SecondContenderGUID, out encounter, out second))
		{
			int ranking = first.ReinforcementRanking;
			first.ReinforcementRanking = second.ReinforcementRanking;
			second.ReinforcementRanking = ranking;
			encounter.NotifyContenderUpdate(first);
			encounter.NotifyContenderUpdate(second);
		}

		yield break;
	}

	/// <summary>
	/// The contender has chosen how it takes part and whether it retreats; it waits for its
	/// deployment. The player of this client acknowledges it: the setup ends once every player has
	/// acknowledged every contender.
	/// </summary>
	private IEnumerator ReadyForDeploymentProcessor(OrderReadyForDeployment order)
	{
		Encounter encounter;
		Contender contender;
		if (this.TryGetContender(order.EncounterGUID, order.ContenderGUID, out encounter, out contender))
		{
			contender.ContenderEncounterOptionChoice = order.ContenderEncounterOptionChoice;
			contender.IsRetreating = order.IsRetreating;
			if (order.Deployment != null && order.Deployment.DeploymentArea != null)
			{
				contender.Deployment = order.Deployment;
			}

			encounter.SetContenderState(contender, ContenderState.ReadyForDeployment);
			IPlayerControllerRepositoryService playerControllerRepositoryService = this.Game.Services.GetService<IPlayerControllerRepositoryService>();
			if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null)
			{
				playerControllerRepositoryService.ActivePlayerController.PostOrder(new OrderJoinEncounterAcknowledge(order.EncounterGUID, contender.GUID));
			}
		}

		yield break;
	}

	/// <summary>
	/// The armies around the battle watch it, locked in it, or are let go.
	/// </summary>
	private IEnumerator LockEncounterExternalArmiesProcessor(OrderLockEncounterExternalArmies order)
	{
		Encounter encounter;
		if (!this.TryGetEncounter(order.EncounterGUID, out encounter))
		{
			yield break;
		}

		IGameEntityRepositoryService gameEntityRepositoryService = this.Game.GetService<IGameEntityRepositoryService>();
		for (int index = 0; index < order.ArmyGuids.Count; index++)
		{
			IGameEntity gameEntity;
			Army army = gameEntityRepositoryService.TryGetValue(order.ArmyGuids[index], out gameEntity) ? gameEntity as Army : null;
			encounter.ExternalArmies.Remove(order.ArmyGuids[index]);
			if (order.Locked)
			{
				encounter.ExternalArmies.Add(order.ArmyGuids[index]);
			}

			if (army != null && order.Locked)
			{
				army.JoinEncounterAsSpectator(encounter);
			}
			else if (army != null)
			{
				army.LeaveEncounterAsSpectator(encounter);
			}
		}
	}

	/// <summary>
	/// The battle has ended: each contender's garrison keeps the health its units have left; a
	/// contender with a living unit survived, the others are defeated; an attacker pays the attack's
	/// action points (unless the order spares them); the empires are told; then each garrison loses
	/// its dead (a city's, and its militia's) and leaves the encounter, which stays in the
	/// repository (ended) until the turn ends.
	/// </summary>
	private IEnumerator EndEncounterProcessor(OrderEndEncounter order)
	{
		Encounter encounter;
		if (!this.TryGetEncounter(order.EncounterGUID, out encounter))
		{
			yield break;
		}

		Contender[] contenders = encounter.Contenders.Where((Contender contender) => contender.Garrison != null).ToArray<Contender>();
		foreach (Contender contender in contenders)
		{
			contender.Garrison.UpdateLifeAfterEncounter(encounter);
			bool survived = contender.Garrison.Units.Any((Unit unit) => unit.GetPropertyValue(SimulationProperties.Health) > 0f);
			encounter.SetContenderState(contender, survived ? ContenderState.Survived : ContenderState.Defeated);
			if (!order.DoNotSubtractActionPoints)
			{
				contender.UpdateActionPoints();
			}
		}

		encounter.EncounterState = EncounterState.BattleHasEnded;
		GameClient.NotifyEncounterStateChange(encounter);
		foreach (Contender contender in contenders)
		{
			IGarrison garrison = contender.Garrison;
			DepartmentOfDefense departmentOfDefense = garrison.Empire.GetAgency<DepartmentOfDefense>();
			EncounterCityGarrison encounterCityGarrison = garrison as EncounterCityGarrison;
			if (encounterCityGarrison != null)
			{
				departmentOfDefense.CleanGarrisonAfterEncounter(encounterCityGarrison.City);
				departmentOfDefense.CleanGarrisonAfterEncounter(encounterCityGarrison.City.Militia);
			}
			else
			{
				departmentOfDefense.CleanGarrisonAfterEncounter(garrison);
			}

			garrison.CleanAfterEncounter(encounter);
		}
	}

	/// <summary>
	/// Each empire that fights in the encounter is told of its state (its setup, its end), as its
	/// notifications show them.
	/// </summary>
	private static void NotifyEncounterStateChange(Encounter encounter)
	{
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService == null)
		{
			return;
		}

		foreach (Empire empire in encounter.Contenders.Select((Contender contender) => contender.Empire).Distinct<Empire>().ToArray<Empire>())
		{
			eventService.Notify(new EventEncounterStateChange(empire, new EncounterStateChangeEventArgs(encounter, encounter.EncounterState)));
		}
	}

	/// <summary>
	/// A contender of the kind of its garrison: a city's holds the city and its militia.
	/// </summary>
	private Contender AddContender(Encounter encounter, GameEntityGUID guid, byte group, bool isReinforcement)
	{
		IGameEntity gameEntity;
		if (this.Game.GetService<IGameEntityRepositoryService>().TryGetValue(guid, out gameEntity) && gameEntity is City)
		{
			return encounter.AddContender(new Contender_City(guid, group, isReinforcement, encounter));
		}

		return encounter.AddContender(guid, group, isReinforcement);
	}

	private bool TryGetContender(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, out Encounter encounter, out Contender contender)
	{
		contender = this.TryGetEncounter(encounterGuid, out encounter) ? encounter.Contenders.Find((Contender match) => match.GUID == contenderGuid) : null;
		if (encounter != null && contender == null)
		{
			Diagnostics.LogError("[Net] The contender {0} is not in the encounter {1}.", contenderGuid, encounterGuid);
		}

		return contender != null;
	}

	private bool TryGetEncounter(GameEntityGUID encounterGuid, out Encounter encounter)
	{
		IEncounterRepositoryService encounterRepositoryService = this.Game.GetService<IEncounterRepositoryService>();
		encounter = null;
		if (encounterRepositoryService == null || !encounterRepositoryService.TryGetValue(encounterGuid, out encounter))
		{
			Diagnostics.LogError("[Net] The encounter {0} is unknown.", encounterGuid);
			return false;
		}

		return true;
	}
}
