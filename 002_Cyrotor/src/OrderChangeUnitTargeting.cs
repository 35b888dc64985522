/*
 * Carries a request to change what one unit in an encounter targets, with an optional targeting
 * intention and an optional list of opportunity targets marked as server-controlled. The
 * constructors differ only in how the intention is built: left null, passed in, or made from a
 * world position and optionally a target GUID, with a secondary intention chained in. Pack and
 * Unpack put a presence flag before each optional part so that a null value comes back as null.
 * Unpack checks the list length with CheckElementCount before allocating the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderChangeUnitTargeting : Order
{
	/// <summary>
	/// None of the constructors check their GUIDs.
	/// </summary>
	public OrderChangeUnitTargeting(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, GameEntityGUID unitGuid)
	{
		this.EncounterGUID = encounterGuid;
		this.ContenderGUID = contenderGuid;
		this.UnitGUID = unitGuid;
		this.TargetingIntention = null;
	}

	public OrderChangeUnitTargeting(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, GameEntityGUID unitGuid, UnitTargetingIntention intention)
	{
		this.EncounterGUID = encounterGuid;
		this.ContenderGUID = contenderGuid;
		this.UnitGUID = unitGuid;
		this.TargetingIntention = intention;
	}

	public OrderChangeUnitTargeting(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, GameEntityGUID unitGuid, WorldPosition worldPosition, UnitTargetingIntention secondaryIntention = null)
	{
		this.EncounterGUID = encounterGuid;
		this.ContenderGUID = contenderGuid;
		this.UnitGUID = unitGuid;
		this.TargetingIntention = new UnitTargetingIntention(unitGuid, worldPosition, secondaryIntention);
	}

	public OrderChangeUnitTargeting(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, GameEntityGUID unitGuid, GameEntityGUID targetGuid, WorldPosition worldPosition, UnitTargetingIntention secondaryIntention = null)
	{
		this.EncounterGUID = encounterGuid;
		this.ContenderGUID = contenderGuid;
		this.UnitGUID = unitGuid;
		this.TargetingIntention = new UnitTargetingIntention(unitGuid, targetGuid, worldPosition, secondaryIntention);
	}

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderChangeUnitTargeting");

	[Order.Flow(Order.Control.Server)]
	public List<GameEntityGUID> AvailableOpportunityTargets { get; set; }

	[Order.Flow(Order.Control.Client)]
	public GameEntityGUID ContenderGUID { get; set; }

	[Order.Flow(Order.Control.Client)]
	public GameEntityGUID EncounterGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderChangeUnitTargeting.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Client)]
	public UnitTargetingIntention TargetingIntention { get; private set; }

	[Order.Flow(Order.Control.Client)]
	public GameEntityGUID UnitGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		writer.Write((ulong)this.ContenderGUID);
		writer.Write((ulong)this.UnitGUID);
		// A boolean flag comes before the intention so Unpack knows whether intention bytes
		// follow; without it the reader could not tell the intention from the next field.
		writer.Write(this.TargetingIntention != null);
		if (this.TargetingIntention != null)
		{
			this.TargetingIntention.Pack(writer);
		}
		// The list uses the same scheme: a flag, then an Int32 count, then one 64-bit GUID per
		// entry; an empty list writes true and a count of 0.
		writer.Write(this.AvailableOpportunityTargets != null);
		if (this.AvailableOpportunityTargets != null)
		{
			writer.Write(this.AvailableOpportunityTargets.Count);
			for (int i = 0; i < this.AvailableOpportunityTargets.Count; i++)
			{
				writer.Write((ulong)this.AvailableOpportunityTargets[i]);
			}
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
		this.UnitGUID = (GameEntityGUID)reader.ReadUInt64();
		bool isPresent = reader.ReadBoolean();
		// When the flag is false the property is left as it was, not set to null.
		if (isPresent)
		{
			this.TargetingIntention = new UnitTargetingIntention();
			this.TargetingIntention.Unpack(reader);
		}
		isPresent = reader.ReadBoolean();
		if (isPresent)
		{
			// Each GUID takes 8 bytes, so a count of 3 needs at least 24 bytes left; on a seekable
			// stream with fewer bytes remaining this throws before the list is allocated.
			int capacity = OrderChangeUnitTargeting.CheckElementCount(reader, reader.ReadInt32(), 8L);
			this.AvailableOpportunityTargets = new List<GameEntityGUID>(capacity);
			for (int i = 0; i < capacity; i++)
			{
				this.AvailableOpportunityTargets.Add((GameEntityGUID)reader.ReadUInt64());
			}
		}
	}

	/// <summary>
	/// Throws InvalidDataException for counts below zero or above int.MaxValue. Only when the
	/// stream can seek, it also throws EndOfStreamException if count times minElementSize is larger
	/// than the bytes left; on a non-seekable stream only the range check applies.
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
}
