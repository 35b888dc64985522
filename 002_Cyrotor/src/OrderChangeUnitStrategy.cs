/*
 * Carries a request to set the battle strategy of one unit in one encounter for one contender, and
 * turns it into a flat binary record and back. The constructor rejects invalid GUIDs and a null or
 * empty strategy. Pack writes the encounter, contender and unit GUIDs as 64-bit values, then the
 * strategy text. Unpack reads them back in that same order after the base fields.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderChangeUnitStrategy : Order
{
	/// <summary>
	/// Checks run in argument order, so with several bad arguments the first failing check names
	/// the argument; nothing is assigned until all four pass.
	/// </summary>
	public OrderChangeUnitStrategy(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, GameEntityGUID unitGUID, StaticString strategy)
	{
		if (!encounterGuid.IsValid)
		{
			throw new ArgumentException("Game entity guid is not valid.", "encounterGuid");
		}
		if (!contenderGuid.IsValid)
		{
			throw new ArgumentException("Game entity guid is not valid.", "contenderGuid");
		}
		if (!unitGUID.IsValid)
		{
			throw new ArgumentException("Game entity guid is not valid.", "unitGUID");
		}
		if (StaticString.IsNullOrEmpty(strategy))
		{
			throw new ArgumentException("The strategy is not valid.", "strategy");
		}
		this.ContenderGUID = contenderGuid;
		this.EncounterGUID = encounterGuid;
		this.UnitGUID = unitGUID;
		this.Strategy = strategy;
	}

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderChangeUnitStrategy");

	[Order.Flow(Order.Control.Client)]
	public StaticString Strategy { get; private set; }

	[Order.Flow(Order.Control.Client)]
	public GameEntityGUID ContenderGUID { get; private set; }

	[Order.Flow(Order.Control.Client)]
	public GameEntityGUID EncounterGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderChangeUnitStrategy.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Client)]
	public GameEntityGUID UnitGUID { get; private set; }

    /// <summary>
    /// The field order here must match Unpack exactly, with the base fields first in both; any
    /// change must be made in both methods.
    /// </summary>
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
		writer.Write((ulong)this.UnitGUID);
		writer.Write(this.Strategy.ToString());
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", encounter guid: {0:X8} battle strategy name: {1} for unit {2}.", this.EncounterGUID, this.Strategy, this.UnitGUID);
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
		this.UnitGUID = (GameEntityGUID)reader.ReadUInt64();
		// The string read here is converted to StaticString on assignment.
		this.Strategy = reader.ReadString();
	}
}
