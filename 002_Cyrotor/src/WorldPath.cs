/*
 * A movement path made of ordered world positions plus control points that index into them. Build
 * fills both from a pathfinding result limited by a number of turns. Rebuild reruns it from the
 * current position onward, and Step drops the first segment. XML and binary forms both store the
 * positions and then the control points, each preceded by a count, and each reader must match its
 * writer's order.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class WorldPath : IXmlSerializable
{
	/// <summary>
	/// Each entry is an index into WorldPositions. Step starts the next path at the first entry,
	/// and ShortestLength counts positions up to and including it.
	/// </summary>
	public ushort[] ControlPoints
	{
		get;
		private set;
	}

	public WorldPosition Destination
	{
		get
		{
			if (WorldPositions.Length == 0)
			{
				return WorldPosition.Invalid;
			}
			return WorldPositions[WorldPositions.Length - 1];
		}
	}

	/// <summary>
	/// False for an empty path or one whose first and last positions are equal, such as a single
	/// position.
	/// </summary>
	public bool IsValid
	{
		get
		{
			if (Length == 0 || Origin == Destination)
			{
				return false;
			}
			return true;
		}
	}

	public int Length
	{
		get
		{
			return WorldPositions.Length;
		}
	}

	public WorldPosition Origin
	{
		get
		{
			if (WorldPositions.Length == 0)
			{
				return WorldPosition.Invalid;
			}
			return WorldPositions[0];
		}
	}

	public PathfindingContext PathfindingContext
	{
		get;
		private set;
	}

	/// <summary>
	/// For example, control points {3, 7} give 4 (indices 0 to 3). With no control points, this
	/// falls back to the full Length.
	/// </summary>
	public int ShortestLength
	{
		get
		{
			if (ControlPoints != null && ControlPoints.Length > 0)
			{
				return ControlPoints[0] + 1;
			}
			return Length;
		}
	}

	public WorldPosition[] WorldPositions
	{
		get;
		private set;
	}

	/// <summary>
	/// Starting with empty arrays means Length, Origin, Destination and the serializers never meet
	/// null.
	/// </summary>
	public WorldPath()
	{
		ControlPoints = new ushort[0];
		WorldPositions = new WorldPosition[0];
	}

	/// <summary>
	/// This consumes the wrapper element first, then reads each Length attribute before entering
	/// its list, mirroring WriteXml.
	/// </summary>
	public void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		reader.ReadStartElement();
		int elementCount = reader.GetAttribute<int>("Length");
		reader.ReadStartElement("WorldPositions");
		WorldPositions = new WorldPosition[elementCount];
		if (elementCount > 0)
		{
			for (int i = 0; i < elementCount; i++)
			{
				// Each array slot is filled in place through ref.
				reader.ReadElementSerializable<WorldPosition>("WorldPosition", ref WorldPositions[i]);
			}
		}
		reader.ReadEndElement("WorldPositions");
		elementCount = reader.GetAttribute<int>("Length");
		reader.ReadStartElement("ControlPoints");
		ControlPoints = new ushort[elementCount];
		if (elementCount > 0)
		{
			for (int j = 0; j < elementCount; j++)
			{
				ControlPoints[j] = reader.ReadElementString<ushort>("ControlPoint");
			}
		}
		reader.ReadEndElement("ControlPoints");
	}

	public void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		writer.WriteStartElement("WorldPositions");
		writer.WriteAttributeString("Length", WorldPositions.Length);
		for (int i = 0; i < WorldPositions.Length; i++)
		{
			writer.WriteElementSerializable<WorldPosition>("WorldPosition", ref WorldPositions[i]);
		}
		writer.WriteEndElement();
		writer.WriteStartElement("ControlPoints");
		writer.WriteAttributeString("Length", ControlPoints.Length);
		for (int j = 0; j < ControlPoints.Length; j++)
		{
			writer.WriteElementString("ControlPoint", ControlPoints[j]);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Looks for the first occurrence of the current position. For example, with path A B C D and
	/// current C, the path is rebuilt from C, D. With current D, or a position not on the path, the
	/// whole path is rebuilt. A single-position path is left unchanged.
	/// </summary>
	public void Rebuild(WorldPosition currentWorldPosition, IPathfindingContextProvider pathfindingContextProvider, float currentMovementRatio, int numberOfTurns, PathfindingFlags flags, bool infiniteMovement = false)
	{
		int currentIndex = -1;
		for (int i = 0; i < WorldPositions.Length; i++)
		{
			if (WorldPositions[i] == currentWorldPosition)
			{
				currentIndex = i;
				break;
			}
		}
		if (currentIndex > 0 && WorldPositions.Length - currentIndex >= 2)
		{
			int remainingLength = WorldPositions.Length - currentIndex;
			WorldPosition[] remainingPositions = new WorldPosition[remainingLength];
			Array.Copy(WorldPositions, currentIndex, remainingPositions, 0, remainingLength);
			PathfindingResult pathfindingResult = new PathfindingResult(remainingPositions, pathfindingContextProvider, flags);
			Build(pathfindingResult, currentMovementRatio, numberOfTurns, infiniteMovement);
		}
		else if (WorldPositions.Length > 1)
		{
			PathfindingResult fullPathfindingResult = new PathfindingResult(WorldPositions, pathfindingContextProvider, flags);
			Build(fullPathfindingResult, currentMovementRatio, numberOfTurns, infiniteMovement);
		}
	}

	/// <summary>
	/// Throws on a null result or negative turns, and clears the path on zero turns. Otherwise it
	/// replaces both arrays with those computed for the given turns and movement ratio.
	/// </summary>
	public void Build(PathfindingResult pathfindingResult, float currentMovementRatio, int numberOfTurns = int.MaxValue, bool infiniteMovement = false)
	{
		if (pathfindingResult == null)
		{
			throw new ArgumentNullException("pathfindingResult");
		}
		if (numberOfTurns < 0)
		{
			throw new ArgumentException("numberOfTurns");
		}
		if (numberOfTurns == 0)
		{
			Clear();
			return;
		}
		PathfindingContext = new PathfindingContext(pathfindingResult.PathfindingContext)
		{
			CurrentMovementRatio = currentMovementRatio
		};
		// Infinite movement overrides the caller's ratio with 100 before the control points are
		// computed.
		if (infiniteMovement)
		{
			PathfindingContext.CurrentMovementRatio = 100f;
		}
		WorldPosition[] positions;
		ushort[] controlPoints;
		pathfindingResult.ComputeControlPoints(numberOfTurns, PathfindingContext.CurrentMovementRatio, out positions, out controlPoints, null);
		WorldPositions = positions;
		ControlPoints = controlPoints;
	}

	public void Clear()
	{
		ControlPoints = new ushort[0];
		WorldPositions = new WorldPosition[0];
	}

	/// <summary>
	/// The layout is an int32 count, then row then column per position, then an int32 count and one
	/// value per control point. Unpack reads in this same order.
	/// </summary>
	public void Pack(BinaryWriter writer)
	{
		writer.Write(WorldPositions.Length);
		for (int i = 0; i < WorldPositions.Length; i++)
		{
			writer.Write(WorldPositions[i].Row);
			writer.Write(WorldPositions[i].Column);
		}
		writer.Write(ControlPoints.Length);
		for (int j = 0; j < ControlPoints.Length; j++)
		{
			writer.Write(ControlPoints[j]);
		}
	}

	/// <summary>
	/// Drops the first control point and the positions before it, leaving the remaining control
	/// point values unchanged. For example, control points {3, 7} over 10 positions give {7} over
	/// the former indices 3 to 9. With fewer than two control points, the result is an empty path.
	/// </summary>
	public WorldPath Step()
	{
		WorldPath result = new WorldPath();
		if (ControlPoints != null && ControlPoints.Length > 1)
		{
			result.ControlPoints = new ushort[ControlPoints.Length - 1];
			Array.Copy(ControlPoints, 1, result.ControlPoints, 0, ControlPoints.Length - 1);
			int remainingLength = WorldPositions.Length - ControlPoints[0];
			result.WorldPositions = new WorldPosition[remainingLength];
			Array.Copy(WorldPositions, ControlPoints[0], result.WorldPositions, 0, remainingLength);
		}
		return result;
	}

	public void Unpack(BinaryReader reader)
	{
		// Each position takes 4 bytes (two Int16 values) and each control point takes 2, which
		// bounds the counts.
		int elementCount = ReadCount(reader, 4);
		WorldPositions = new WorldPosition[elementCount];
		if (elementCount > 0)
		{
			for (int i = 0; i < elementCount; i++)
			{
				short atRow = reader.ReadInt16();
				short atColumn = reader.ReadInt16();
				WorldPositions[i] = new WorldPosition(atRow, atColumn);
			}
		}
		elementCount = ReadCount(reader, 2);
		ControlPoints = new ushort[elementCount];
		if (elementCount > 0)
		{
			for (int j = 0; j < elementCount; j++)
			{
				ControlPoints[j] = reader.ReadUInt16();
			}
		}
	}

	/// <summary>
	/// Rejects negative counts. On seekable streams it also rejects counts the remaining bytes
	/// cannot hold, before any array is allocated: with 10 bytes left and 4 bytes per element, at
	/// most 2 elements are accepted.
	/// </summary>
	private static int ReadCount(BinaryReader reader, int elementSize)
	{
		int elementCount = reader.ReadInt32();
		if (elementCount < 0)
		{
			throw new InvalidDataException("Invalid element count: " + elementCount);
		}
		Stream baseStream = reader.BaseStream;
		if (baseStream != null && baseStream.CanSeek && elementCount > (baseStream.Length - baseStream.Position) / elementSize)
		{
			throw new InvalidDataException("Element count exceeds the remaining data: " + elementCount);
		}
		return elementCount;
	}

	/// <summary>
	/// Joins the positions' strings with commas; an empty path gives an empty string.
	/// </summary>
	public override string ToString()
	{
		string text = string.Empty;
		for (int i = 0; i < WorldPositions.Length; i++)
		{
			text += WorldPositions[i].ToString();
			if (i < WorldPositions.Length - 1)
			{
				text += ",";
			}
		}
		return text;
	}
}
