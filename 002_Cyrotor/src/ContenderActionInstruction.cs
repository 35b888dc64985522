/*
 * Describes one contender action in a battle report: its name and ID, a reference unit, the center
 * of its effect area, the set of affected positions and a list of nested report entries. Builders
 * add positions with AddEffectPosition or AddEffectArea and children with AddReportInstruction
 * before Pack writes the whole action. Pack and Unpack are virtual, so a derived action can append
 * its own fields after the base ones. Unpack rebuilds children by reading each type's full name
 * and creating that type without a constructor. ToString lists the effect area and then the
 * indented children.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Cyrotor;
using Cyrotor.Graphics.Maps;

public class ContenderActionInstruction : IContenderReportInstruction, IReportInstruction
{
	public int ActionID { get; private set; }

	public StaticString ActionName { get; private set; }

	public GameEntityGUID ContenderGUID { get; private set; }

	public WorldPosition EffectAreaCenter { get; private set; }

	public List<WorldPosition> EffectArea { get; set; }

	public List<IReportInstruction> ReportInstructions { get; private set; }

	public GameEntityGUID ReferenceUnitGUID { get; private set; }

	public ContenderActionInstruction(GameEntityGUID contenderGUID, StaticString actionName, int actionID, GameEntityGUID referenceUnitGUID, WorldPosition effectAreaCenter)
	{
		this.ActionID = actionID;
		this.ContenderGUID = contenderGUID;
		this.ActionName = actionName;
		this.ReferenceUnitGUID = referenceUnitGUID;
		this.EffectAreaCenter = effectAreaCenter;
		this.ReportInstructions = new List<IReportInstruction>();
		this.EffectArea = new List<WorldPosition>();
	}

	public void AddEffectArea(WorldPosition[] positions)
	{
		for (int i = 0; i < positions.Length; i++)
		{
			this.AddEffectPosition(positions[i]);
		}
	}

	/// <summary>
	/// Duplicates are skipped through a linear Contains check, so passing three positions of which
	/// two are equal leaves two entries.
	/// </summary>
	public void AddEffectPosition(WorldPosition position)
	{
		if (!this.EffectArea.Contains(position))
		{
			this.EffectArea.Add(position);
		}
	}

	public void AddReportInstruction(IReportInstruction instruction)
	{
		this.ReportInstructions.Add(instruction);
	}

	public virtual void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write((ulong)this.ContenderGUID);
		writer.Write(this.ActionID);
		// A null name is written as an empty string, and Unpack turns an empty string back into an
		// unset name rather than an empty StaticString.
		if (this.ActionName != null)
		{
			writer.Write(this.ActionName.ToString());
		}
		else
		{
			writer.Write(string.Empty);
		}
		writer.Write((ulong)this.ReferenceUnitGUID);
		// Unpack reads each coordinate back as a 16-bit integer, Row before Column, for the center
		// and for every area position.
		writer.Write(this.EffectAreaCenter.Row);
		writer.Write(this.EffectAreaCenter.Column);
		writer.Write(this.EffectArea.Count);
		for (int i = 0; i < this.EffectArea.Count; i++)
		{
			writer.Write(this.EffectArea[i].Row);
			writer.Write(this.EffectArea[i].Column);
		}
		writer.Write(this.ReportInstructions.Count);
		for (int j = 0; j < this.ReportInstructions.Count; j++)
		{
			writer.Write(this.ReportInstructions[j].GetType().FullName);
			this.ReportInstructions[j].Pack(writer);
		}
	}

	public override string ToString()
	{
		string text = $"ContenderAction: {this.ActionName} ID #{this.ActionID} reference unit {this.ReferenceUnitGUID}\n";
		if (this.EffectArea.Count > 0)
		{
			text = text + "            Effect area around " + this.EffectAreaCenter;
			for (int i = 0; i < this.EffectArea.Count; i++)
			{
				text = text + "\n                " + this.EffectArea[i];
			}
		}
		if (this.ReportInstructions.Count > 0)
		{
			text += "\n            Instructions:\n";
		}
		// Children are rendered by InstructionsListToString, each indented and separated by
		// newlines with none after the last.
		return text + this.InstructionsListToString(this.ReportInstructions);
	}

	public virtual void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ActionID = reader.ReadInt32();
		string actionName = reader.ReadString();
		// On an instance created without its constructor, an empty name leaves ActionName null.
		if (!string.IsNullOrEmpty(actionName))
		{
			this.ActionName = new StaticString(actionName);
		}
		this.ReferenceUnitGUID = (GameEntityGUID)reader.ReadUInt64();
		this.EffectAreaCenter = new WorldPosition(reader.ReadInt16(), reader.ReadInt16());
		// A negative count would otherwise loop zero times and leave the reader out of step for
		// the fields that follow, so it throws instead.
		int effectAreaCount = reader.ReadInt32();
		if (effectAreaCount < 0)
		{
			throw new InvalidDataException("Invalid effect area count " + effectAreaCount);
		}
		this.EffectArea = new List<WorldPosition>();
		for (int i = 0; i < effectAreaCount; i++)
		{
			this.EffectArea.Add(new WorldPosition(reader.ReadInt16(), reader.ReadInt16()));
		}
		int instructionCount = reader.ReadInt32();
		if (instructionCount < 0)
		{
			throw new InvalidDataException("Invalid instruction count " + instructionCount);
		}
		this.ReportInstructions = new List<IReportInstruction>();
		for (int j = 0; j < instructionCount; j++)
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
				// A type that does not implement IReportInstruction yields null from the cast and
				// is rejected; any failure is logged and rethrown.
				reportInstruction = (FormatterServices.GetUninitializedObject(type) as IReportInstruction);
				if (reportInstruction == null)
				{
					throw new Exception("Can't create instance of type " + typeName);
				}
				reportInstruction.Unpack(reader);
				this.ReportInstructions.Add(reportInstruction);
			}
			catch (Exception ex)
			{
				Diagnostics.Log(ex.Message);
				throw;
			}
		}
	}

	protected string InstructionsListToString(List<IReportInstruction> instructionList)
	{
		string text = string.Empty;
		for (int i = 0; i < this.ReportInstructions.Count; i++)
		{
			IReportInstruction reportInstruction = this.ReportInstructions[i];
			if (i < this.ReportInstructions.Count - 1)
			{
				text += $"                {reportInstruction}\n";
			}
			else
			{
				text += $"                {reportInstruction}";
			}
		}
		return text;
	}
}
