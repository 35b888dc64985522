/*
 * Order naming an encounter, one of its contenders and the encounter option that contender chose,
 * all flagged as set by the client. After the base fields, Pack writes the encounter GUID and the
 * contender GUID as unsigned 64-bit values, then the choice narrowed to 16 bits. Unpack reads the
 * same 18 bytes in the same order.
 */
using System.IO;
using Cyrotor;

public class OrderChangeContenderEncounterOption : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderChangeContenderEncounterOption";

	public OrderChangeContenderEncounterOption(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, EncounterOptionChoice contenderEncounterOptionChoice)
	{
		this.EncounterGUID = encounterGuid;
		this.ContenderGUID = contenderGuid;
		this.ContenderEncounterOptionChoice = contenderEncounterOptionChoice;
	}

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public GameEntityGUID ContenderGUID { get; set; }

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public GameEntityGUID EncounterGUID { get; set; }

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public EncounterOptionChoice ContenderEncounterOptionChoice { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderChangeContenderEncounterOption.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		writer.Write((ulong)this.ContenderGUID);
		// The choice travels as a short, so only values within the 16-bit range come back
		// unchanged from Unpack.
		writer.Write((short)this.ContenderEncounterOptionChoice);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ContenderEncounterOptionChoice = (EncounterOptionChoice)reader.ReadInt16();
	}
}
