/*
 * Carries a request to move an amount of a named resource, optionally tied to a context entity
 * GUID. It serializes amount, name and context GUID after the base order fields. The constructor
 * rejects a null or empty resource name, and the context defaults to 0 when none is given.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;
using System.Xml.XPath;

public class OrderTransferResources : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheTreasury/OrderTransferResources";

	[Order.Flow(Order.Control.Changeable)]
	public float Amount { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderTransferResources.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Changeable)]
	public string ResourceName { get; set; }

	[Order.Flow(Order.Control.Changeable)]
	public GameEntityGUID ContextGUID { get; set; }

	public OrderTransferResources(int empireIndex, string resourceName, float amount, ulong contextGUID = 0uL) : base(empireIndex)
	{
		if (string.IsNullOrEmpty(resourceName))
		{
			throw new ArgumentNullException("resourceName");
		}
		this.ResourceName = resourceName;
		this.Amount = amount;
		this.ContextGUID = (GameEntityGUID)contextGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Unpack reads the fields back in the same order: float, string, then 64-bit GUID.
		writer.Write(this.Amount);
		writer.Write(this.ResourceName);
		writer.Write((ulong)this.ContextGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Amount = reader.ReadSingle();
		this.ResourceName = reader.ReadString();
		this.ContextGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
