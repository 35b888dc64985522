/*
 * Server-flow order that carries a single encounter GUID. Pack and Unpack move only that GUID, as
 * a 64-bit unsigned integer after the base order fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderDestroyEncounter : Cyrotor.Unity.Game.Orders.Order
{
	public OrderDestroyEncounter(GameEntityGUID guid)
	{
		this.EncounterGUID = guid;
	}
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderDestroyEncounter";

	[Order.Flow(Order.Control.Server)]
	public GameEntityGUID EncounterGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderDestroyEncounter.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
