/*
 * Carries a client authentication ticket after the base message fields, as a uint byte count
 * followed by that many ticket bytes; Unpack reads them back in the same order.
 */
using Cyrotor;
using Cyrotor.Unity.Messaging;

public class GameClientAuthTicketMessage : GameClientMessage
{
	public GameClientAuthTicketMessage()
		: base(GameClientMessageID.AuthTicket)
	{
	}

	public GameClientAuthTicketMessage(byte[] ticket, uint length)
		: base(GameClientMessageID.AuthTicket)
	{
		this.Ticket = ticket;
		this.Length = length;
	}

	// Properties

	public byte[] Ticket
	{
		get;
		set;
	}
	public uint Length
	{
		get;
		set;
	}

	// Methods

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Length);
		// Only the first Length bytes are sent, so Length must not exceed Ticket.Length.
		writer.Write(this.Ticket, 0, (int)this.Length);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Length = reader.ReadUInt32();
		this.Ticket = (this.Length <= 0u) ? new byte[0] : reader.ReadBytes((int)this.Length);
	}
}
