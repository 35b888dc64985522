/*
 * Order that steps a contender's deployment in an encounter by reset, forward or backward, and
 * carries a Deployment object that both client and server may set. Pack writes the encounter GUID,
 * the contender GUID, the action as a 32-bit int, and then lets the Deployment pack itself. Unpack
 * reads in the same order.
 */
using System.IO;
using Cyrotor;

public class OrderChangeDeployment : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderChangeDeployment";

	public OrderChangeDeployment(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, OrderChangeDeployment.ChangeAction action)
	{
		this.EncounterGUID = encounterGuid;
		this.ContenderGUID = contenderGuid;
		this.Action = action;
		// Created here so Pack can call Deployment.Pack even when the caller never assigns a
		// deployment.
		this.Deployment = new Deployment();
	}

	public enum ChangeAction
	{
		Reset = 0,
		Forward = 1,
		Backward = 2
	}

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public OrderChangeDeployment.ChangeAction Action { get; set; }

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public GameEntityGUID ContenderGUID { get; set; }

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public GameEntityGUID EncounterGUID { get; set; }

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient | Cyrotor.Unity.Game.Orders.Order.Control.SetByServer)]
	public Deployment Deployment { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderChangeDeployment.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		writer.Write((ulong)this.ContenderGUID);
		writer.Write((int)this.Action);
		this.Deployment.Pack(writer);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", Action: {0}", this.Action.ToString());
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
		this.Action = (OrderChangeDeployment.ChangeAction)reader.ReadInt32();
		// A fresh Deployment receives the remaining bytes, so no values from an earlier instance
		// carry over.
		this.Deployment = new Deployment();
		this.Deployment.Unpack(reader);
	}
}
