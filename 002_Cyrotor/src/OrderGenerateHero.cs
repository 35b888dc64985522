/*
 * Requests a new hero for an empire. The hero GUID starts as GameEntityGUID.Zero and the unit
 * profile name starts empty, and both are packed after the base data, GUID first.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderGenerateHero : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfEducation/OrderGenerateHero");

	[Order.Flow(Order.Control.Enforce | Order.Control.Request)]
	public GameEntityGUID HeroGUID
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Transmit)]
	public StaticString UnitProfileName
	{
		get;
		set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderGenerateHero.AuthenticationPath;
		}
	}

	public OrderGenerateHero(int empireIndex) : base(empireIndex)
	{
		this.HeroGUID = GameEntityGUID.Zero;
		this.UnitProfileName = StaticString.Empty;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.HeroGUID);
		writer.Write(this.UnitProfileName.ToString());
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.HeroGUID = reader.ReadUInt64();
		// The profile name travels as a plain string and is rebuilt as a StaticString on read.
		this.UnitProfileName = reader.ReadString();
	}
}
