/*
 * Collects the report entries produced by one contender action in a round, identified by an action
 * ID. ReportInstruction appends entries in order. Pack writes the ID, the count and then each
 * entry as its type's full name and its own packed data. Unpack reads that layout back, creating
 * each entry by type name without running its constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using Cyrotor;

public class RoundContenderActionReport
{
	private readonly List<IReportInstruction> instructions = new List<IReportInstruction>();

	public int ActionID { get; private set; }

	public ReadOnlyCollection<IReportInstruction> Instructions
	{
		get
		{
			Diagnostics.Assert(this.instructions != null);
			return this.instructions.AsReadOnly();
		}
	}

	public RoundContenderActionReport(int actionID)
	{
		this.ActionID = actionID;
	}

	public void ReportInstruction(IReportInstruction reportInstruction)
	{
		Diagnostics.Assert(this.instructions != null);
		this.instructions.Add(reportInstruction);
	}

	public override string ToString()
	{
		string description = $"        RoundContenderActionReport: ID #{this.ActionID}\n";
		// Each entry gets its own indented line, and unlike the nested instruction lists, a
		// newline follows the last entry too.
		using (List<IReportInstruction>.Enumerator instructionEnumerator = this.instructions.GetEnumerator())
		{
			while (instructionEnumerator.MoveNext())
			{
				IReportInstruction instruction = instructionEnumerator.Current;
				description += $"            {instruction}\n";
			}
		}
		return description;
	}

	public void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write(this.ActionID);
		writer.Write(this.instructions.Count);
		for (int i = 0; i < this.instructions.Count; i++)
		{
			writer.Write(this.instructions[i].GetType().FullName);
			this.instructions[i].Pack(writer);
		}
	}

	public void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.ActionID = reader.ReadInt32();
		int instructionCount = reader.ReadInt32();
		// Read entries are appended to the existing list, so any entries already held stay ahead
		// of them; a count of zero or less reads no entries.
		for (int i = 0; i < instructionCount; i++)
		{
			string typeName = reader.ReadString();
			IReportInstruction reportInstruction = null;
			try
			{
				Type type = Type.GetType(typeName);
				if (type == null)
				{
					throw new Exception("Can't get instruction type " + typeName);
				}
				reportInstruction = (FormatterServices.GetUninitializedObject(type) as IReportInstruction);
				if (reportInstruction == null)
				{
					throw new Exception("Can't create instance of type " + typeName);
				}
				reportInstruction.Unpack(reader);
				this.instructions.Add(reportInstruction);
			}
			catch (Exception ex)
			{
				Diagnostics.Log(ex.Message);
				throw;
			}
		}
	}
}
