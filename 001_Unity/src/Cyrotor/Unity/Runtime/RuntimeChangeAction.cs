namespace Cyrotor.Unity.Runtime
{
	/// <summary>
	/// What happened to the runtime: it is being loaded, has been loaded, is being unloaded, or has been
	/// unloaded.
	/// </summary>
	public enum RuntimeChangeAction
	{
		Loading,
		Loaded,
		Unloading,
		Unloaded,
	}
}
