/*
 * A queued battle event that completes only when the battle director reports that a chosen unit
 * state has begun or ended, depending on the sync mode. The constructor subscribes to the
 * director's unit-state updates, and Execute only clears NeedExecution. IsFinished therefore stays
 * false until a matching update arrives, and the handler then unsubscribes itself.
 */
using System;


public class WorldBattleEventWaitForUnitState : WorldBattleEvent<WorldBattleUnit>
{
	public WorldBattleDirector BattleDirector { get; private set; }
	public BattleUnitState.StateSynchronization.StateSyncMode SyncMode { get; private set; }
	public int WantedStateID { get; private set; }

	private bool finished;


	public WorldBattleEventWaitForUnitState(WorldBattleUnit context, int wantedStateID,
											BattleUnitState.StateSynchronization.StateSyncMode syncMode, WorldBattleDirector battleDirector)
	: base(context)
	{
		WantedStateID = wantedStateID;
		SyncMode = syncMode;
		BattleDirector = battleDirector;

		finished = false;

		BattleDirector.UnitStateUpdate += WorldBattleDirection_UnitStateUpdate;
	}

	public override bool IsFinished
	{
		get
		{
			return this.finished;
		}
	}

	public override void Execute()
	{
		NeedExecution = false;
	}

	public override string ToString()
	{
		var res = base.ToString();
		res += String.Format("ID #{0} ({1})", WantedStateID, SyncMode);
		return res;
	}


	private void WorldBattleDirection_UnitStateUpdate(object sender, WorldBattleDirectorUnitStateUpdateEventArgs args)
	{
		if (args.StateID == WantedStateID)
		{
			if (SyncMode == BattleUnitState.StateSynchronization.StateSyncMode.StateEnd)
			{
				// With StateEnd only an End update finishes the wait; any other mode finishes on
				// Begin.
				finished = (args.UpdateType == WorldBattleDirectorUnitStateUpdateEventArgs.StateUpdateType.End);
			}
			else
			{
				finished = (args.UpdateType == WorldBattleDirectorUnitStateUpdateEventArgs.StateUpdateType.Begin);
			}

			if (finished)
			{
				// Unsubscribes through the director carried in the event args, not through the
				// stored BattleDirector.
				args.Sender.UnitStateUpdate -= WorldBattleDirection_UnitStateUpdate;
			}
		}
	}
}
