/*
 * Carries an opaque byte payload for the marketplace refresh, framed as an Int32 length followed
 * by the bytes.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderRefreshMarketplace : Order
{
	#region Private fields

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderRefreshMarketplace");

	#endregion

	#region Constructor

	public OrderRefreshMarketplace()
	{ }

	#endregion

	#region Properties

	[Flow(Order.Control.Server)]
	public byte[] Bytes { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderRefreshMarketplace.AuthenticationPath;
		}
	}

	#endregion

	#region Methods
	
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The length prefix tells Unpack how many bytes to take from the stream.
		writer.Write(Bytes.Length);
		writer.Write(Bytes);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		var byteCount = reader.ReadInt32();
		// A zero or negative count produces an empty array instead of null.
		if (byteCount > 0)
		{
			Bytes = reader.ReadBytes(byteCount);
		}
		else
		{
			Bytes = new byte[0];
		}
	}

	#endregion
}
