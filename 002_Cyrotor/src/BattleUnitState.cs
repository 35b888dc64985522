using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;

/// <summary>
/// One thing a unit does or undergoes in a battle round (moving, attacking, defending, waiting,
/// dying), as the simulation plays it. Each state has an ID unique within the round; the report
/// gives it as a RoundUnitStateReport, and the world view plays the states of every unit in the
/// order their synchronizations ask for: a state synchronized with another one waits until that
/// state begins (or ends) before it plays. Main states are a unit's own turn; the others are played
/// in answer to another unit's states.
/// </summary>
public abstract class BattleUnitState : IBattleUnitState
{
	protected BattleUnitState(BattleSimulationUnit unit, int stateID, bool isAction, bool isCriticalState)
	{
		if (unit == null)
		{
			throw new ArgumentNullException("unit");
		}

		this.Unit = unit;
		this.StateID = stateID;
		this.IsAction = isAction;
		this.IsCriticalState = isCriticalState;
		this.AdditiveInstructions = new List<IUnitReportInstruction>();
		this.AdditivePostInstructions = new List<IUnitReportInstruction>();
		this.UnitStateBattleActions = new List<BattleUnitState.StateBattleAction>();
	}

	/// <summary>
	/// Instructions played with the state, before its own action (for example the health lost by a
	/// defender as the blow lands).
	/// </summary>
	public List<IUnitReportInstruction> AdditiveInstructions { get; private set; }

	/// <summary>
	/// Instructions played with the state, after its own action.
	/// </summary>
	public List<IUnitReportInstruction> AdditivePostInstructions { get; private set; }

	public bool IsAction { get; private set; }

	public bool IsCriticalState { get; private set; }

	public bool IsMainState { get; set; }

	public int StateID { get; private set; }

	/// <summary>
	/// The states this one waits for; null when it waits for none (it then plays on the unit's
	/// turn).
	/// </summary>
	public List<BattleUnitState.StateSynchronization> StateSynchronizations { get; private set; }

	public BattleSimulationUnit Unit { get; private set; }

	/// <summary>
	/// The battle actions the unit triggered while in this state, with what they did.
	/// </summary>
	public List<BattleUnitState.StateBattleAction> UnitStateBattleActions { get; private set; }

	/// <summary>
	/// Gives the report instructions of the state (its unit action instruction, carrying the battle
	/// actions and the additive instructions).
	/// </summary>
	public abstract IUnitReportInstruction[] ReportUnitState();

	public void SyncWithStateID(int stateID, BattleUnitState.StateSynchronization.StateSyncMode syncType)
	{
		if (stateID == BattleSimulation.UnitStateInvalidID || stateID == this.StateID)
		{
			return;
		}

		if (this.StateSynchronizations == null)
		{
			this.StateSynchronizations = new List<BattleUnitState.StateSynchronization>();
		}

		for (int index = 0; index < this.StateSynchronizations.Count; index++)
		{
			if (this.StateSynchronizations[index].StateIDToSyncWith == stateID && this.StateSynchronizations[index].SyncMode == syncType)
			{
				return;
			}
		}

		this.StateSynchronizations.Add(new BattleUnitState.StateSynchronization(stateID, syncType));
	}

	public override string ToString()
	{
		return string.Format("{0} #{1} of {2}", base.GetType().Name, this.StateID, this.Unit);
	}

	/// <summary>
	/// Puts the battle actions and the additive instructions of the state into the unit action
	/// instruction that reports it: actions triggered before the state's own action and the additive
	/// instructions first, the post instructions last.
	/// </summary>
	protected void FillUnitActionInstruction(UnitActionInstruction instruction)
	{
		for (int index = 0; index < this.UnitStateBattleActions.Count; index++)
		{
			BattleUnitState.StateBattleAction stateBattleAction = this.UnitStateBattleActions[index];
			UnitActionInstruction.UnitActionInstructions actionInstructions = new UnitActionInstruction.UnitActionInstructions(stateBattleAction.BattleAction);
			actionInstructions.ReportInstructions = stateBattleAction.ReportInstructions.ToArray();
			if (stateBattleAction.IsPostAction)
			{
				instruction.PostUnitActionsInstructions.Add(actionInstructions);
			}
			else
			{
				instruction.UnitActionsInstructions.Add(actionInstructions);
			}
		}

		if (this.AdditiveInstructions.Count > 0)
		{
			UnitActionInstruction.UnitActionInstructions additive = new UnitActionInstruction.UnitActionInstructions(null);
			additive.ReportInstructions = this.AdditiveInstructions.ToArray();
			instruction.UnitActionsInstructions.Add(additive);
		}

		if (this.AdditivePostInstructions.Count > 0)
		{
			UnitActionInstruction.UnitActionInstructions additivePost = new UnitActionInstruction.UnitActionInstructions(null);
			additivePost.ReportInstructions = this.AdditivePostInstructions.ToArray();
			instruction.PostUnitActionsInstructions.Add(additivePost);
		}
	}

	/// <summary>
	/// A wait for another unit's state: the state it names and whether it waits for its beginning or
	/// for its end.
	/// </summary>
	public class StateSynchronization
	{
		public StateSynchronization(int stateIDToSyncWith, BattleUnitState.StateSynchronization.StateSyncMode syncMode)
		{
			this.StateIDToSyncWith = stateIDToSyncWith;
			this.SyncMode = syncMode;
		}

		public enum StateSyncMode
		{
			NoSync,
			StateBegin,
			StateEnd
		}

		public int StateIDToSyncWith { get; private set; }

		public BattleUnitState.StateSynchronization.StateSyncMode SyncMode { get; private set; }

		public void Pack(BinaryWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			writer.Write(this.StateIDToSyncWith);
			writer.Write((byte)this.SyncMode);
		}

		public void Unpack(BinaryReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			this.StateIDToSyncWith = reader.ReadInt32();
			this.SyncMode = (BattleUnitState.StateSynchronization.StateSyncMode)reader.ReadByte();
		}

		public override string ToString()
		{
			return string.Format("#{0} ({1})", this.StateIDToSyncWith, this.SyncMode);
		}
	}

	/// <summary>
	/// A battle action triggered in a state, and the instructions its effects reported; the battle
	/// effects report into it as their instruction container.
	/// </summary>
	public class StateBattleAction : IInstructionContainer
	{
		public StateBattleAction(BattleAction battleAction, bool isPostAction)
		{
			this.BattleAction = battleAction;
			this.IsPostAction = isPostAction;
			this.ReportInstructions = new List<IUnitReportInstruction>();
		}

		public BattleAction BattleAction { get; private set; }

		/// <summary>
		/// Whether the action plays after the state's own action (a hit answered, a death) rather
		/// than before it.
		/// </summary>
		public bool IsPostAction { get; private set; }

		public List<IUnitReportInstruction> ReportInstructions { get; private set; }

		public void ReportInstruction(IUnitReportInstruction instruction)
		{
			if (instruction != null)
			{
				this.ReportInstructions.Add(instruction);
			}
		}
	}
}
