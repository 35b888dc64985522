using System;
using Cyrotor;
using Cyrotor.Unity.Messaging;

/// <summary>
/// One chunk of a dump file: UncompressedLength is the whole file size, Length only this buffer's
/// size.
/// </summary>
public class GameClientDownloadDumpResponseMessage : GameClientMessage
{
	// Methods

	public GameClientDownloadDumpResponseMessage()
		: base(GameClientMessageID.DumpDownloadResponse)
	{
	}

	public GameClientDownloadDumpResponseMessage(string filename, long uncompressedLength, byte[] buffer)
		: base(GameClientMessageID.DumpDownloadResponse)
	{
		this.Filename = filename;
		this.UncompressedLength = uncompressedLength;
		// Length is taken from buffer here, so a null buffer throws in the constructor.
		this.Length = buffer.Length;
        this.Buffer = buffer;
	}

	// Properties

	public string Filename 
	{ 
		get; 
		private set; 
	}

    public byte[] Buffer 
	{ 
		get; 
		private set; 
	}

	public long UncompressedLength
	{
		get; 
		private set;
	}

	private int Length
	{
		get;
		set;
	}

	// Methods

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		// Pack the strings
		writer.Write(this.Filename);

		// Write the length of the full file
		writer.Write(this.UncompressedLength);

		// Write the length of the chunk
		writer.Write(this.Length);

        // Writes raw bytes without their own prefix; the Length field written before is what lets
        // Unpack know how many to read.
        writer.Write(this.Buffer);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		// Unpack the strings
		Filename = reader.ReadString();

		// Unpack the length of the file
		UncompressedLength = reader.ReadInt64();

		// Unpack the length of the buffer
		Length = reader.ReadInt32();

        // A truncated stream gives a shorter Buffer than Length rather than an exception.
        Buffer = reader.ReadBytes(Length);
	}
}
