/// <summary>
/// Event data pairing a repository change action with the affected pillar's identifier; the class
/// sets both only in its constructor.
/// </summary>
public class MapBoostRepositoryChangeEventArgs : System.EventArgs
{
	public MapBoostRepositoryChangeEventArgs(MapBoostRepositoryChangeAction action, ulong pillarGUID)
	{
		this.Action = action;
		this.PillarGUID = pillarGUID;
	}

	public MapBoostRepositoryChangeAction Action { get; private set; }

	public ulong PillarGUID { get; private set; }
}
