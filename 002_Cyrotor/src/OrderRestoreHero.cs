/*
 * Describes an order naming one hero by GUID. The GUID is packed as a ulong after the base fields
 * and read back the same way.
 */
using System.IO;
using Cyrotor;

public class OrderRestoreHero : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfEducation/OrderRestoreHero");

	[Flow(Order.Control.Read)]
	public GameEntityGUID HeroGUID { get; set; }

	public override StaticString Path => AuthenticationPath;

	public OrderRestoreHero(int empireIndex, GameEntityGUID heroGuid)
		: base(empireIndex)
	{
		// The GUID is stored without any check, including the zero GUID.
		HeroGUID = heroGuid;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)HeroGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		HeroGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
