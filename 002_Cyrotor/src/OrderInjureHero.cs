/*
 * Asks to injure one hero, identified by GUID, which is packed after the base order data and read
 * back as a UInt64. The infiltration variant builds on this order and appends its own fields after
 * it.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderInjureHero : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfEducation/OrderInjureHero");

	[Order.Flow(Order.Control.Enforce)]
	public GameEntityGUID HeroGUID
	{
		get;
		set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderInjureHero.AuthenticationPath;
		}
	}

	public OrderInjureHero(int empireIndex, GameEntityGUID heroGuid) : base(empireIndex)
	{
		this.HeroGUID = heroGuid;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.HeroGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.HeroGUID = reader.ReadUInt64();
	}
}
