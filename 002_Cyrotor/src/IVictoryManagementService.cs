/*
 * Service for victory conditions. It raises VictoryConditionRaised, exposes the conditions enabled
 * and filtered for this game, and takes a turn number for both victory and alert checks.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IVictoryManagementService : IService
{
	event EventHandler<VictoryConditionRaisedEventArgs> VictoryConditionRaised;

	IEnumerable<VictoryCondition> VictoryConditionsEnabledThisGame { get; }

	IEnumerable<VictoryCondition> VictoryConditionsFilteredThisGame { get; }

	/// <summary>
	/// Unlike the two condition lists, this flag can be set from outside.
	/// </summary>
	bool HasAlreadyWon { get; set; }

	void CheckForVictoryConditions(int turn);

	void CheckForAlerts(int turn);

	void DiscardAllVictoryConditionsRaisedThisTurn();
}
