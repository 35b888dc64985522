/*
 * Event data pairing an army's GUID with its updated quest objective; both are read-only once
 * constructed.
 */
using System;
using Cyrotor;

public class ArmyObjectiveUpdatedEventArgs : EventArgs
{
	public ArmyObjectiveUpdatedEventArgs(GameEntityGUID armyGUID, QuestArmyObjective objective)
	{
		this.ArmyGUID = armyGUID;
		this.Objective = objective;
	}
	public GameEntityGUID ArmyGUID { get; private set; }
	public QuestArmyObjective Objective { get; private set; }
}
