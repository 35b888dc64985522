namespace Cyrotor.Unity.Runtime
{
	/// <summary>
	/// What happened to a module of the runtime module database.
	/// </summary>
	public enum RuntimeModuleDatabaseUpdateAction
	{
		RuntimeModuleAdded,
		RuntimeModuleRemoved,
	}
}
