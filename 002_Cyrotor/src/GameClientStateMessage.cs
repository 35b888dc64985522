using System;
using Cyrotor.Unity.Messaging;

/// <summary>
/// Announces the client's new state by type name only; no state data travels with it.
/// </summary>
public class GameClientStateMessage : GameClientMessage
{
	public GameClientStateMessage()
		: base(GameClientMessageID.State)
	{
	}

	public GameClientStateMessage(Type type)
		: base(GameClientMessageID.State)
	{
		// A null type throws here.
		this.AssemblyQualifiedName = type.AssemblyQualifiedName;
	}

	// Properties

	public string AssemblyQualifiedName 
	{
		get; 
		private set; 
	}

	// Methods

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		
		// Pack the type as a string - do not pack the object state then.
		writer.Write(this.AssemblyQualifiedName);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		this.AssemblyQualifiedName = reader.ReadString();
	}
}
