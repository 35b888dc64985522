/// <summary>
/// Client message announcing that the client leaves the game; it adds no fields of its own.
/// </summary>
public class GameClientLeaveMessage : GameClientMessage
{
	public GameClientLeaveMessage()
		: base(GameClientMessageID.LeaveGame)
	{
	}
}
