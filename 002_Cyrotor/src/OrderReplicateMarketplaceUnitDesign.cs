/*
 * Copies the parts of a unit design needed to rebuild it elsewhere (barcode, body reference,
 * equipment set and name) into an order and serializes them. The constructor replaces missing
 * values, so Pack never meets a null body reference or equipment set. Unpack reads the fields in
 * the order Pack writes them.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderReplicateMarketplaceUnitDesign : Order
{
	#region Private fields

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderReplicateMarketplaceUnitDesign");

	#endregion

	#region Constructor

	public OrderReplicateMarketplaceUnitDesign(UnitDesign unitDesign)
	{
		if (unitDesign == null)
		{
			throw new ArgumentNullException("unitDesign");
		}

		// A null body reference becomes StaticString.Empty and a null equipment set becomes a new
		// empty one; an existing set is stored as its Clone rather than the design's own instance.
		this.UnitBodyDefinitionReference = unitDesign.UnitBodyDefinitionReference ?? StaticString.Empty;
		if (unitDesign.UnitEquipmentSet != null)
		{
			this.UnitEquipmentSet = unitDesign.UnitEquipmentSet.Clone() as UnitEquipmentSet;
		}
		else
		{
			this.UnitEquipmentSet = new UnitEquipmentSet();
		}
		this.Barcode = unitDesign.Barcode;
		this.UnitDesignName = (string)unitDesign.Name;
	}

	#endregion

	#region Properties

	[Flow(Order.Control.Empire)]
	public UInt64 Barcode { get; private set; }
	
	public override StaticString Path
	{
		get
		{
			return OrderReplicateMarketplaceUnitDesign.AuthenticationPath;
		}
	} 

	[Flow(Order.Control.Empire)]
	public StaticString UnitBodyDefinitionReference { get; private set; } 

	[Flow(Order.Control.Empire)]
	public string UnitDesignName { get; private set; } 

	[Flow(Order.Control.Empire)]
	public UnitEquipmentSet UnitEquipmentSet { get; private set; }

	#endregion

	#region Methods

	public override void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}

		base.Pack(writer);
		writer.Write(this.Barcode);
		// The StaticString is written as plain text, and Unpack casts the string it reads back to
		// StaticString.
		writer.Write(this.UnitBodyDefinitionReference.ToString());
		this.UnitEquipmentSet.Serialize(writer);
		writer.Write(UnitDesignName);
	}

	public override void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}

		base.Unpack(reader);
		this.Barcode = reader.ReadUInt64();
		this.UnitBodyDefinitionReference = (StaticString)reader.ReadString();
		// A fresh set is created first so that Deserialize has an instance to fill.
		this.UnitEquipmentSet = new UnitEquipmentSet();
		this.UnitEquipmentSet.Deserialize(reader);
		this.UnitDesignName = reader.ReadString();
	}
	#endregion
}
