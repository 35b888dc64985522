/*
 * Reports a turn, a dumping method and a checksum string, packed after the base fields as a 16-bit
 * turn, one byte and a length-prefixed string.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;

public class GameClientDiagnosticsInfoMessage : GameClientMessage
{
	public GameClientDiagnosticsInfoMessage()
		: base(GameClientMessageID.GameDiagnosticsInfo)
	{
	}

	public GameClientDiagnosticsInfoMessage(int turn, DumpingMethod dumpingMethod, string checksum)
		: base(GameClientMessageID.GameDiagnosticsInfo)
	{
		this.Turn = turn;
		this.Checksum = checksum;
		this.DumpingMethod = dumpingMethod;
	}

	// Properties

	public int Turn
	{
		get;
		private set;
	}

	public DumpingMethod DumpingMethod
	{
		get;
		private set;
	}

	public string Checksum
	{
		get;
		private set;
	}

	// Methods

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Turn is truncated to a short, so values above 32767 wrap; 40000 reads back as -25536.
		writer.Write((short)this.Turn);
		// The dumping method travels as a single byte, so only values 0 to 255 survive.
		writer.Write((byte)DumpingMethod);
		writer.Write(this.Checksum);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Turn = reader.ReadInt16();
		this.DumpingMethod = (DumpingMethod)reader.ReadByte();
		this.Checksum = reader.ReadString();
	}
}
