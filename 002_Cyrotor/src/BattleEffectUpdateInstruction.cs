/*
 * Records a battle effect's change on one unit for a report, with its name, owning action, ability
 * level, state, round counts, target, critical flag and realization settings, plus nested per-unit
 * entries. ReportInstruction appends children while the entry is being built. Pack then writes
 * every field in a fixed order, followed by each child as its type's full name and its own packed
 * bytes. Unpack reads the same order back and rebuilds children by type name, so any new field has
 * to be added at matching positions in both methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Cyrotor;
using Cyrotor.Graphics.Maps;

public class BattleEffectUpdateInstruction : IInstructionContainer, IReportInstruction, IUnitReportInstruction
{
	public StaticString BattleEffectName { get; set; }

	public StaticString BattleActionName { get; set; }

	public int UnitAbilityLevel { get; set; }

	public BattleEffect.State BattleEffectState { get; set; }

	public bool Critical { get; set; }

	public bool IsBeginning { get; set; }

	public bool IsCumulable { get; set; }

	public BattleEffect.BattleEffectRealizationApplicationMethod RealizationApplicationMethod { get; set; }

	public string RealizationApplicationData { get; set; }

	public bool RealizationApplicationIgnoreTarget { get; set; }

	public float RealizationForcedDuration { get; set; }

	public int RemainingRound { get; set; }

	public List<IUnitReportInstruction> ReportInstructions { get; set; }

	public int RoundDuration { get; set; }

	public GameEntityGUID TargetGUID { get; set; }

	public WorldPosition TargetWorldPosition { get; set; }

	public GameEntityGUID UnitGUID { get; private set; }

	public BattleEffectUpdateInstruction(GameEntityGUID unitGUID)
	{
		this.UnitGUID = unitGUID;
		this.ReportInstructions = new List<IUnitReportInstruction>();
		// A value of -1 marks no forced duration; ToString prints a duration only when the value
		// is above zero.
		this.RealizationForcedDuration = -1f;
	}

	public void ReportInstruction(IUnitReportInstruction instruction)
	{
		this.ReportInstructions.Add(instruction);
	}

	public void Pack(BinaryWriter writer)
	{
		writer.Write(this.BattleEffectName.ToString());
		writer.Write(this.BattleActionName.ToString());
		writer.Write(this.UnitAbilityLevel);
		writer.Write((int)this.BattleEffectState);
		writer.Write(this.IsBeginning);
		writer.Write(this.IsCumulable);
		writer.Write(this.RemainingRound);
		writer.Write(this.RoundDuration);
		// Both the target GUID and the target position are always written, whichever is in use;
		// ToString shows the GUID when it is valid and the position otherwise.
		writer.Write((ulong)this.TargetGUID);
		writer.Write(this.TargetWorldPosition.Row);
		writer.Write(this.TargetWorldPosition.Column);
		writer.Write((ulong)this.UnitGUID);
		writer.Write(this.Critical);
		writer.Write((int)this.RealizationApplicationMethod);
		writer.Write(this.RealizationApplicationData);
		writer.Write(this.RealizationApplicationIgnoreTarget);
		writer.Write(this.RealizationForcedDuration);
		writer.Write(this.ReportInstructions.Count);
		for (int i = 0; i < this.ReportInstructions.Count; i++)
		{
			writer.Write(this.ReportInstructions[i].GetType().FullName);
			this.ReportInstructions[i].Pack(writer);
		}
	}

	public override string ToString()
	{
		// The format indices are out of argument order: index 3 is the begin/update word and 5 the
		// target. So a beginning effect on a valid target reads: type, name, "is beginning on
		// target", the GUID, then state, remaining round and critical.
		string text = string.Format("{0}: {1} {3} on target {5} state={2} remaining round={4} critical={6}", new object[7]
		{
			base.GetType(),
			this.BattleEffectName,
			this.BattleEffectState,
			(!this.IsBeginning) ? "update" : "is beginning",
			this.RemainingRound,
			(!this.TargetGUID.IsValid) ? this.TargetWorldPosition : this.TargetGUID,
			this.Critical
		});
		if (this.RealizationForcedDuration > 0f)
		{
			text = text + " duration=" + this.RealizationForcedDuration;
		}
		if (this.ReportInstructions.Count > 0)
		{
			text += '\n';
		}
		for (int i = 0; i < this.ReportInstructions.Count; i++)
		{
			IUnitReportInstruction unitReportInstruction = this.ReportInstructions[i];
			if (i < this.ReportInstructions.Count - 1)
			{
				text += string.Format("                            {0}\n", unitReportInstruction);
			}
			else
			{
				text += string.Format("                            {0}", unitReportInstruction);
			}
		}
		return text;
	}

	public void Unpack(BinaryReader reader)
	{
		this.BattleEffectName = reader.ReadString();
		this.BattleActionName = reader.ReadString();
		this.UnitAbilityLevel = reader.ReadInt32();
		this.BattleEffectState = (BattleEffect.State)reader.ReadInt32();
		this.IsBeginning = reader.ReadBoolean();
		this.IsCumulable = reader.ReadBoolean();
		this.RemainingRound = reader.ReadInt32();
		this.RoundDuration = reader.ReadInt32();
		this.TargetGUID = (GameEntityGUID)reader.ReadUInt64();
		// Row is read before Column, matching the order Pack wrote them.
		this.TargetWorldPosition = new WorldPosition(reader.ReadInt16(), reader.ReadInt16());
		this.UnitGUID = (GameEntityGUID)reader.ReadUInt64();
		this.Critical = reader.ReadBoolean();
		this.RealizationApplicationMethod = (BattleEffect.BattleEffectRealizationApplicationMethod)reader.ReadInt32();
		this.RealizationApplicationData = reader.ReadString();
		this.RealizationApplicationIgnoreTarget = reader.ReadBoolean();
		this.RealizationForcedDuration = reader.ReadSingle();
		int instructionCount = reader.ReadInt32();
		if (instructionCount < 0)
		{
			throw new InvalidDataException("Invalid instruction count " + instructionCount);
		}
		// A new list is assigned because an instance built without its constructor, as nested
		// children are, has no list yet.
		this.ReportInstructions = new List<IUnitReportInstruction>();
		for (int i = 0; i < instructionCount; i++)
		{
			string typeName = reader.ReadString();
			IUnitReportInstruction unitReportInstruction = null;
			try
			{
				Type type = Type.GetType(typeName);
				if (type == null)
				{
					throw new Exception("Can't get instruction type " + typeName);
				}
				// The child is created without running any constructor, so defaults such as the -1
				// forced duration are not set and must come from the stream; a failure is logged
				// and rethrown, which abandons the rest of the read.
				unitReportInstruction = (FormatterServices.GetUninitializedObject(type) as IUnitReportInstruction);
				if (unitReportInstruction == null)
				{
					throw new Exception("Can't create instance of type " + typeName);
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
