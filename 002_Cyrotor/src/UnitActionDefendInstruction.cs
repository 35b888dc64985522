/*
 * Defend step for a unit that records the attacker and any strike-back attacks it triggers. Pack
 * writes the attacker GUID, a count, then each strike-back in full through
 * UnitActionAttackInstruction.Pack. Unpack mirrors that order.
 */
using System.IO;

public class UnitActionDefendInstruction : UnitActionInstruction
{
	public GameEntityGUID AttackerGUID
	{
		get;
		private set;
	}

	public UnitActionAttackInstruction[] StrikeBacks
	{
		get;
		set;
	}

	public UnitActionDefendInstruction(GameEntityGUID unitGUID, GameEntityGUID attackerGUID) : base(UnitActionInstruction.UnitActionType.Defend, unitGUID)
	{
		this.AttackerGUID = attackerGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.AttackerGUID);
		// A null StrikeBacks array is written as count 0, so after Unpack it becomes an empty
		// array rather than null.
		if (this.StrikeBacks == null)
		{
			writer.Write(0);
			return;
		}
		writer.Write(this.StrikeBacks.Length);
		for (int i = 0; i < this.StrikeBacks.Length; i++)
		{
			this.StrikeBacks[i].Pack(writer);
		}
	}

	public override string ToString()
	{
		string text = string.Format("                {0}", this.Type);
		text += base.ToString();
		if (this.StrikeBacks != null && this.StrikeBacks.Length > 0)
		{
			string strikeBacksText = string.Empty;
			for (int i = 0; i < this.StrikeBacks.Length; i++)
			{
				UnitActionAttackInstruction strikeBack = this.StrikeBacks[i];
				strikeBacksText += string.Format("\n                  ## Strikeback:\n  {0}\n                  ## End Strikeback", strikeBack);
			}
			text += strikeBacksText;
		}
		return text;
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.AttackerGUID = reader.ReadUInt64();
		// A minimum of 1 byte per strike-back only rejects counts that could not fit even one byte
		// each in a seekable stream. For example, count 50 with 20 bytes left throws.
		int strikeBackCount = UnitActionDefendInstruction.ReadCount(reader, 1);
		this.StrikeBacks = new UnitActionAttackInstruction[strikeBackCount];
		for (int i = 0; i < strikeBackCount; i++)
		{
			// The placeholder GUID is overwritten when Unpack reads the strike-back's own unit
			// GUID.
			UnitActionAttackInstruction strikeBack = new UnitActionAttackInstruction(GameEntityGUID.Zero);
			strikeBack.Unpack(reader);
			this.StrikeBacks[i] = strikeBack;
		}
	}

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
