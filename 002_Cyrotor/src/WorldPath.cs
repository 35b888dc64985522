using System;
using System.IO;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class WorldPath : IXmlSerializable
{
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

	public WorldPath()
	{
		ControlPoints = new ushort[0];
		WorldPositions = new WorldPosition[0];
	}

	public void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		reader.ReadStartElement();
		int attribute = reader.GetAttribute<int>("Length");
		reader.ReadStartElement("WorldPositions");
		WorldPositions = new WorldPosition[attribute];
		if (attribute > 0)
		{
			for (int i = 0; i < attribute; i++)
			{
				reader.ReadElementSerializable<WorldPosition>("WorldPosition", ref WorldPositions[i]);
			}
		}
		reader.ReadEndElement("WorldPositions");
		attribute = reader.GetAttribute<int>("Length");
		reader.ReadStartElement("ControlPoints");
		ControlPoints = new ushort[attribute];
		if (attribute > 0)
		{
			for (int j = 0; j < attribute; j++)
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

	public void Rebuild(WorldPosition currentWorldPosition, IPathfindingContextProvider pathfindingContextProvider, float currentMovementRatio, int numberOfTurns, PathfindingFlags flags, bool infiniteMovement = false)
	{
		int num = -1;
		for (int i = 0; i < WorldPositions.Length; i++)
		{
			if (WorldPositions[i] == currentWorldPosition)
			{
				num = i;
				break;
			}
		}
		if (num > 0 && WorldPositions.Length - num >= 2)
		{
			int num2 = WorldPositions.Length - num;
			WorldPosition[] array = new WorldPosition[num2];
			Array.Copy(WorldPositions, num, array, 0, num2);
			PathfindingResult pathfindingResult = new PathfindingResult(array, pathfindingContextProvider, flags);
			Build(pathfindingResult, currentMovementRatio, numberOfTurns, infiniteMovement);
		}
		else if (WorldPositions.Length > 1)
		{
			PathfindingResult pathfindingResult2 = new PathfindingResult(WorldPositions, pathfindingContextProvider, flags);
			Build(pathfindingResult2, currentMovementRatio, numberOfTurns, infiniteMovement);
		}
	}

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

	public WorldPath Step()
	{
		WorldPath result = new WorldPath();
		if (ControlPoints != null && ControlPoints.Length > 1)
		{
			result.ControlPoints = new ushort[ControlPoints.Length - 1];
			Array.Copy(ControlPoints, 1, result.ControlPoints, 0, ControlPoints.Length - 1);
			int num = WorldPositions.Length - ControlPoints[0];
			result.WorldPositions = new WorldPosition[num];
			Array.Copy(WorldPositions, ControlPoints[0], result.WorldPositions, 0, num);
		}
		return result;
	}

	public void Unpack(BinaryReader reader)
	{
		int num = ReadCount(reader, 4);
		WorldPositions = new WorldPosition[num];
		if (num > 0)
		{
			for (int i = 0; i < num; i++)
			{
				short atRow = reader.ReadInt16();
				short atColumn = reader.ReadInt16();
				WorldPositions[i] = new WorldPosition(atRow, atColumn);
			}
		}
		num = ReadCount(reader, 2);
		ControlPoints = new ushort[num];
		if (num > 0)
		{
			for (int j = 0; j < num; j++)
			{
				ControlPoints[j] = reader.ReadUInt16();
			}
		}
	}

	private static int ReadCount(BinaryReader reader, int elementSize)
	{
		int num = reader.ReadInt32();
		if (num < 0)
		{
			throw new InvalidDataException("Invalid element count: " + num);
		}
		Stream baseStream = reader.BaseStream;
		if (baseStream != null && baseStream.CanSeek && num > (baseStream.Length - baseStream.Position) / elementSize)
		{
			throw new InvalidDataException("Element count exceeds the remaining data: " + num);
		}
		return num;
	}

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
