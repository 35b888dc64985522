/*
 * Carries a single start-winter flag for the winter immunity bids update, written as one boolean
 * after the base fields and read back the same way.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderUpdateWinterImmunityBids : Order
{
	#region Private fields

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderUpdateWinterImmunityBids");

	#endregion

	#region Constructor

	public OrderUpdateWinterImmunityBids(bool startWinter)
	{
	    this.StartWinter = startWinter;
	}

	#endregion

	#region Properties

	/// <summary>
	/// The setter is private, so only the constructor and Unpack set this flag.
	/// </summary>
	[Flow(Order.Control.Empire)]
	public bool StartWinter { get; private set; }


	public override StaticString Path
	{
		get
		{
			return AuthenticationPath;
		}
	}

	#endregion

	#region Methods

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
	    writer.Write(StartWinter);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
        this.StartWinter = reader.ReadBoolean();
	}

	#endregion
}
