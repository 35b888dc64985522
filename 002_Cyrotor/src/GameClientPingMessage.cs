/*
 * Carries the client's session time and its last measured latency as two doubles after the base
 * fields.
 */
using Cyrotor;
using Cyrotor.Unity.Messaging;

public class GameClientPingMessage : GameClientMessage
{
	public GameClientPingMessage()
		: base(GameClientMessageID.Ping)
	{
	}

	public GameClientPingMessage(double sessiontime, double lastLatency)
		: base(GameClientMessageID.Ping)
	{
		this.SessionTime = sessiontime;
		this.LastLatency = lastLatency;
	}

	// Properties

	public double SessionTime 
	{ 
		get;
		private set;
	}

	public double LastLatency 
	{ 
		get; 
		private set;

	}

	// Methods

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write(this.SessionTime);
		writer.Write(this.LastLatency);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		// Reads the doubles in the order Pack wrote them: session time first, then latency.
		this.SessionTime = reader.ReadDouble();
		this.LastLatency = reader.ReadDouble();
	}
}
