/*
 * Contract for a unit state in a battle simulation, tied to one BattleSimulationUnit. It carries
 * instruction lists, flags, an integer StateID, synchronizations and battle actions, and can
 * report itself as instructions or sync with another state's ID.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public interface IBattleUnitState
{
	List<IUnitReportInstruction> AdditiveInstructions { get; }
	List<IUnitReportInstruction> AdditivePostInstructions { get; }
	bool IsAction { get; }
	/// <summary>
	/// IsMainState is the only flag with a setter, so code holding just this interface can switch
	/// it; the other flags are read-only here.
	/// </summary>
	bool IsMainState { get; set;}
	bool IsCriticalState { get; }

	int StateID { get; }
	List<BattleUnitState.StateSynchronization> StateSynchronizations { get; }

	BattleSimulationUnit Unit { get; }

	List<BattleUnitState.StateBattleAction> UnitStateBattleActions { get; }

	IUnitReportInstruction[] ReportUnitState();
	void SyncWithStateID(int stateID, BattleUnitState.StateSynchronization.StateSyncMode syncType);
}
