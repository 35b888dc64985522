/*
 * Holds the instructions one unit reported under one battle state, along with the state's ID, its
 * main flag and the synchronization list captured when the report was created. Reporting a death
 * instruction sets WaitingForDeath, which is packed with the other state data. Pack writes a
 * presence flag before the synchronization list so that a null list comes back as null, and Unpack
 * reads every field back in the same order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using Cyrotor;
public class RoundUnitStateReport
{
	private readonly System.Collections.Generic.List<IUnitReportInstruction> instructions = new System.Collections.Generic.List<IUnitReportInstruction>();
	/// <summary>
	/// isMainAction is stored as IsMainState. The synchronization list is kept by reference, so
	/// later changes the caller makes to that list show here.
	/// </summary>
	public RoundUnitStateReport(int stateID, System.Collections.Generic.List<global::BattleUnitState.StateSynchronization> stateSynchronizations, bool isMainAction)
	{
		this.StateID = stateID;
		this.IsMainState = isMainAction;
		this.StateSynchronizations = stateSynchronizations;
	}
	public int StateID
	{
		get;
		private set;
	}
	public System.Collections.Generic.List<global::BattleUnitState.StateSynchronization> StateSynchronizations
	{
		get;
		private set;
	}
	public bool IsMainState
	{
		get;
		private set;
	}
	/// <summary>
	/// ReportInstruction sets this to true when it receives a UnitActionDeathInstruction. Only
	/// Unpack, reading a packed value, changes it in this class.
	/// </summary>
	public bool WaitingForDeath
	{
		get;
		private set;
	}
	public System.Collections.ObjectModel.ReadOnlyCollection<IUnitReportInstruction> Instructions
	{
		get
		{
			Diagnostics.Assert(this.instructions != null);
			return this.instructions.AsReadOnly();
		}
	}
	/// <summary>
	/// Instructions are appended in order; a death instruction is stored and also flags the report.
	/// </summary>
	public void ReportInstruction(IUnitReportInstruction reportInstruction)
	{
		Diagnostics.Assert(this.instructions != null);
		this.instructions.Add(reportInstruction);
		if (reportInstruction is UnitActionDeathInstruction)
		{
			this.WaitingForDeath = true;
		}
	}
	/// <summary>
	/// Synchronizations are joined by " &amp;", so two entries print as " synchronized with ID #4
	/// (mode) &amp; ID #7 (mode)". An empty but non-null list prints " synchronized with" alone.
	/// Instructions follow, one per line, without indentation.
	/// </summary>
	public override string ToString()
	{
		string text = string.Format("            RoundUnitStateReport: ID #{0} Main={1}", this.StateID, this.IsMainState);
		if (this.StateSynchronizations != null)
		{
			text += " synchronized with";
			for (int i = 0; i < this.StateSynchronizations.Count; i++)
			{
				text += string.Format(" ID #{0} ({1})", this.StateSynchronizations[i].StateIDToSyncWith, this.StateSynchronizations[i].SyncMode);
				if (i != this.StateSynchronizations.Count - 1)
				{
					text += " &";
				}
			}
		}
		text += "\n";
		System.Collections.Generic.List<IUnitReportInstruction>.Enumerator enumerator = this.instructions.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				IUnitReportInstruction instruction = enumerator.Current;
				text += string.Format("{0}\n", instruction);
			}
		}
		finally
		{
			((System.IDisposable)enumerator).Dispose();
		}
		return text;
	}
	/// <summary>
	/// Layout: int StateID, bool WaitingForDeath, bool IsMainState, bool presence flag, then, if
	/// the list exists, its count and each synchronization, then count-prefixed instructions each
	/// preceded by its full type name.
	/// </summary>
	public void Pack(System.IO.BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new System.ArgumentNullException("writer");
		}
		writer.Write(this.StateID);
		writer.Write(this.WaitingForDeath);
		writer.Write(this.IsMainState);
		writer.Write(this.StateSynchronizations != null);
		if (this.StateSynchronizations != null)
		{
			writer.Write(this.StateSynchronizations.Count);
			for (int i = 0; i < this.StateSynchronizations.Count; i++)
			{
				this.StateSynchronizations[i].Pack(writer);
			}
		}
		writer.Write(this.instructions.Count);
		for (int j = 0; j < this.instructions.Count; j++)
		{
			writer.Write(this.instructions[j].GetType().FullName);
			this.instructions[j].Pack(writer);
		}
	}
	public void Unpack(System.IO.BinaryReader reader)
	{
		if (reader == null)
		{
			throw new System.ArgumentNullException("reader");
		}
		this.StateID = reader.ReadInt32();
		this.WaitingForDeath = reader.ReadBoolean();
		this.IsMainState = reader.ReadBoolean();
		// When the flag is false, StateSynchronizations keeps whatever the constructor set.
		bool hasStateSynchronizations = reader.ReadBoolean();
		if (hasStateSynchronizations)
		{
			int synchronizationCount = reader.ReadInt32();
			this.StateSynchronizations = new System.Collections.Generic.List<global::BattleUnitState.StateSynchronization>();
			for (int i = 0; i < synchronizationCount; i++)
			{
				// Each synchronization is constructed with the invalid state ID and NoSync, then
				// passed to its own Unpack.
				global::BattleUnitState.StateSynchronization stateSynchronization = new global::BattleUnitState.StateSynchronization(BattleSimulation.UnitStateInvalidID, global::BattleUnitState.StateSynchronization.StateSyncMode.NoSync);
				stateSynchronization.Unpack(reader);
				this.StateSynchronizations.Add(stateSynchronization);
			}
		}
		int instructionCount = reader.ReadInt32();
		for (int j = 0; j < instructionCount; j++)
		{
			string typeName = reader.ReadString();
			IUnitReportInstruction unitReportInstruction = null;
			try
			{
				System.Type type = System.Type.GetType(typeName);
				if (type == null)
				{
					throw new System.Exception("Can't get instruction type " + typeName);
				}
				if (type.IsAbstract || !typeof(IUnitReportInstruction).IsAssignableFrom(type))
				{
					throw new System.Exception("Can't create instance of type " + typeName);
				}
				// No constructor runs for this object, so the instruction's Unpack must set
				// everything it uses.
				unitReportInstruction = (FormatterServices.GetUninitializedObject(type) as IUnitReportInstruction);
				if (unitReportInstruction == null)
				{
					throw new System.Exception("Can't create instance of type " + typeName);
				}
				unitReportInstruction.Unpack(reader);
				this.instructions.Add(unitReportInstruction);
			}
			catch (System.Exception ex)
			{
				Diagnostics.Log(ex.Message);
				throw;
			}
		}
	}
}
