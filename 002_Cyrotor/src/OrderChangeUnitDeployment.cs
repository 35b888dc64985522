/*
 * Order that places one unit of a contender at a world position during an encounter's deployment.
 * Pack writes three 64-bit GUIDs (encounter, contender, unit) and then the position's row and
 * column. Unpack reads them in that order and rebuilds the position from the two values.
 */
using System.IO;
using Cyrotor;

public class OrderChangeUnitDeployment : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderChangeUnitDeployment";

	public OrderChangeUnitDeployment(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, GameEntityGUID unitGuid, WorldPosition worldPosition)
	{
		this.EncounterGUID = encounterGuid;
		this.ContenderGUID = contenderGuid;
		this.UnitGUID = unitGuid;
		this.WorldPosition = worldPosition;
	}

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public GameEntityGUID ContenderGUID { get; set; }

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public GameEntityGUID EncounterGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderChangeUnitDeployment.AuthenticationPath;
		}
	}

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public GameEntityGUID UnitGUID { get; set; }

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public WorldPosition WorldPosition { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		writer.Write((ulong)this.ContenderGUID);
		writer.Write((ulong)this.UnitGUID);
		// Unpack reads row and column as 16-bit integers, so these two writes must stay 16 bits
		// wide and in row-then-column order; the order's data after the base fields then comes to
		// 28 bytes.
		writer.Write(this.WorldPosition.Row);
		writer.Write(this.WorldPosition.Column);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
		this.UnitGUID = (GameEntityGUID)reader.ReadUInt64();
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.WorldPosition = new WorldPosition(row, column);
	}
}
