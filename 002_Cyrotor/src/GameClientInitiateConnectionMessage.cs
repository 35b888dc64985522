/// <summary>
/// Client message that asks to start a connection; it adds no fields to the base message.
/// </summary>
public class GameClientInitiateConnectionMessage : GameClientMessage
{
	// Methods

	public GameClientInitiateConnectionMessage()
		: base(GameClientMessageID.InitiateConnection)
	{
	}
}
