/// <summary>
/// The steps of the exchange between the host and a client, as the client sees them in the ids
/// of the messages it receives: the host answers a download request once its networking infos
/// are set up, with the download of the game (the download response).
/// </summary>
public enum GameServerClientProtocol : short
{
	ServerNetworkingInfosCreationThenDownloadGame = (short)GameServerMessageID.DownloadGameResponse
}
