/*
 * Order from an empire to rename a region given by index. Like the entity rename order it builds
 * on the local Order class, so the empire index, in network byte order, comes before the region
 * index and the name. The region index itself is written in BinaryWriter's little-endian order,
 * and Unpack reads it the same way.
 */
using System.IO;
using Cyrotor;

public class OrderChangeRegionUserDefinedName : Order
{
	public static StaticString AuthenticationPath = (StaticString)"DepartmentOfTheInterior/OrderChangeRegionUserDefinedName";

	public OrderChangeRegionUserDefinedName(int empireIndex, int regionIndex, string userDefinedName) : base(empireIndex)
	{
		this.RegionIndex = regionIndex;
		this.UserDefinedName = userDefinedName;
	}

	public override StaticString Path
	{
		get
		{
			return OrderChangeRegionUserDefinedName.AuthenticationPath;
		}
	}

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public int RegionIndex { get; private set; }

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public string UserDefinedName { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.RegionIndex);
		writer.Write(this.UserDefinedName);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", empire: {0}, game entity guid: {1} user defined name: {2}", this.EmpireIndex, this.RegionIndex, this.UserDefinedName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.RegionIndex = reader.ReadInt32();
		this.UserDefinedName = reader.ReadString();
	}
}
