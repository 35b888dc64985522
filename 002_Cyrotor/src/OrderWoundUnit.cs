/*
 * Carries a request to remove health from one unit. Pack writes the damage as a float and then the
 * unit GUID after the base order fields, and Unpack reads them back in that order.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;
using System.Xml.XPath;

public class OrderWoundUnit : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderWoundUnit";

	[Order.Flow(Order.Control.Changeable)]
	public float Damage { get; set; }

	[Order.Flow(Order.Control.Changeable)]
	public GameEntityGUID UnitGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderWoundUnit.AuthenticationPath;
		}
	}

	/// <summary>
	/// healthToRemove is stored in Damage unchanged, with no sign or range check.
	/// </summary>
	public OrderWoundUnit(int empireIndex, GameEntityGUID unitGuid, float healthToRemove) : base(empireIndex)
	{
		this.Damage = healthToRemove;
		this.UnitGUID = unitGuid;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Damage);
		writer.Write((ulong)this.UnitGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Damage = reader.ReadSingle();
		this.UnitGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
