/*
 * Forms the top of the report tree for one round: it is identified by a phase and a round index
 * and holds one RoundContenderReport per contender GUID. Unit-level calls resolve the contender
 * from the unit's army, create its report on first use and pass the instruction down, while
 * GUID-level calls take the contender directly. DoReportInstruction and both
 * ReportCriticalInstruction overloads are virtual so subclasses can filter what is recorded; the
 * ReportInstruction overloads are not. Pack writes the phase, the round and the contender reports,
 * and Unpack reads them in the same order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Cyrotor;
public class RoundReport
{
	/// <summary>
	/// Holds one entry per distinct contender GUID, in order of first report. The list itself is
	/// never replaced, only appended to.
	/// </summary>
	private readonly System.Collections.Generic.List<RoundContenderReport> roundContenderReports = new System.Collections.Generic.List<RoundContenderReport>();
	private int phaseIndex;
	private int roundIndex;
	public int PhaseIndex
	{
		get
		{
			return this.phaseIndex;
		}
		set
		{
			this.phaseIndex = value;
		}
	}
	public int RoundIndex
	{
		get
		{
			return this.roundIndex;
		}
		set
		{
			this.roundIndex = value;
		}
	}
	public System.Collections.ObjectModel.ReadOnlyCollection<RoundContenderReport> RoundContenderReports
	{
		get
		{
			return this.roundContenderReports.AsReadOnly();
		}
	}
	/// <summary>
	/// Creates both the contender report and the unit report if they are missing, so a unit that
	/// never reports an instruction still appears with an empty unit report.
	/// </summary>
	public void AddUnitReport(BattleSimulationUnit unit)
	{
		Diagnostics.Assert(this.roundContenderReports != null);
		RoundContenderReport roundContenderReport = this.roundContenderReports.Find((RoundContenderReport report) =>
		{
			return report.ContenderGUID == unit.BattleSimulationArmy.ContenderGUID;
		});
		if (roundContenderReport == null)
		{
			roundContenderReport = new RoundContenderReport(unit.BattleSimulationArmy.ContenderGUID);
			this.roundContenderReports.Add(roundContenderReport);
		}
		roundContenderReport.AddUnitReport(unit);
	}
	/// <summary>
	/// A null unit throws before the lookup, because the contender GUID is read through
	/// unit.BattleSimulationArmy.
	/// </summary>
	public virtual void ReportCriticalInstruction(BattleSimulationUnit unit, IUnitReportInstruction reportInstruction)
	{
		if (unit == null)
		{
			throw new System.ArgumentNullException("unit");
		}
		Diagnostics.Assert(this.roundContenderReports != null);
		RoundContenderReport roundContenderReport = this.roundContenderReports.Find((RoundContenderReport report) =>
		{
			return report.ContenderGUID == unit.BattleSimulationArmy.ContenderGUID;
		});
		if (roundContenderReport == null)
		{
			roundContenderReport = new RoundContenderReport(unit.BattleSimulationArmy.ContenderGUID);
			this.roundContenderReports.Add(roundContenderReport);
		}
		roundContenderReport.ReportCriticalInstruction(reportInstruction, unit);
	}
	/// <summary>
	/// Same routing as the two-argument overload, passing the state on to the contender report.
	/// </summary>
	public virtual void ReportCriticalInstruction(BattleSimulationUnit unit, IUnitReportInstruction reportInstruction, IBattleUnitState state)
	{
		if (unit == null)
		{
			throw new System.ArgumentNullException("unit");
		}
		Diagnostics.Assert(this.roundContenderReports != null);
		RoundContenderReport roundContenderReport = this.roundContenderReports.Find((RoundContenderReport report) =>
		{
			return report.ContenderGUID == unit.BattleSimulationArmy.ContenderGUID;
		});
		if (roundContenderReport == null)
		{
			roundContenderReport = new RoundContenderReport(unit.BattleSimulationArmy.ContenderGUID);
			this.roundContenderReports.Add(roundContenderReport);
		}
		roundContenderReport.ReportCriticalInstruction(reportInstruction, unit, state);
	}
	/// <summary>
	/// This method is not virtual, so a subclass override of DoReportInstruction does not filter
	/// instructions sent through this state overload.
	/// </summary>
	public void ReportInstruction(BattleSimulationUnit unit, IUnitReportInstruction reportInstruction, IBattleUnitState state)
	{
		if (unit == null)
		{
			throw new System.ArgumentNullException("unit");
		}
		Diagnostics.Assert(this.roundContenderReports != null);
		RoundContenderReport roundContenderReport = this.roundContenderReports.Find((RoundContenderReport report) =>
		{
			return report.ContenderGUID == unit.BattleSimulationArmy.ContenderGUID;
		});
		if (roundContenderReport == null)
		{
			roundContenderReport = new RoundContenderReport(unit.BattleSimulationArmy.ContenderGUID);
			this.roundContenderReports.Add(roundContenderReport);
		}
		roundContenderReport.ReportInstruction(reportInstruction, unit, state);
	}
	/// <summary>
	/// The base version records every instruction; overrides decide whether to call it.
	/// </summary>
	public virtual void DoReportInstruction(BattleSimulationUnit unit, IUnitReportInstruction reportInstruction, bool postRound = false)
	{
		if (unit == null)
		{
			throw new System.ArgumentNullException("unit");
		}
		Diagnostics.Assert(this.roundContenderReports != null);
		RoundContenderReport roundContenderReport = this.roundContenderReports.Find((RoundContenderReport report) =>
		{
			return report.ContenderGUID == unit.BattleSimulationArmy.ContenderGUID;
		});
		if (roundContenderReport == null)
		{
			roundContenderReport = new RoundContenderReport(unit.BattleSimulationArmy.ContenderGUID);
			this.roundContenderReports.Add(roundContenderReport);
		}
		roundContenderReport.ReportInstruction(reportInstruction, unit, postRound);
	}
	/// <summary>
	/// The contender GUID is only checked by assertion here. The contender report then throws if
	/// the instruction's own ContenderGUID is invalid.
	/// </summary>
	public void ReportInstruction(GameEntityGUID contenderGUID, IContenderReportInstruction reportInstruction)
	{
		Diagnostics.Assert(contenderGUID.IsValid);
		Diagnostics.Assert(this.roundContenderReports != null);
		RoundContenderReport roundContenderReport = this.roundContenderReports.Find((RoundContenderReport report) =>
		{
			return report.ContenderGUID == contenderGUID;
		});
		if (roundContenderReport == null)
		{
			roundContenderReport = new RoundContenderReport(contenderGUID);
			this.roundContenderReports.Add(roundContenderReport);
		}
		roundContenderReport.ReportInstruction(reportInstruction);
	}
	/// <summary>
	/// The contender report groups these instructions by contenderActionID.
	/// </summary>
	public void ReportInstruction(GameEntityGUID contenderGUID, int contenderActionID, IReportInstruction reportInstruction)
	{
		Diagnostics.Assert(contenderGUID.IsValid);
		Diagnostics.Assert(this.roundContenderReports != null);
		RoundContenderReport roundContenderReport = this.roundContenderReports.Find((RoundContenderReport report) =>
		{
			return report.ContenderGUID == contenderGUID;
		});
		if (roundContenderReport == null)
		{
			roundContenderReport = new RoundContenderReport(contenderGUID);
			this.roundContenderReports.Add(roundContenderReport);
		}
		roundContenderReport.ReportInstruction(contenderActionID, reportInstruction);
	}
	/// <summary>
	/// The header reads "RoundReport: phase.round", so phase 2, round 5 gives "RoundReport: 2.5".
	/// The text of each contender report follows in list order.
	/// </summary>
	public override string ToString()
	{
		string text = string.Format("RoundReport: {0}.{1}\n", this.PhaseIndex, this.RoundIndex);
		System.Collections.Generic.List<RoundContenderReport>.Enumerator enumerator = this.roundContenderReports.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				RoundContenderReport contenderReport = enumerator.Current;
				text += contenderReport.ToString();
			}
		}
		finally
		{
			((System.IDisposable)enumerator).Dispose();
		}
		return text;
	}
	/// <summary>
	/// Layout: int phase, int round, int contender count, then each contender report's packed data.
	/// </summary>
	public void Pack(System.IO.BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new System.ArgumentNullException("writer");
		}
		writer.Write(this.PhaseIndex);
		writer.Write(this.RoundIndex);
		writer.Write(this.roundContenderReports.Count);
		for (int i = 0; i < this.roundContenderReports.Count; i++)
		{
			this.roundContenderReports[i].Pack(writer);
		}
	}
	/// <summary>
	/// Appends to the existing list, so calling this on a report that already holds contenders adds
	/// to them instead of replacing them.
	/// </summary>
	public void Unpack(System.IO.BinaryReader reader)
	{
		if (reader == null)
		{
			throw new System.ArgumentNullException("reader");
		}
		this.PhaseIndex = reader.ReadInt32();
		this.RoundIndex = reader.ReadInt32();
		int contenderReportCount = reader.ReadInt32();
		for (int i = 0; i < contenderReportCount; i++)
		{
			// RoundContenderReport.Unpack replaces this GUID with the one it reads from the
			// stream.
			RoundContenderReport roundContenderReport = new RoundContenderReport(GameEntityGUID.Zero);
			roundContenderReport.Unpack(reader);
			this.roundContenderReports.Add(roundContenderReport);
		}
	}
}
