/*
 * Heals a set of units by an amount through an army action, and carries the army GUID, the action
 * name, the action points, the cooldown and an optional list of resource costs. Pack writes the
 * amount, the counted unit GUIDs, the army, the action name, the action points and the cooldown,
 * then a cost count followed by a value and a resource name for each cost. Unpack reads the same
 * order and validates both counts before allocating.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class OrderHealUnitsThroughArmy : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfEducation/OrderHealUnitsThroughArmy");

	[Order.Flow(Order.Control.Enforce)]
	public float Amount
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Enforce)]
	public GameEntityGUID[] UnitGUIDs
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Enforce)]
	public GameEntityGUID ArmyGUID
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Enforce)]
	public StaticString ArmyActionName
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Enforce)]
	public float NumberOfActionPointsToSpend
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Enforce)]
	public float ArmyActionCooldownDuration
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Enforce)]
	public ConstructionCost[] Costs
	{
		get;
		set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderHealUnitsThroughArmy.AuthenticationPath;
		}
	}

	public OrderHealUnitsThroughArmy(int empireIndex, IEnumerable<Unit> units, float amount) : base(empireIndex)
	{
		int unitCount = units.Count<Unit>();
		this.UnitGUIDs = new GameEntityGUID[unitCount];
		int guidIndex = 0;
		// Only units with a valid GUID are copied, filled in from index 0.
		foreach (Unit unit in units)
		{
			if (unit.GUID.IsValid)
			{
				this.UnitGUIDs[guidIndex] = unit.GUID;
				guidIndex++;
			}
		}
		this.Amount = amount;
		this.ArmyActionName = StaticString.Empty;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Amount);
		writer.Write(this.UnitGUIDs.Length);
		for (int i = 0; i < this.UnitGUIDs.Length; i++)
		{
			writer.Write(this.UnitGUIDs[i]);
		}
		writer.Write(this.ArmyGUID);
		writer.Write(this.ArmyActionName.ToString());
		writer.Write(this.NumberOfActionPointsToSpend);
		writer.Write(this.ArmyActionCooldownDuration);
		// A null cost list is written as a count of zero, and Unpack turns a zero count back into
		// null, so an empty array comes back as null after a round trip.
		if (this.Costs == null)
		{
			writer.Write(0);
			return;
		}
		writer.Write(this.Costs.Length);
		for (int j = 0; j < this.Costs.Length; j++)
		{
			// A null entry is written as a zero value with an empty resource name, so every entry
			// has the same shape on the wire.
			if (this.Costs[j] == null)
			{
				writer.Write(0f);
				writer.Write(string.Empty);
			}
			else
			{
				writer.Write(this.Costs[j].Value);
				writer.Write(this.Costs[j].ResourceName);
			}
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Amount = reader.ReadSingle();
		int unitCount = reader.ReadInt32();
		OrderHealUnitsThroughArmy.CheckCount(reader, unitCount, 8);
		this.UnitGUIDs = new GameEntityGUID[unitCount];
		for (int i = 0; i < unitCount; i++)
		{
			this.UnitGUIDs[i] = reader.ReadUInt64();
		}
		this.ArmyGUID = reader.ReadUInt64();
		this.ArmyActionName = reader.ReadString();
		this.NumberOfActionPointsToSpend = reader.ReadSingle();
		this.ArmyActionCooldownDuration = reader.ReadSingle();
		int costCount = reader.ReadInt32();
		if (costCount > 0)
		{
			// Each cost takes at least 5 bytes: a 4-byte float plus a string whose length prefix
			// is at least one byte.
			OrderHealUnitsThroughArmy.CheckCount(reader, costCount, 5);
			this.Costs = new ConstructionCost[costCount];
			for (int j = 0; j < this.Costs.Length; j++)
			{
				float costValue = reader.ReadSingle();
				string resourceName = reader.ReadString();
				// Every rebuilt cost gets the same two boolean flags, because the flags are not
				// part of the wire data.
				this.Costs[j] = new ConstructionCost(resourceName, costValue, true, false);
			}
			return;
		}
		this.Costs = null;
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
