/*
 * Teleport step for a unit that carries a path of grid cells after the base layout, written as a
 * count then Row and Column for each cell. Unlike the move step, it writes no orientation.
 */
using System.IO;

public class UnitActionTeleportInstruction : UnitActionInstruction
{
	public WorldPosition[] Path
	{
		get;
		set;
	}

	public UnitActionTeleportInstruction(GameEntityGUID unitGUID) : base(UnitActionInstruction.UnitActionType.Move, unitGUID)
	{
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// A null path is packed as count 0 and comes back as an empty array.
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
				pathText += ((i >= this.Path.Length - 1) ? string.Empty : "->");
			}
		}
		// The label here is fixed text, not the Type value.
		string description = string.Format("                Teleport: {0}", pathText);
		description += base.ToString();
		return description;
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// 4 bytes is the minimum per cell, two Int16 values. For example, count 5 needs 20 bytes
		// left in a seekable stream.
		int pathLength = UnitActionTeleportInstruction.ReadCount(reader, 4);
		this.Path = new WorldPosition[pathLength];
		for (int i = 0; i < pathLength; i++)
		{
			short row = reader.ReadInt16();
			short column = reader.ReadInt16();
			this.Path[i] = new WorldPosition(row, column);
		}
	}

	/// <summary>
	/// Rejects a negative count, and on a seekable stream also a count whose minimum size exceeds
	/// the bytes left.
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
