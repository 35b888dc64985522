/*
 * Service that looks up the active DiplomaticContract from a proposing empire to a receiving
 * empire, giving a bool result and the contract as an out parameter.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
public interface IDiplomacyService : Cyrotor.Unity.Framework.IService
{
	// Methods
	bool TryGetActiveDiplomaticContract(Empire empireWhichProposes, Empire empireWhichReceives, out DiplomaticContract diplomaticContract);
}
