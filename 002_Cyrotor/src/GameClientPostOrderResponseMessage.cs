/*
 * Reply to a posted order, carrying only the order's serial as an unsigned 64-bit value after the
 * base fields.
 */
using Cyrotor.Unity.Messaging;

public class GameClientPostOrderResponseMessage : GameClientMessage
{
	public GameClientPostOrderResponseMessage()
		: base(GameClientMessageID.PostOrderResponse)
	{
	}

	public GameClientPostOrderResponseMessage(ulong orderSerial)
		: base(GameClientMessageID.PostOrderResponse)
	{
		this.OrderSerial = orderSerial;
	}

	// Properties

	public ulong OrderSerial
	{
		get;
		private set;
	}

	// Methods

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.OrderSerial);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Reads back the same ulong that Pack wrote.
		this.OrderSerial = reader.ReadUInt64();
	}
}
