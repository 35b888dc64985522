/*
 * Asks to remove a strategic resource, given by name, for one empire. Pack writes the resource
 * name as a length-prefixed string and then the empire index as an Int32 after the base fields.
 * Unpack reads them in the same order, so the two steps must change together.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderRemoveAffinityStrategicResource : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderRemoveAffinityStrategicResource";

	public static StaticString AffinityResourceChosenDescriptor = (StaticString)"AffinityResourceChosen";

	public override StaticString Path => OrderRemoveAffinityStrategicResource.AuthenticationPath;

	[Flow(Control.Client)]
	public string ResourceName
	{
		get;
		set;
	}

	[Flow(Control.Client)]
	public int EmpireIndex
	{
		get;
		private set;
	}

	public OrderRemoveAffinityStrategicResource(int empireIndex, string resourceName)
	{
		this.ResourceName = resourceName;
		this.EmpireIndex = empireIndex;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ResourceName);
		writer.Write(this.EmpireIndex);
	}

	public override string ToString()
	{
		// Only the empire index is added to the base text; the resource name is not shown.
		return base.ToString() + $", empire: {this.EmpireIndex}";
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ResourceName = reader.ReadString();
		this.EmpireIndex = reader.ReadInt32();
	}
}
