/*
 * Keeps the game's diplomatic contracts in a dictionary keyed by the ulong value of each
 * contract's GUID, and registers itself under four service interfaces so that every caller reaches
 * this same instance. Register, Unregister and Clear change the dictionary and then raise
 * DiplomaticContractRepositoryChange with the action and the GUID concerned. Every state change,
 * including the turn-begin sweep, goes through SetDiplomaticContractState, so the contract's own
 * IsTransitionPossible rules are checked before anything changes. Relation states are looked up by
 * name in the DiplomaticRelationState database and then set on each empire's
 * DepartmentOfForeignAffairs relation toward the other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

/// <summary>
/// The diplomacy of a game: the repository of its diplomatic contracts (by GUID, raising a change
/// event on each add and removal), the relation states it sets between two empires (on both sides,
/// with an event for each), and the state changes of contracts, which apply the terms of a contract
/// once it is signed. At the beginning of each server turn, a proposal left unanswered is ignored.
/// </summary>
public class DiplomacyManager : GameAncillary, IDiplomacyService, IDiplomacyControl, IDiplomaticContractRepositoryService, IDiplomaticContractRepositoryControl
{
	/// <summary>
	/// Keyed by the GUID cast to ulong. Register, the indexer, Contains, TryGetValue and Unregister
	/// all do the same cast, so a given GUID always maps to the same key.
	/// </summary>
	private readonly Dictionary<ulong, DiplomaticContract> diplomaticContracts = new Dictionary<ulong, DiplomaticContract>();

	public DiplomacyManager()
	{
	}

	public event EventHandler<DiplomaticContractRepositoryChangeEventArgs> DiplomaticContractRepositoryChange;

	public int Count
	{
		get
		{
			return this.diplomaticContracts.Count;
		}
	}

	public IGameEntity this[GameEntityGUID guid]
	{
		get
		{
			DiplomaticContract diplomaticContract;
			// An unknown GUID gives null here instead of an exception; TryGetValue gives the typed
			// contract instead.
			return this.diplomaticContracts.TryGetValue((ulong)guid, out diplomaticContract) ? diplomaticContract : null;
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IDiplomacyService>(this);
		serviceContainer.AddService<IDiplomacyControl>(this);
		serviceContainer.AddService<IDiplomaticContractRepositoryService>(this);
		serviceContainer.AddService<IDiplomaticContractRepositoryControl>(this);
	}

	public void Clear()
	{
		this.diplomaticContracts.Clear();
		// The Clear action carries 0 as its GUID because it concerns no single contract.
		this.OnDiplomaticContractRepositoryChange(DiplomaticContractRepositoryChangeAction.Clear, 0UL);
	}

	public bool Contains(GameEntityGUID guid)
	{
		return this.diplomaticContracts.ContainsKey((ulong)guid);
	}

	public IEnumerable<DiplomaticContract> FindAll(Predicate<DiplomaticContract> match)
	{
		if (match == null)
		{
			throw new ArgumentNullException("match");
		}

		// ToList runs the predicate now, so the caller gets a snapshot that later Register or
		// Unregister calls do not change.
		return this.diplomaticContracts.Values.Where((DiplomaticContract contract) => match(contract)).ToList();
	}

	/// <summary>
	/// Proposals still unanswered when a turn begins are ignored.
	/// </summary>
	public void OnServerBeginTurn()
	{
		// The list is built before any state is changed, so the loop walks a fixed set of
		// contracts even if something reached through the raised events changes the dictionary.
		List<DiplomaticContract> unanswered = this.diplomaticContracts.Values.Where((DiplomaticContract contract) => contract.State == DiplomaticContractState.Proposed).ToList();
		for (int index = 0; index < unanswered.Count; index++)
		{
			// IsTransitionPossible allows Proposed to Ignored, so each of these contracts moves to
			// Ignored and raises its own state change event.
			this.SetDiplomaticContractState(unanswered[index], DiplomaticContractState.Ignored);
		}
	}

	public void Register(DiplomaticContract diplomaticContract)
	{
		if (diplomaticContract == null)
		{
			throw new ArgumentNullException("diplomaticContract");
		}

		// A duplicate GUID is logged and dropped: the contract registered first stays, and no
		// change event is raised.
		if (this.diplomaticContracts.ContainsKey((ulong)diplomaticContract.GUID))
		{
			Diagnostics.LogError("The diplomatic contract {0} is registered already.", diplomaticContract);
			return;
		}

		this.diplomaticContracts.Add((ulong)diplomaticContract.GUID, diplomaticContract);
		this.OnDiplomaticContractRepositoryChange(DiplomaticContractRepositoryChangeAction.Add, (ulong)diplomaticContract.GUID);
	}

	/// <summary>
	/// Moves the contract to the state when its transition allows it; a signed contract applies its
	/// terms. Each change raises a contract state change event.
	/// </summary>
	public void SetDiplomaticContractState(DiplomaticContract diplomaticContract, DiplomaticContractState destinationState)
	{
		if (diplomaticContract == null)
		{
			throw new ArgumentNullException("diplomaticContract");
		}

		DiplomaticContractState lastState = diplomaticContract.State;
		// Asking for the state a contract already has does nothing: no terms are applied again and
		// no event is raised.
		if (lastState == destinationState)
		{
			return;
		}

		// A refused transition is only logged, so the caller gets no sign of failure besides the
		// unchanged State.
		if (!diplomaticContract.IsTransitionPossible(destinationState))
		{
			Diagnostics.LogWarning("The diplomatic contract {0} can't go from {1} to {2}.", diplomaticContract, lastState, destinationState);
			return;
		}

		((IDiplomaticContractManagement)diplomaticContract).SetDiplomaticState(destinationState);
		// Terms take effect only on the move to Signed. Because the state is set first, the
		// contract's State is already Signed when each ApplyEffects runs.
		if (destinationState == DiplomaticContractState.Signed)
		{
			for (int index = 0; index < diplomaticContract.Terms.Count; index++)
			{
				IDiplomaticTermManagement term = diplomaticContract.Terms[index];
				// Null entries in Terms are skipped rather than stopping the loop.
				if (term != null)
				{
					term.ApplyEffects();
				}
			}
		}

		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			// The event carries the state before the change, which the contract itself no longer
			// holds.
			eventService.Notify(new EventDiplomaticContractStateChange(diplomaticContract, lastState));
		}
	}

	/// <summary>
	/// Sets the state on the relation of each empire toward the other, and raises an event for each
	/// side whose state changed.
	/// </summary>
	public void SetDiplomaticRelationStateBetweenEmpires(Empire empireA, Empire empireB, StaticString diplomaticRelationStateName)
	{
		if (empireA == null)
		{
			throw new ArgumentNullException("empireA");
		}

		if (empireB == null)
		{
			throw new ArgumentNullException("empireB");
		}

		IDatabase<DiplomaticRelationState> database = Databases.GetDatabase<DiplomaticRelationState>(false);
		DiplomaticRelationState diplomaticRelationState;
		// A missing database or an unknown state name is logged, and neither side changes.
		if (database == null || !database.TryGetValue(diplomaticRelationStateName, out diplomaticRelationState))
		{
			Diagnostics.LogError("Can't find the diplomatic relation state {0}.", diplomaticRelationStateName);
			return;
		}

		// Each direction is set on its own. If one empire has no relation toward the other, that
		// side logs an error and the other side is still set.
		this.SetDiplomaticRelationState(empireA, empireB, diplomaticRelationState);
		this.SetDiplomaticRelationState(empireB, empireA, diplomaticRelationState);
	}

	public bool TryGetActiveDiplomaticContract(Empire empireWhichProposes, Empire empireWhichReceives, out DiplomaticContract diplomaticContract)
	{
		if (empireWhichProposes == null)
		{
			throw new ArgumentNullException("empireWhichProposes");
		}

		if (empireWhichReceives == null)
		{
			throw new ArgumentNullException("empireWhichReceives");
		}

		// Only Negotiation and Proposed contracts count. Empires are matched by Index, with the
		// roles in the order given, so a contract in which empireWhichReceives is the one
		// proposing is not found. If several contracts match, the first in dictionary order is
		// returned.
		diplomaticContract = this.diplomaticContracts.Values.FirstOrDefault((DiplomaticContract contract) => (contract.State == DiplomaticContractState.Negotiation || contract.State == DiplomaticContractState.Proposed) && contract.EmpireWhichProposes != null && contract.EmpireWhichReceives != null && contract.EmpireWhichProposes.Index == empireWhichProposes.Index && contract.EmpireWhichReceives.Index == empireWhichReceives.Index);
		return diplomaticContract != null;
	}

	public bool TryGetValue(GameEntityGUID guid, out DiplomaticContract gameEntity)
	{
		return this.diplomaticContracts.TryGetValue((ulong)guid, out gameEntity);
	}

	public void Unregister(DiplomaticContract diplomaticContract)
	{
		if (diplomaticContract == null)
		{
			throw new ArgumentNullException("diplomaticContract");
		}

		this.Unregister(diplomaticContract.GUID);
	}

	public void Unregister(IGameEntity gameEntity)
	{
		if (gameEntity == null)
		{
			throw new ArgumentNullException("gameEntity");
		}

		this.Unregister(gameEntity.GUID);
	}

	public void Unregister(GameEntityGUID guid)
	{
		// Remove returns false for a GUID that is not held, so no event is raised in that case.
		if (this.diplomaticContracts.Remove((ulong)guid))
		{
			this.OnDiplomaticContractRepositoryChange(DiplomaticContractRepositoryChangeAction.Remove, (ulong)guid);
		}
	}

	/// <summary>
	/// This enumerator exposes the ulong keys together with the contracts; the other two
	/// enumerators yield the contracts only.
	/// </summary>
	IEnumerator<KeyValuePair<ulong, DiplomaticContract>> IEnumerable<KeyValuePair<ulong, DiplomaticContract>>.GetEnumerator()
	{
		return this.diplomaticContracts.GetEnumerator();
	}

	IEnumerator<DiplomaticContract> IEnumerable<DiplomaticContract>.GetEnumerator()
	{
		return this.diplomaticContracts.Values.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.diplomaticContracts.Values.GetEnumerator();
	}

	protected override void Releasing()
	{
		base.Releasing();
		// The dictionary is cleared directly rather than through Clear, so no change event is
		// raised on release; the handlers are then dropped.
		this.diplomaticContracts.Clear();
		this.DiplomaticContractRepositoryChange = null;
	}

	private void OnDiplomaticContractRepositoryChange(DiplomaticContractRepositoryChangeAction action, ulong contractGUID)
	{
		if (this.DiplomaticContractRepositoryChange != null)
		{
			this.DiplomaticContractRepositoryChange(this, new DiplomaticContractRepositoryChangeEventArgs(action, contractGUID));
		}
	}

	private void SetDiplomaticRelationState(Empire empire, Empire otherEmpire, DiplomaticRelationState diplomaticRelationState)
	{
		DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
		DiplomaticRelation diplomaticRelation = (departmentOfForeignAffairs != null) ? departmentOfForeignAffairs.GetDiplomaticRelation(otherEmpire) : null;
		if (diplomaticRelation == null)
		{
			Diagnostics.LogError("The empire {0} has no diplomatic relation with the empire {1}.", empire.Index, otherEmpire.Index);
			return;
		}

		// A relation with no state yet counts as StaticString.Empty, so any named state differs
		// from it and gets set.
		StaticString previousStateName = (diplomaticRelation.State != null) ? diplomaticRelation.State.Name : StaticString.Empty;
		if (previousStateName == diplomaticRelationState.Name)
		{
			return;
		}

		((IDiplomaticRelationManagment)diplomaticRelation).SetDiplomaticRelationState(diplomaticRelationState);
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			// The event names both the new state and the previous one for this one direction; the
			// other direction raises its own event.
			eventService.Notify(new EventDiplomaticRelationStateChange(empire, otherEmpire, diplomaticRelationState.Name, previousStateName));
		}
	}
}
