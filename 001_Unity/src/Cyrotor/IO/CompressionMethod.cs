namespace Cyrotor.IO
{
	/// <summary>
	/// How an entry is written into an Archive: as it is, or compressed.
	/// </summary>
	public enum CompressionMethod
	{
		Store,
		Deflate,
	}
}
