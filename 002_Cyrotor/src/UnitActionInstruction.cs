/*
 * Base for a unit's battle step: it holds the unit GUID, the step type and two lists of grouped
 * report instructions, main and post. Pack writes the GUID, the type as one byte, then each list
 * as a count followed by its groups. Subclasses append their own fields after calling base.Pack,
 * and read them after base.Unpack, so the stream stays aligned. Each group stores its battle
 * action by name and its report instructions as type name plus payload, which Unpack rebuilds by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public abstract class UnitActionInstruction : IReportInstruction, IUnitReportInstruction
{
	/// <summary>
	/// The type is stored as a single byte, so values must stay below 256, and reordering members
	/// changes what stored bytes mean.
	/// </summary>
	public enum UnitActionType
	{
		Attack,
		Defend,
		Move,
		Wait,
		Death,
		TargetDeath,
		ContenderAction,
		Activation,
		Deactivation,
		PrepareHit,
		PrepareDefense,
		PrepareAttack,
		Retreat
	}

	/// <summary>
	/// One battle action with the report instructions it produced. The action is written by name
	/// and resolved again from the BattleAction database on Unpack.
	/// </summary>
	public struct UnitActionInstructions
	{
		public BattleAction BattleAction { get; private set; }

		public IUnitReportInstruction[] ReportInstructions { get; set; }

		public UnitActionInstructions(BattleAction battleAction)
		{
			this.BattleAction = battleAction;
			this.ReportInstructions = null;
		}

		public void Pack(BinaryWriter writer)
		{
			writer.Write(this.BattleAction != null);
			if (this.BattleAction != null)
			{
				writer.Write(this.BattleAction.Name);
			}
			writer.Write(this.ReportInstructions.Length);
			for (int i = 0; i < this.ReportInstructions.Length; i++)
			{
				// The full type name precedes each payload so that Unpack can choose the concrete
				// class before reading the payload.
				writer.Write(this.ReportInstructions[i].GetType().FullName);
				this.ReportInstructions[i].Pack(writer);
			}
		}

		public void Unpack(BinaryReader reader)
		{
			bool hasBattleAction = reader.ReadBoolean();
			if (hasBattleAction)
			{
				StaticString battleActionName = new StaticString(reader.ReadString());
				IDatabase<BattleAction> database = Databases.GetDatabase<BattleAction>(false);
				if (database == null)
				{
					throw new Exception("Can't find the BattleAction database");
				}
				BattleAction battleAction;
				// The lookup's return value is not checked, so for an unknown name BattleAction
				// takes whatever the out parameter receives.
				database.TryGetValue(battleActionName, out battleAction);
				this.BattleAction = battleAction;
			}
			else
			{
				this.BattleAction = null;
			}
			// Each entry needs at least one byte for its type-name string, so 1 is the minimum
			// size passed to ReadCount.
			int reportInstructionCount = UnitActionInstruction.ReadCount(reader, 1);
			this.ReportInstructions = new IUnitReportInstruction[reportInstructionCount];
			for (int i = 0; i < reportInstructionCount; i++)
			{
				string typeName = reader.ReadString();
				try
				{
					// Type.GetType with a name that lacks an assembly searches only the calling
					// assembly and the core library.
					Type type = System.Type.GetType(typeName);
					if (type == null)
					{
						throw new Exception("Can't get instruction type " + typeName);
					}
					// Only concrete classes implementing IUnitReportInstruction are accepted, so
					// the stream cannot name an unrelated type to be created.
					if (type.IsAbstract || type.IsInterface || !typeof(IUnitReportInstruction).IsAssignableFrom(type))
					{
						throw new Exception("Can't create instance of type " + typeName);
					}
					// GetUninitializedObject runs no constructor, so every field starts at its
					// default and Unpack alone must fill it.
					object uninitializedObject = FormatterServices.GetUninitializedObject(type);
					IUnitReportInstruction unitReportInstruction = uninitializedObject as IUnitReportInstruction;
					if (unitReportInstruction == null)
					{
						throw new Exception("Can't create instance of type " + typeName);
					}
					unitReportInstruction.Unpack(reader);
					this.ReportInstructions[i] = unitReportInstruction;
				}
				catch (Exception ex)
				{
					// The message is logged and the exception rethrown, so one bad entry aborts
					// the whole unpack.
					Diagnostics.Log(ex.Message);
					throw;
				}
			}
		}
	}

	public GameEntityGUID UnitGUID { get; private set; }

	public List<UnitActionInstruction.UnitActionInstructions> UnitActionsInstructions { get; set; }

	public List<UnitActionInstruction.UnitActionInstructions> PostUnitActionsInstructions { get; set; }

	public UnitActionInstruction.UnitActionType Type { get; private set; }

	/// <summary>
	/// True when any group holds a BattleEffectUpdateInstruction whose effect is not Finished and
	/// that is either beginning or carries at least one nested report instruction. The outer break
	/// stops the scan at the first match.
	/// </summary>
	public bool IsActive
	{
		get
		{
			bool result = false;
			for (int i = 0; i < this.UnitActionsInstructions.Count; i++)
			{
				UnitActionInstruction.UnitActionInstructions unitActionInstructions = this.UnitActionsInstructions[i];
				for (int j = 0; j < unitActionInstructions.ReportInstructions.Length; j++)
				{
					if (unitActionInstructions.ReportInstructions[j] is BattleEffectUpdateInstruction)
					{
						BattleEffectUpdateInstruction battleEffectUpdateInstruction = unitActionInstructions.ReportInstructions[j] as BattleEffectUpdateInstruction;
						if (battleEffectUpdateInstruction.BattleEffectState != BattleEffect.State.Finished)
						{
							if (battleEffectUpdateInstruction.IsBeginning || battleEffectUpdateInstruction.ReportInstructions.Count > 0)
							{
								result = true;
								break;
							}
						}
					}
				}
				if (result)
				{
					break;
				}
			}
			return result;
		}
	}

	public UnitActionInstruction(UnitActionInstruction.UnitActionType type, GameEntityGUID unitGUID)
	{
		this.UnitGUID = unitGUID;
		this.Type = type;
		this.PostUnitActionsInstructions = new List<UnitActionInstruction.UnitActionInstructions>();
		this.UnitActionsInstructions = new List<UnitActionInstruction.UnitActionInstructions>();
	}

	public virtual void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write(this.UnitGUID);
		writer.Write((byte)this.Type);
		writer.Write(this.UnitActionsInstructions.Count);
		for (int i = 0; i < this.UnitActionsInstructions.Count; i++)
		{
			this.UnitActionsInstructions[i].Pack(writer);
		}
		writer.Write(this.PostUnitActionsInstructions.Count);
		for (int j = 0; j < this.PostUnitActionsInstructions.Count; j++)
		{
			this.PostUnitActionsInstructions[j].Pack(writer);
		}
	}

	public override string ToString()
	{
		string text = string.Empty;
		if (this.UnitActionsInstructions.Count > 0)
		{
			text += "\n                    Instructions:\n";
		}
		text += this.InstructionsListToString(this.UnitActionsInstructions);
		if (this.PostUnitActionsInstructions.Count > 0)
		{
			text += "\n                    Post Instructions:\n";
		}
		text += this.InstructionsListToString(this.PostUnitActionsInstructions);
		return text;
	}

	public virtual void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.UnitGUID = reader.ReadUInt64();
		this.Type = (UnitActionInstruction.UnitActionType)reader.ReadByte();
		// Each group packs at least a one-byte flag and a four-byte count, hence 5. For example, a
		// count of 10 needs at least 50 bytes left in a seekable stream.
		int instructionCount = UnitActionInstruction.ReadCount(reader, 5);
		this.UnitActionsInstructions = new List<UnitActionInstruction.UnitActionInstructions>(instructionCount);
		for (int i = 0; i < instructionCount; i++)
		{
			UnitActionInstruction.UnitActionInstructions unitActionInstructions = default(UnitActionInstruction.UnitActionInstructions);
			unitActionInstructions.Unpack(reader);
			this.UnitActionsInstructions.Add(unitActionInstructions);
		}
		instructionCount = UnitActionInstruction.ReadCount(reader, 5);
		this.PostUnitActionsInstructions = new List<UnitActionInstruction.UnitActionInstructions>(instructionCount);
		for (int j = 0; j < instructionCount; j++)
		{
			UnitActionInstruction.UnitActionInstructions unitActionInstructions = default(UnitActionInstruction.UnitActionInstructions);
			unitActionInstructions.Unpack(reader);
			this.PostUnitActionsInstructions.Add(unitActionInstructions);
		}
	}

	/// <summary>
	/// Joins every report instruction of every group, each on its own indented line, with no
	/// newline after the last one. For example, two groups of one instruction each give two lines
	/// separated by a single newline.
	/// </summary>
	protected string InstructionsListToString(List<UnitActionInstruction.UnitActionInstructions> instructionList)
	{
		string text = string.Empty;
		for (int i = 0; i < instructionList.Count; i++)
		{
			int reportIndex = 0;
			while (reportIndex < instructionList[i].ReportInstructions.Length)
			{
				IUnitReportInstruction unitReportInstruction = instructionList[i].ReportInstructions[reportIndex];
				if (reportIndex < instructionList[i].ReportInstructions.Length - 1)
				{
					text += string.Format("                        {0}\n", unitReportInstruction);
				}
				else
				{
					text += string.Format("                        {0}", unitReportInstruction);
				}
				reportIndex++;
			}
			if (i < instructionList.Count - 1)
			{
				text += "\n";
			}
		}
		return text;
	}

	/// <summary>
	/// Reads an Int32 count and rejects negative values. On a seekable stream it also rejects
	/// counts whose minimum total size, computed as long so it cannot overflow, exceeds the bytes
	/// left. Non-seekable streams get only the sign check.
	/// </summary>
	private static int ReadCount(BinaryReader reader, int minElementSize)
	{
		int count = reader.ReadInt32();
		if (count < 0)
		{
			throw new InvalidDataException("Negative element count " + count);
		}
		Stream stream = reader.BaseStream;
		if (stream != null && stream.CanSeek && (long)count * minElementSize > stream.Length - stream.Position)
		{
			throw new InvalidDataException("Element count exceeds remaining data " + count);
		}
		return count;
	}
}
