/*
 * Abstract base for client messages, turning the GameClientMessageID into the short id that
 * Message expects.
 */
using Cyrotor;
using Cyrotor.Unity.Messaging;

public abstract class GameClientMessage : Message
{
	public GameClientMessage(GameClientMessageID id)
		: base((short)id)
	{
	}
}
