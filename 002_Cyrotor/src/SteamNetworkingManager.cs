/// <summary>
/// Gives the library's Steam networking manager a global-namespace name, without adding anything.
/// </summary>
public class SteamNetworkingManager : global::Cyrotor.Unity.Steam.SteamNetworkingManager
{
	public SteamNetworkingManager()
	{
	}
}
