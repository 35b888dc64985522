/*
 * Serializes and describes a report entry for an area-of-effect realization tied to one unit: a
 * visual effect name, an application method, its data string and nested per-unit entries. Pack
 * writes the fixed fields and then each child as its type's full name followed by its own packed
 * bytes. Unpack reads the same sequence back and recreates each child from that name. The two
 * methods must keep the same field order, as the stream holds no field markers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Cyrotor;

public class BattleActionAOEInstruction : IReportInstruction, IUnitReportInstruction
{
	public BattleEffect.BattleEffectRealizationApplicationMethod RealizationApplicationMethod { get; set; }

	public string RealizationApplicationData { get; set; }

	public StaticString RealizationVisualEffectName { get; private set; }

	public List<IUnitReportInstruction> ReportInstructions { get; set; }

	public GameEntityGUID UnitGUID { get; private set; }

	public BattleActionAOEInstruction(GameEntityGUID unitGUID, StaticString realizationVisualEffectName)
	{
		this.UnitGUID = unitGUID;
		this.ReportInstructions = new List<IUnitReportInstruction>();
		this.RealizationVisualEffectName = realizationVisualEffectName;
	}

	public void Pack(BinaryWriter writer)
	{
		writer.Write((ulong)this.UnitGUID);
		writer.Write(this.RealizationVisualEffectName);
		writer.Write((int)this.RealizationApplicationMethod);
		writer.Write(this.RealizationApplicationData);
		writer.Write(this.ReportInstructions.Count);
		for (int i = 0; i < this.ReportInstructions.Count; i++)
		{
			writer.Write(this.ReportInstructions[i].GetType().FullName);
			this.ReportInstructions[i].Pack(writer);
		}
	}

	public override string ToString()
	{
		// Children follow on indented lines with a newline between them but none after the last,
		// so two children give the header, a newline, the first child, a newline, then the second.
		string description = string.Format("{0}: {1}", base.GetType(), this.RealizationVisualEffectName);
		if (this.ReportInstructions.Count > 0)
		{
			description += '\n';
		}
		for (int i = 0; i < this.ReportInstructions.Count; i++)
		{
			IUnitReportInstruction unitReportInstruction = this.ReportInstructions[i];
			if (i < this.ReportInstructions.Count - 1)
			{
				description += string.Format("                          {0}\n", unitReportInstruction);
			}
			else
			{
				description += string.Format("                          {0}", unitReportInstruction);
			}
		}
		return description;
	}

	public void Unpack(BinaryReader reader)
	{
		this.UnitGUID = (GameEntityGUID)reader.ReadUInt64();
		this.RealizationVisualEffectName = reader.ReadString();
		this.RealizationApplicationMethod = (BattleEffect.BattleEffectRealizationApplicationMethod)reader.ReadInt32();
		this.RealizationApplicationData = reader.ReadString();
		int instructionCount = reader.ReadInt32();
		if (instructionCount < 0)
		{
			throw new InvalidDataException("Invalid instruction count " + instructionCount);
		}
		// The list is assigned here because an instance built from its type name skips the
		// constructor and so has no list yet.
		this.ReportInstructions = new List<IUnitReportInstruction>();
		for (int i = 0; i < instructionCount; i++)
		{
			string instructionTypeName = reader.ReadString();
			IUnitReportInstruction unitReportInstruction = null;
			try
			{
				Type type = Type.GetType(instructionTypeName);
				if (type == null)
				{
					throw new Exception("Can't get instruction type " + instructionTypeName);
				}
				// The child is built without running a constructor, so its Unpack must set every
				// field it uses; any failure is logged and rethrown, which ends the read.
				unitReportInstruction = (FormatterServices.GetUninitializedObject(type) as IUnitReportInstruction);
				if (unitReportInstruction == null)
				{
					throw new Exception("Can't create instance of type " + instructionTypeName);
				}
				unitReportInstruction.Unpack(reader);
				this.ReportInstructions.Add(unitReportInstruction);
			}
			catch (Exception ex)
			{
				Diagnostics.Log(ex.Message);
				throw;
			}
		}
	}
}
