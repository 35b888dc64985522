/*
 * Read-only view of a diplomatic contract: its terms, its state, its initiating, proposing and
 * receiving empires, and the proposition method read through GetPropositionMethod.
 */
using Cyrotor.Unity.Framework;
using System.Collections.ObjectModel;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IDiplomaticContract
{
	// Properties
	ReadOnlyCollection<DiplomaticTerm> Terms { get; }
	Empire EmpireWhichInitiated { get; }
	Empire EmpireWhichProposes { get; }
	Empire EmpireWhichReceives { get; }
	DiplomaticContractState State { get; }

	// Methods
	DiplomaticTerm.PropositionMethod GetPropositionMethod();
}
