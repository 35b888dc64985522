/// <summary>
/// Numeric server message IDs in the 1000 range, grouped by hundreds in the same layout as the
/// client message IDs in the 2000 range.
/// </summary>
public enum GameServerMessageID
{
	InitiateConnectionResponse = 1001,
	LeaveGame = 1002,
	AuthTicketResponse = 1010,
	PostOrder = 1101,
	PostOrderResponse = 1102,
	PostStateChange = 1103,
	PlayerUpdate = 1104,
	EndTurnTimer = 1105,
	Chat = 1201,
	DownloadGameResponse = 1301,
	DownloadDumpRequest = 1901,
	Ping = 1990,
	ClearOrderHistory = 1991
}
