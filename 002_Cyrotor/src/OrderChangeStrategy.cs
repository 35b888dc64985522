/*
 * Order that selects a battle strategy, by name, for one contender in one encounter. The
 * constructor rejects invalid encounter or contender GUIDs and a null or empty strategy name;
 * Unpack does not repeat these checks. On the wire the strategy travels as a plain string after
 * the two 64-bit GUIDs and becomes a StaticString again when read.
 */
using System;
using System.IO;
using Cyrotor;

public class OrderChangeStrategy : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderChangeStrategy";

	public OrderChangeStrategy(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, StaticString strategy)
	{
		if (!encounterGuid.IsValid)
		{
			throw new ArgumentException("Game entity guid is not valid.", "encounterGuid");
		}
		if (!contenderGuid.IsValid)
		{
			throw new ArgumentException("Game entity guid is not valid.", "contenderGuid");
		}
		if (StaticString.IsNullOrEmpty(strategy))
		{
			throw new ArgumentException("The strategy is not valid.", "strategy");
		}
		this.ContenderGUID = contenderGuid;
		this.EncounterGUID = encounterGuid;
		this.Strategy = strategy;
	}

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public StaticString Strategy { get; private set; }

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public GameEntityGUID ContenderGUID { get; private set; }

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public GameEntityGUID EncounterGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderChangeStrategy.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		Diagnostics.Assert(this.Strategy != null);
		writer.Write((ulong)this.EncounterGUID);
		writer.Write((ulong)this.ContenderGUID);
		// The StaticString is turned into a string for writing because BinaryWriter has no
		// overload for it; Unpack reverses this with a cast.
		writer.Write(this.Strategy.ToString());
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", encounter guid: {0:X8} battle strategy name: {1}.", this.EncounterGUID, this.Strategy);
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
		this.Strategy = (StaticString)reader.ReadString();
	}
}
