/// <summary>
/// Gives the Steam manager of the Cyrotor Unity Steam library a global-namespace name, without
/// adding anything.
/// </summary>
public class SteamManager : global::Cyrotor.Unity.Steam.SteamManager
{
	public SteamManager()
	{
	}
}
