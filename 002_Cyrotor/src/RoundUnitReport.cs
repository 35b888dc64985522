using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;
/// <summary>
/// Per-unit round record with four groups: main instructions, per-state reports, post-round
/// instructions and critical instructions.
/// </summary>
public class RoundUnitReport
{
	private readonly System.Collections.Generic.List<IUnitReportInstruction> instructions;
	private readonly System.Collections.Generic.List<IUnitReportInstruction> postRoundInstructions;
	private readonly System.Collections.Generic.List<IUnitReportInstruction> criticalInstructions;
	private System.Collections.Generic.List<RoundUnitStateReport> roundUnitStateReports;
	public GameEntityGUID UnitGUID
	{
		get;
		private set;
	}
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
	/// A property change merges with an earlier critical change of the same property name, e.g.
	/// changes to one property setting 10 then 7 leave a single entry holding 7; all other
	/// instructions are appended.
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
					SimulationPropertyChangeInstruction simulationPropertyChangeInstruction2 = this.criticalInstructions[i] as SimulationPropertyChangeInstruction;
					if (simulationPropertyChangeInstruction.PropertyName == simulationPropertyChangeInstruction2.PropertyName)
					{
						// The stored instruction is mutated in place, so anyone still holding it
						// sees the new value.
						simulationPropertyChangeInstruction2.Value = simulationPropertyChangeInstruction.Value;
						return;
					}
				}
			}
		}
		this.criticalInstructions.Add(reportInstruction);
	}
	/// <summary>
	/// Ensures a state report exists for the state, but the instruction itself goes to the unit's
	/// critical list, not to that state report.
	/// </summary>
	public void ReportCriticalInstruction(IUnitReportInstruction reportInstruction, IBattleUnitState state)
	{
		Diagnostics.Assert(this.instructions != null);
		RoundUnitStateReport roundUnitStateReport = this.roundUnitStateReports.Find((RoundUnitStateReport report) =>
		{
			// State reports are keyed by StateID; synchronizations and main flag are taken from
			// the first call for an ID only.
			return report.StateID == state.StateID;
		});
		if (roundUnitStateReport == null)
		{
			roundUnitStateReport = new RoundUnitStateReport(state.StateID, state.StateSynchronizations, state.IsMainState);
			this.roundUnitStateReports.Add(roundUnitStateReport);
		}
		this.ReportCriticalInstruction(reportInstruction);
	}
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
	/// Post-round and critical sections are printed only when non-empty.
	/// </summary>
	public override string ToString()
	{
		string text = string.Format("        RoundUnitReport {0} > {1}\n", this.UnitGUID, this.UnitRoundRank);
		System.Collections.Generic.List<IUnitReportInstruction>.Enumerator enumerator = this.instructions.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				IUnitReportInstruction current = enumerator.Current;
				text += string.Format("            {0}\n", current);
			}
		}
		finally
		{
			((System.IDisposable)enumerator).Dispose();
		}
		System.Collections.Generic.List<RoundUnitStateReport>.Enumerator enumerator2 = this.roundUnitStateReports.GetEnumerator();
		try
		{
			while (enumerator2.MoveNext())
			{
				RoundUnitStateReport current2 = enumerator2.Current;
				text += current2.ToString();
			}
		}
		finally
		{
			((System.IDisposable)enumerator2).Dispose();
		}
		if (this.postRoundInstructions.Count > 0)
		{
			text += "            Post round instructions:\n";
			System.Collections.Generic.List<IUnitReportInstruction>.Enumerator enumerator3 = this.postRoundInstructions.GetEnumerator();
			try
			{
				while (enumerator3.MoveNext())
				{
					IUnitReportInstruction current3 = enumerator3.Current;
					text += string.Format("                {0}\n", current3);
				}
			}
			finally
			{
				((System.IDisposable)enumerator3).Dispose();
			}
		}
		if (this.criticalInstructions.Count > 0)
		{
			text += "            Critical instructions:\n";
			System.Collections.Generic.List<IUnitReportInstruction>.Enumerator enumerator4 = this.criticalInstructions.GetEnumerator();
			try
			{
				while (enumerator4.MoveNext())
				{
					IUnitReportInstruction current4 = enumerator4.Current;
					text += string.Format("                {0}\n", current4);
				}
			}
			finally
			{
				((System.IDisposable)enumerator4).Dispose();
			}
		}
		return text;
	}
	/// <summary>
	/// Order is GUID, rank, main instructions, state reports, post-round, critical; Unpack reads
	/// the same order.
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
			// Full type name precedes each instruction so Unpack can recreate it; renaming a class
			// breaks older streams.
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
	/// Appends to existing lists, so it must run on a freshly constructed report.
	/// </summary>
	public void Unpack(System.IO.BinaryReader reader)
	{
		if (reader == null)
		{
			throw new System.ArgumentNullException("reader");
		}
		this.UnitGUID = (GameEntityGUID)reader.ReadUInt64();
		this.UnitRoundRank = reader.ReadInt32();
		int num = reader.ReadInt32();
		for (int i = 0; i < num; i++)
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
				// No constructor runs; the instruction's Unpack must restore all its state.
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
				// Logged then rethrown, so a bad type name aborts the whole unpack.
				Diagnostics.Log(ex.Message);
				throw;
			}
		}
		int num2 = reader.ReadInt32();
		for (int j = 0; j < num2; j++)
		{
			// Placeholder values; the state report's Unpack replaces them.
			RoundUnitStateReport item = new RoundUnitStateReport(-1, null, false);
			item.Unpack(reader);
			this.roundUnitStateReports.Add(item);
		}
		int num3 = reader.ReadInt32();
		for (int k = 0; k < num3; k++)
		{
			string typeName2 = reader.ReadString();
			IUnitReportInstruction unitReportInstruction2 = null;
			try
			{
				System.Type type2 = System.Type.GetType(typeName2);
				if (type2 == null)
				{
					throw new System.Exception("Can't get instruction type " + typeName2);
				}
				if (type2.IsAbstract || !typeof(IUnitReportInstruction).IsAssignableFrom(type2))
				{
					throw new System.Exception("Can't create instance of type " + typeName2);
				}
				unitReportInstruction2 = (FormatterServices.GetUninitializedObject(type2) as IUnitReportInstruction);
				if (unitReportInstruction2 == null)
				{
					throw new System.Exception("Can't create instance of type " + typeName2);
				}
				unitReportInstruction2.Unpack(reader);
				this.postRoundInstructions.Add(unitReportInstruction2);
			}
			catch (System.Exception ex2)
			{
				Diagnostics.Log(ex2.Message);
				throw;
			}
		}
		int num4 = reader.ReadInt32();
		for (int l = 0; l < num4; l++)
		{
			string typeName3 = reader.ReadString();
			IUnitReportInstruction unitReportInstruction3 = null;
			try
			{
				System.Type type3 = System.Type.GetType(typeName3);
				if (type3 == null)
				{
					throw new System.Exception("Can't get instruction type " + typeName3);
				}
				if (type3.IsAbstract || !typeof(IUnitReportInstruction).IsAssignableFrom(type3))
				{
					throw new System.Exception("Can't create instance of type " + typeName3);
				}
				unitReportInstruction3 = (FormatterServices.GetUninitializedObject(type3) as IUnitReportInstruction);
				if (unitReportInstruction3 == null)
				{
					throw new System.Exception("Can't create instance of type " + typeName3);
				}
				unitReportInstruction3.Unpack(reader);
				this.criticalInstructions.Add(unitReportInstruction3);
			}
			catch (System.Exception ex3)
			{
				Diagnostics.Log(ex3.Message);
				throw;
			}
		}
	}
}
