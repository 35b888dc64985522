/*
 * Collects the diplomatic terms a contract could hold, and finds or requests the contract being
 * negotiated with another empire. GetDiplomaticTerms turns one term definition into candidate
 * terms that depend on what the providing empire owns. Only candidates that pass CanApply against
 * the contract are kept. GetOrCreateContract hands the caller an existing contract right away, or
 * posts a creation order and reads the new contract from the contract repository when the order's
 * ticket is raised. PreFillContract runs inside that callback and posts a second order to add the
 * relation-state term, so its own callback may run at once, after one order, or after two.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Xml;

/// <summary>
/// The department of diplomacy's contracts: the terms a definition offers between two empires, the
/// empire's contract in negotiation with another empire (asked of the server when there is none),
/// and a contract filled beforehand with the term that changes the relation to a state.
/// </summary>
public partial class DepartmentOfForeignAffairs
{
	/// <summary>
	/// Adds to the list the terms of the definition that the contract can take with the empire
	/// which provides and the empire which receives (the contract's proposer proposes them): one
	/// term for a change of state, a map exchange or a proposal; one a resource, booster, technology,
	/// fortress or prisoner the provider can give, each at the least quantity.
	/// </summary>
	public static void GetDiplomaticTerms(DiplomaticTermDefinition diplomaticTermDefinition, DiplomaticContract diplomaticContract, Empire empireWhichProvides, Empire empireWhichReceives, ref List<DiplomaticTerm> diplomaticTerms)
	{
		// With any null input the method returns before the list is touched, so a caller's null
		// list stays null.
		if (diplomaticTermDefinition == null || diplomaticContract == null || empireWhichProvides == null || empireWhichReceives == null)
		{
			return;
		}
		// The list is passed by reference so a null list can be replaced with a new one; terms
		// already in the list are kept and the new ones are appended.
		if (diplomaticTerms == null)
		{
			diplomaticTerms = new List<DiplomaticTerm>();
		}
		// A contract that has no proposer yet falls back to the empire that initiated it.
		Empire empireWhichProposes = diplomaticContract.EmpireWhichProposes ?? diplomaticContract.EmpireWhichInitiated;
		// Terms are built here first, and only those that pass the CanApply filter at the end
		// reach the caller's list.
		List<DiplomaticTerm> candidates = new List<DiplomaticTerm>();
		if (diplomaticTermDefinition is DiplomaticTermDiplomaticRelationStateDefinition)
		{
			candidates.Add(new DiplomaticTermDiplomaticRelationState((DiplomaticTermDiplomaticRelationStateDefinition)diplomaticTermDefinition, empireWhichProposes, empireWhichProvides, empireWhichReceives));
		}
		else if (diplomaticTermDefinition is DiplomaticTermMapExchangeDefinition)
		{
			candidates.Add(new DiplomaticTermMapExchange((DiplomaticTermMapExchangeDefinition)diplomaticTermDefinition, empireWhichProposes, empireWhichProvides, empireWhichReceives));
		}
		else if (diplomaticTermDefinition is DiplomaticTermProposalDefinition)
		{
			candidates.Add(new DiplomaticTermProposal((DiplomaticTermProposalDefinition)diplomaticTermDefinition, empireWhichProposes, empireWhichProvides, empireWhichReceives));
		}
		else if (diplomaticTermDefinition is DiplomaticTermResourceExchangeDefinition)
		{
			DiplomaticTermResourceExchangeDefinition definition = (DiplomaticTermResourceExchangeDefinition)diplomaticTermDefinition;
			DepartmentOfTheTreasury departmentOfTheTreasury = empireWhichProvides.GetAgency<DepartmentOfTheTreasury>();
			XmlNamedReference[] references = (definition.TradableResources == null) ? null : definition.TradableResources.TradableResourceReferences;
			// The null checks are part of the loop condition, so a missing treasury or missing
			// references produce no terms at all.
			for (int index = 0; departmentOfTheTreasury != null && references != null && index < references.Length; index++)
			{
				float stock;
				// Each term offers a quantity of 1, so the resource must have at least 1 in stock:
				// a stock of 0.5 is skipped, and a stock of 3 still yields just one term.
				if (references[index] != null && departmentOfTheTreasury.TryGetResourceStockValue(empireWhichProvides.SimulationObject, references[index].Name, out stock, true) && stock >= 1f)
				{
					candidates.Add(new DiplomaticTermResourceExchange(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives, references[index].Name, 1f));
				}
			}
		}
		else if (diplomaticTermDefinition is DiplomaticTermBoosterExchangeDefinition)
		{
			DiplomaticTermBoosterExchangeDefinition definition = (DiplomaticTermBoosterExchangeDefinition)diplomaticTermDefinition;
			DepartmentOfEducation departmentOfEducation = empireWhichProvides.GetAgency<DepartmentOfEducation>();
			XmlNamedReference[] references = (definition.Boosters == null) ? null : definition.Boosters.BoosterReferences;
			if (departmentOfEducation != null && references != null)
			{
				// The vault is read once for all references.
				List<VaultItem> vaultItems = departmentOfEducation.GetVaultItems<BoosterDefinition>();
				for (int index = 0; index < references.Length; index++)
				{
					// Only the first vault item whose name matches is used, so each reference
					// yields at most one term. A reference listed twice yields two terms carrying
					// the same item GUID.
					VaultItem vaultItem = (references[index] == null) ? null : vaultItems.FirstOrDefault((VaultItem match) => match.Constructible != null && match.Constructible.Name == references[index].Name);
					if (vaultItem != null)
					{
						candidates.Add(new DiplomaticTermBoosterExchange(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives, new GameEntityGUID[]
						{
							vaultItem.GUID
						}, references[index].Name));
					}
				}
			}
		}
		else if (diplomaticTermDefinition is DiplomaticTermTechnologyExchangeDefinition)
		{
			DepartmentOfScience providerScience = empireWhichProvides.GetAgency<DepartmentOfScience>();
			DepartmentOfScience receiverScience = empireWhichReceives.GetAgency<DepartmentOfScience>();
			IDatabase<DepartmentOfScience.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
			if (providerScience != null && receiverScience != null && database != null)
			{
				foreach (TechnologyDefinition technologyDefinition in database.OfType<TechnologyDefinition>())
				{
					// One term is built for each technology the provider has researched and the
					// receiver has not.
					if (providerScience.GetTechnologyState(technologyDefinition) == DepartmentOfScience.ConstructibleElement.State.Researched && receiverScience.GetTechnologyState(technologyDefinition) != DepartmentOfScience.ConstructibleElement.State.Researched)
					{
						candidates.Add(new DiplomaticTermTechnologyExchange((DiplomaticTermTechnologyExchangeDefinition)diplomaticTermDefinition, empireWhichProposes, empireWhichProvides, empireWhichReceives, technologyDefinition));
					}
				}
			}
		}
		else if (diplomaticTermDefinition is DiplomaticTermFortressExchangeDefinition)
		{
			// Fortresses are found in the pirate councils of naval empires. Every empire in the
			// game is scanned, and any fortress occupied by the provider is offered, whichever
			// council lists it.
			IGameService gameService = Services.GetService<IGameService>();
			global::Game game = (gameService == null) ? null : (gameService.Game as global::Game);
			for (int empireIndex = 0; game != null && game.Empires != null && empireIndex < game.Empires.Length; empireIndex++)
			{
				// A null council for a non-naval empire ends the inner loop immediately.
				PirateCouncil pirateCouncil = (game.Empires[empireIndex] is NavalEmpire) ? game.Empires[empireIndex].GetAgency<PirateCouncil>() : null;
				for (int index = 0; pirateCouncil != null && index < pirateCouncil.Fortresses.Count; index++)
				{
					Fortress fortress = pirateCouncil.Fortresses[index];
					if (fortress != null && fortress.Occupant == empireWhichProvides)
					{
						candidates.Add(new DiplomaticTermFortressExchange((DiplomaticTermFortressExchangeDefinition)diplomaticTermDefinition, empireWhichProposes, empireWhichProvides, empireWhichReceives, fortress.GUID));
					}
				}
			}
		}
		else if (diplomaticTermDefinition is DiplomaticTermPrisonerExchangeDefinition)
		{
			DepartmentOfEducation departmentOfEducation = empireWhichProvides.GetAgency<DepartmentOfEducation>();
			for (int index = 0; departmentOfEducation != null && index < departmentOfEducation.Prisoners.Count; index++)
			{
				Prisoner prisoner = departmentOfEducation.Prisoners[index];
				// Only prisoners owned by the receiving empire are offered, so these terms hand
				// the receiver back its own units.
				if (prisoner != null && prisoner.OwnerEmpireIndex == empireWhichReceives.Index)
				{
					candidates.Add(new DiplomaticTermPrisonerExchange((DiplomaticTermPrisonerExchangeDefinition)diplomaticTermDefinition, empireWhichProposes, empireWhichProvides, empireWhichReceives, prisoner.UnitGuid));
				}
			}
		}
		for (int index = 0; index < candidates.Count; index++)
		{
			// CanApply is given an empty flag array, so no flags are passed for the check.
			if (candidates[index].CanApply(diplomaticContract, new string[0]))
			{
				diplomaticTerms.Add(candidates[index]);
			}
		}
	}

	/// <summary>
	/// The definitions of the terms that turn the relation of the contract's empires to the state,
	/// whose prerequisites hold with this empire proposing and providing them.
	/// </summary>
	public IEnumerable<DiplomaticTermDiplomaticRelationStateDefinition> GetDiplomaticTermDiplomaticRelationStateDefinition(DiplomaticContract diplomaticContract, StaticString diplomaticRelationStateName)
	{
		// The body is an iterator, so the database is read only when the caller enumerates the
		// result. PreFillContract takes only the first definition and stops there.
		IDatabase<DepartmentOfForeignAffairs.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfForeignAffairs.ConstructibleElement>(false);
		global::Empire empire = base.Empire as global::Empire;
		if (database == null || diplomaticContract == null || empire == null)
		{
			yield break;
		}
		// The other empire is the receiver when this empire initiated the contract, and the
		// initiator otherwise.
		global::Empire otherEmpire = (diplomaticContract.EmpireWhichInitiated == empire) ? diplomaticContract.EmpireWhichReceives : diplomaticContract.EmpireWhichInitiated;
		foreach (DiplomaticTermDiplomaticRelationStateDefinition definition in database.OfType<DiplomaticTermDiplomaticRelationStateDefinition>())
		{
			// This empire is passed as both proposer and provider, with the other empire
			// receiving.
			if (definition.DiplomaticRelationStateReference == diplomaticRelationStateName && DepartmentOfForeignAffairs.CheckDiplomaticTermPrerequisites(definition, diplomaticContract, empire, empire, otherEmpire))
			{
				yield return definition;
			}
		}
	}

	/// <summary>
	/// Gives the callback the empire's contract in negotiation with the other empire: the one the
	/// contracts hold, or else the one the server makes when asked (once its order is processed).
	/// </summary>
	public void GetOrCreateContract(global::Empire otherEmpire, Action<DiplomaticContract> callback)
	{
		global::Empire empire = base.Empire as global::Empire;
		if (empire == null || otherEmpire == null)
		{
			return;
		}
		// An existing negotiation is reused and the callback runs synchronously, before this
		// method returns.
		DiplomaticContract diplomaticContract = this.FindContractInNegotiation(otherEmpire);
		if (diplomaticContract != null)
		{
			if (callback != null)
			{
				callback(diplomaticContract);
			}
			return;
		}
		// With no client controller no order can be posted, so the callback never runs.
		if (empire.PlayerControllers.Client == null)
		{
			Diagnostics.LogError("The empire {0} has no client player controller to ask for a contract.", empire.Index);
			return;
		}
		OrderCreateDiplomaticContract order = new OrderCreateDiplomaticContract(empire, otherEmpire);
		Ticket ticket;
		// The delegate runs when the ticket is raised. The new contract is looked up by the GUID
		// carried on the order. Any result other than Processed, a missing repository, or a failed
		// lookup drops the callback without a message.
		empire.PlayerControllers.Client.PostOrder(order, out ticket, delegate(object sender, TicketRaisedEventArgs e)
		{
			DiplomaticContract createdContract;
			IDiplomaticContractRepositoryService repository = DepartmentOfForeignAffairs.GetGameService<IDiplomaticContractRepositoryService>();
			if (e.Result == Cyrotor.Unity.Game.PostOrderResponse.Processed && repository != null && repository.TryGetValue(((OrderCreateDiplomaticContract)e.Order).ContractGUID, out createdContract) && callback != null)
			{
				callback(createdContract);
			}
		});
	}

	/// <summary>
	/// Gives the callback the contract in negotiation with the other empire once it holds the
	/// term that turns the relation to the state (added by an order when it lacks it).
	/// </summary>
	public void PreFillContract(global::Empire otherEmpire, Action<DiplomaticContract> callback, StaticString diplomaticRelationStateName)
	{
		// All of this runs inside GetOrCreateContract's callback, so it happens either at once or
		// only after the creation order has been processed.
		this.GetOrCreateContract(otherEmpire, delegate(DiplomaticContract diplomaticContract)
		{
			global::Empire empire = base.Empire as global::Empire;
			// A term that already sets the same state is accepted as it is, so the term is not
			// added twice.
			if (diplomaticContract.Terms.Any((DiplomaticTerm term) => term.Definition is DiplomaticTermDiplomaticRelationStateDefinition && ((DiplomaticTermDiplomaticRelationStateDefinition)term.Definition).DiplomaticRelationStateReference == diplomaticRelationStateName))
			{
				if (callback != null)
				{
					callback(diplomaticContract);
				}
				return;
			}
			// The first definition whose prerequisites hold is used. If none hold, an error is
			// logged and the callback is never called.
			DiplomaticTermDiplomaticRelationStateDefinition definition = this.GetDiplomaticTermDiplomaticRelationStateDefinition(diplomaticContract, diplomaticRelationStateName).FirstOrDefault();
			if (definition == null)
			{
				Diagnostics.LogError("No diplomatic term turns the relation to '{0}' between the empires {1} and {2}.", diplomaticRelationStateName, empire.Index, otherEmpire.Index);
				return;
			}
			// This empire proposes and provides the term, and the other empire receives it.
			DiplomaticTermDiplomaticRelationState diplomaticTerm = new DiplomaticTermDiplomaticRelationState(definition, empire, empire, otherEmpire);
			OrderChangeDiplomaticContractTermsCollection order = new OrderChangeDiplomaticContractTermsCollection(diplomaticContract, new DiplomaticTermChange[]
			{
				DiplomaticTermChange.Add(diplomaticTerm)
			});
			Ticket ticket;
			// After processing, the callback receives the same contract object captured above; it
			// is not fetched again from the repository.
			empire.PlayerControllers.Client.PostOrder(order, out ticket, delegate(object sender, TicketRaisedEventArgs e)
			{
				if (e.Result == Cyrotor.Unity.Game.PostOrderResponse.Processed && callback != null)
				{
					callback(diplomaticContract);
				}
			});
		});
	}

	private DiplomaticContract FindContractInNegotiation(global::Empire otherEmpire)
	{
		IDiplomaticContractRepositoryService repository = DepartmentOfForeignAffairs.GetGameService<IDiplomaticContractRepositoryService>();
		if (repository == null)
		{
			return null;
		}
		global::Empire empire = base.Empire as global::Empire;
		// Only negotiations that this empire initiated toward the other empire match. A
		// negotiation the other empire started toward this one is not found, and when several
		// match, the first in repository order is returned.
		return repository.FindAll((DiplomaticContract match) => match.State == DiplomaticContractState.Negotiation && match.EmpireWhichInitiated == empire && match.EmpireWhichReceives == otherEmpire).FirstOrDefault();
	}
}
