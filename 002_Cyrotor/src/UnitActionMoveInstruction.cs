/*
 * Move step for a unit. After the base layout it writes the final orientation as one byte, then
 * the path as a count followed by Row and Column for each cell. Unpack reads in the same order.
 */
using System.IO;

public class UnitActionMoveInstruction : UnitActionInstruction
{
	public WorldOrientation FinalOrientation
	{
		get;
		set;
	}

	public WorldPosition[] Path
	{
		get;
		set;
	}

	public UnitActionMoveInstruction(GameEntityGUID unitGUID) : base(UnitActionInstruction.UnitActionType.Move, unitGUID)
	{
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((byte)this.FinalOrientation);
		// A null path is written as count 0 and unpacks as an empty array.
		if (this.Path == null)
		{
			writer.Write(0);
			return;
		}
		writer.Write(this.Path.Length);
		for (int i = 0; i < this.Path.Length; i++)
		{
			WorldPosition worldPosition = this.Path[i];
			writer.Write(worldPosition.Row);
			writer.Write(worldPosition.Column);
		}
	}

	public override string ToString()
	{
		string pathText = string.Empty;
		if (this.Path != null)
		{
			for (int i = 0; i < this.Path.Length; i++)
			{
				WorldPosition worldPosition = this.Path[i];
				pathText += worldPosition.ToString();
				// Arrows go only between cells, so three cells print as A->B->C.
				pathText += ((i >= this.Path.Length - 1) ? string.Empty : "->");
			}
		}
		string result = string.Format("                {0}: {1}: {2}", this.Type, pathText, this.FinalOrientation);
		result += base.ToString();
		return result;
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.FinalOrientation = (WorldOrientation)reader.ReadByte();
		// Each cell is two Int16 values, so at least 4 bytes per entry. For example, count 3 needs
		// 12 bytes left.
		int pathLength = UnitActionMoveInstruction.ReadCount(reader, 4);
		this.Path = new WorldPosition[pathLength];
		for (int i = 0; i < pathLength; i++)
		{
			short row = reader.ReadInt16();
			short column = reader.ReadInt16();
			this.Path[i] = new WorldPosition(row, column);
		}
	}

	/// <summary>
	/// Same count check as the base class: a negative value, or on a seekable stream a count too
	/// large for the remaining bytes, throws InvalidDataException.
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
