using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The encounters of the AI's empire: while the AI plays the empire, its contenders answer each
/// step of a battle through the empire's AI controller: they fight (as chosen when the encounter
/// was created) once the encounter is set up, are ready for the battle as soon as their deployment
/// begins, have their deployment done when the battle is about to begin, and are ready for the next
/// phase and the next round as soon as these begin. A lesser empire's phases and rounds are
/// answered by the world encounter of the player who watches.
/// </summary>
public class AILayer_Encounter : AILayer
{
	private readonly List<Encounter> encounters = new List<Encounter>();

	private IEncounterRepositoryService encounterRepositoryService;

	public AILayer_Encounter()
	{
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null && gameService.Game != null);
		this.encounterRepositoryService = gameService.Game.Services.GetService<IEncounterRepositoryService>();
		if (this.encounterRepositoryService == null)
		{
			yield break;
		}

		this.encounterRepositoryService.EncounterRepositoryChange += this.EncounterRepositoryService_EncounterRepositoryChange;
		this.encounterRepositoryService.EncounterDisposed += this.EncounterRepositoryService_EncounterDisposed;
		foreach (Encounter encounter in (IEnumerable<Encounter>)this.encounterRepositoryService)
		{
			this.Watch(encounter);
		}
	}

	public override void Release()
	{
		if (this.encounterRepositoryService != null)
		{
			this.encounterRepositoryService.EncounterRepositoryChange -= this.EncounterRepositoryService_EncounterRepositoryChange;
			this.encounterRepositoryService.EncounterDisposed -= this.EncounterRepositoryService_EncounterDisposed;
			this.encounterRepositoryService = null;
		}

		foreach (Encounter encounter in this.encounters.ToArray())
		{
			this.Unwatch(encounter);
		}

		base.Release();
	}

	/// <summary>
	/// The AI answers for the empire only while it plays it.
	/// </summary>
	private bool IsPlayingEmpire
	{
		get
		{
			return base.AIEntity != null && base.AIEntity.AIPlayer != null && base.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
		}
	}

	private void Encounter_ContenderStateChange(object sender, ContenderStateChangeEventArgs e)
	{
		Encounter encounter = sender as Encounter;
		if (encounter == null || !this.IsPlayingEmpire || e.Contender.Empire != base.AIEntity.Empire)
		{
			return;
		}

		switch (e.ContenderState)
		{
		case ContenderState.Deployment:
			this.PostOrder(new OrderReadyForBattle(encounter.GUID, e.Contender.GUID));
			break;
		case ContenderState.TargetingPhaseInProgress:
			if (!(base.AIEntity.Empire is LesserEmpire))
			{
				this.PostOrder(new OrderReadyForNextPhase(encounter.GUID, e.Contender.GUID));
			}

			break;
		case ContenderState.RoundInProgress:
			if (!(base.AIEntity.Empire is LesserEmpire))
			{
				this.PostOrder(new OrderReadyForNextRound(encounter.GUID, e.Contender.GUID));
			}

			break;
		}
	}

	private void Encounter_EncounterStateChange(object sender, EncounterStateChangeEventArgs e)
	{
		if (!this.IsPlayingEmpire)
		{
			return;
		}

		foreach (Contender contender in e.Encounter.GetOwnContenderFromEmpire(base.AIEntity.Empire).ToArray<Contender>())
		{
			switch (e.EncounterState)
			{
			case EncounterState.Setup:
				this.PostOrder(new OrderReadyForDeployment(e.Encounter.GUID, contender.GUID, contender.ContenderEncounterOptionChoice, false));
				break;
			case EncounterState.BattleIsPending:
				this.PostOrder(new OrderSetDeploymentFinished(e.Encounter.GUID, contender.GUID));
				break;
			}
		}
	}

	private void EncounterRepositoryService_EncounterDisposed(object sender, EncounterDisposedEventArgs e)
	{
		Encounter encounter = this.encounters.Find((Encounter match) => (ulong)match.GUID == e.EncounterGUID);
		if (encounter != null)
		{
			this.Unwatch(encounter);
		}
	}

	private void EncounterRepositoryService_EncounterRepositoryChange(object sender, EncounterRepositoryChangeEventArgs e)
	{
		Encounter encounter;
		if (e.Action == EncounterRepositoryChangeAction.Add && this.encounterRepositoryService.TryGetValue(e.EncounterGUID, out encounter))
		{
			this.Watch(encounter);
		}
		else if (e.Action == EncounterRepositoryChangeAction.Remove)
		{
			encounter = this.encounters.Find((Encounter match) => (ulong)match.GUID == e.EncounterGUID);
			if (encounter != null)
			{
				this.Unwatch(encounter);
			}
		}
	}

	private void PostOrder(Cyrotor.Unity.Game.Orders.Order order)
	{
		PlayerController playerController = base.AIEntity.Empire.PlayerControllers.AI;
		if (playerController != null)
		{
			playerController.PostOrder(order);
		}
	}

	private void Unwatch(Encounter encounter)
	{
		encounter.ContenderStateChange -= this.Encounter_ContenderStateChange;
		encounter.EncounterStateChange -= this.Encounter_EncounterStateChange;
		this.encounters.Remove(encounter);
	}

	private void Watch(Encounter encounter)
	{
		if (!this.encounters.Contains(encounter))
		{
			this.encounters.Add(encounter);
			encounter.ContenderStateChange += this.Encounter_ContenderStateChange;
			encounter.EncounterStateChange += this.Encounter_EncounterStateChange;
		}
	}
}
