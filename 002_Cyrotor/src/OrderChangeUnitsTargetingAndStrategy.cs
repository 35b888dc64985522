/*
 * Carries battle strategies for several units of one contender in one encounter, all in a single
 * order. The constructor fixes the array size and SetUnitStrategy fills one slot at a time. Pack
 * writes the encounter and contender GUIDs, the slot count, then a GUID and strategy text for each
 * slot. Unpack reads the same layout back and sizes the array through CheckElementCount. Slots
 * left empty before Pack are still written, with fixed values, and an error is logged.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderChangeUnitsTargetingAndStrategy : Order
{
	/// <summary>
	/// unitCount must be at least 1; every slot starts as null until SetUnitStrategy fills it.
	/// </summary>
	public OrderChangeUnitsTargetingAndStrategy(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, int unitCount)
	{
		if (unitCount <= 0)
		{
			throw new ArgumentException("The unit count is not valid", "unitCount");
		}
		if (!encounterGuid.IsValid)
		{
			throw new ArgumentException("Game entity guid is not valid.", "encounterGuid");
		}
		if (!contenderGuid.IsValid)
		{
			throw new ArgumentException("Game entity guid is not valid.", "contenderGuid");
		}
		this.ContenderGUID = contenderGuid;
		this.EncounterGUID = encounterGuid;
		this.UnitStrategies = new UnitTargetingData[unitCount];
	}

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderChangeUnitsTargetingAndStrategy");

    [Order.Flow(Order.Control.Client)]
	public UnitTargetingData[] UnitStrategies { get; private set; }

	[Order.Flow(Order.Control.Client)]
	public GameEntityGUID ContenderGUID { get; private set; }

	[Order.Flow(Order.Control.Client)]
	public GameEntityGUID EncounterGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderChangeUnitsTargetingAndStrategy.AuthenticationPath;
		}
	}

	/// <summary>
	/// Checks the GUID, then the strategy, then the index, so with several bad arguments the first
	/// failing check names the argument; an existing entry at a valid index is replaced.
	/// </summary>
	public void SetUnitStrategy(int index, GameEntityGUID unitGUID, StaticString strategy)
	{
		if (!unitGUID.IsValid)
		{
			throw new ArgumentException("Game entity guid is not valid.", "unitGUID");
		}
		if (StaticString.IsNullOrEmpty(strategy))
		{
			throw new ArgumentException("The strategy is not valid.", "strategy");
		}
		if (index < 0 || index >= this.UnitStrategies.Length)
		{
			throw new ArgumentException("The index is not valid.", "index");
		}
		this.UnitStrategies[index] = new UnitTargetingData(unitGUID, strategy);
	}

    public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write((ulong)this.EncounterGUID);
		writer.Write((ulong)this.ContenderGUID);
		writer.Write(this.UnitStrategies.Length);
		for (int i = 0; i < this.UnitStrategies.Length; i++)
		{
			OrderChangeUnitsTargetingAndStrategy.UnitTargetingData unitTargetingData = this.UnitStrategies[i];
			// A null slot still writes a zero GUID and fixed text and logs an error, so the stream
			// keeps one entry per counted slot and Unpack stays in step.
			if (unitTargetingData != null)
			{
				Diagnostics.Assert(unitTargetingData.Strategy != null);
				writer.Write((ulong)unitTargetingData.UnitGUID);
				writer.Write(unitTargetingData.Strategy.ToString());
			}
			else
			{
				Diagnostics.LogError("The strategy is invalid!!!!!!");
				writer.Write((ulong)GameEntityGUID.Zero);
				writer.Write("Invalid");
			}
		}
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", encounter guid: {0:X8} battle strategies for {1} units.", this.EncounterGUID, this.UnitStrategies.Length);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
		// The count is written as an Int32 and read as UInt32, which gives the same value for any
		// non-negative length. The 9-byte minimum is one 64-bit GUID plus the one-byte minimum
		// length prefix of a string, so 4 slots need at least 36 bytes left.
		this.UnitStrategies = new OrderChangeUnitsTargetingAndStrategy.UnitTargetingData[OrderChangeUnitsTargetingAndStrategy.CheckElementCount(reader, reader.ReadUInt32(), 9L)];
		for (int i = 0; i < this.UnitStrategies.Length; i++)
		{
			OrderChangeUnitsTargetingAndStrategy.UnitTargetingData[] unitStrategies = this.UnitStrategies;
			GameEntityGUID guid = (GameEntityGUID)reader.ReadUInt64();
			string strategy = reader.ReadString();
			// Every unpacked slot is non-null, including slots that were null when packed; those
			// come back with the zero GUID.
			unitStrategies[i] = new OrderChangeUnitsTargetingAndStrategy.UnitTargetingData(guid, strategy);
		}
	}

	/// <summary>
	/// Counts outside 0 to int.MaxValue throw InvalidDataException; a seekable stream with fewer
	/// than count times minElementSize bytes left throws EndOfStreamException.
	/// </summary>
	private static int CheckElementCount(BinaryReader reader, long count, long minElementSize)
	{
		if (count < 0L || count > int.MaxValue)
		{
			throw new InvalidDataException("The element count is not valid.");
		}
		Stream stream = reader.BaseStream;
		if (stream != null && stream.CanSeek && count * minElementSize > stream.Length - stream.Position)
		{
			throw new EndOfStreamException();
		}
		return (int)count;
	}

	/// <summary>
	/// Pairs one unit GUID with its strategy name; both are set once, in the constructor.
	/// </summary>
	public class UnitTargetingData
	{
		public UnitTargetingData(GameEntityGUID unitGUID, StaticString strategy)
		{
			this.UnitGUID = unitGUID;
			this.Strategy = strategy;
		}

		public GameEntityGUID UnitGUID { get; private set; }

		public StaticString Strategy { get; private set; }
	}
}
