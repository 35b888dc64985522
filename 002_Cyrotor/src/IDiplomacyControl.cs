/*
 * Service with a hook for the server's turn start and two setters. One sets the relation state
 * between two empires from a StaticString name, and the other moves a DiplomaticContract to a
 * destination state.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public interface IDiplomacyControl : IService
{
	// Methods
	void OnServerBeginTurn();

	void SetDiplomaticRelationStateBetweenEmpires(Empire empireA, Empire empireB, StaticString diplomaticRelationStateName);

	void SetDiplomaticContractState(DiplomaticContract diplomaticContract, DiplomaticContractState destinationState);
}
