/*
 * Holds what one unit did in a round in four groups: main instructions, post-round instructions,
 * critical instructions, and state reports keyed by state ID. Critical property changes are merged
 * by property name, so the stored entry for a name takes the latest value, while other
 * instructions are appended. The overloads that take a state create a RoundUnitStateReport for
 * that state ID on first use. Pack and Unpack walk the groups in one fixed order: main, state
 * reports, post-round, critical. Each instruction's full type name is written before its payload
 * so Unpack can recreate the concrete class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;
public class RoundUnitReport
{
	/// <summary>
	/// Instructions reported without a state and with postRound false.
	/// </summary>
	private readonly System.Collections.Generic.List<IUnitReportInstruction> instructions;
	/// <summary>
	/// Filled when ReportInstruction is called with postRound true. ToString prints these after the
	/// state reports.
	/// </summary>
	private readonly System.Collections.Generic.List<IUnitReportInstruction> postRoundInstructions;
	/// <summary>
	/// ReportCriticalInstruction updates property-change entries here in place instead of adding
	/// duplicates.
	/// </summary>
	private readonly System.Collections.Generic.List<IUnitReportInstruction> criticalInstructions;
	/// <summary>
	/// Holds one entry per distinct state ID, in order of first report.
	/// </summary>
	private System.Collections.Generic.List<RoundUnitStateReport> roundUnitStateReports;
	public GameEntityGUID UnitGUID
	{
		get;
		private set;
	}
	/// <summary>
	/// Set when the report is created or by Unpack; no other method changes it.
	/// </summary>
	public int UnitRoundRank
	{
		get;
		private set;
	}
	public System.Collections.ObjectModel.ReadOnlyCollection<IUnitReportInstruction> CriticalInstructions
	{
		get
		{
			return this.criticalInstructions.AsReadOnly();
		}
	}
	public System.Collections.ObjectModel.ReadOnlyCollection<IUnitReportInstruction> Instructions
	{
		get
		{
			Diagnostics.Assert(this.instructions != null);
			return this.instructions.AsReadOnly();
		}
	}
	public System.Collections.ObjectModel.ReadOnlyCollection<IUnitReportInstruction> PostRoundInstructions
	{
		get
		{
			Diagnostics.Assert(this.postRoundInstructions != null);
			return this.postRoundInstructions.AsReadOnly();
		}
	}
	public System.Collections.ObjectModel.ReadOnlyCollection<RoundUnitStateReport> RoundUnitStateReports
	{
		get
		{
			return this.roundUnitStateReports.AsReadOnly();
		}
	}
	/// <summary>
	/// Starts with all four lists empty. Unpack appends to these lists rather than replacing them.
	/// </summary>
	public RoundUnitReport(GameEntityGUID unitGUID, int unitRank)
	{
		this.instructions = new System.Collections.Generic.List<IUnitReportInstruction>();
		this.postRoundInstructions = new System.Collections.Generic.List<IUnitReportInstruction>();
		this.criticalInstructions = new System.Collections.Generic.List<IUnitReportInstruction>();
		this.roundUnitStateReports = new System.Collections.Generic.List<RoundUnitStateReport>();
		this.UnitGUID = unitGUID;
		this.UnitRoundRank = unitRank;
	}
	/// <summary>
	/// For a SimulationPropertyChangeInstruction, searches the critical list for a stored one with
	/// the same PropertyName, copies the new Value onto it and returns without adding. Example: if
	/// a change of property "P" to 3 is stored, reporting "P" at 5 sets the stored value to 5 and
	/// the count stays the same, while reporting "Q" appends a new entry. Any other instruction
	/// type is appended.
	/// </summary>
	public void ReportCriticalInstruction(IUnitReportInstruction reportInstruction)
	{
		if (reportInstruction is SimulationPropertyChangeInstruction)
		{
			SimulationPropertyChangeInstruction simulationPropertyChangeInstruction = reportInstruction as SimulationPropertyChangeInstruction;
			for (int i = 0; i < this.criticalInstructions.Count; i++)
			{
				if (this.criticalInstructions[i] is SimulationPropertyChangeInstruction)
				{
					SimulationPropertyChangeInstruction storedPropertyChangeInstruction = this.criticalInstructions[i] as SimulationPropertyChangeInstruction;
					if (simulationPropertyChangeInstruction.PropertyName == storedPropertyChangeInstruction.PropertyName)
					{
						// Changes the stored instance itself, so any holder of that object sees
						// the new value; the incoming instance is not kept.
						storedPropertyChangeInstruction.Value = simulationPropertyChangeInstruction.Value;
						return;
					}
				}
			}
		}
		this.criticalInstructions.Add(reportInstruction);
	}
	/// <summary>
	/// Adds a state report if none has this StateID, but the instruction itself goes to the unit's
	/// critical list through the one-argument overload, not into the state report.
	/// </summary>
	public void ReportCriticalInstruction(IUnitReportInstruction reportInstruction, IBattleUnitState state)
	{
		Diagnostics.Assert(this.instructions != null);
		RoundUnitStateReport roundUnitStateReport = this.roundUnitStateReports.Find((RoundUnitStateReport report) =>
		{
			return report.StateID == state.StateID;
		});
		if (roundUnitStateReport == null)
		{
			roundUnitStateReport = new RoundUnitStateReport(state.StateID, state.StateSynchronizations, state.IsMainState);
			this.roundUnitStateReports.Add(roundUnitStateReport);
		}
		this.ReportCriticalInstruction(reportInstruction);
	}
	/// <summary>
	/// The instruction lands in the state report for state.StateID. The state's synchronizations
	/// and main flag are captured only when that state report is first created.
	/// </summary>
	public void ReportInstruction(IUnitReportInstruction reportInstruction, IBattleUnitState state)
	{
		Diagnostics.Assert(this.instructions != null);
		RoundUnitStateReport roundUnitStateReport = this.roundUnitStateReports.Find((RoundUnitStateReport report) =>
		{
			return report.StateID == state.StateID;
		});
		if (roundUnitStateReport == null)
		{
			roundUnitStateReport = new RoundUnitStateReport(state.StateID, state.StateSynchronizations, state.IsMainState);
			this.roundUnitStateReports.Add(roundUnitStateReport);
		}
		roundUnitStateReport.ReportInstruction(reportInstruction);
	}
	/// <summary>
	/// Each instruction goes to exactly one of the two lists, chosen by postRound.
	/// </summary>
	public void ReportInstruction(IUnitReportInstruction reportInstruction, bool postRound = false)
	{
		Diagnostics.Assert(this.instructions != null);
		if (postRound)
		{
			this.postRoundInstructions.Add(reportInstruction);
		}
		else
		{
			this.instructions.Add(reportInstruction);
		}
	}
	/// <summary>
	/// Prints the header with GUID and rank, then the main instructions, then the state reports.
	/// The post-round and critical sections follow, each with its own heading.
	/// </summary>
	public override string ToString()
	{
		string text = string.Format("        RoundUnitReport {0} > {1}\n", this.UnitGUID, this.UnitRoundRank);
		System.Collections.Generic.List<IUnitReportInstruction>.Enumerator instructionEnumerator = this.instructions.GetEnumerator();
		try
		{
			while (instructionEnumerator.MoveNext())
			{
				IUnitReportInstruction instruction = instructionEnumerator.Current;
				text += string.Format("            {0}\n", instruction);
			}
		}
		finally
		{
			((System.IDisposable)instructionEnumerator).Dispose();
		}
		System.Collections.Generic.List<RoundUnitStateReport>.Enumerator stateReportEnumerator = this.roundUnitStateReports.GetEnumerator();
		try
		{
			while (stateReportEnumerator.MoveNext())
			{
				RoundUnitStateReport stateReport = stateReportEnumerator.Current;
				text += stateReport.ToString();
			}
		}
		finally
		{
			((System.IDisposable)stateReportEnumerator).Dispose();
		}
		// The heading is printed only when there is something to list.
		if (this.postRoundInstructions.Count > 0)
		{
			text += "            Post round instructions:\n";
			System.Collections.Generic.List<IUnitReportInstruction>.Enumerator postRoundEnumerator = this.postRoundInstructions.GetEnumerator();
			try
			{
				while (postRoundEnumerator.MoveNext())
				{
					IUnitReportInstruction postRoundInstruction = postRoundEnumerator.Current;
					text += string.Format("                {0}\n", postRoundInstruction);
				}
			}
			finally
			{
				((System.IDisposable)postRoundEnumerator).Dispose();
			}
		}
		if (this.criticalInstructions.Count > 0)
		{
			text += "            Critical instructions:\n";
			System.Collections.Generic.List<IUnitReportInstruction>.Enumerator criticalEnumerator = this.criticalInstructions.GetEnumerator();
			try
			{
				while (criticalEnumerator.MoveNext())
				{
					IUnitReportInstruction criticalInstruction = criticalEnumerator.Current;
					text += string.Format("                {0}\n", criticalInstruction);
				}
			}
			finally
			{
				((System.IDisposable)criticalEnumerator).Dispose();
			}
		}
		return text;
	}
	/// <summary>
	/// Layout: ulong GUID, int rank, then four count-prefixed groups in this order: main
	/// instructions, state reports, post-round instructions, critical instructions. Each
	/// instruction in these groups is written as its full type name followed by its payload.
	/// </summary>
	public void Pack(System.IO.BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new System.ArgumentNullException("writer");
		}
		writer.Write((ulong)this.UnitGUID);
		writer.Write(this.UnitRoundRank);
		writer.Write(this.instructions.Count);
		for (int i = 0; i < this.instructions.Count; i++)
		{
			writer.Write(this.instructions[i].GetType().FullName);
			this.instructions[i].Pack(writer);
		}
		writer.Write(this.roundUnitStateReports.Count);
		for (int j = 0; j < this.roundUnitStateReports.Count; j++)
		{
			this.roundUnitStateReports[j].Pack(writer);
		}
		writer.Write(this.postRoundInstructions.Count);
		for (int k = 0; k < this.postRoundInstructions.Count; k++)
		{
			writer.Write(this.postRoundInstructions[k].GetType().FullName);
			this.postRoundInstructions[k].Pack(writer);
		}
		writer.Write(this.criticalInstructions.Count);
		for (int l = 0; l < this.criticalInstructions.Count; l++)
		{
			writer.Write(this.criticalInstructions[l].GetType().FullName);
			this.criticalInstructions[l].Pack(writer);
		}
	}
	/// <summary>
	/// Mirrors Pack, so any change to the field order must be made in both. A failing instruction
	/// is logged and rethrown; items read before it stay in place and the rest of the stream is not
	/// read.
	/// </summary>
	public void Unpack(System.IO.BinaryReader reader)
	{
		if (reader == null)
		{
			throw new System.ArgumentNullException("reader");
		}
		this.UnitGUID = (GameEntityGUID)reader.ReadUInt64();
		this.UnitRoundRank = reader.ReadInt32();
		int instructionCount = reader.ReadInt32();
		for (int i = 0; i < instructionCount; i++)
		{
			string typeName = reader.ReadString();
			IUnitReportInstruction unitReportInstruction = null;
			try
			{
				// Type.GetType given a name that is not assembly-qualified finds types only in the
				// calling assembly and the core library.
				System.Type type = System.Type.GetType(typeName);
				if (type == null)
				{
					throw new System.Exception("Can't get instruction type " + typeName);
				}
				if (type.IsAbstract || !typeof(IUnitReportInstruction).IsAssignableFrom(type))
				{
					throw new System.Exception("Can't create instance of type " + typeName);
				}
				// No constructor runs for this object, so the instruction's Unpack must restore
				// all of its state.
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
		int stateReportCount = reader.ReadInt32();
		for (int j = 0; j < stateReportCount; j++)
		{
			// RoundUnitStateReport.Unpack overwrites the ID and main flag. The synchronization
			// list stays null unless the packed data says it exists.
			RoundUnitStateReport stateReport = new RoundUnitStateReport(-1, null, false);
			stateReport.Unpack(reader);
			this.roundUnitStateReports.Add(stateReport);
		}
		int postRoundInstructionCount = reader.ReadInt32();
		for (int k = 0; k < postRoundInstructionCount; k++)
		{
			string postRoundTypeName = reader.ReadString();
			IUnitReportInstruction postRoundInstruction = null;
			try
			{
				System.Type postRoundType = System.Type.GetType(postRoundTypeName);
				if (postRoundType == null)
				{
					throw new System.Exception("Can't get instruction type " + postRoundTypeName);
				}
				if (postRoundType.IsAbstract || !typeof(IUnitReportInstruction).IsAssignableFrom(postRoundType))
				{
					throw new System.Exception("Can't create instance of type " + postRoundTypeName);
				}
				postRoundInstruction = (FormatterServices.GetUninitializedObject(postRoundType) as IUnitReportInstruction);
				if (postRoundInstruction == null)
				{
					throw new System.Exception("Can't create instance of type " + postRoundTypeName);
				}
				postRoundInstruction.Unpack(reader);
				this.postRoundInstructions.Add(postRoundInstruction);
			}
			catch (System.Exception postRoundException)
			{
				Diagnostics.Log(postRoundException.Message);
				throw;
			}
		}
		int criticalInstructionCount = reader.ReadInt32();
		for (int l = 0; l < criticalInstructionCount; l++)
		{
			string criticalTypeName = reader.ReadString();
			IUnitReportInstruction criticalInstruction = null;
			try
			{
				System.Type criticalType = System.Type.GetType(criticalTypeName);
				if (criticalType == null)
				{
					throw new System.Exception("Can't get instruction type " + criticalTypeName);
				}
				if (criticalType.IsAbstract || !typeof(IUnitReportInstruction).IsAssignableFrom(criticalType))
				{
					throw new System.Exception("Can't create instance of type " + criticalTypeName);
				}
				criticalInstruction = (FormatterServices.GetUninitializedObject(criticalType) as IUnitReportInstruction);
				if (criticalInstruction == null)
				{
					throw new System.Exception("Can't create instance of type " + criticalTypeName);
				}
				criticalInstruction.Unpack(reader);
				this.criticalInstructions.Add(criticalInstruction);
			}
			catch (System.Exception criticalException)
			{
				Diagnostics.Log(criticalException.Message);
				throw;
			}
		}
	}
}
