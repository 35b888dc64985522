namespace Cyrotor.Unity.Game
{
	/// <summary>
	/// How clients check that their game states agree: not at all, by a checksum of the dump, by
	/// writing the dump to a file, or by sending it for the server to collect.
	/// </summary>
	public enum DumpingMethod
	{
		None,
		Checksum,
		DumpFile,
		ServerCollect,
		Binary,
	}
}
