/*
 * Carries an edit to one unit design: the design's model number, its revision and its equipment
 * set, all copied from a UnitDesign at construction. Pack writes the model, the revision and then
 * the serialized equipment set after the base order data. Unpack reads them back in that same
 * order, so the two methods together define the wire layout.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;

public class OrderEditUnitDesign : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderEditUnitDesign");

	[Order.Flow(Order.Control.Enforce)]
	public UnitEquipmentSet UnitEquipmentSet
	{
		get;
		private set;
	}

	[Order.Flow(Order.Control.Enforce)]
	public uint UnitDesignModel
	{
		get;
		private set;
	}

	[Order.Flow(Order.Control.Request)]
	public uint UnitDesignModelRevision
	{
		get;
		set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderEditUnitDesign.AuthenticationPath;
		}
	}

	/// <summary>
	/// Rejects a null design. A design without an equipment set gets a new empty one, so
	/// UnitEquipmentSet is never null after construction, which the assertion in Pack relies on.
	/// </summary>
	public OrderEditUnitDesign(int empireIndex, UnitDesign unitDesign) : base(empireIndex)
	{
		if (unitDesign == null)
		{
			throw new ArgumentNullException("unitDesign");
		}
		this.UnitDesignModel = unitDesign.Model;
		this.UnitDesignModelRevision = unitDesign.ModelRevision;
		if (unitDesign.UnitEquipmentSet != null)
		{
			this.UnitEquipmentSet = unitDesign.UnitEquipmentSet;
		}
		else
		{
			this.UnitEquipmentSet = new UnitEquipmentSet();
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		Diagnostics.Assert(this.UnitEquipmentSet != null);
		writer.Write(this.UnitDesignModel);
		writer.Write(this.UnitDesignModelRevision);
		this.UnitEquipmentSet.Serialize(writer);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", empire: {0}, unit design: {1}.{2} equipmentSet:{3}.", new object[]
		{
			base.EmpireIndex,
			this.UnitDesignModel,
			this.UnitDesignModelRevision,
			this.UnitEquipmentSet
		});
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.UnitDesignModel = reader.ReadUInt32();
		this.UnitDesignModelRevision = reader.ReadUInt32();
		// A new set is created before deserializing, so nothing from an earlier set carries over.
		this.UnitEquipmentSet = new UnitEquipmentSet();
		this.UnitEquipmentSet.Deserialize(reader);
	}
}
