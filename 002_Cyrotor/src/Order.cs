using System.IO;
using System.Net;

/// <summary>
/// Base for orders issued on behalf of one empire.
/// </summary>
public abstract class Order : Cyrotor.Unity.Game.Orders.Order
{
	public Order(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	/// <summary>
	/// For the orders of the game itself (paths under GameServer/ and GameClient/), which no empire
	/// issues: their empire index is -1.
	/// </summary>
	protected Order()
		: this(-1)
	{
	}

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.None)]
	public int EmpireIndex { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Written in network byte order; Unpack must convert back, or other fields would be read
		// shifted.
		writer.Write(IPAddress.HostToNetworkOrder(this.EmpireIndex));
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = IPAddress.NetworkToHostOrder(reader.ReadInt32());
	}
}
