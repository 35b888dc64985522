/*
 * Lists the GUIDs of units to heal, taken from any sequence of units, and frames them on the wire
 * as a count followed by 8-byte GUIDs. Unlike the shift and immolate orders, the count is written
 * and read in the writer's default byte order, with no network-order conversion.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class OrderHealUnits : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfEducation/OrderHealUnits");

	[Order.Flow(Order.Control.Enforce)]
	public GameEntityGUID[] UnitGUIDs
	{
		get;
		set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderHealUnits.AuthenticationPath;
		}
	}

	public OrderHealUnits(int empireIndex, IEnumerable<Unit> units) : base(empireIndex)
	{
		// The sequence is enumerated twice, once to count and once to copy, so it must yield the
		// same units both times.
		int unitCount = units.Count<Unit>();
		this.UnitGUIDs = new GameEntityGUID[unitCount];
		int index = 0;
		foreach (Unit unit in units)
		{
			this.UnitGUIDs[index] = unit.GUID;
			index++;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.UnitGUIDs.Length);
		for (int i = 0; i < this.UnitGUIDs.Length; i++)
		{
			writer.Write(this.UnitGUIDs[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int unitCount = reader.ReadInt32();
		OrderHealUnits.CheckCount(reader, unitCount, 8);
		this.UnitGUIDs = new GameEntityGUID[unitCount];
		for (int i = 0; i < unitCount; i++)
		{
			this.UnitGUIDs[i] = reader.ReadUInt64();
		}
	}

	private static void CheckCount(BinaryReader reader, int count, int elementSize)
	{
		if (count < 0)
		{
			throw new InvalidDataException("Negative element count.");
		}
		Stream stream = reader.BaseStream;
		if (stream != null && stream.CanSeek && count > (stream.Length - stream.Position) / elementSize)
		{
			throw new EndOfStreamException();
		}
	}
}
