/*
 * Asks to include a contender in an encounter, or to remove it when Include is false, naming both
 * by GameEntityGUID. The constructor throws if either guid is invalid. Pack writes the encounter
 * guid, the contender guid (each as a ulong) and the flag after the base fields, and Unpack reads
 * them back in that same order.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderIncludeContenderInEncounter : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameClient/OrderIncludeContenderInEncounter";

	[Flow(Control.Client)]
	public bool Include
	{
		get;
		private set;
	}

	[Flow(Control.Client)]
	public GameEntityGUID ContenderGUID
	{
		get;
		private set;
	}

	[Flow(Control.Client)]
	public GameEntityGUID EncounterGUID
	{
		get;
		set;
	}

	public OrderIncludeContenderInEncounter(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, bool include)
	{
		if (!encounterGuid.IsValid)
		{
			// Validity is checked only in the constructor; Unpack assigns whatever guids it reads.
			throw new ArgumentException("Game entity guid is not valid.", "encounterGuid");
		}
		if (!contenderGuid.IsValid)
		{
			throw new ArgumentException("Game entity guid is not valid.", "contenderGuid");
		}
		this.ContenderGUID = contenderGuid;
		this.EncounterGUID = encounterGuid;
		this.Include = include;
	}

	public override StaticString Path => OrderIncludeContenderInEncounter.AuthenticationPath;

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		// Each GameEntityGUID goes over as its 8-byte ulong value.
		writer.Write((ulong)this.EncounterGUID);
		writer.Write((ulong)this.ContenderGUID);
		writer.Write(this.Include);
	}

	public override string ToString()
	{
		// The Include flag picks the wording: false prints remove, true prints include.
		return base.ToString() + ((!this.Include) ? string.Format(", encounter guid: {0:X8} remove {1}.", this.EncounterGUID, this.ContenderGUID) : string.Format(", encounter guid: {0:X8} include {1}.", this.EncounterGUID, this.ContenderGUID));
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
		this.Include = reader.ReadBoolean();
	}
}
