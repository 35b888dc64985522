/*
 * Collects everything one contender produced in a round: contender-wide instructions, instruction
 * groups keyed by action ID, and one RoundUnitReport per unit GUID. Each Report method finds the
 * matching child by linear search, creates it on first use and forwards the instruction to it, so
 * children appear in the order they were first touched. Pack writes the GUID, then the action
 * reports, the unit reports and the contender instructions, each as a count followed by its items.
 * Unpack reads them back in exactly that order, so the two methods must change together. Contender
 * instructions are written after their type's full name so Unpack can rebuild the concrete class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using Cyrotor;
public class RoundContenderReport
{
	/// <summary>
	/// Contender-wide instructions in arrival order; Pack and ToString emit them in this same
	/// order.
	/// </summary>
	private readonly System.Collections.Generic.List<IContenderReportInstruction> instructions;
	/// <summary>
	/// Holds one entry per distinct unit GUID, because every adding path looks for an existing
	/// entry first.
	/// </summary>
	private System.Collections.Generic.List<RoundUnitReport> roundUnitReports;
	/// <summary>
	/// Holds one entry per distinct action ID, created on first use by ReportInstruction(int,
	/// IReportInstruction) or filled by Unpack.
	/// </summary>
	private System.Collections.Generic.List<RoundContenderActionReport> roundContenderActionReports;
	public GameEntityGUID ContenderGUID
	{
		get;
		private set;
	}
	/// <summary>
	/// Returns a read-only wrapper over the live list. Later additions show through it, but callers
	/// cannot add or remove items.
	/// </summary>
	public System.Collections.ObjectModel.ReadOnlyCollection<IContenderReportInstruction> Instructions
	{
		get
		{
			Diagnostics.Assert(this.instructions != null);
			return this.instructions.AsReadOnly();
		}
	}
	public System.Collections.ObjectModel.ReadOnlyCollection<RoundContenderActionReport> RoundContenderActionReports
	{
		get
		{
			return this.roundContenderActionReports.AsReadOnly();
		}
	}
	public System.Collections.ObjectModel.ReadOnlyCollection<RoundUnitReport> RoundUnitReports
	{
		get
		{
			return this.roundUnitReports.AsReadOnly();
		}
	}
	/// <summary>
	/// Starts with all three lists empty. Unpack appends to these lists rather than replacing them,
	/// so it expects a freshly built object.
	/// </summary>
	public RoundContenderReport(GameEntityGUID contenderGUID)
	{
		this.instructions = new System.Collections.Generic.List<IContenderReportInstruction>();
		this.roundUnitReports = new System.Collections.Generic.List<RoundUnitReport>();
		this.roundContenderActionReports = new System.Collections.Generic.List<RoundContenderActionReport>();
		this.ContenderGUID = contenderGUID;
	}
	/// <summary>
	/// Ensures the unit has a report without recording any instruction. If a report with that GUID
	/// already exists, nothing changes, including its rank, so the rank kept is the one seen first.
	/// </summary>
	public void AddUnitReport(BattleSimulationUnit unit)
	{
		Diagnostics.Assert(this.roundUnitReports != null);
		RoundUnitReport roundUnitReport = this.roundUnitReports.Find((RoundUnitReport report) =>
		{
			return report.UnitGUID == unit.UnitGUID;
		});
		if (roundUnitReport == null)
		{
			roundUnitReport = new RoundUnitReport(unit.UnitGUID, unit.UnitRoundRank);
			this.roundUnitReports.Add(roundUnitReport);
		}
	}
	/// <summary>
	/// Layout: a ulong GUID; an int count and the packed action reports; an int count and the
	/// packed unit reports; an int count and, for each contender instruction, its type's full name
	/// followed by its own payload.
	/// </summary>
	public void Pack(System.IO.BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new System.ArgumentNullException("writer");
		}
		writer.Write((ulong)this.ContenderGUID);
		writer.Write(this.roundContenderActionReports.Count);
		for (int i = 0; i < this.roundContenderActionReports.Count; i++)
		{
			this.roundContenderActionReports[i].Pack(writer);
		}
		writer.Write(this.roundUnitReports.Count);
		for (int j = 0; j < this.roundUnitReports.Count; j++)
		{
			this.roundUnitReports[j].Pack(writer);
		}
		writer.Write(this.instructions.Count);
		for (int k = 0; k < this.instructions.Count; k++)
		{
			// Unpack uses this name to pick the concrete class, so renaming or moving an
			// instruction class makes previously packed data unreadable.
			writer.Write(this.instructions[k].GetType().FullName);
			this.instructions[k].Pack(writer);
		}
	}
	/// <summary>
	/// The unit is read only for its rank, and only when a new unit report has to be created, so it
	/// should be the unit that the instruction's UnitGUID names. An instruction with an invalid
	/// UnitGUID throws before anything is created.
	/// </summary>
	public void ReportCriticalInstruction(IUnitReportInstruction reportInstruction, BattleSimulationUnit unit)
	{
		if (!reportInstruction.UnitGUID.IsValid)
		{
			throw new System.Exception("Invalid instruction.");
		}
		Diagnostics.Assert(this.roundUnitReports != null);
		RoundUnitReport roundUnitReport = this.roundUnitReports.Find((RoundUnitReport report) =>
		{
			return report.UnitGUID == reportInstruction.UnitGUID;
		});
		if (roundUnitReport == null)
		{
			roundUnitReport = new RoundUnitReport(reportInstruction.UnitGUID, unit.UnitRoundRank);
			this.roundUnitReports.Add(roundUnitReport);
		}
		roundUnitReport.ReportCriticalInstruction(reportInstruction);
	}
	/// <summary>
	/// Uses the same lookup as the two-argument overload and hands the state on, so that the unit
	/// report can register a state entry for it.
	/// </summary>
	public void ReportCriticalInstruction(IUnitReportInstruction reportInstruction, BattleSimulationUnit unit, IBattleUnitState state)
	{
		if (!reportInstruction.UnitGUID.IsValid)
		{
			throw new System.Exception("Invalid instruction.");
		}
		Diagnostics.Assert(this.roundUnitReports != null);
		RoundUnitReport roundUnitReport = this.roundUnitReports.Find((RoundUnitReport report) =>
		{
			return report.UnitGUID == reportInstruction.UnitGUID;
		});
		if (roundUnitReport == null)
		{
			roundUnitReport = new RoundUnitReport(reportInstruction.UnitGUID, unit.UnitRoundRank);
			this.roundUnitReports.Add(roundUnitReport);
		}
		roundUnitReport.ReportCriticalInstruction(reportInstruction, state);
	}
	/// <summary>
	/// When postRound is true, the unit report stores the instruction in its post-round list
	/// instead of its main list.
	/// </summary>
	public void ReportInstruction(IUnitReportInstruction reportInstruction, BattleSimulationUnit unit, bool postRound = false)
	{
		if (!reportInstruction.UnitGUID.IsValid)
		{
			throw new System.Exception("Invalid instruction.");
		}
		Diagnostics.Assert(this.roundUnitReports != null);
		RoundUnitReport roundUnitReport = this.roundUnitReports.Find((RoundUnitReport report) =>
		{
			return report.UnitGUID == reportInstruction.UnitGUID;
		});
		if (roundUnitReport == null)
		{
			roundUnitReport = new RoundUnitReport(reportInstruction.UnitGUID, unit.UnitRoundRank);
			this.roundUnitReports.Add(roundUnitReport);
		}
		roundUnitReport.ReportInstruction(reportInstruction, postRound);
	}
	/// <summary>
	/// Sends the instruction into the unit report's entry for this state rather than into its main
	/// list.
	/// </summary>
	public void ReportInstruction(IUnitReportInstruction reportInstruction, BattleSimulationUnit unit, IBattleUnitState state)
	{
		if (!reportInstruction.UnitGUID.IsValid)
		{
			throw new System.Exception("Invalid instruction.");
		}
		Diagnostics.Assert(this.roundUnitReports != null);
		RoundUnitReport roundUnitReport = this.roundUnitReports.Find((RoundUnitReport report) =>
		{
			return report.UnitGUID == reportInstruction.UnitGUID;
		});
		if (roundUnitReport == null)
		{
			roundUnitReport = new RoundUnitReport(reportInstruction.UnitGUID, unit.UnitRoundRank);
			this.roundUnitReports.Add(roundUnitReport);
		}
		roundUnitReport.ReportInstruction(reportInstruction, state);
	}
	/// <summary>
	/// Contender-level instructions bypass the unit reports. The instruction's own ContenderGUID
	/// must be valid, and then it is appended.
	/// </summary>
	public void ReportInstruction(IContenderReportInstruction reportInstruction)
	{
		if (!reportInstruction.ContenderGUID.IsValid)
		{
			throw new System.Exception("Invalid instruction.");
		}
		Diagnostics.Assert(this.instructions != null);
		this.instructions.Add(reportInstruction);
	}
	/// <summary>
	/// Groups instructions by contenderActionID. Example: reporting with IDs 3, 3 and 7 yields two
	/// action reports, ID 3 holding two instructions and ID 7 holding one, in that order.
	/// </summary>
	public void ReportInstruction(int contenderActionID, IReportInstruction reportInstruction)
	{
		Diagnostics.Assert(this.roundUnitReports != null);
		RoundContenderActionReport roundContenderActionReport = this.roundContenderActionReports.Find((RoundContenderActionReport report) =>
		{
			return report.ActionID == contenderActionID;
		});
		if (roundContenderActionReport == null)
		{
			roundContenderActionReport = new RoundContenderActionReport(contenderActionID);
			this.roundContenderActionReports.Add(roundContenderActionReport);
		}
		Diagnostics.Assert(this.instructions != null);
		roundContenderActionReport.ReportInstruction(reportInstruction);
	}
	/// <summary>
	/// Builds a four-space indented header and eight-space indented contender instructions, then
	/// appends the text of each action report and each unit report, which carry their own
	/// indentation.
	/// </summary>
	public override string ToString()
	{
		string text = string.Format("    ContenderReport {0}\n", this.ContenderGUID);
		System.Collections.Generic.List<IContenderReportInstruction>.Enumerator instructionEnumerator = this.instructions.GetEnumerator();
		try
		{
			while (instructionEnumerator.MoveNext())
			{
				IContenderReportInstruction instruction = instructionEnumerator.Current;
				text += string.Format("        {0}\n", instruction);
			}
		}
		finally
		{
			((System.IDisposable)instructionEnumerator).Dispose();
		}
		System.Collections.Generic.List<RoundContenderActionReport>.Enumerator actionReportEnumerator = this.roundContenderActionReports.GetEnumerator();
		try
		{
			while (actionReportEnumerator.MoveNext())
			{
				RoundContenderActionReport actionReport = actionReportEnumerator.Current;
				text += actionReport.ToString();
			}
		}
		finally
		{
			((System.IDisposable)actionReportEnumerator).Dispose();
		}
		System.Collections.Generic.List<RoundUnitReport>.Enumerator unitReportEnumerator = this.roundUnitReports.GetEnumerator();
		try
		{
			while (unitReportEnumerator.MoveNext())
			{
				RoundUnitReport unitReport = unitReportEnumerator.Current;
				text += unitReport.ToString();
			}
		}
		finally
		{
			((System.IDisposable)unitReportEnumerator).Dispose();
		}
		return text;
	}
	/// <summary>
	/// Reads exactly what Pack wrote, in the same order, and appends the results to the current
	/// lists.
	/// </summary>
	public void Unpack(System.IO.BinaryReader reader)
	{
		if (reader == null)
		{
			throw new System.ArgumentNullException("reader");
		}
		this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
		int actionReportCount = reader.ReadInt32();
		for (int i = 0; i < actionReportCount; i++)
		{
			RoundContenderActionReport actionReport = new RoundContenderActionReport(-1);
			actionReport.Unpack(reader);
			this.roundContenderActionReports.Add(actionReport);
		}
		int unitReportCount = reader.ReadInt32();
		for (int j = 0; j < unitReportCount; j++)
		{
			// RoundUnitReport.Unpack overwrites this GUID and rank with the values it reads from
			// the stream.
			RoundUnitReport unitReport = new RoundUnitReport(GameEntityGUID.Zero, -1);
			unitReport.Unpack(reader);
			this.roundUnitReports.Add(unitReport);
		}
		int instructionCount = reader.ReadInt32();
		for (int k = 0; k < instructionCount; k++)
		{
			string typeName = reader.ReadString();
			IContenderReportInstruction contenderReportInstruction = null;
			try
			{
				// Type.GetType given a name that is not assembly-qualified searches only the
				// calling assembly and the core library, so instruction types must be found there.
				System.Type type = System.Type.GetType(typeName);
				if (type == null)
				{
					throw new System.Exception("Can't get instruction type " + typeName);
				}
				// Abstract types and types that do not implement IContenderReportInstruction are
				// rejected before any instance is made.
				if (type.IsAbstract || !typeof(IContenderReportInstruction).IsAssignableFrom(type))
				{
					throw new System.Exception("Can't create instance of type " + typeName);
				}
				// GetUninitializedObject creates the instance without running any constructor or
				// field initializer, so the type's Unpack has to set every field it relies on.
				contenderReportInstruction = (FormatterServices.GetUninitializedObject(type) as IContenderReportInstruction);
				if (contenderReportInstruction == null)
				{
					throw new System.Exception("Can't create instance of type " + typeName);
				}
				contenderReportInstruction.Unpack(reader);
				this.instructions.Add(contenderReportInstruction);
			}
			catch (System.Exception ex)
			{
				// The message is logged and the exception is rethrown with its stack intact.
				// Instructions added before the failure stay in the list, and the rest of the
				// stream is not read.
				Diagnostics.Log(ex.Message);
				throw;
			}
		}
	}
}
