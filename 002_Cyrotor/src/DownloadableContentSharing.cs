/// <summary>
/// Whether downloadable content is shared, and if so by the server or by a client.
/// </summary>
public enum DownloadableContentSharing
{
	None,
	SharedByServer,
	SharedByClient
}
