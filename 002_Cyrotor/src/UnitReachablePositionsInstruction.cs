/*
 * Lists the grid cells a unit can reach. Pack writes the unit GUID and a presence flag, then, when
 * the list exists, its count and each cell's Row and Column. Unpack mirrors this, so a null list
 * stays null while an empty list comes back empty.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class UnitReachablePositionsInstruction : IReportInstruction, IUnitReportInstruction
{
	public GameEntityGUID UnitGUID { get; private set; }

	public List<WorldPosition> ReachablePositions { get; private set; }

	public UnitReachablePositionsInstruction(GameEntityGUID unitGUID, List<WorldPosition> positions)
	{
		this.UnitGUID = unitGUID;
		this.ReachablePositions = positions;
	}

	public void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write(this.UnitGUID);
		writer.Write(this.ReachablePositions != null);
		if (this.ReachablePositions != null)
		{
			writer.Write(this.ReachablePositions.Count);
			for (int i = 0; i < this.ReachablePositions.Count; i++)
			{
				writer.Write(this.ReachablePositions[i].Row);
				writer.Write(this.ReachablePositions[i].Column);
			}
		}
	}

	public override string ToString()
	{
		string text = base.ToString();
		// Nothing is appended for a null or empty list. Otherwise the cells are joined by
		// semicolons, with none after the last.
		if (this.ReachablePositions != null && this.ReachablePositions.Count > 0)
		{
			text += "\n                Reachable positions: ";
			for (int i = 0; i < this.ReachablePositions.Count; i++)
			{
				text += this.ReachablePositions[i].ToString();
				if (i < this.ReachablePositions.Count - 1)
				{
					text += ";";
				}
			}
		}
		return text;
	}

	public void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.UnitGUID = reader.ReadUInt64();
		bool hasReachablePositions = reader.ReadBoolean();
		// When the flag is false, ReachablePositions is not assigned and keeps whatever value the
		// object already held.
		if (hasReachablePositions)
		{
			// Each cell takes at least 4 bytes. For example, count 100 needs 400 bytes left in a
			// seekable stream, or ReadCount throws.
			int reachablePositionCount = UnitReachablePositionsInstruction.ReadCount(reader, 4);
			this.ReachablePositions = new List<WorldPosition>(reachablePositionCount);
			for (int i = 0; i < reachablePositionCount; i++)
			{
				// Arguments are evaluated left to right, so the first Int16 read becomes the row
				// and the second the column.
				this.ReachablePositions.Add(new WorldPosition(reader.ReadInt16(), reader.ReadInt16()));
			}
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
