/// <summary>
/// Numeric client message IDs in the 2000 range, grouped by hundreds, such as PostOrder through
/// State at 2101 to 2103.
/// </summary>
public enum GameClientMessageID
{
	InitiateConnection = 2001,
	LeaveGame = 2002,
	AuthTicket = 2010,
	PostOrder = 2101,
	PostOrderResponse = 2102,
	State = 2103,
	Chat = 2201,
	DownloadGame = 2301,
	GameDiagnosticsInfo = 2901,
	DumpDownloadResponse = 2902,
	Ping = 2990
}
