/*
 * Carries a chat message of a given type, an optional recipient and a command string, packed after
 * the base fields as one type byte, a 64-bit recipient ID and a length-prefixed string.
 */
using System;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;

public class GameClientChatMessage : GameClientMessage
{
	// Methods

	public GameClientChatMessage()
		: base(GameClientMessageID.Chat)
	{
	}

	public GameClientChatMessage(ChatMessageType type, string command)
		: base(GameClientMessageID.Chat)
	{
		this.Command = command;
		this.Type = type;
	}

	// Properties

	public ChatMessageType Type
	{
		get;
		set;
	}

	public SteamID Recipent
	{
		get;
		set;
	}

	public String Command
	{
		get;
		set;
	}

	// Methods

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((byte)this.Type);
		// A null recipient goes out as 0, but Unpack still builds a SteamID from it, so a null
		// recipient does not come back as null.
		writer.Write((this.Recipent != null) ? (ulong)this.Recipent : 0ul);
		writer.Write(this.Command);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		Type = (ChatMessageType)reader.ReadByte();
		Recipent = new SteamID(reader.ReadUInt64());
		Command = reader.ReadString();
	}
}
